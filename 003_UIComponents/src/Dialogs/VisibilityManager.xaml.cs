/*
 * Shows a popup listing view-model items and forwards user actions on it to a
 * VisibilityManagerViewModel, which is also the DataContext. Hovering over a row selects it, and
 * each selection change is passed to Model.UpdateSelection. Clicking a checkbox calls
 * Model.UpdateAllItemsVisible. Clicking a column header sorts the list's default collection view
 * by the property named in the header's Tag. The current sort property and direction are raised
 * through PropertyChanged so bindings can follow them.
 */
using ModernWpf.Controls;
using ModernWpf.Controls.Primitives;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace UIComponents.Dialogs
{
    public partial class VisibilityManager : PopupEx, INotifyPropertyChanged
    {
        private string _currentSortProperty;
        private ListSortDirection _currentSortDirection;
        private Flyout _colorChooserFlyout;

        public VisibilityManagerViewModel Model { get; private set; }

        // Currently applied sort property/direction for the ListView
        public string CurrentSortProperty
        {
            get => _currentSortProperty;
            private set
            {
                // Returning early on an equal value keeps repeated header clicks from raising
                // redundant change notifications.
                if (_currentSortProperty == value) return;
                _currentSortProperty = value;
                OnPropertyChanged(nameof(CurrentSortProperty));
            }
        }

        public ListSortDirection CurrentSortDirection
        {
            get => _currentSortDirection;
            private set
            {
                if (_currentSortDirection == value) return;
                _currentSortDirection = value;
                OnPropertyChanged(nameof(CurrentSortDirection));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public VisibilityManager()
        {
            // Default sort direction: Ascending
            _currentSortDirection = ListSortDirection.Ascending;

            // The model is assigned as DataContext before InitializeComponent, so the XAML
            // bindings already find it when they are first created.
            Model = new VisibilityManagerViewModel();
            this.DataContext = Model;
            InitializeComponent();

            // This must follow InitializeComponent, because the flyout resource is defined by the
            // loaded XAML.
            _colorChooserFlyout = (Flyout)this.FindResource("ColorChooserFlyout");
        }

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement element)) return;

            if (_colorChooserFlyout.Content is FrameworkElement fe)
            {
                // The clicked button's Tag becomes the flyout content's DataContext, so one shared
                // chooser edits whichever item the button carries.
                fe.DataContext = element.Tag;
            }

            _colorChooserFlyout.ShowAt(element);
        }

        private void VisibilityListItem_MouseEnter(object sender, MouseEventArgs e)
        {
            var item = sender as System.Windows.Controls.ListViewItem;
            // If the sender is not a ListViewItem, or its DataContext is not an item view model,
            // this sets SelectedItem to null and clears the selection.
            VisibilityListView.SelectedItem = item?.DataContext as VisibilityManagerItemViewModel;
        }

        private void VisibilityListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Model.UpdateSelection(VisibilityListView.SelectedItem as VisibilityManagerItemViewModel);
        }

        private void VisibilityCheckBox_Click(object sender, RoutedEventArgs e)
        {
            Model.UpdateAllItemsVisible();
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is GridViewColumnHeader header)) return;

            // The header Tag holds the property path to sort by, so headers without a non-empty
            // string Tag do not sort.
            if (!(header.Tag is string propName) || string.IsNullOrEmpty(propName)) return;

            var view = CollectionViewSource.GetDefaultView(VisibilityListView.ItemsSource);
            if (view == null) return;

            // Toggle sort direction when clicking the same column; otherwise start ascending
            if (CurrentSortProperty == propName)
            {
                // For example, clicking a "Name" header twice sorts Ascending and then Descending,
                // and clicking a different header resets the sort to Ascending.
                CurrentSortDirection = CurrentSortDirection == ListSortDirection.Ascending
                    ? ListSortDirection.Descending
                    : ListSortDirection.Ascending;
            }
            else
            {
                CurrentSortProperty = propName;
                CurrentSortDirection = ListSortDirection.Ascending;
            }

            // Clearing first keeps a single sort key, so an earlier column never acts as a
            // secondary sort.
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(propName, CurrentSortDirection));
            view.Refresh();

            // Sync the model with the current selection after sorting
            if (VisibilityListView.SelectedItem is VisibilityManagerItemViewModel selected)
            {
                Model.UpdateSelection(selected);
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The setters pass nameof explicitly, so the CallerMemberName default only applies to
            // calls that omit the name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
