/*
 * Holds one path assignment's name, title, path, model id, source and state as generated
 * observable properties, so bound views hear every change.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace UIComponents.AssignPointClouds
{
    public partial class PathAssignment : ObservableObject
    {
        [ObservableProperty]
        private string _name;

        [ObservableProperty]
        private string _title;

        [ObservableProperty]
        private string _path;

        [ObservableProperty]
        private string _modelId;

        [ObservableProperty]
        private SourceModel _source;

        [ObservableProperty]
        private AssignmentState _state;
    }
}
