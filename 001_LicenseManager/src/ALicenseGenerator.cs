/*
 * Builds a licence key through the remote licence service, then returns the record for that key
 * from the local cache. The base class fixes the sequence: generate calls the subclass's
 * doGenerate, which looks up the product name for the software ID and asks the service for a key.
 * The returned key string is then resolved to a LicenseInfo. The three subclasses differ only in
 * which service call they make and with which duration or date, held in fields set once in their
 * constructors.
 */
using RegistrationDataLayer;
using System;

namespace LicenseManager
{
    public abstract class ALicenseGenerator
    {
        protected RegistrationService.LicenseService client;
        public ALicenseGenerator(RegistrationService.LicenseService client)
        {
            this.client = client;
        }
        /// <summary>
        /// Returns null when doGenerate returns null. Otherwise the lookup can still return null if
        /// neither the cache nor the database query finds the new key.
        /// </summary>
        public LicenseInfo generate(string email, string softwareID)
        {
            string licStr = doGenerate(email, softwareID);
            if (licStr != null)
            {
                return RegDbDAO_LocalCacheWrapper.Instance.getLicenseInfo(licStr, softwareID);
            }
            return null;
        }

        protected abstract string doGenerate(string email, string softwareID);
    }

    public class PerpetualLicense : ALicenseGenerator
    {
        int durationInDays;
        DateTime updateEndDate;
        public PerpetualLicense(RegistrationService.LicenseService client, int durationInDays, DateTime updateEndDate) : base(client)
        {
            this.durationInDays = durationInDays;
            this.updateEndDate = updateEndDate;
        }
        protected override string doGenerate(string email, string softwareID)
        {
            // getProduct returns null for an unknown software ID, so reading ProductName throws
            // before the service is contacted.
            string productName = RegDbDAO_LocalCacheWrapper.Instance.getProduct(softwareID).ProductName;
            return client.addTimeLimitedLicenseKey(email, softwareID, productName, durationInDays, updateEndDate);
        }
    }

    public class AnnualLicenseByDays : ALicenseGenerator
    {
        int durationInDays;
        public AnnualLicenseByDays(RegistrationService.LicenseService client, int durationInDays) : base(client)
        {
            this.durationInDays = durationInDays;
        }
        protected override string doGenerate(string email, string softwareID)
        {
            string licStr;
            string productName = RegDbDAO_LocalCacheWrapper.Instance.getProduct(softwareID).ProductName;
            // A negative day count selects the service overload without a duration. Zero or more
            // days requests a time-limited key of that length.
            if (durationInDays < 0)
            {
                licStr = client.addLicenseKey(email, softwareID, productName);
            }
            else
            {
                licStr = client.addTimeLimitedLicenseKey(email, softwareID, productName, durationInDays);
            }
            return licStr;
        }
    }

    public class AnnualLicenseByDate : ALicenseGenerator
    {
        DateTime terminalDate;
        public AnnualLicenseByDate(RegistrationService.LicenseService client, DateTime terminalDate) : base(client)
        {
            this.terminalDate = terminalDate;
        }
        protected override string doGenerate(string email, string softwareID)
        {
            string productName = RegDbDAO_LocalCacheWrapper.Instance.getProduct(softwareID).ProductName;
            return client.addTimeLimitedLicenseKey(email, softwareID, productName, terminalDate);
            
        }
    }

}
