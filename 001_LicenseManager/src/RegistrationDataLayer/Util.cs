using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace TELVOTRORegistrationUtil
{
    /// <summary>
    /// The tool's user folder, e-mail checks and the dates a licence key carries in its suffix.
    /// The suffix rules are read exactly as 004's License reads them: "LD####" days from
    /// activation, "LD2########LD####" a fixed end date, "UD########LD####" an update end date and
    /// "UD####LD####" update days from activation. Where no rule applies the parse methods return
    /// null; License's own fallback duration is not applied here.
    /// </summary>
    public static class Util
    {
        public static readonly Regex LICENSEENDDATEREGEX = new Regex(".*LD2[0-9]{8}LD[0-9]{4}$", RegexOptions.Compiled);
        private static readonly Regex TRIALDURATIONREGEX = new Regex(".*LD[0-9]{4}$", RegexOptions.Compiled);
        private static readonly Regex UPDATEDURATIONREGEX_DATE = new Regex(".*UD[0-9]{8}LD[0-9]{4}$", RegexOptions.Compiled);
        private static readonly Regex UPDATEDURATIONREGEX_DURATION = new Regex(".*UD[0-9]{4}LD[0-9]{4}$", RegexOptions.Compiled);
        private static readonly Regex EMAILREGEX = new Regex(@"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$", RegexOptions.Compiled);

        /// <summary>
        /// Text form of every date the registration database stores.
        /// </summary>
        internal const string DATEFORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// The tool's folder in the user's application data, created if missing.
        /// </summary>
        public static string getRegUserPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TELVOTRO", "LicenseManager");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A new file in DB_Backup named by the current time, so the newest backup sorts last.
        /// </summary>
        public static string getDBBackupPath()
        {
            string dir = getRegUserPath() + "/DB_Backup";
            Directory.CreateDirectory(dir);
            return dir + "/" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "_DB.txt";
        }

        /// <summary>
        /// Default folder of the reply e-mail templates, created if missing.
        /// </summary>
        public static string getEmailsPath()
        {
            string path = getRegUserPath() + "/Emails";
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// One '@' with a non-empty local part and a dotted domain, no blanks.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            return email != null && EMAILREGEX.IsMatch(email);
        }

        /// <summary>
        /// An activation date as stored in the database. A key that was never activated (empty
        /// text) or text that is no date gives now, the day its duration would start.
        /// </summary>
        public static DateTime parseActivationDateString(string activationDate)
        {
            DateTime date;
            if (!String.IsNullOrEmpty(activationDate) && (DateTime.TryParse(activationDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) || DateTime.TryParse(activationDate, out date)))
                return date;
            return DateTime.Now;
        }

        /// <summary>
        /// The fixed end date of an "LD2########LD####" key, else activation plus the "LD####"
        /// days when they are more than 0, else null.
        /// </summary>
        public static DateTime? parseLicenseEndDateFromKey(string licenseKey, DateTime activationDate)
        {
            DateTime? end = parseKeyDate(licenseKey, LICENSEENDDATEREGEX);
            int days = getDynamicTrialDuration(licenseKey);
            if (end == null && days > 0)
                end = activationDate.AddDays(days);
            return end;
        }

        /// <summary>
        /// The update end date of a perpetual key: the date of "UD########LD####", or activation
        /// plus the days of "UD####LD####". Null for any other key.
        /// </summary>
        public static DateTime? parseUpdateEndDate(string licenseKey, DateTime activationDate)
        {
            DateTime? end = parseKeyDate(licenseKey, UPDATEDURATIONREGEX_DATE);
            if (end == null && licenseKey != null && UPDATEDURATIONREGEX_DURATION.IsMatch(licenseKey))
                end = activationDate.AddDays(int.Parse(licenseKey.Substring(licenseKey.Length - 10, 4)));
            return end;
        }

        /// <summary>
        /// The days of the closing "LD####", 0 when the key has none.
        /// </summary>
        public static int getDynamicTrialDuration(string licenseKey)
        {
            return licenseKey != null && TRIALDURATIONREGEX.IsMatch(licenseKey) ? int.Parse(licenseKey.Substring(licenseKey.Length - 4)) : 0;
        }

        /// <summary>
        /// The eight digits yyyyMMdd standing before the closing "LD####".
        /// </summary>
        private static DateTime? parseKeyDate(string licenseKey, Regex rule)
        {
            DateTime date;
            if (licenseKey != null && rule.IsMatch(licenseKey) && DateTime.TryParseExact(licenseKey.Substring(licenseKey.Length - 14, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return null;
        }

        private static string columnSelectionFile()
        {
            return getRegUserPath() + "/columns.txt";
        }

        /// <summary>
        /// The DB Browser columns the user left visible, in their order; null before the first save.
        /// </summary>
        public static List<string> getCustomUserColumnSelection()
        {
            return File.Exists(columnSelectionFile()) ? File.ReadAllLines(columnSelectionFile()).ToList() : null;
        }

        public static void setCustomUserColumnSelection(List<string> columns)
        {
            File.WriteAllLines(columnSelectionFile(), columns);
        }
    }
}
