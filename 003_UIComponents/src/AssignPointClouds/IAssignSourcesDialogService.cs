/*
 * Declares the states a stored point cloud location can be in and the questions
 * AssignSourcesViewModel puts to the user through its dialog. The view model depends only on this
 * interface, so any implementation can answer, each method returning the user's choice or
 * confirmation.
 */
using System.Collections.Generic;
using UIComponents.ProjectSources;

namespace UIComponents.AssignPointClouds
{
    /// <summary>State of one stored location of a point cloud.</summary>
    public enum AssignmentState { Uninitialized, Available, NotFound, LoginNeeded, Error }

    /// <summary>The questions AssignSourcesViewModel asks its dialog.</summary>
    public interface IAssignSourcesDialogService
    {
        bool AskLogin(ProjectSource source, string modelId);
        ProjectSource AskSourceSetup(string typeId, string identifier);
        bool ConfirmRemovePathFromOthers(int count);
        void ShowNoMatchesFound();
        string AskLocalFolder(string title);
        (ProjectSource, PointCloudModel) AskHttpPointCloud();
        bool ConfirmNameMismatch(string currentName, string selectedName);
        IReadOnlyList<SourceMatch> ConfirmAssignAdditional(IReadOnlyList<SourceMatch> matches, string selectedName, string selectedFoundPath);
    }
}
