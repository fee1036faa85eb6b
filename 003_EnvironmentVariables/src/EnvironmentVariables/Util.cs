using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;

namespace EnvironmentVariables
{
    /// <summary>
    /// General helpers: time stamps, texts, culture-independent number parsing, drive ids,
    /// registration-service addresses (from the appSettings) and process ids.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Format of getTimeStampString: sortable, culture-independent and usable in file names.
        /// </summary>
        public static readonly string TIMESTAMP_FORMAT = "yyyy-MM-dd_HH-mm-ss";
        public static string getTimeStampString()
        {
            return getTimeStampString(DateTime.Now);
        }

        public static string getTimeStampString(DateTime time)
        {
            return time.ToString(TIMESTAMP_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Inverse of getTimeStampString. Throws a FormatException for any other text.
        /// </summary>
        public static DateTime parseDateTimeStampString(string timeStamp)
        {
            return DateTime.ParseExact(timeStamp.Trim(), TIMESTAMP_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The singular text for a count of exactly 1, the plural text otherwise.
        /// </summary>
        public static string CheckPlural(int count, string singular, string plural)
        {
            return count == 1 ? singular : plural;
        }

        /// <summary>
        /// Pads text on the left with filler up to length, e.g. ("3", 2, "0") gives "03". Longer
        /// text is returned unchanged.
        /// </summary>
        public static string fillString(string text, int length, string filler)
        {
            StringBuilder sb = new StringBuilder(text);
            while (sb.Length < length && !string.IsNullOrEmpty(filler))
            {
                sb.Insert(0, filler);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses a number whatever the current culture: '.' or ',' as decimal separator; when both
        /// occur, the last one is the decimal separator and the other groups digits. Returns NaN
        /// when the text is no number.
        /// </summary>
        public static double SafeParse(string text)
        {
            double result;
            return TrySafeParse(text, true, out result) ? result : double.NaN;
        }

        /// <summary>
        /// See SafeParse. allowNaN: whether "NaN" and infinities count as numbers.
        /// </summary>
        public static bool TrySafeParse(string text, bool allowNaN, out double result)
        {
            result = double.NaN;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            text = text.Trim();
            int comma = text.LastIndexOf(','), dot = text.LastIndexOf('.');
            if (comma > dot)
            {
                text = text.Replace(".", "").Replace(',', '.');
            }
            else if (comma >= 0)
            {
                text = text.Replace(",", "");
            }
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                result = double.NaN;
                return false;
            }
            return allowNaN || !(double.IsNaN(result) || double.IsInfinity(result));
        }

        /// <summary>
        /// Shortens a label to maxLength characters, marking the cut with "..": cutFront keeps the
        /// end of the label, otherwise its start is kept. A negative maxLength means no limit.
        /// </summary>
        public static string TrimLabel(string label, bool cutFront, int maxLength)
        {
            if (label == null || maxLength < 0 || label.Length <= maxLength)
            {
                return label;
            }
            int keep = Math.Max(0, maxLength - 2);
            return cutFront ? ".." + label.Substring(label.Length - keep) : label.Substring(0, keep) + "..";
        }

        /// <summary>
        /// Short text for a value of any size: fixed point with up to three decimals between 0.001
        /// and 100000, scientific notation outside, always with '.' as decimal separator.
        /// </summary>
        public static string autoDoubleToString(double value)
        {
            double abs = Math.Abs(value);
            if (abs == 0 || double.IsNaN(value) || double.IsInfinity(value) || (abs >= 0.001 && abs < 100000))
            {
                return value.ToString("0.###", CultureInfo.InvariantCulture);
            }
            return value.ToString("0.###E+0", CultureInfo.InvariantCulture);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// Id of a drive: on Windows the volume serial number of the drive letter (WMI). Under Mono
        /// on Unix every drive name starts with '/', so the UUID of the file system mounted at "/"
        /// stands for it. Null when none can be found.
        /// </summary>
        public static string getDriveID(char drive)
        {
            if (Path.DirectorySeparatorChar == '\\')
            {
                using (var searcher = new ManagementObjectSearcher("SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID='" + drive + ":'"))
                {
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        return Convert.ToString(disk["VolumeSerialNumber"]);
                    }
                }
                return null;
            }
            try
            {
                string device = File.ReadAllLines("/proc/mounts").Select(l => l.Split(' ')).Where(p => p.Length > 1 && p[1] == drive.ToString()).Select(p => p[0]).LastOrDefault();
                if (device != null && Directory.Exists("/dev/disk/by-uuid"))
                {
                    foreach (string link in Directory.GetFiles("/dev/disk/by-uuid"))
                    {
                        byte[] buffer = new byte[4096];
                        int n = readlink(link, buffer, buffer.Length);
                        if (n > 0 && Path.GetFileName(Encoding.UTF8.GetString(buffer, 0, n)) == Path.GetFileName(device))
                        {
                            return Path.GetFileName(link);
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// The licence-server addresses, ';'-separated in the appSettings key "RegServiceAddresses".
        /// </summary>
        public static string[] getAvailableRegServiceIPS()
        {
            string value = ConfigurationManager.AppSettings["RegServiceAddresses"] ?? "";
            return value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
        }

        /// <summary>
        /// The in-house licence-server address, appSettings key "InternalRegServiceAddress"; the
        /// first available address when it is not set.
        /// </summary>
        public static string getTELVOTROInternalRegServiceIP()
        {
            string value = ConfigurationManager.AppSettings["InternalRegServiceAddress"];
            return string.IsNullOrWhiteSpace(value) ? getAvailableRegServiceIPS().FirstOrDefault() : value.Trim();
        }

        /// <summary>
        /// Ids of the running processes of this program (same process name), with or without the
        /// calling process.
        /// </summary>
        public static HashSet<int> getAllRunnintInstancesProcessIds(bool includeThisProcess)
        {
            Process current = Process.GetCurrentProcess();
            HashSet<int> ids = new HashSet<int>(Process.GetProcessesByName(current.ProcessName).Select(p => p.Id));
            if (includeThisProcess)
            {
                ids.Add(current.Id);
            }
            else
            {
                ids.Remove(current.Id);
            }
            return ids;
        }
    }
}
