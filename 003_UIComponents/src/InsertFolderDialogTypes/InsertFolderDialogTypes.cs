/*
 * Tree nodes for an insert-folder dialog. ElementInsertModel holds a selection flag and a
 * point-clouds-only flag, each raising PropertyChanged. FolderInsertModel adds a folder and a
 * collection of child nodes, and PointCloudInsertModel wraps a single model, so a folder tree can
 * mix both node kinds.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace UIComponents.InsertFolderDialogTypes {
    public class ElementInsertModel : INotifyPropertyChanged {
        #region Properties

        /// <summary>
        /// Nullable, so null is a third selection value besides true and false; starts false.
        /// </summary>
        private bool? _isSelected = false;
        public bool? IsSelected {
            get => _isSelected;
            set {
                // Raises PropertyChanged only when the value really changes, whereas
                // HasPointCloudsOnly notifies on every set, even with the same value.
                if (value != _isSelected) {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        private bool _hasPointCloudsOnly = true;
        public bool HasPointCloudsOnly {
            get => _hasPointCloudsOnly;
            set {
                _hasPointCloudsOnly = value;
                OnPropertyChanged(nameof(HasPointCloudsOnly));
            }
        }

        #endregion

        #region Methods

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    public class FolderInsertModel : ElementInsertModel {
        #region Properties

        public ProjectFolderModel Folder { get; set; }
        /// <summary>
        /// Starts as an empty collection so children can be added without a null check.
        /// </summary>
        public ObservableCollection<ElementInsertModel> Children { get; set; } = new ObservableCollection<ElementInsertModel>();

        #endregion
    }

    public class PointCloudInsertModel : ElementInsertModel {
        #region Properties

        public PointCloudModel Model { get; set; }

        #endregion
    }
}
