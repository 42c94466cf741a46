/*
 * Wraps a point cloud input as an observable assignment record: the constructor copies the input's
 * name, cleans it unless the type id is "Local", and starts an empty list of path assignments.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace UIComponents.AssignPointClouds
{
    public partial class PointCloudAssignment : ObservableObject
    {
        public enum AvailabilityState { NotAvailable, Available }

        [ObservableProperty]
        private string _name;

        [ObservableProperty]
        private PathAssignment _selectedAssignment;

        [ObservableProperty]
        private AvailabilityState _availability;

        [ObservableProperty]
        private bool _isRemoved;

        [ObservableProperty]
        private bool _isChanged;

        public string TypeId { get; }

        public PointCloudInput Input { get; }
        public ObservableCollection<PathAssignment> PathAssignments { get; }

        public PointCloudAssignment(PointCloudInput input, string typeId = null)
        {
            Input = input;

            Name = input.Name;

            PathAssignments = new ObservableCollection<PathAssignment>();

            TypeId = typeId;

            // Any other type id, null included, strips a trailing parenthesised suffix; a null or
            // blank name becomes empty.
            if (typeId != "Local")
                Name = NormalizeName(Name);
        }

        private static string NormalizeName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return string.Empty;

            var trimmed = name.Trim();
            // Example: " Scan (2) " trims to "Scan (2)", the last '(' sits at index 5, giving
            // "Scan"; a leading '(' keeps the name whole.
            var idx = trimmed.LastIndexOf('(');
            if (idx > 0)
                return trimmed.Substring(0, idx).Trim();
            return trimmed;
        }
    }
}
