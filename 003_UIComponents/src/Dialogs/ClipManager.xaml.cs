/*
 * Shows the clip items of a ClipManagerViewModel in a popup list and lets the user sort the list
 * and rename items in place. The sort column and direction live in static fields, so every
 * instance shares them and reopening the popup restores the last order. Each name is a TextBox
 * that stays read-only until a double-click, F2 or FocusItem unlocks it, and Enter, Escape or any
 * loss of focus locks it again. Focus changes and sorting are queued at Background dispatcher
 * priority, so they run after WPF has generated or rearranged the list's item containers.
 */
using ModernWpf;
using ModernWpf.Controls.Primitives;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using UIComponents.AssignPointClouds;

namespace UIComponents.Dialogs
{
    public partial class ClipManager : PopupEx, INotifyPropertyChanged
    {
        /// <summary>
        /// These are static, so a sort chosen in one ClipManager carries over to every later
        /// instance. The list starts sorted by "Index", ascending.
        /// </summary>
        private static string _globalSortProperty = "Index";
        private static ListSortDirection _globalSortDirection = ListSortDirection.Ascending;

        public ClipManagerViewModel Model { get; private set; }

        /// <summary>
        /// This reads and writes the shared static field. It raises PropertyChanged only when the
        /// value actually changes, so setting the same column again sends no notification.
        /// </summary>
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

        /// <summary>
        /// DataContext is set before InitializeComponent so that the XAML bindings resolve against
        /// Model on their first pass. The handlers below need Model.Items and the Opened event to
        /// exist as soon as the constructor finishes.
        /// </summary>
        public ClipManager()
        {
            Model = new ClipManagerViewModel();
            DataContext = Model;
            InitializeComponent();

            Model.Items.CollectionChanged += OnItemsCollectionChanged;
            Opened += ClipManager_Opened;
        }

        /// <summary>
        /// Only removals matter here. Focus is deferred so it lands on the list after the removed
        /// row's container has gone, which keeps arrow-key navigation on the list and not on the
        /// lost row.
        /// </summary>
        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Remove)
                return;

            Dispatcher.BeginInvoke(new Action(FocusClipListViewIfOpen), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Do nothing if the popup closed while this call was queued.
        /// </summary>
        private void FocusClipListViewIfOpen()
        {
            if (IsOpen)
                ClipListView.Focus();
        }

        /// <summary>
        /// Sorting is deferred so that ItemsSource is bound and its default view exists. The stored
        /// static sort is applied again each time the popup opens.
        /// </summary>
        private void ClipManager_Opened(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(ApplyCurrentSorting), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// The item is selected and scrolled into view, and a layout pass is forced so a
        /// virtualized container can be generated. If the container still does not exist, one more
        /// attempt is queued at Background priority, and TryFocusNameTextBox gives up quietly if
        /// that one also finds nothing.
        /// </summary>
        public void FocusItem(ClipManagerItemViewModel item)
        {
            if (item == null)
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                ClipListView.SelectedItem = item;
                ClipListView.ScrollIntoView(item);
                ClipListView.UpdateLayout();

                var container = ClipListView.ItemContainerGenerator.ContainerFromItem(item)
                    as ModernWpf.Controls.ListViewItem;
                if (container == null)
                {
                    Dispatcher.BeginInvoke(new Action(() => TryFocusNameTextBox(item)),
                        System.Windows.Threading.DispatcherPriority.Background);
                    return;
                }

                TryFocusNameTextBox(item);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// The first TextBox found inside the row's container is taken as the name box. It gets
        /// both logical and keyboard focus, and its text is selected so that typing replaces the
        /// whole name.
        /// </summary>
        private void TryFocusNameTextBox(ClipManagerItemViewModel item)
        {
            if (item == null)
                return;

            var container = ClipListView.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (container == null)
                return;

            var nameTextBox = ModernWpf.VisualTree.FindDescendant<TextBox>(container);
            if (nameTextBox != null && nameTextBox.IsEnabled)
            {
                nameTextBox.IsReadOnly = false;
                nameTextBox.Focus();
                Keyboard.Focus(nameTextBox);
                nameTextBox.SelectAll();
            }
        }

        /// <summary>
        /// While the box is read-only, a click on it selects its row. The event is not marked
        /// handled, so the click still reaches the TextBox.
        /// </summary>
        private void NameTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!ClipListView.IsEnabled) return;
            var textBox = sender as TextBox;
            if (textBox != null && textBox.IsReadOnly)
            {
                var item = textBox.DataContext as ClipManagerItemViewModel;
                if (item != null)
                {
                    ClipListView.SelectedItem = item;
                }
            }
        }

        /// <summary>
        /// Marking the event handled keeps the double-click from being processed any further once
        /// the box becomes editable.
        /// </summary>
        private void NameTextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null && textBox.IsEnabled)
            {
                textBox.IsReadOnly = false;
                textBox.Focus();
                textBox.SelectAll();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter and Escape are treated the same way: both lock the box and give focus back to the
        /// list so the arrow keys move between rows again.
        /// </summary>
        private void NameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                if (e.Key == Key.Enter || e.Key == Key.Escape)
                {
                    textBox.IsReadOnly = true;
                    ClipListView.Focus();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Locking on any loss of focus also ends editing when the user clicks elsewhere or the row
        /// loses focus.
        /// </summary>
        private void NameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                textBox.IsReadOnly = true;
            }
        }

        /// <summary>
        /// This uses PreviewKeyDown so F2 is caught before the ListView handles the key itself. It
        /// only has an effect when a clip item is selected.
        /// </summary>
        private void ClipListView_PreviewKeyDown(object sender, KeyEventArgs e)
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
        /// <summary>
        /// Hovering over a row selects it. If the sender is not a ListViewItem, the selection is
        /// set to null.
        /// </summary>
        private void ClipListItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!ClipListView.IsEnabled) return;
            var item = sender as ModernWpf.Controls.ListViewItem;
            ClipListView.SelectedItem = item?.DataContext as ClipManagerItemViewModel;
        }

        /// <summary>
        /// The header's Tag holds the name of the property to sort by, and headers with no Tag are
        /// ignored. Clicking the current column flips its direction, while clicking a new column
        /// starts it ascending. For example, if the list is sorted by Index ascending, clicking
        /// Index gives Index descending, and then clicking Name gives Name ascending.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            var columnHeader = sender as GridViewColumnHeader;
            var property = columnHeader?.Tag as string;
            if (string.IsNullOrEmpty(property)) return;

            var view = CollectionViewSource.GetDefaultView(ClipListView.ItemsSource);
            if (view == null) return;

            if (CurrentSortProperty == property)
            {
                CurrentSortDirection = CurrentSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            else
            {
                CurrentSortProperty = property;
                CurrentSortDirection = ListSortDirection.Ascending;
            }

            ApplyCurrentSorting();
        }

        /// <summary>
        /// The descriptions are cleared first so they do not pile up. IsAllPoints is always the
        /// primary key and is sorted descending, so rows where it is true come before rows where it
        /// is false. The user's column only orders rows within each of those two groups.
        /// </summary>
        private void ApplyCurrentSorting()
        {
            if (string.IsNullOrEmpty(CurrentSortProperty)) return;

            var view = CollectionViewSource.GetDefaultView(ClipListView.ItemsSource);
            if (view == null) return;

            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription("IsAllPoints", ListSortDirection.Descending));
            view.SortDescriptions.Add(new SortDescription(CurrentSortProperty, CurrentSortDirection));
            view.Refresh();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
