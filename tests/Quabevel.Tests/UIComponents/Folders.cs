using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using UIComponents;
using UIComponents.ProjectSources;

namespace Quabevel.Tests.UIComponentsTests
{
    /// <summary>
    /// ProjectFolderModel's constructor enables WPF collection synchronization (BindingOperations, PresentationFramework),
    /// which does not run here: tests make folders without it, with the two collections the constructor would create.
    /// </summary>
    static class Folders
    {
        public static ProjectFolderModel Folder(string name, params object[] content)
        {
            // GetUninitializedObject runs no constructor and no field initializer, so every member
            // the tests read must be set here by hand.
            var folder = (ProjectFolderModel)RuntimeHelpers.GetUninitializedObject(typeof(ProjectFolderModel));
            folder.Name = name;
            // The content is split by type: clouds go to Items and folders go to Children. Any
            // other object is dropped.
            typeof(ProjectFolderModel).GetProperty(nameof(ProjectFolderModel.Items)).SetValue(folder, new ObservableCollection<PointCloudModel>(content.OfType<PointCloudModel>()));
            typeof(ProjectFolderModel).GetProperty(nameof(ProjectFolderModel.Children)).SetValue(folder, new ObservableCollection<ProjectFolderModel>(content.OfType<ProjectFolderModel>()));
            return folder;
        }

        /// <summary>Sets a source's RootFolder (its setter is for the sources themselves).</summary>
        public static T WithRoot<T>(this T source, ProjectFolderModel root) where T : ProjectSource
        {
            // The property is set on ProjectSource itself, so this also works for Moq mocks. The
            // source is returned so the call can be chained.
            typeof(ProjectSource).GetProperty(nameof(ProjectSource.RootFolder)).SetValue(source, root);
            return source;
        }
    }
}
