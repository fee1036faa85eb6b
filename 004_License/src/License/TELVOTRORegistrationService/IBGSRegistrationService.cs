namespace License.TELVOTRORegistrationService {
    /// <summary>
    /// The registration web service's contract, with the operations TELVOTRORegistrationServiceClient calls.
    /// Each Async method is the task form of the operation of the same name.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute()]
    public interface IBGSRegistrationService {
        
        [System.ServiceModel.OperationContractAttribute()]
        string register(string licenseKey, string softwareID, string id);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Threading.Tasks.Task<string> registerAsync(string licenseKey, string softwareID, string id);
        
        [System.ServiceModel.OperationContractAttribute()]
        string registerNew(string licenseKey, string productID, string id, string productVersion, bool isTrial);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Threading.Tasks.Task<string> registerNewAsync(string licenseKey, string productID, string id, string productVersion, bool isTrial);
        
        /// <summary>
        /// Answers "serverChecksum" or "serverChecksum|activationTimeStamp".
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        string registerNew201811(string licenseKey, string productID, string id, string productVersion);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Threading.Tasks.Task<string> registerNew201811Async(string licenseKey, string productID, string id, string productVersion);
        
        [System.ServiceModel.OperationContractAttribute()]
        void setExpirationDate(string licenseKey, string softwareID, string expirationDate);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Threading.Tasks.Task setExpirationDateAsync(string licenseKey, string softwareID, string expirationDate);
        
        [System.ServiceModel.OperationContractAttribute()]
        string updateAvailable(string licenseKey, string softwareID, string version);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Threading.Tasks.Task<string> updateAvailableAsync(string licenseKey, string softwareID, string version);
        
        [System.ServiceModel.OperationContractAttribute()]
        string updateNoPinging(string licenseKey, string softwareID, string version);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Threading.Tasks.Task<string> updateNoPingingAsync(string licenseKey, string softwareID, string version);
        
        [System.ServiceModel.OperationContractAttribute()]
        string getUpdateMessage(string softwareID);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Threading.Tasks.Task<string> getUpdateMessageAsync(string softwareID);
        
        /// <summary>
        /// Answers the newer version that is available, or an empty string when there is none.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute()]
        string updateAvailableNew(string licenseKey, string softwareID, string version, bool onlyOfficalVersions, bool ignoreDateRestriction, bool suppressPing);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Threading.Tasks.Task<string> updateAvailableNewAsync(string licenseKey, string softwareID, string version, bool onlyOfficalVersions, bool ignoreDateRestriction, bool suppressPing);
        
        [System.ServiceModel.OperationContractAttribute()]
        string getUpdateMessageNew(string licenseKey, string softwareID, bool onlyOfficialVersions, bool ignoreDateRestriction);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Threading.Tasks.Task<string> getUpdateMessageNewAsync(string licenseKey, string softwareID, bool onlyOfficialVersions, bool ignoreDateRestriction);
    }
}
