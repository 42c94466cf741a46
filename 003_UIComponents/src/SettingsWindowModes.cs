namespace UIComponents
{
    // What the license page of the SettingsWindow shows: still checking, the active license, the activation form,
    // or the password change.
    public enum ModeLicenseTabType
    {
        /// <summary>
        /// UNKNOWN comes first, so it is the value of any unset field of this type.
        /// </summary>
        UNKNOWN,
        HASLIC,
        NOLIC,
        PASSWORDCHANGE
    }

    // What the update page of the SettingsWindow shows: still checking, a newer version to download, or none.
    public enum ModeUpdateTabType
    {
        UNKNOWN,
        UPDATEPOSSIBLE,
        NOUPDATE
    }
}
