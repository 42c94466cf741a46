using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace UIComponents.Dialogs
{
    // One point cloud in the VisibilityManager: its name, whether it is shown, its colour ("#RRGGBB") and whether
    // it is the one the pointer is on (the host highlights it).
    public partial class VisibilityManagerItemViewModel : ObservableObject
    {
        [ObservableProperty] private string _name;
        /// <summary>
        /// Items start visible, matching the initial AllItemsVisible of true.
        /// </summary>
        [ObservableProperty] private bool _isVisible = true;
        [ObservableProperty] private string _color;
        [ObservableProperty] private bool _isSelected;

        // Called by the swatches of the colour chooser flyout.
        [RelayCommand]
        private void SetColor(string color)
        {
            Color = color;
        }
    }

    // ViewModel of the VisibilityManager popup: the point clouds of the host, the highlighted one, and whether all,
    // none (false) or some (null) of them are visible.
    public partial class VisibilityManagerViewModel : ObservableObject
    {
        public ObservableCollection<VisibilityManagerItemViewModel> Items { get; } = new ObservableCollection<VisibilityManagerItemViewModel>();

        [ObservableProperty] private VisibilityManagerItemViewModel _selectedItem;
        [ObservableProperty] private bool? _allItemsVisible = true;

        /// <summary>
        /// Afterwards at most one item has IsSelected set. SelectedItem is assigned even when
        /// selected is null or not in Items, in which case no item is flagged.
        /// </summary>
        public void UpdateSelection(VisibilityManagerItemViewModel selected)
        {
            foreach (var item in Items)
                item.IsSelected = ReferenceEquals(item, selected);
            SelectedItem = selected;
        }

        /// <summary>
        /// An empty Items gives true, since All holds for no elements. Example: 3 items with 2
        /// visible gives null.
        /// </summary>
        public void UpdateAllItemsVisible()
        {
            if (Items.All(i => i.IsVisible))
                AllItemsVisible = true;
            else if (Items.Any(i => i.IsVisible))
                AllItemsVisible = null;
            else
                AllItemsVisible = false;
        }
    }
}
