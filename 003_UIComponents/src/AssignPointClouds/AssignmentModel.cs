/*
 * View-model objects built on the MVVM toolkit's ObservableObject. SourceMatch pairs an assignment
 * with a found model and its match quality, and exposes a selection flag. SourceModel exposes a
 * source's identifier and state as observable properties, alongside its type id and the source
 * object itself.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace UIComponents.AssignPointClouds {
    public partial class SourceMatch : ObservableObject {
        #region Properties
        public PointCloudAssignment Assignment { get; }
        public PointCloudModel Model { get; }
        public ProjectSources.ProjectSource.ModelMatchQuality Quality { get; }
        public string Name { get; }
        public string FoundPath { get; }

        [ObservableProperty]
        private bool _isSelected;
        #endregion

        public SourceMatch(PointCloudAssignment assignment, PointCloudModel model, ProjectSources.ProjectSource.ModelMatchQuality quality) {
            Assignment = assignment;
            Model = model;
            Quality = quality;
            Name = assignment?.Name ?? string.Empty;
            // Uses the model's location as the shown path when it is not blank; otherwise it falls
            // back to the model name, and a null model gives null.
            FoundPath = !string.IsNullOrWhiteSpace(model?.Location) ? model.Location : model?.Name;
            // New matches start selected, and setting the generated property raises change
            // notification.
            IsSelected = true;
        }
    }

    public partial class SourceModel : ObservableObject {
        [ObservableProperty]
        private string _identifier;
        [ObservableProperty]
        private ProjectSources.ProjectSource.SourceState _state;
        public string TypeId { get; set; }
        public ProjectSources.ProjectSource Source { get; set; }
        public SourceModel() { }
    }
}
