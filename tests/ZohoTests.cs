using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using EnvironmentVariables;
using RegistrationServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ZohoFunctions against the CRM stand-in, started in this process on a free loopback port.
    /// </summary>
    public class ZohoTests
    {
        static readonly string Crm = StartCrm();

        static string StartCrm()
        {
            string prefix = "http://127.0.0.1:" + TestSetup.FreePort() + "/crm/";
            CrmStandIn.Start(prefix, Path.Combine(Path.GetTempPath(), "crm-store-" + Guid.NewGuid().ToString("N") + ".tsv"));
            return prefix;
        }

        static string Listing()
        {
            using (var client = new WebClient()) return client.DownloadString(Crm);
        }

        [Fact]
        public void KeyAndActivationPeriodLandInTheCrm()
        {
            ZohoFunctions.CrmAddress = Crm;
            string key = "KEY-" + Guid.NewGuid().ToString("N");
            ZohoFunctions.AddLicenseKey("eve@lab.example", key, false);
            ZohoFunctions.SetActivationDate(key, new DateTime(2024, 2, 1), new DateTime(2025, 1, 31), true).Wait();
            Assert.Contains(key + "\teve@lab.example\t2024-02-01\t2025-01-31\n", Listing());

            string second = "KEY-" + Guid.NewGuid().ToString("N");
            ZohoFunctions.AddLicenseKey("fay@lab.example", second, true).Wait();
            Assert.Contains(second + "\tfay@lab.example\t\t\n", Listing());
        }

        [Fact]
        public async Task FailuresReachTheCaller()
        {
            ZohoFunctions.CrmAddress = Crm;
            await Assert.ThrowsAsync<WebException>(() => ZohoFunctions.SetActivationDate("NOT-IN-CRM", DateTime.Now, DateTime.Now, false));

            ZohoFunctions.CrmAddress = "http://127.0.0.1:" + TestSetup.FreePort() + "/crm/";
            await Assert.ThrowsAsync<WebException>(() => ZohoFunctions.AddLicenseKey("eve@lab.example", "K", false));
            await Assert.ThrowsAsync<WebException>(() => ZohoFunctions.AddLicenseKey("eve@lab.example", "K", true));
            ZohoFunctions.CrmAddress = Crm;
        }
    }
}
