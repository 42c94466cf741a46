using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ModernWpf;
using ModernWpf.Controls.Primitives;


namespace UIComponents.Dialogs
{
    /// <summary>
    /// Popup to manage LOD definitions (source point clouds).
    /// </summary>
    public partial class ClipManager : PopupEx, INotifyPropertyChanged
    {
        public ClipManagerViewModel Model { get; private set; }

        static string _globalSortProperty = "Index";
        public string CurrentSortProperty
        {
            get => _globalSortProperty;
            private set
            {
                if (_globalSortProperty == value) return;
                _globalSortProperty = value;
                OnPropertyChanged(nameof(CurrentSortProperty));
            }
        }

        static ListSortDirection _globalSortDirection = ListSortDirection.Ascending;
        public ListSortDirection CurrentSortDirection
        {
            get => _globalSortDirection;
            private set
            {
                if (_globalSortDirection == value) return;
                _globalSortDirection = value;
                OnPropertyChanged(nameof(CurrentSortDirection));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ClipManager()
        {
            Model = new ClipManagerViewModel();
            DataContext = Model;
            InitializeComponent();

            // Avoid WPF throwing an opaque ArgumentOutOfRangeException when removing the last item selected in a ListView.
            Model.Items.CollectionChanged += OnItemsCollectionChanged;
            Opened += ClipManager_Opened;
        }

        void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Remove)
                return;

            // Defer focus to let the ListView adjust SelectedItem first (UI thread, Input priority).
            Dispatcher.BeginInvoke(new Action(FocusClipListViewIfOpen), System.Windows.Threading.DispatcherPriority.Input);
        }

        void FocusClipListViewIfOpen()
        {
            if (IsOpen)
                ClipListView.Focus();
        }

        // Restore last sort order when the popup reopens (ListView recreated -> Sorting binding applies its own state).
        void ClipManager_Opened(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(ApplyCurrentSorting), System.Windows.Threading.DispatcherPriority.Input);
        }

        // Public API to focus and select an item, then focus its name TextBox for immediate editing.
        public void FocusItem(ClipManagerItemViewModel item)
        {
            if (item == null) return;

            // Defer until layout has settled.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ClipListView.SelectedItem = item;
                ClipListView.ScrollIntoView(item);
                ClipListView.UpdateLayout();

                // Try to find the item container and focus its name TextBox.
                ModernWpf.Controls.ListViewItem container = ClipListView.ItemContainerGenerator.ContainerFromItem(item) as ModernWpf.Controls.ListViewItem;
                if (container == null)
                {
                    // If still not realized, defer focus until loaded.
                    Dispatcher.BeginInvoke(new Action(() => TryFocusNameTextBox(item)), System.Windows.Threading.DispatcherPriority.Input);
                    return;
                }

                TryFocusNameTextBox(item);
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        void TryFocusNameTextBox(ClipManagerItemViewModel item)
        {
            if (item == null) return;
            
            FrameworkElement container = ClipListView.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (container == null) return;

            var txt = ModernWpf.VisualTree.FindDescendant<TextBox>(container);
            if (txt != null && txt.IsEnabled)
            {
                txt.IsReadOnly = false;
                txt.Focus();
                Keyboard.Focus(txt);
                txt.SelectAll();
            }
        }

        #region Name TextBox: Click to select item, enable on single click, F2 handler

        void NameTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!ClipListView.IsEnabled)
                return;

            if (sender is TextBox tb && tb.IsReadOnly)
            {
                // Select item without handling (allow ListView and row click to work)
                if (tb.DataContext is ClipManagerItemViewModel itm)
                {
                    ClipListView.SelectedItem = itm;
                }
            }
        }

        void NameTextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox tb && tb.IsEnabled)
            {
                tb.IsReadOnly = false;
                tb.Focus();
                tb.SelectAll();
                e.Handled = true;
            }
        }

        void NameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox tb)
            {
                if (e.Key == Key.Return || e.Key == Key.Escape)
                {
                    // commit
                    tb.IsReadOnly = true;
                    ClipListView.Focus();
                    e.Handled = true;
                }
            }
        }

        void NameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                // commit edits (ensure leaving edit mode)
                tb.IsReadOnly = true;
            }
        }
        #endregion

        #region ListView keyboard handling: F2

        void ClipListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                var item = ClipListView.SelectedItem as ClipManagerItemViewModel;
                if (item != null)
                {
                    TryFocusNameTextBox(item);
                    e.Handled = true;
                }
            }
        }

        void ClipListItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Select the list item when mouse enters to allow hover-based selection semantics.
            if (!ClipListView.IsEnabled)
                return;

            var li = sender as ModernWpf.Controls.ListViewItem;
            ClipListView.SelectedItem = li?.DataContext as ClipManagerItemViewModel;
        }
        #endregion

        #region Column sorting handler
        void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the SortProperty for this column
            var header = sender as GridViewColumnHeader;
            string tag = header?.Tag as string;
            if (string.IsNullOrEmpty(tag)) return;

            // get current default view
            var view = CollectionViewSource.GetDefaultView(ClipListView.ItemsSource);
            if (view == null) return;

            // Toggle direction if same property, otherwise ascending
            if (CurrentSortProperty == tag)
                CurrentSortDirection = (CurrentSortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            else
            {
                CurrentSortProperty = tag;
                CurrentSortDirection = ListSortDirection.Ascending;
            }

            ApplyCurrentSorting();
        }

        void ApplyCurrentSorting()
        {
            if (string.IsNullOrEmpty(CurrentSortProperty)) return;

            // Get the flattened collection view that the ListView uses.
            var view = CollectionViewSource.GetDefaultView(ClipListView.ItemsSource);
            if (view == null) return;

            // Keep "all points" entries (actual LOD0 points) pinned at top.
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription("IsAllPoints", ListSortDirection.Descending));
            view.SortDescriptions.Add(new SortDescription(CurrentSortProperty, CurrentSortDirection));

            view.Refresh();
        }
        #endregion

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
