// Stand-in for the licence server's registration web service (the WCF contract IBGSRegistrationService that
// License.dll's TELVOTRORegistrationServiceClient calls), and host of the CRM stand-in (CrmStandIn). The licence
// server is not part of this project: every operation refuses with a fault, so nothing is registered, no checksum
// is issued and no update is offered.
// Command line: RegistrationServer.exe [regServiceUrl] [crmPrefix] [crmStoreFile]; the defaults are the first of the
// settings RegServiceAddresses, ZohoCrmAddress (App.config) and crm-store.tsv in the current directory.
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;
using License.TELVOTRORegistrationService;

namespace RegistrationServer
{
    /// <summary>
    /// Refuses every call with a fault.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class RefusingRegistrationService : IBGSRegistrationService
    {
        static FaultException refuse()
        {
            return new FaultException("Refused: this stand-in for the licence server registers nothing and offers no updates.");
        }

        public string register(string licenseKey, string softwareID, string id) { throw refuse(); }
        public Task<string> registerAsync(string licenseKey, string softwareID, string id) { throw refuse(); }
        public string registerNew(string licenseKey, string productID, string id, string productVersion, bool isTrial) { throw refuse(); }
        public Task<string> registerNewAsync(string licenseKey, string productID, string id, string productVersion, bool isTrial) { throw refuse(); }
        public string registerNew201811(string licenseKey, string productID, string id, string productVersion) { throw refuse(); }
        public Task<string> registerNew201811Async(string licenseKey, string productID, string id, string productVersion) { throw refuse(); }
        public void setExpirationDate(string licenseKey, string softwareID, string expirationDate) { throw refuse(); }
        public Task setExpirationDateAsync(string licenseKey, string softwareID, string expirationDate) { throw refuse(); }
        public string updateAvailable(string licenseKey, string softwareID, string version) { throw refuse(); }
        public Task<string> updateAvailableAsync(string licenseKey, string softwareID, string version) { throw refuse(); }
        public string updateNoPinging(string licenseKey, string softwareID, string version) { throw refuse(); }
        public Task<string> updateNoPingingAsync(string licenseKey, string softwareID, string version) { throw refuse(); }
        public string getUpdateMessage(string softwareID) { throw refuse(); }
        public Task<string> getUpdateMessageAsync(string softwareID) { throw refuse(); }
        public string updateAvailableNew(string licenseKey, string softwareID, string version, bool onlyOfficalVersions, bool ignoreDateRestriction, bool suppressPing) { throw refuse(); }
        public Task<string> updateAvailableNewAsync(string licenseKey, string softwareID, string version, bool onlyOfficalVersions, bool ignoreDateRestriction, bool suppressPing) { throw refuse(); }
        public string getUpdateMessageNew(string licenseKey, string softwareID, bool onlyOfficialVersions, bool ignoreDateRestriction) { throw refuse(); }
        public Task<string> getUpdateMessageNewAsync(string licenseKey, string softwareID, bool onlyOfficialVersions, bool ignoreDateRestriction) { throw refuse(); }
    }

    class Program
    {
        static void Main(string[] args)
        {
            var serviceUrl = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["RegServiceAddresses"].Split(';')[0];
            var crmPrefix = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["ZohoCrmAddress"];
            var crmStoreFile = args.Length > 2 ? args[2] : "crm-store.tsv";

            var host = new ServiceHost(new RefusingRegistrationService(), new Uri(serviceUrl));
            host.AddServiceEndpoint(typeof(IBGSRegistrationService), new BasicHttpBinding(), "");
            // Mono passes a fault's reason to the client only with exception details switched on.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();

            CrmStandIn.Start(crmPrefix, crmStoreFile);

            Console.WriteLine("Registration service stand-in (refuses) at " + serviceUrl + ", CRM stand-in at " + crmPrefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
