using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ModernWpf.Controls;
using ModernWpf.Controls.Primitives;

namespace UIComponents.Dialogs;

public partial class VisibilityManager : PopupEx, System.ComponentModel.INotifyPropertyChanged
{
    public VisibilityManagerViewModel Model { get; private set; }
    public string CurrentSortProperty
    {
        get => _currentSortProperty;
        private set
        {
            if (_currentSortProperty == value) return;
            _currentSortProperty = value;
            OnPropertyChanged(nameof(CurrentSortProperty));
        }
    }
    public System.ComponentModel.ListSortDirection CurrentSortDirection
    {
        get => _currentSortDirection;
        private set
        {
            if (_currentSortDirection == value) return;
            _currentSortDirection = value;
            OnPropertyChanged(nameof(CurrentSortDirection));
        }
    }
    
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    
    #region Constructors
    
    public VisibilityManager()
    {
        _currentSortDirection = System.ComponentModel.ListSortDirection.Ascending;
        Model = new();
        DataContext = Model;
        InitializeComponent();

        _colorChooserFlyout = (Flyout)FindResource("ColorChooserFlyout");
    }

    #endregion

    #region Event Handlers

    private void ColorButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement element) return;
        if (_colorChooserFlyout.Content is FrameworkElement fe) fe.DataContext = element.Tag;
        _colorChooserFlyout.ShowAt(element);
    }
    
    private void VisibilityListItem_MouseEnter(object sender, MouseEventArgs e)
    {
        var item = sender as ListViewItem;
        var vm = (item?.DataContext as VisibilityManagerItemViewModel);
        VisibilityListView.SelectedItem = vm;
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
        var header = sender as GridViewColumnHeader;
        if (header?.Tag is not string property || string.IsNullOrEmpty(property)) return;
        var view = CollectionViewSource.GetDefaultView(VisibilityListView.ItemsSource);
        if (view == null) return;
        if (CurrentSortProperty == property)
        {
            CurrentSortDirection = CurrentSortDirection == System.ComponentModel.ListSortDirection.Ascending
                ? System.ComponentModel.ListSortDirection.Descending
                : System.ComponentModel.ListSortDirection.Ascending;
        }
        else
        {
            CurrentSortProperty = property;
            CurrentSortDirection = System.ComponentModel.ListSortDirection.Ascending;
        }
        view.SortDescriptions.Clear();
        view.SortDescriptions.Add(new System.ComponentModel.SortDescription(property, CurrentSortDirection));
        view.Refresh();
        var vm = VisibilityListView.SelectedItem as VisibilityManagerItemViewModel;
        if (vm != null) Model.UpdateSelection(vm);
    }

    #endregion

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
