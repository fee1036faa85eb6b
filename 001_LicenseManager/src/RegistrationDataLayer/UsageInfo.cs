using System;
using TELVOTRORegistrationUtil;

namespace RegistrationDataLayer
{
    /// <summary>
    /// One usage ping of a licence key: the version that ran, when and from where. Pings order by
    /// their time.
    /// </summary>
    public class UsageInfo : IComparable<UsageInfo>
    {
        private readonly DateTime pingTime;

        public UsageInfo(string licenseKey, string productID, string softwareVersion, DateTime pingTime, string ip)
        {
            License = licenseKey;
            ProductID = productID;
            SoftwareVersion = softwareVersion ?? "";
            this.pingTime = pingTime;
            IP = ip ?? "";
        }

        public string License { get; private set; }
        public string ProductID { get; private set; }
        public string SoftwareVersion { get; private set; }
        public string IP { get; private set; }

        /// <summary>
        /// The ping time as "yyyy-MM-dd HH:mm:ss": DateTime.Parse reads it in any culture, and its
        /// text order is its time order.
        /// </summary>
        public string TimeStamp
        {
            get { return pingTime.ToString(Util.DATEFORMAT); }
        }

        public int CompareTo(UsageInfo other)
        {
            return pingTime.CompareTo(other.pingTime);
        }
    }
}
