// Stand-in for the native point-cloud engine (CLI): the Quabevel for Revit licence check.
using System;

namespace CLI
{
    /// <summary>Outcome of a licence call; OK is the only success.</summary>
    public enum LicenseCheckResult
    {
        NOT_CHECKED = 0,
        OK,
        USER_UNKNOWN,
        INVALID_PASSWORD,
        CONNECTION_ERROR,
        TIMEOUT,
        NO_LIC_ASSIGNED,
    }

    /// <summary>A released version of the product.</summary>
    public class ProductInfo
    {
        public string Version { get; set; }
    }

    /// <summary>Checks, activates and deactivates this machine's Quabevel for Revit licence.</summary>
    public class QuabevelForRevitLicenseCheck
    {
        public string CurrentVersion
        {
            get { throw new NotImplementedException(); }
        }

        public bool Trial
        {
            get { throw new NotImplementedException(); }
        }

        public LicenseCheckResult check()
        {
            throw new NotImplementedException();
        }

        public LicenseCheckResult latestVersion(ref ProductInfo info, string channel, string platform)
        {
            throw new NotImplementedException();
        }

        public LicenseCheckResult licenseState(out int remainingDays, out bool expired, out bool localFloatingActive, out bool offlineActive,
                                               out bool inGracePeriod, out bool remoteFloatingActive, out string label)
        {
            throw new NotImplementedException();
        }

        public LicenseCheckResult isOfflineActivated(ref bool offline)
        {
            throw new NotImplementedException();
        }

        public LicenseCheckResult id(out string email, out string password)
        {
            throw new NotImplementedException();
        }

        public LicenseCheckResult activateLicense(string email, string password)
        {
            throw new NotImplementedException();
        }

        public LicenseCheckResult deactivateLicense()
        {
            throw new NotImplementedException();
        }
    }
}
