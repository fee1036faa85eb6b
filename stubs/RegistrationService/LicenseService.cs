// Stand-in for the licence server's web-service proxy RegistrationService.LicenseService (the licence-key
// service). The licence server is not part of this project: this stand-in refuses every request, each
// method answers null, so no key is issued.
using System;

namespace RegistrationService
{
    public class LicenseService
    {
        /// <summary>Refused: no key (null).</summary>
        public string addLicenseKey(string email, string softwareID, string productName)
        {
            return null;
        }

        /// <summary>Refused: no key (null).</summary>
        public string addTimeLimitedLicenseKey(string email, string softwareID, string productName, int durationInDays)
        {
            return null;
        }

        /// <summary>Refused: no key (null).</summary>
        public string addTimeLimitedLicenseKey(string email, string softwareID, string productName, int durationInDays, DateTime updateEndDate)
        {
            return null;
        }

        /// <summary>Refused: no key (null).</summary>
        public string addTimeLimitedLicenseKey(string email, string softwareID, string productName, DateTime terminalDate)
        {
            return null;
        }

        /// <summary>Refused: nothing is stored (null).</summary>
        public string addDBEntry(string entry)
        {
            return null;
        }
    }
}
