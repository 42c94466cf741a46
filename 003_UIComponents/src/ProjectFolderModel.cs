/*
 * Represents a project folder holding point clouds and subfolders, with a name and an order for
 * search-term sorting. Items and Children can only be replaced through protected setters, each
 * raising PropertyChanged, which MainWindowVMSortController uses to follow a swapped collection.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace UIComponents
{
    public partial class ProjectFolderModel : INotifyPropertyChanged, ISortableByName
    {
        private string _name;
        public string InternalId;
        public string StructureId;
        public bool IsComplete;
        private string _pic;
        private int _order;
        private ObservableCollection<PointCloudModel> _items;
        private ObservableCollection<ProjectFolderModel> _children;

        public string Name { get => _name; set { _name = value; NotifyPropertyChanged(nameof(Name)); } }

        public ObservableCollection<PointCloudModel> Items { get => _items; protected set { _items = value; NotifyPropertyChanged(nameof(Items)); } }
        public ObservableCollection<ProjectFolderModel> Children { get => _children; protected set { _children = value; NotifyPropertyChanged(nameof(Children)); } }
        public string Pic { get => _pic; set { _pic = value; NotifyPropertyChanged(nameof(Pic)); } }
        public int Order { get => _order; set { _order = value; NotifyPropertyChanged(nameof(Order)); } }

        /// <summary>
        /// Both collections exist from construction, so a new folder never has null Items or
        /// Children. Each collection gets its own lock object registered with WPF collection
        /// synchronization, for cross-thread access by bindings.
        /// </summary>
        public ProjectFolderModel()
        {
            _name = "";
            IsComplete = false;
            _items = new ObservableCollection<PointCloudModel>();
            _children = new ObservableCollection<ProjectFolderModel>();
            BindingOperations.EnableCollectionSynchronization(Items, new object());
            BindingOperations.EnableCollectionSynchronization(Children, new object());
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
