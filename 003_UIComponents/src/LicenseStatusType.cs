namespace UIComponents
{
    // The license state the FirstLicenseWindow shows (from the CLI license check).
    public enum LicenseStatusType
    {
        NO_LICENSE,
        ACTIVATION_FULL,
        TRIAL_EXPIRED,
        SUBSCRIPTION_EXPIRED,
        TRIAL,
        FEATURE_FULL,
        PASSWORD_CHANGE,
        ACTIVATION_FAILED
    }
}
