/*
 * Activates and checks a per-machine software license. Registration sends the serial key and an
 * encrypted software/hardware ID to registration web services. It compares the returned checksum
 * with one computed locally and, when they match, writes an encrypted four-line license file.
 * Checking decodes that file, or a fitting .bgl file on a removable drive, and rebuilds both
 * checksums for the current machine. It also keeps an activation timestamp and its checksum in a
 * per-user registry subkey, so that when expiration checking is on, a tampered or invalidated
 * entry reports EXPIRED. The license end date comes from suffixes of the serial key, or from a
 * fallback duration, counted from that registry timestamp.
 */
using License.TELVOTRORegistrationService;
using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.ServiceModel;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Linq;
using System.Text.RegularExpressions;
using EnvironmentVariables;
using CryptoStream_NS;
using ReaderInterface;
using EncryptionFramework;

namespace LicenseNS
{
    /// <summary>
    /// Holds the license state for one software ID and license file path; checkLicense is the entry
    /// point for checks, and register or registerFromLicenseManager for activation.
    /// </summary>
    public class License
    {

        /// <summary>
        /// Matches keys ending in "LD2", eight digits, "LD" and four digits;
        /// tryParseFixedEndDateFromLicenseKey reads the eight digits as a yyyyMMdd end date. Every
        /// key this matches also matches TRIALDURATIONREGEX, which is why the fixed date is tested
        /// first.
        /// </summary>
        private static readonly Regex LICENSEENDDATEREGEX = new Regex(".*LD2[0-9]{8}LD[0-9]{4}$", RegexOptions.Compiled);
        /// <summary>
        /// Matches keys ending in "LD" plus four digits, read as a license length in days from
        /// activation; a key ending "LD0030" ends 30 days after the activation date.
        /// </summary>
        private static readonly Regex TRIALDURATIONREGEX = new Regex(".*LD[0-9]{4}$", RegexOptions.Compiled);
        /// <summary>
        /// Matches keys ending in "UD", eight digits, "LD" and four digits; the eight digits are a
        /// fixed yyyyMMdd end for updates.
        /// </summary>
        private static readonly Regex UPDATEDURATIONREGEX_DATE = new Regex(".*UD[0-9]{8}LD[0-9]{4}$", RegexOptions.Compiled);
        /// <summary>
        /// Matches keys ending in "UD", four digits, "LD", four digits; the first four digits are
        /// an update period in days from activation, so "...UD0365LD0030" gives updates for 365
        /// days and, through TRIALDURATIONREGEX, a license for 30 days.
        /// </summary>
        private static readonly Regex UPDATEDURATIONREGEX_DURATION = new Regex(".*UD[0-9]{4}LD[0-9]{4}$", RegexOptions.Compiled);

        /// <summary>
        /// Single encryptor used by every checksum builder and by getSubKey.
        /// </summary>
        static readonly Encryptor ENCRYPTOR = new Encryptor();

        /// <summary>
        /// Lets tryGetUSBKeyID look for .bgl license files on removable drives.
        /// </summary>
        static readonly bool ALLOW_USB_LICENSE_KEYS = true;
        /// <summary>
        /// When set, the serial key suffixes and FALLBACK_TRIALDURATION decide the end date in
        /// parseLicenseEndDateFromKey.
        /// </summary>
        static readonly bool ENABLE_DYNAMIC_LICENSE_DURATION = true;

        /// <summary>
        /// Public switch read by checkLicense, checkLicenseFile, register and ShowTrialMessage:
        /// only when true do a passed end date or an INVALID registry status lead to EXPIRED or a
        /// refused registration.
        /// </summary>
        public static bool CHECK_LICENSE_EXPIRATION = false;
        /// <summary>
        /// Days from activation used when the key carries no end date; zero ends the license on its
        /// activation day, a negative value means no end (DateTime.MaxValue).
        /// </summary>
        static int FALLBACK_TRIALDURATION = 0;

        /// <summary>
        /// Static, so checkLicense calls from all instances are serialized, not only calls on one
        /// object.
        /// </summary>
        static readonly object LOCKOBJECT = new object();

        /*
        structure of lic file: lines
        1.   serial Key
        2.   server checksum
        3.   encrypted machine id
        4.   encrypted time stamp
        */

        static License instance = null;

        /// <summary>
        /// Path of the encrypted license file this instance reads, writes, and deletes on
        /// deactivation.
        /// </summary>
        readonly string LICENSEFILE;

        /// <summary>
        /// Registry value names under the per-key subkey: REGISTEREDKEY holds the activation
        /// timestamp string and CHECKSUMKEY its checksum from buildActivationDateChecksum.
        /// </summary>
        static string REGISTEREDKEY = "Registered";
        static string CHECKSUMKEY = "Checksum";
        /// <summary>
        /// When not null, register sends this value instead of the hardware ID built from this
        /// machine.
        /// </summary>
        readonly string FIXED_MACHINE_CHECKSUM;

        string softwareID;
        string versionNr;

        /// <summary>
        /// Set only in the constructor, from a UD suffix of the key; null means the key has no
        /// update limit and IsPerpetual is false.
        /// </summary>
        readonly DateTime? endDateForUpdates;
        /// <summary>
        /// Recomputed by parseLicenseEndDateFromKey on construction, on checks and on registration;
        /// getDaysLeft expects it to be non-null.
        /// </summary>
        DateTime? licenseEndDate;

        /// <summary>
        /// Holds the four lines of a license file in the order writeLicenseFile writes them: serial
        /// key, server checksum, encrypted machine ID, activation timestamp.
        /// </summary>
        internal class LicenseFile
        {
            public readonly string LicenseKey, ServerChecksum, EncryptedMachineID, ActivationDate;

