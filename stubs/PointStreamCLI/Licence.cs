// Stand-in for the native point-cloud engine (CLI): the Quabevel for Revit licence check.
// The licence server cannot be had, so this check always refuses: there is no licence on this machine, activation and the
// update query need the server and fail to reach it. No key, setting, date or environment variable changes that, and no
// call throws (its callers run it on UI and pool threads without a try).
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
        /// <summary>The version of this build (major.minor.build).</summary>
        public string CurrentVersion
        {
            get { return typeof(QuabevelForRevitLicenseCheck).Assembly.GetName().Version.ToString(3); }
        }

        /// <summary>Whether the licence is a trial; there is no licence, so no trial either.</summary>
        public bool Trial
        {
            get { return false; }
        }

        public LicenseCheckResult check()
        {
            return LicenseCheckResult.NO_LIC_ASSIGNED;
        }

        /// <summary>Asks the licence server for the latest release; it cannot be reached, so info is left as it is.</summary>
        public LicenseCheckResult latestVersion(ref ProductInfo info, string channel, string platform)
        {
            return LicenseCheckResult.CONNECTION_ERROR;
        }

        public LicenseCheckResult licenseState(out int remainingDays, out bool expired, out bool localFloatingActive, out bool offlineActive,
                                               out bool inGracePeriod, out bool remoteFloatingActive, out string label)
        {
            remainingDays = 0;
            expired = false;
            localFloatingActive = false;
            offlineActive = false;
            inGracePeriod = false;
            remoteFloatingActive = false;
            label = "";
            return LicenseCheckResult.NO_LIC_ASSIGNED;
        }

        public LicenseCheckResult isOfflineActivated(ref bool offline)
        {
            offline = false;
            return LicenseCheckResult.NO_LIC_ASSIGNED;
        }

        /// <summary>The e-mail the licence is activated for; there is none.</summary>
        public LicenseCheckResult id(out string email, out string password)
        {
            email = "";
            password = "";
            return LicenseCheckResult.NO_LIC_ASSIGNED;
        }

        /// <summary>Activation needs the licence server, which cannot be reached.</summary>
        public LicenseCheckResult activateLicense(string email, string password)
        {
            return LicenseCheckResult.CONNECTION_ERROR;
        }

        public LicenseCheckResult deactivateLicense()
        {
            return LicenseCheckResult.NO_LIC_ASSIGNED;
        }
    }
}
