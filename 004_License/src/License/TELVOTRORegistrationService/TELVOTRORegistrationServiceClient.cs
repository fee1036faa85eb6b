namespace License.TELVOTRORegistrationService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TELVOTRORegistrationServiceClient : System.ServiceModel.ClientBase<IBGSRegistrationService>, IBGSRegistrationService {
        
        public TELVOTRORegistrationServiceClient() {
        }
        
        public TELVOTRORegistrationServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TELVOTRORegistrationServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TELVOTRORegistrationServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TELVOTRORegistrationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string register(string licenseKey, string softwareID, string id) {
            return base.Channel.register(licenseKey, softwareID, id);
        }
        
        public System.Threading.Tasks.Task<string> registerAsync(string licenseKey, string softwareID, string id) {
            return base.Channel.registerAsync(licenseKey, softwareID, id);
        }
        
        public string registerNew(string licenseKey, string productID, string id, string productVersion, bool isTrial){
            return base.Channel.registerNew(licenseKey, productID, id, productVersion, isTrial);
        }
        
        public System.Threading.Tasks.Task<string> registerNewAsync(string licenseKey, string productID, string id, string productVersion, bool isTrial){
            return base.Channel.registerNewAsync(licenseKey, productID, id, productVersion, isTrial);
        }

        public string registerNew201811(string licenseKey, string productID, string id, string productVersion) {
            return base.Channel.registerNew201811(licenseKey, productID, id, productVersion);
        }

        public System.Threading.Tasks.Task<string> registerNew201811Async(string licenseKey, string productID, string id, string productVersion) {
            return base.Channel.registerNew201811Async(licenseKey, productID, id, productVersion);
        }

        public void setExpirationDate(string licenseKey, string softwareID, string expirationDate) {
            base.Channel.setExpirationDate(licenseKey, softwareID, expirationDate);
        }
        
        public System.Threading.Tasks.Task setExpirationDateAsync(string licenseKey, string softwareID, string expirationDate) {
            return base.Channel.setExpirationDateAsync(licenseKey, softwareID, expirationDate);
        }
        
        public string updateAvailable(string licenseKey, string softwareID, string version) {
            return base.Channel.updateAvailable(licenseKey, softwareID, version);
        }
        
        public System.Threading.Tasks.Task<string> updateAvailableAsync(string licenseKey, string softwareID, string version) {
            return base.Channel.updateAvailableAsync(licenseKey, softwareID, version);
        }
        
        public string updateNoPinging(string licenseKey, string softwareID, string version) {
            return base.Channel.updateNoPinging(licenseKey, softwareID, version);
        }
        
        public System.Threading.Tasks.Task<string> updateNoPingingAsync(string licenseKey, string softwareID, string version) {
            return base.Channel.updateNoPingingAsync(licenseKey, softwareID, version);
        }
        
        public string getUpdateMessage(string softwareID) {
            return base.Channel.getUpdateMessage(softwareID);
        }
        
        public System.Threading.Tasks.Task<string> getUpdateMessageAsync(string softwareID) {
            return base.Channel.getUpdateMessageAsync(softwareID);
        }
        
        public string updateAvailableNew(string licenseKey, string softwareID, string version, bool onlyOfficalVersions, bool ignoreDateRestriction, bool suppressPing) {
            return base.Channel.updateAvailableNew(licenseKey, softwareID, version, onlyOfficalVersions, ignoreDateRestriction, suppressPing);
        }
        
        public System.Threading.Tasks.Task<string> updateAvailableNewAsync(string licenseKey, string softwareID, string version, bool onlyOfficalVersions, bool ignoreDateRestriction, bool suppressPing) {
            return base.Channel.updateAvailableNewAsync(licenseKey, softwareID, version, onlyOfficalVersions, ignoreDateRestriction, suppressPing);
        }
        
        public string getUpdateMessageNew(string licenseKey, string softwareID, bool onlyOfficialVersions, bool ignoreDateRestriction) {
            return base.Channel.getUpdateMessageNew(licenseKey, softwareID, onlyOfficialVersions, ignoreDateRestriction);
        }
        
        public System.Threading.Tasks.Task<string> getUpdateMessageNewAsync(string licenseKey, string softwareID, bool onlyOfficialVersions, bool ignoreDateRestriction) {
            return base.Channel.getUpdateMessageNewAsync(licenseKey, softwareID, onlyOfficialVersions, ignoreDateRestriction);
        }
    }
}
