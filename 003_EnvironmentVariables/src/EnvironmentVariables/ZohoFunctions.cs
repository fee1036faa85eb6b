using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Threading.Tasks;

namespace EnvironmentVariables
{
    /// <summary>
    /// Links licence keys with the company's CRM over HTTP: each call posts a form to
    /// CrmAddress + the function's name. With runAsync the call returns at once and the returned
    /// task carries the outcome; otherwise it waits, and a CRM that cannot be reached or answers
    /// with an error status throws a WebException.
    /// </summary>
    public static class ZohoFunctions
    {
        /// <summary>
        /// Base address of the CRM, from the "ZohoCrmAddress" setting.
        /// </summary>
        public static string CrmAddress { get; set; } = ConfigurationManager.AppSettings["ZohoCrmAddress"];

        /// <summary>
        /// Stores the key with the CRM contact of this e-mail address.
        /// </summary>
        public static Task AddLicenseKey(string email, string licenseKey, bool runAsync)
        {
            return call("AddLicenseKey", runAsync, new NameValueCollection { { "email", email }, { "key", licenseKey } });
        }

        /// <summary>
        /// Stores the activation period (days, yyyy-MM-dd) of a key the CRM already holds.
        /// </summary>
        public static Task SetActivationDate(string licenseKey, DateTime start, DateTime end, bool runAsync)
        {
            return call("SetActivationDate", runAsync, new NameValueCollection { { "key", licenseKey }, { "start", start.ToString("yyyy-MM-dd") }, { "end", end.ToString("yyyy-MM-dd") } });
        }

        private static Task call(string function, bool runAsync, NameValueCollection form)
        {
            string address = new Uri(new Uri(CrmAddress), function).ToString();
            Action post = () =>
            {
                using (WebClient client = new WebClient())
                    client.UploadValues(address, "POST", form);
            };
            if (runAsync)
                return Task.Run(post);
            post();
            return Task.FromResult(true);
        }
    }
}