            public readonly bool Valid;
            /// <summary>
            /// Decodes the file with the key and vector built from SEED1 and SEED2, the same pair
            /// writeLicenseFile uses. An exception, such as a missing file, leaves Valid false, and
            /// fields read before the failure keep their values.
            /// </summary>
            public LicenseFile(string file)
            {
                AReader reader = null;
                try
                {
                    reader = new CryptoReader(
                        License.getKey(SEED1), 
                        License.getVector(SEED2),
                        file
                    );
                    this.LicenseKey = reader.ReadLine();
                    this.ServerChecksum = reader.ReadLine();
                    this.EncryptedMachineID = reader.ReadLine();
                    this.ActivationDate = reader.ReadLine();
                    this.Valid = true;
                }
                catch
                {
                    Valid = false;
                }
                finally
                {
                    if(reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            /// <summary>
            /// Builds the record from values already in memory; it counts as Valid only when all
            /// four strings are non-empty.
            /// </summary>
            internal LicenseFile(string licenseKey, string serverChecksum, string encryptedMachineID, string activationDate)
            {
                this.LicenseKey = licenseKey;
                this.ServerChecksum = serverChecksum;
                this.EncryptedMachineID = encryptedMachineID;
                this.ActivationDate = activationDate;

                Valid = !String.IsNullOrEmpty(this.LicenseKey) && !String.IsNullOrEmpty(this.ServerChecksum)
                    && !String.IsNullOrEmpty(this.EncryptedMachineID) && !String.IsNullOrEmpty(this.ActivationDate);

            }

            /// <summary>
            /// Joins key, server checksum and machine ID with dashes; the activation date is not
            /// part of it.
            /// </summary>
            public string LicenseInfoString
            {
                get
                {
                    return (this.LicenseKey + "-" + this.ServerChecksum + "-" + this.EncryptedMachineID);
                }
            }
        }

        /// <summary>
        /// Cached WMI values: null means not queried yet, an empty string means the query failed;
        /// once a value is non-null its query is not run again.
        /// </summary>
        static string SYSID1 = null;
        static string SYSID2 = null;
        static string SYSID3 = null;
        static string SYSID4 = null;

        /// <summary>
        /// Seeds for getKey and getVector; a seeded Random yields the same sequence each time, so
        /// every CryptoWriter and CryptoReader here gets the same key and vector bytes.
        /// </summary>
        public static readonly int SEED1 = -709099972;
        public static readonly int SEED2 = 1908397704;

        /// <summary>
        /// Stores the settings and makes itself the shared instance. If a license file exists, the
        /// update end date and license end date are parsed from its key; getActivationDate may
        /// write a fresh activation timestamp to the registry when none is readable.
        /// </summary>
        public License(string softwareID, string licenseFilePath, string versionNr, String fixedMachineChecksum = null)
        {
            this.softwareID = softwareID;
            LICENSEFILE = licenseFilePath;
            FIXED_MACHINE_CHECKSUM = fixedMachineChecksum;
            this.versionNr = versionNr;


            // Each construction replaces the static instance, so Instance returns the most
            // recently built object.
            License.instance = this;

            DateTime? date;

            var key = getLicenseKey();
            if(key != null)
            {
                if (tryParseUpdateEndDateFromLicenseKey(key, out date))
                {
                    endDateForUpdates = date;
                }

                licenseEndDate = parseLicenseEndDateFromKey(key, getActivationDate(key));
            }
        }

        /// <summary>
        /// DEV builds get -1, an unlimited fallback; any other version gets 0, which ends a key
        /// without a duration suffix on its activation day.
        /// </summary>
        public static void setDefaultFallbackLicenseDuration(SoftwareVersionType version)
        {
            FALLBACK_TRIALDURATION = (version == SoftwareVersionType.DEV) ? -1 : 0;
        }

        public static void setFallbackLicenseDuration(int inDays)
        {
            FALLBACK_TRIALDURATION = inDays;
        }

        /// <summary>
        /// Checks the license file under the static lock. With expiration checking on, a VALID file
        /// is also tested against the end date: any day left keeps it VALID, otherwise the result
        /// is EXPIRED and the registry checksum is invalidated, so later checks see an INVALID
        /// registry status.
        /// </summary>
        public LicenseResult checkLicense()
        {
            var result = LicenseResult.WRONG;

            lock (LOCKOBJECT)
            {
                LicenseFile file = null;
                result = checkLicenseFile(softwareID, LICENSEFILE, out file);

                if (result == LicenseResult.VALID && CHECK_LICENSE_EXPIRATION)
                {
                    // Recomputed here because checkLicenseFile may have just rewritten the
                    // registry activation date.
                    licenseEndDate = parseLicenseEndDateFromKey(getLicenseKey(), getActivationDate());

                    if (getDaysLeft() > 0)
                    {
                        return LicenseResult.VALID;
                    }
                    else
                    {
                        result = LicenseResult.EXPIRED;
                        this.InvalidateLicense();
                    }
                }
            }

            return result;
        }

        public DateTime? LicenseEndDate
        {
            get
            {
                return licenseEndDate;
            }
        }

        public DateTime? UpdatesEndDate
        {
            get
            {
                return endDateForUpdates;
            }
        }

        /// <summary>
        /// Writes the field licenseEndDate as well as returning it. Order: a fixed date from an LD2
        /// suffix, then a positive LD duration added to activationDate, then the fallback; a key
        /// ending "LD0000" has zero days, fails the positive test and falls through to the
        /// fallback.
        /// </summary>
        DateTime? parseLicenseEndDateFromKey(string serialKey, DateTime activationDate)
        {
            licenseEndDate = null;

            if (ENABLE_DYNAMIC_LICENSE_DURATION && serialKey != null)
            {
                DateTime? date;
                if (tryParseFixedEndDateFromLicenseKey(serialKey, out date))
                {
                    licenseEndDate = date;
                }
                else if (TRIALDURATIONREGEX.IsMatch(serialKey))
                {
                    var trialDurationString = serialKey.Substring(serialKey.Length - 4, 4);
                    var trialDays = 0;

                    // Only positive day counts are used; a failed parse or zero leaves the end
                    // date unset for the fallback below.
                    if (int.TryParse(trialDurationString, out trialDays) && trialDays > 0)
                    {
                        licenseEndDate = activationDate.AddDays(trialDays);
                    }
                }
            }

            if (licenseEndDate == null)
            {
                if (ENABLE_DYNAMIC_LICENSE_DURATION)
                {
                    // With FALLBACK_TRIALDURATION at 14, a key without a duration ends 14 days
                    // after activation; at -1 it ends at DateTime.MaxValue.
                    if (FALLBACK_TRIALDURATION >= 0)
                    {
                        licenseEndDate = activationDate.AddDays(FALLBACK_TRIALDURATION);
                    }
                    else
                    {
                        licenseEndDate = DateTime.MaxValue;
                    }
                }
                else
                {
                    licenseEndDate = DateTime.MaxValue;
                }
            }

            return licenseEndDate;
        }

        /// <summary>
        /// Returns true only for an LD2-suffixed key whose eight digits parse as a real yyyyMMdd
        /// date in the en-US culture; digits that are not a valid date are caught and give false
        /// with a null date.
        /// </summary>
        bool tryParseFixedEndDateFromLicenseKey(string licenseKey, out DateTime? date)
        {
            date = null;
            if (!String.IsNullOrEmpty(licenseKey) && LICENSEENDDATEREGEX.IsMatch(licenseKey))
            {
                try
                {
                    // The last 14 characters are the eight date digits, "LD" and the four duration
                    // digits, so this takes the eight digits right after "LD2".
                    var endDateString = licenseKey.Substring(licenseKey.Length - 14, 8);
                    var cInfo = new CultureInfo("en-US");

                    date = DateTime.ParseExact(endDateString, "yyyyMMdd", cInfo);
                    return true;
                }
                catch
                {
                    date = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the fixed UD date first, then the UD day count from the activation date. Any parse
        /// error is swallowed and returns false; a key with neither suffix also returns false with
        /// a null date.
        /// </summary>
        bool tryParseUpdateEndDateFromLicenseKey(string licenseKey, out DateTime? updateEndDate)
        {
            updateEndDate = null;
            if (!String.IsNullOrEmpty(licenseKey))
            {
                try
                {
                    if (UPDATEDURATIONREGEX_DATE.IsMatch(licenseKey))
                    {
                        var endDateString = licenseKey.Substring(licenseKey.Length - 14, 8);
                        var cInfo = new CultureInfo("en-US");

                        updateEndDate = DateTime.ParseExact(endDateString, "yyyyMMdd", cInfo);
                    }
                    else if (UPDATEDURATIONREGEX_DURATION.IsMatch(licenseKey))
                    {
                        // getActivationDate may create the registry activation entry when it is
                        // missing, so parsing an update period can write to the registry.
                        var activationDate = getActivationDate(licenseKey);
                        // The four digits after "UD" start ten characters from the end, before
                        // "LD" and its four digits.
                        var updateDays = int.Parse(licenseKey.Substring(licenseKey.Length - 10, 4));

                        updateEndDate = activationDate.AddDays(updateDays);
                    }
                    return updateEndDate != null;
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// An update end date lasts through its whole day: it only counts as expired once a full
        /// day past that date has been reached.
        /// </summary>
        public bool IsExpiredPerpetual
        {
            get
            {
                return this.IsPerpetual && this.endDateForUpdates.Value.AddDays(1) < Now;
            }
        }

        /// <summary>
        /// True when the key carries either UD suffix; the license end date is tracked separately.
        /// </summary>
        public bool IsPerpetual
        {
            get
            {
                return this.endDateForUpdates != null;
            }
        }

        /// <summary>
        /// Set by each constructor; the setter lets callers swap or clear the shared object.
        /// DeactivateLicenseAndSafeReceipt invalidates through this property, not through this.
        /// </summary>
        public static License Instance
        {
            get
            {
                return instance;
            }
            set
            {
                instance = value;
            }
        }

        #region serverconection

        /// <summary>
        /// Starts a background task and returns at once; the caller is not told whether any server
        /// accepted the date.
        /// </summary>
        void setExpirationDate(string licenseKey, string softwareID, string date)
        {
            var task = System.Threading.Tasks.Task.Factory.StartNew(() => { this.threadSetExpirationDate(licenseKey, softwareID, date); });
        }

        /// <summary>
        /// Tries each registration service address in turn and stops at the first call that does
        /// not throw; failures are ignored.
        /// </summary>
        void threadSetExpirationDate(string licenseKey, string softwareID, string date)
        {
            var ips = Util.getAvailableRegServiceIPS();

            bool success = false;
            for (int i = 0; i < ips.Length && !success; i++)
            {
                try
                {
                    #region Service 1
                    var serviceClient = new TELVOTRORegistrationServiceClient("BasicHttpBinding_IBGSRegistrationService", ips[i]);
                    serviceClient.setExpirationDate(licenseKey, softwareID, date);
                    success = true;
                    #endregion
                }
                catch
                {

                }
            }
        }

        #endregion

        /// <summary>
        /// Registers against the single internal service address from Util instead of the full
        /// address list, and drops the resulting LicenseFile.
        /// </summary>
        public bool registerFromLicenseManager(string licenseKey, string softwareID, bool createFile = true, string licenseFileDest = null)
        {
            LicenseFile file;
            return register(licenseKey, softwareID, out file, createFile , licenseFileDest, Util.getTELVOTROInternalRegServiceIP());
        }


        /// <summary>
        /// Builds the hardware ID, refuses when expiration checking is on and the registry entry is
        /// INVALID, then asks the services in order until one answers. The answer gives the server
        /// checksum and, optionally, a timestamp used to seed the registry. Success needs the
        /// server checksum to equal the one computed locally from key and hardware ID; then the
        /// file is written when createFile is set and returned.
        /// </summary>
        internal bool register(string licenseKey, string softwareID, out LicenseFile licenseInfo, bool createFile = true, string licenseFileDest = null, 
            string serviceIP = null)
        {
            // Key and ID are trimmed first, so every checksum and registry subkey below uses the
            // trimmed values; a null key throws here.
            licenseKey = licenseKey.Trim();
            softwareID = softwareID.Trim();

            var machineID = getMachineID(softwareID, false);

            // An empty machine ID, for example when all WMI queries failed, skips registration and
            // returns false.
            if (!string.IsNullOrEmpty(machineID))
            {
                var encryptedSoftwareHardwareID = this.FIXED_MACHINE_CHECKSUM != null ? FIXED_MACHINE_CHECKSUM : buildEncryptedSoftwareHardwareID(softwareID, machineID);

                // A given service address is used alone; null means the whole list from
                // Util.getAvailableRegServiceIPS.
                var ips = new String[] { serviceIP };

                if (serviceIP == null)
                {
                    ips = Util.getAvailableRegServiceIPS();
                }

                TELVOTRORegistrationServiceClient[] serviceClients = new TELVOTRORegistrationServiceClient[ips.Length];

                for (int i = 0; i < ips.Length; i++)
                {
                    serviceClients[i] = new TELVOTRORegistrationServiceClient("BasicHttpBinding_IBGSRegistrationService", ips[i]);
                }

                String serverChecksum = null;

                bool success = false;
                // Checked before contacting any server, so an invalidated registry entry stops
                // registration without a network call.
                var status = validateRegistryConsistency(licenseKey, this.softwareID);

                if(status == RegistryStatus.INVALID && CHECK_LICENSE_EXPIRATION)
                {
                    licenseInfo = null;
                    return false;
                }

                for (int i = 0; i < serviceClients.Length && !success; i++)
                {
                    var serviceClient = serviceClients[i];

                    try
                    {
                        // The reply is "checksum" or "checksum|timestamp"; only the first two
                        // fields are used.
                        var serverResult = serviceClient.registerNew201811(licenseKey, softwareID, encryptedSoftwareHardwareID, versionNr).Split('|');

                        serverChecksum = serverResult[0];

                        // Local time is used when the server sends no timestamp.
                        var serverTimestamp = Util.getTimeStampString();

                        if(serverResult.Length > 1 && !String.IsNullOrEmpty(serverResult[1]))
                        {
                            serverTimestamp = serverResult[1];
                        }

                        // NOT_SET seeds the registry with the server timestamp; INCOMPLETE keeps
                        // the stored timestamp and only adds its missing checksum; VALID and
                        // INVALID entries are left as they are.
                        if(status == RegistryStatus.NOT_SET)
                        {
                            setActivationDateNewWithChecksum(licenseKey, serverTimestamp);
                        }
                        else if(status == RegistryStatus.INCOMPLETE)
                        {
                            String activationDateFromRegistry = null;
                            if(tryGetActivationDateFromRegistry(licenseKey, out activationDateFromRegistry))
                            {
                                setActivationDateNewWithChecksum(licenseKey, activationDateFromRegistry);
                            }
                        }

                        var activationDate = getActivationDate(licenseKey);

                        // The computed end date is sent to the services in yyyy-MM-dd form through
                        // the fire-and-forget setExpirationDate.
                        this.licenseEndDate = parseLicenseEndDateFromKey(licenseKey, activationDate);

                        if (this.licenseEndDate != null)
                        {
                            setExpirationDate(licenseKey, softwareID, this.licenseEndDate.Value.ToString("yyyy-MM-dd"));
                        }

                        success = true;
                    }
                    catch
                    {
                        // A failing server, including a failure while seeding the registry, moves
                        // the loop to the next address; finally closes each client that was tried.
                        success = false;
                    }
                    finally
                    {
                        serviceClient.Close();
                    }
                }

                // serverChecksum stays null when all servers failed, so Equals returns false and
                // no file is written.
                var localChecksum = buildEncryptedLicenseCheckSum(licenseKey, encryptedSoftwareHardwareID);

                var destination = (licenseFileDest != null) ? licenseFileDest : this.LICENSEFILE;

                if (localChecksum.Equals(serverChecksum))
                {
                    // The file gets a fresh local timestamp, not the server timestamp that went
                    // into the registry.
                    var activationDate = Util.getTimeStampString();

                    if (createFile)
                        writeLicenseFile(destination, licenseKey, serverChecksum, encryptedSoftwareHardwareID, activationDate);

                    licenseInfo = new LicenseFile(licenseKey, serverChecksum, encryptedSoftwareHardwareID, activationDate);
                    return true;
                }
            }
            licenseInfo = null;
            return false;
        }


        /// <summary>
        /// The four WriteLine calls must stay in the order the LicenseFile constructor reads them.
        /// </summary>
        private static void writeLicenseFile(string path, string licenseKey, string serverCheckSum, string machineChecksum, string activationDate)
        {
            CryptoWriter writer = new CryptoWriter(getKey(SEED1), getVector(SEED2), path);

            writer.WriteLine(licenseKey);
            writer.WriteLine(serverCheckSum);
            writer.WriteLine(machineChecksum);
            writer.WriteLine(activationDate);

            writer.Close();
        }

        /// <summary>
        /// Writes an encrypted deactivation receipt to dest, invalidates the registry checksum,
        /// then deletes the license file. Returns true once the receipt is closed, even if the
        /// delete fails; an exception before that returns false.
        /// </summary>
        public bool DeactivateLicenseAndSafeReceipt(string dest)
        {
            CryptoWriter cs = null;

            bool success = false;
            try
            {
                cs = new CryptoWriter(getKey(SEED1), getVector(SEED2), dest);

                var machineID = getMachineID(softwareID, false);

                var encryptedSoftwareHardwareID = buildEncryptedSoftwareHardwareID(softwareID, machineID);

                cs.WriteLine("License Deactivation");
                cs.WriteLine("Serial Key: " + getLicenseKey());
                cs.WriteLine("Machine ID: " + encryptedSoftwareHardwareID);
                cs.WriteLine("Time Stamp: " + Now.ToString("yyyy-MM-dd HH:mm:ss"));

                Instance.InvalidateLicense();

                cs.Close();
                // Cleared so the finally block does not close the writer a second time.
                cs = null;

                success = true;


                try
                {
                    File.Delete(LICENSEFILE);
                }
                catch
                {

                }
            }
            catch
            {
                success = false;
            }
            finally
            {
                if (cs != null)
                {
                    cs.Close();
                }
            }

            return success;
        }

        /// <summary>
        /// Overwrites the stored checksum with one built over the DateTime.MinValue timestamp while
        /// the stored activation timestamp stays, so validateRegistryConsistency then reports
        /// INVALID. Without a license file nothing changes, and registry errors are ignored.
        /// </summary>
        public void InvalidateLicense()
        {
            var registeredKey = getLicenseKey();

            var activationDate = Now;

            if (registeredKey != null)
            {
                try
                {
                    var invalidateString = Util.getTimeStampString(DateTime.MinValue);

                    var checksum = buildActivationDateChecksum(registeredKey, softwareID, invalidateString);

                    setRegistryEntry(CHECKSUMKEY, checksum, registeredKey);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Rounds the remaining time up and never goes below zero: 2.3 days left gives 3, an end
        /// date already passed gives 0. A null licenseEndDate throws at .Value.
        /// </summary>
        public int getDaysLeft()
        {
            return Math.Max(0, (int)Math.Ceiling(licenseEndDate.Value.Subtract(Now).TotalDays));
        }

        /// <summary>
        /// Shows the trial dialog only when expiration checking is on and TrialForm.ShowTrialForm()
        /// returns true; otherwise returns OK without showing anything.
        /// </summary>
        public DialogResult ShowTrialMessage(string softwareName)
        {
            if (CHECK_LICENSE_EXPIRATION && TrialForm.ShowTrialForm())
            {
                var trialForm = new TrialForm(softwareName);
                return trialForm.ShowDialog();
            }
            else
            {
                return DialogResult.OK;
            }
        }


        /// <summary>
        /// Writes the timestamp first and then its checksum, so the pair under the subkey matches
        /// and validateRegistryConsistency reports VALID.
        /// </summary>
        void setActivationDateNewWithChecksum(string licenseKey, string timeStamp)
        {
            setRegistryEntry(REGISTEREDKEY, timeStamp, licenseKey);

            var activationDateChecksum = buildActivationDateChecksum(licenseKey, softwareID, timeStamp);

            setRegistryEntry(CHECKSUMKEY, activationDateChecksum, licenseKey);
        }

        /// <summary>
        /// Uses the key from the license file at LICENSEFILE.
        /// </summary>
        public DateTime getActivationDate()
        {
            return getActivationDate(getLicenseKey());
        }

        /// <summary>
        /// Reads the activation timestamp from the registry; if it is missing or does not parse,
        /// stores the current time as activation date and reads again, so the first check of a new
        /// key starts its duration at that moment.
        /// </summary>
        DateTime getActivationDate(string licenseKey)
        {
            string timestamp = null;

            if (tryGetActivationDateFromRegistry(licenseKey, out timestamp))
            {
                try
                {
                    return Util.parseDateTimeStampString(timestamp);
                }
                catch
                {//retry
                }
            }

            setActivationDateNewWithChecksum(licenseKey, Util.getTimeStampString());
            return getActivationDate(licenseKey);

        }


        /// <summary>
        /// A null timestamp fails at once; otherwise the stored checksum must equal one rebuilt
        /// from key, software ID and timestamp.
        /// </summary>
        static bool validate(string licenseKey, string softwareID, string timestamp, string activationDateChecksum)
        {
            return timestamp != null && buildActivationDateChecksum(licenseKey, softwareID, timestamp).Equals(activationDateChecksum);
        }


        /// <summary>
        /// Nests two ENCRYPTOR.encrypt calls: the key with the software ID inside, the timestamp
        /// outside.
        /// </summary>
        static string buildActivationDateChecksum(string licenseKey, string softwareID, string timestamp)
        {
            return ENCRYPTOR.encrypt(timestamp, ENCRYPTOR.encrypt(licenseKey, softwareID));
        }


        /// <summary>
        /// Decodes the license file on each call; null when no path is set or the file is absent.
        /// </summary>
        public string getLicenseKey()
        {

            if (LICENSEFILE != null && File.Exists(LICENSEFILE))
                return new LicenseFile(LICENSEFILE).LicenseKey;
            else
                return null;
        }



        /// <summary>
        /// True when every character is an ASCII letter or digit; the flag never returns to true
        /// after the first other character, so "AB-12" fails at '-'. An empty string returns true
        /// and a null key throws.
        /// </summary>
        public static bool precheckKey(string key)
        {
            bool startLiteralFound = true;
            for (int i = 0; i < key.Length; i++)
            {
                if (startLiteralFound)
                {
                    if ((key[i] >= 'A' && key[i] <= 'Z') || (key[i] >= 'a' && key[i] <= 'z') || (key[i] >= '0' && key[i] <= '9'))
                    {
                        startLiteralFound = true;
                    }
                    else
                    {
                        startLiteralFound = false;
                    }
                }
                else
                {
                    startLiteralFound = false;
                }
            }
            return startLiteralFound;
        }

        /// <summary>
        /// Reads the file at LICENSEFILE and, if it decodes, stores its activation timestamp and
        /// checksum in the registry subkey built from the file's server checksum line; errors are
        /// swallowed.
        /// </summary>
        void FIX_LICENSE_BUG()
        {
            try
            {
                LicenseFile file = new LicenseFile(LICENSEFILE);

                if (file.Valid)
                {
                    setActivationDateNewWithChecksum(file.ServerChecksum, file.ActivationDate);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes a checksum over the DateTime.MinValue timestamp to the subkey built from the
        /// file's server checksum line, then the file's activation date with its checksum; errors
        /// are swallowed.
        /// </summary>
        void FIX_LICENSE_BUG_INVALIDATE()
        {
            try
            {
                LicenseFile file = new LicenseFile(LICENSEFILE);

                if (file.Valid)
                {
                    var invalidateString = Util.getTimeStampString(DateTime.MinValue);

                    var checksum = buildActivationDateChecksum(file.ServerChecksum, softwareID, invalidateString);

                    setRegistryEntry(CHECKSUMKEY, checksum, file.ServerChecksum);

                    setActivationDateNewWithChecksum(file.ServerChecksum, file.ActivationDate);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Runs up to two passes: the given path with this machine's hardware ID, then a fitting
        /// .bgl file on a removable drive with that drive's ID, or the same path again when none
        /// fits. A VALID pass ends the loop; otherwise the last pass's result is returned. A
        /// missing or undecodable file gives MISSING_FILE.
        /// </summary>
        internal LicenseResult checkLicenseFile(string softwareID, string file, out LicenseFile licenseFile)
        {
            var result = LicenseResult.WRONG;

            licenseFile = null;

            string sysID = null;
            string licensePath = null;

            foreach (var tryUSB in new bool[] { false, true })//first try lic files for fixed registration (this avoids relatov offline machines to create new license files when using usb)
            {
                if (tryUSB && tryGetUSBKeyID(softwareID, out sysID, out licensePath))
                {
                    file = licensePath;
                }

                if (File.Exists(file))
                {
                    try
                    {
                        licenseFile = new LicenseFile(file);

                        if (!licenseFile.Valid)
                        {
                            // An undecodable file goes to the catch block so it reports
                            // MISSING_FILE rather than WRONG.
                            throw new Exception("");
                        }

                        FIX_LICENSE_BUG();//wichtig, muss als erstes aufgerufen werden, damit registry richtig stimmt

                        var licenseKey = licenseFile.LicenseKey;
                        var timeStamp = licenseFile.ActivationDate;

                        // The registry state picks which repair runs below; only one branch
                        // applies per pass.
                        var registryKeyStatus = validateRegistryConsistency(licenseKey, softwareID);

                        //rewrite the registry entry with the info from the license file if something was wrong
                        if (!String.IsNullOrEmpty(timeStamp) && registryKeyStatus == License.RegistryStatus.NOT_SET)//this should be applied first, because the seee below for next rule can set something in the registry
                        {
                            setActivationDateNewWithChecksum(licenseKey, timeStamp);
                        }
                        else if(registryKeyStatus == License.RegistryStatus.INVALID && CHECK_LICENSE_EXPIRATION)
                        {
                            //maybe time has been changed for trial purposes
                            result = LicenseResult.EXPIRED;

                            FIX_LICENSE_BUG_INVALIDATE();
                        }
                        else if(registryKeyStatus == RegistryStatus.INCOMPLETE)
                        {
                            String activationDateFromRegistry = null;
                            if(tryGetActivationDateFromRegistry(licenseKey, out activationDateFromRegistry))
                            {
                                setActivationDateNewWithChecksum(licenseKey, activationDateFromRegistry);
                            }
                        }

                        // Uses the registry activation date, which the steps above may just have
                        // written.
                        licenseEndDate = parseLicenseEndDateFromKey(licenseKey, getActivationDate(licenseKey));

                        //maybe time has been changed for trial purposes
                        if (result != LicenseResult.EXPIRED)
                        {
                            // Skipped once EXPIRED, so a matching file does not turn an
                            // invalidated registry entry back into VALID.
                            result = checkLicense(licenseFile, softwareID, tryUSB);
                        }
                    }
                    catch
                    {
                        result = LicenseResult.MISSING_FILE;
                    }
                }
                else
                {
                    result = LicenseResult.MISSING_FILE;
                }

                if (result == LicenseResult.VALID)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Scans removable drives for .bgl files in their root folder and returns the first that
        /// matches the software ID and its drive's ID, with that drive ID as sysID. An error on one
        /// drive only skips that drive.
        /// </summary>
        static bool tryGetUSBKeyID(string softrwareID, out string sysID, out string licensePath)
        {
            sysID = null;
            licensePath = null;

            try
            {
                if (ALLOW_USB_LICENSE_KEYS)
                {
                    foreach (DriveInfo di in DriveInfo.GetDrives())
                    {
                        try
                        {
                            if (di.DriveType == DriveType.Removable)
                            {
                                var BGLs = Directory.GetFiles(di.RootDirectory.FullName, "*.bgl");

                                foreach (var bgl in BGLs)
                                {
                                    var f = bgl;
                                    var id = Util.getDriveID(di.Name[0]);

                                    var fits = doesLicenseFileFitToProduct(bgl, softrwareID, id);

                                    if (fits)
                                    {
                                        licensePath = f;
                                        sysID = id;
                                        return true;
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch
            {

            }


            return false;
        }

        /// <summary>
        /// Single source of the current time for end-date, update and receipt checks.
        /// </summary>
        internal static DateTime Now
        {
            get
            {
                return DateTime.Now;
            }
        }


        /// <summary>
        /// The file fits only when it decodes, its server checksum equals the checksum rebuilt from
        /// its key and this hardware ID, and its machine ID line equals that hardware ID.
        /// </summary>
        static bool doesLicenseFileFitToProduct(string licenseFile, string softwareID, string machineID)
        {
            var license = new LicenseFile(licenseFile);

            if (license.Valid)
            {
                var checksumHere = buildEncryptedSoftwareHardwareID(softwareID, machineID);

                return buildEncryptedLicenseCheckSum(license.LicenseKey, checksumHere).Equals(license.ServerChecksum) && checksumHere.Equals(license.EncryptedMachineID);
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// The software ID is encrypted alone first, then encrypted again with the machine ID as
        /// second argument.
        /// </summary>
        static string buildEncryptedSoftwareHardwareID(string softwareID, string machineID)
        {
            return ENCRYPTOR.encrypt(ENCRYPTOR.encrypt(softwareID, null), machineID);
        }

        /// <summary>
        /// Expected server checksum: the key encrypted with the hardware ID; register and the file
        /// checks compare against this.
        /// </summary>
        static string buildEncryptedLicenseCheckSum(string licenseKey, string encryptedSoftwareHardwareID)
        {
            return ENCRYPTOR.encrypt(licenseKey, encryptedSoftwareHardwareID);
        }

        internal LicenseResult checkLicenseFile(string licenseFilePath, out LicenseFile licenseFile)
        {
            return checkLicenseFile(softwareID, licenseFilePath, out licenseFile);
        }

        /// <summary>
        /// WRONG when the file did not decode, SYSTEM when it decodes but its checksums do not
        /// match this machine (or the USB drive when tryUSBKey), VALID when both match.
        /// </summary>
        static LicenseResult checkLicense(LicenseFile licenseFile, string softwareID, bool tryUSBKey)
        {
            var result = LicenseResult.WRONG;

            var machineID = getMachineID(softwareID, tryUSBKey);

            if (licenseFile.Valid)
            {
                string realSysID = buildEncryptedSoftwareHardwareID(softwareID, machineID);

                var key = licenseFile.LicenseKey;

                var keyCheckSum = buildEncryptedLicenseCheckSum(key, realSysID);

                result = (keyCheckSum.Equals(licenseFile.ServerChecksum) && realSysID.Equals(licenseFile.EncryptedMachineID)) ? LicenseResult.VALID : LicenseResult.SYSTEM;
            }

            return result;
        }

        /// <summary>
        /// Writes an encrypted three-line file of key, software ID and this machine's hardware ID;
        /// unlike a license file it holds the software ID instead of a server checksum and no
        /// activation date.
        /// </summary>
        public static void createRegistrationFile(string key, string softwareID, string dest)
        {
            getSystemID1();

            var machineID = getMachineID(softwareID, false);

            var encryptedSoftwareHardwareID = buildEncryptedSoftwareHardwareID(softwareID, machineID);

            CryptoWriter writer = new CryptoWriter(getKey(SEED1), getVector(SEED2), dest);
            writer.WriteLine(key);
            writer.WriteLine(softwareID);
            writer.WriteLine(encryptedSoftwareHardwareID);
            writer.Flush();
            writer.Close();

            CryptoReader r = new CryptoReader(getKey(SEED1), getVector(SEED2), dest);

            r.Close();
        }



        /// <summary>
        /// Reads only when the subkey for this key exists; true when a timestamp was found.
        /// </summary>
        internal bool tryGetActivationDateFromRegistry(string licenseKey, out string timestamp)
        {
            timestamp = null;

            
            if (hasRegistrySubKey(licenseKey))
            {
                timestamp = getRegistryEntry(REGISTEREDKEY, licenseKey);
            }

            return timestamp != null;
        }

        internal bool tryGetChecksumFromRegistry(string licenseKey, out string checksum)
        {
            checksum = null;
            if (hasRegistrySubKey(licenseKey))
            {
                checksum = getRegistryEntry(CHECKSUMKEY, licenseKey);
            }

            return checksum != null;
        }

        /// <summary>
        /// NOT_SET: no timestamp; INCOMPLETE: timestamp but no checksum; VALID: checksum matches;
        /// INVALID: checksum does not match, as after InvalidateLicense.
        /// </summary>
        internal enum RegistryStatus
        {
            NOT_SET,
            INCOMPLETE,
            VALID,
            INVALID
        }

        /// <summary>
        /// Maps the two registry values for this key to a status; a checksum without a timestamp
        /// still counts as NOT_SET.
        /// </summary>
        internal RegistryStatus validateRegistryConsistency(string licenseKey, string softwareID)
        {
            string timestamp = null;

            if (tryGetActivationDateFromRegistry(licenseKey, out timestamp))
            {
                string checksum = null;
                if (tryGetChecksumFromRegistry(licenseKey, out checksum))
                {
                    if (validate(licenseKey, softwareID, timestamp, checksum))
                    {
                        return RegistryStatus.VALID;
                    }
                    else
                    {
                        return RegistryStatus.INVALID;
                    }
                }

                return RegistryStatus.INCOMPLETE;
            }
            return RegistryStatus.NOT_SET;
        }



        /// <summary>
        /// Opens the subkey read-only under HKEY_CURRENT_USER; a missing subkey or value gives
        /// null, any other value is returned as its string form.
        /// </summary>
        string getRegistryEntry(string key, string licenseKey)
        {
            string timeStamp = null;

            using (var regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(getSubKey(licenseKey), false))
            {
                if(regKey != null)
                {
                    var value = regKey.GetValue(key);
                    if(value != null)
                    {
                        timeStamp = value.ToString();
                    }
                }
            }

            return timeStamp;
        }

        bool hasRegistrySubKey(string licenseKey)
        {
            bool hasKey = false;

            using (var regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(getSubKey(licenseKey), false))
            {
                hasKey = (regKey != null);
            }

            return hasKey;
        }

        /// <summary>
        /// CreateSubKey opens the subkey for writing and creates it when absent, so the first write
        /// for a key creates its registry entry.
        /// </summary>
        void setRegistryEntry(string key, string value, string licenseKey)
        {
            using (var regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(getSubKey(licenseKey), true))
            {
                if(regKey != null)
                    regKey.SetValue(key, value);
            }
        }

        /// <summary>
        /// The name depends on trial mode, key, software ID and the local machine ID (never a USB
        /// drive ID); trial registrations get no prefix and others an "S", so the two modes keep
        /// separate entries under SOFTWARE\Classes.
        /// </summary>
        string getSubKey(string licenseKey)
        {
            var subkeyString = TrialForm.ISTRIAL ? "" : "S";
            subkeyString += ENCRYPTOR.encrypt(licenseKey, ENCRYPTOR.encrypt(softwareID, getMachineID(softwareID, false)));

            return @"SOFTWARE\Classes\" + subkeyString + @"\";
        }

        /// <summary>
        /// With tryUSBKey and a fitting drive, the drive's ID is the machine ID. Otherwise it joins
        /// processor ID, C: volume serial and baseboard serial in that order, leaving out empty
        /// ones; with an empty volume serial the result is processor ID followed by baseboard
        /// serial.
        /// </summary>
        static string getMachineID(string softwareID, bool tryUSBKey)
        {
            string sysID, licensePath;

            if (tryUSBKey && tryGetUSBKeyID(softwareID, out sysID, out licensePath))
            {
                return sysID;
            }
            else
            {
                getSystemID1();
                getSystemID2();
                getSystemID3();
                getSystemID4();

                String id = "";

                if (!String.IsNullOrEmpty(SYSID1))
                    id = SYSID1;

                if (!String.IsNullOrEmpty(SYSID2))
                    id += SYSID2;

                if (!String.IsNullOrEmpty(SYSID4))
                    id += SYSID4;

                return id;
            }
        }

        /// <summary>
        /// Keeps the first non-empty ProcessorId; an empty one lets the loop try the next
        /// processor. A WMI error stores an empty string, which stops further queries.
        /// </summary>
        static void getSystemID1()
        {
            if (SYSID1 == null)
            {
                try
                {
                    ManagementClass mgc = new ManagementClass("Win32_Processor");
                    ManagementObjectCollection moc = mgc.GetInstances();

                    foreach (ManagementObject mo in moc)
                    {
                        if (mo != null)
                        {
                            if (mo["ProcessorId"] != null)
                            {
                                //Get the ProcessorId
                                SYSID1 = mo["ProcessorId"].ToString();
                                if (SYSID1 != String.Empty)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    SYSID1 = "";
                }
            }
        }

        /// <summary>
        /// Reads the volume serial number of drive C:; a missing drive or null value is caught and
        /// stores an empty string.
        /// </summary>
        static void getSystemID2()
        {
            if (SYSID2 == null)
            {
                try
                {
                    ManagementObject dsk = new ManagementObject(@"win32_logicaldisk.deviceid=""C:""");
                    dsk.Get();
                    SYSID2 = dsk["VolumeSerialNumber"].ToString();
                }
                catch
                {
                    SYSID2 = "";
                }
            }
        }

        /// <summary>
        /// Keeps the first non-empty MAC address with colons removed.
        /// </summary>
        static void getSystemID3()
        {
            if (SYSID3 == null)
            {
                try
                {
                    var mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                    var moc = mc.GetInstances();

                    foreach (ManagementObject mo in moc)
                    {
                        if (mo != null)
                        {
                            if (mo["MacAddress"] != null)
                            {
                                SYSID3 = mo["MacAddress"].ToString().Replace(":", "");
                                if (SYSID3 != String.Empty)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    SYSID3 = "";
                }
            }
        }

        /// <summary>
        /// Each row overwrites SYSID4, so with several baseboards the last serial wins; a null
        /// serial throws and leaves an empty string.
        /// </summary>
        static void getSystemID4()
        {
            if (SYSID4 == null)
            {
                try
                {
                    var s = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");
                    var i = s.Get();

                    foreach (var item in i)
                    {
                        SYSID4 = ((ManagementObject)item)["SerialNumber"].ToString();
                    }
                }
                catch (Exception)
                {
                    SYSID4 = "";
                }
            }
        }


        /// <summary>
        /// Fills 32 bytes from a Random seeded with seed; each byte comes from Next(255), so values
        /// run from 0 to 254.
        /// </summary>
        private static byte[] getKey(int seed)
        {
            var key = new byte[32];
            Random r = new Random(seed);

            for (byte i = 1; i <= key.Length; i++)
            {
                key[i - 1] = (byte)r.Next(255);
            }

            return key;
        }

        /// <summary>
        /// 256 / 16 gives 16 bytes, filled the same way as in getKey.
        /// </summary>
        private static byte[] getVector(int seed)
        {
            var vect = new byte[256 / 16];
            Random r = new Random(seed);

            for (byte i = 1; i <= vect.Length; i++)
            {
                vect[i - 1] = (byte)r.Next(255);
            }

            return vect;
        }

    }
}
