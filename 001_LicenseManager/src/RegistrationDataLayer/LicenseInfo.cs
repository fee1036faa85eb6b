using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TELVOTRORegistrationUtil;

namespace RegistrationDataLayer
{
    /// <summary>
    /// One registration joined with its owner and its product. The DB Browser shows the public
    /// properties as columns and the usage tree groups by them, so text values are never null.
    /// The export row, ToString and Parse all list the properties in the same order.
    /// </summary>
    public class LicenseInfo
    {
        private static readonly PropertyInfo[] COLUMNS = typeof(LicenseInfo).GetProperties(BindingFlags.Public | BindingFlags.Instance);

        public LicenseInfo(string licenseKey, string softwareID, string email, string machineID, string checkSum)
        {
            LicenseKey = licenseKey;
            SoftwareID = softwareID;
            Email = email;
            MachineID = machineID;
            CheckSum = checkSum;
        }

        private LicenseInfo()
        {
        }

        public string LicenseKey { get; private set; } = "";
        public string Email { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string Name { get; set; } = "";
        public string Institute { get; set; } = "";
        public string Address { get; set; } = "";
        public string City { get; set; } = "";
        public string ZIP { get; set; } = "";
        public string Country { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Product { get; set; } = "";
        public string ProductVersionType { get; set; } = "";
        public string RegistrationGroup { get; set; } = "";
        public string RegistrationDate { get; set; } = "";
        public string ActivationDate { get; set; } = "";
        public string ExpirationDate { get; set; } = "";
        public string SoftwareVersionNr { get; set; } = "";
        public string SoftwareID { get; private set; } = "";
        public string MachineID { get; private set; } = "";
        public string CheckSum { get; private set; } = "";
        public string IP { get; private set; } = "";
        public string IssuedBy { get; private set; } = "";
        public bool IsTrial { get; set; }
        public bool UpdatesEnabled { get; set; }
        public bool IsZohoLinked { get; set; }
        public bool KitOrdered { get; set; }
        public bool SentTester { get; set; }
        public bool QExactive { get; set; }
        public bool TripleTof { get; set; }
        public string Note { get; set; } = "";

        /// <summary>
        /// The first part of SoftwareVersionNr, 0 when it is no number.
        /// </summary>
        public int MajorSoftwareVersionNr
        {
            get { int major; int.TryParse(SoftwareVersionNr.Split('.')[0], out major); return major; }
        }

        public bool Activated
        {
            get { return ActivationDate != ""; }
        }

        /// <summary>
        /// A perpetual key carries an update end date in its suffix.
        /// </summary>
        public bool IsPerpetual
        {
            get { return Util.parseUpdateEndDate(LicenseKey, DateTime.Now).HasValue; }
        }

        /// <summary>
        /// The day updates end for a perpetual key, counted from its activation; empty otherwise.
        /// </summary>
        public string PerpetualExpiration
        {
            get
            {
                DateTime? end = Util.parseUpdateEndDate(LicenseKey, Util.parseActivationDateString(ActivationDate));
                return end.HasValue ? end.Value.ToString("yyyy-MM-dd") : "";
            }
        }

        /// <summary>
        /// The days the key's "LD####" suffix grants, 0 without one.
        /// </summary>
        public int TrialDuration
        {
            get { return Util.getDynamicTrialDuration(LicenseKey); }
        }

        public void setIP(string ip)
        {
            IP = ip ?? "";
        }

        public void setIssuedBy(string issuedBy)
        {
            IssuedBy = issuedBy ?? "";
        }

        public void setZohoLinked(bool linked)
        {
            IsZohoLinked = linked;
        }

        /// <summary>
        /// Ends the licence now: the registration expires and gets no more updates.
        /// </summary>
        public void setLicenseInvalid()
        {
            ExpirationDate = DateTime.Now.ToString(Util.DATEFORMAT);
            UpdatesEnabled = false;
        }

        /// <summary>
        /// Takes over the machine binding that the server holds, so saving an edited row keeps it.
        /// </summary>
        public void updateMachineIDs(LicenseInfo server)
        {
            MachineID = server.MachineID;
            CheckSum = server.CheckSum;
        }

        /// <summary>
        /// The owner as one text: name and e-mail address.
        /// </summary>
        public string getUserInfo()
        {
            return (FirstName + " " + Name).Trim() + " <" + Email + ">";
        }

        public static string getExportHeader()
        {
            return getExportHeader('\t');
        }

        public static string getExportHeader(char separator)
        {
            return String.Join(separator.ToString(), COLUMNS.Select(c => c.Name));
        }

        public string getExportString()
        {
            return getExportString('\t');
        }

        public string getExportString(char separator)
        {
            return String.Join(separator.ToString(), COLUMNS.Select(c => Convert.ToString(c.GetValue(this), CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// One "Column: value" line per column.
        /// </summary>
        public string ToFormatedString()
        {
            return String.Join(Environment.NewLine, COLUMNS.Select(c => c.Name + ": " + c.GetValue(this)));
        }

        /// <summary>
        /// The tab-separated export row; Parse reads it back.
        /// </summary>
        public override string ToString()
        {
            return getExportString();
        }

        /// <summary>
        /// Reads a tab-separated export row. The derived columns are recomputed, not read.
        /// </summary>
        public static LicenseInfo Parse(string line)
        {
            LicenseInfo info = new LicenseInfo();
            string[] values = line.Split('\t');
            for (int i = 0; i < COLUMNS.Length; i++)
            {
                if (COLUMNS[i].CanWrite)
                    COLUMNS[i].SetValue(info, Convert.ChangeType(values[i], COLUMNS[i].PropertyType, CultureInfo.InvariantCulture));
            }
            return info;
        }
    }
}
