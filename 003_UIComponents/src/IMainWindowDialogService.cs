/*
 * Declares the window-side dialogs a view model can call. The Ask*, Request* and
 * RequestLicenseCheck members hand back a value the caller acts on, while the Raise* members and
 * RequestClose return nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UIComponents.ProjectSources;

namespace UIComponents
{
    /// <summary>The dialogs and messages MainWindowViewModel asks its window for.</summary>
    public interface IMainWindowDialogService
    {
        /// <summary>
        /// Names the settings page to open. NewPointCloudWindow asks for Converter so that the user
        /// can change the processing path.
        /// </summary>
        enum SettingsPage { General, Sources, Converter }

        ProjectSource AskSourceSetup(bool firstTime);
        Task<List<PointCloudModel>> AskFolderSelection(ProjectFolderModel folder, ProjectSource source);
        bool RequestLicenseCheck();
        void RaiseInvalidPointCloudsInfo(List<PointCloudModel> invalidPCs);
        void RequestClose(bool result);
        Dialogs.NewPointCloudModel RequestNewPointCloud(ProjectSource source);
        void RaiseAddPointCloudUnsuccessful();
        void RaiseDeleteFailedInfo(PointCloudModel pc, string error);
        bool AskLogin(ProjectSource source);
        void RaiseDeleteConversionInfo(PointCloudModel pc);
    }
}
