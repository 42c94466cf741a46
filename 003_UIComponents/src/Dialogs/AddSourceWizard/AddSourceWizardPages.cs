namespace UIComponents.Dialogs.AddSourceWizard
{
    // The pages of the AddSourceWizard; None ends the wizard (Finish instead of Next).
    public enum PageId
    {
        /// <summary>
        /// Listed first, so it is the default of an unset PageConfig.NextId.
        /// </summary>
        None,
        SelectType,
        LocalSourceSetPath,
        NavVisSetUrl,
        NavVisLogin,
        NavVisLoginSuccess,
        NavVisPublicSuccess,
        PSPLogin,
        PSPOrgSelection,
        PSPLoginSuccess
    }

    // What went wrong on the current page of the AddSourceWizard.
    public enum ErrorState
    {
        /// <summary>
        /// Default value, so a new wizard starts without an error.
        /// </summary>
        NoError,
        NavVisUrlMalformed,
        NavVisUrlNotReachable,
        NavVisUrlInvalid,
        NavVisUrlIncompatible,
        NavVisNotPublic,
        PSPLoginFailed
    }
}
