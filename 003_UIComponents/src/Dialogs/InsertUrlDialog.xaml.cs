/*
 * A dialog that takes a URL, loads a point cloud from it through InsertUrlService and exposes the
 * loaded Source and Model. The Add button only loads. Each insert menu item loads and then records
 * an InsertResult holding the chosen InsertMode and the state of the spatial-reference checkbox.
 * IsProcessing, HasError and ErrorMessage track the load, and both the Cancel button and closing
 * the window cancel a load that is still running.
 */
using ModernWpf.Controls;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using UIComponents.ProjectSources;
using Color = System.Drawing.Color;

namespace UIComponents.Dialogs
{
    public partial class InsertUrlDialog : Window, INotifyPropertyChanged
    {
        public InsertUrlDialog()
        {
            // The dialog binds to itself, and this is set before InitializeComponent so the XAML
            // bindings resolve on their first pass.
            DataContext = this;
            InitializeComponent();
        }

        public InsertResultType InsertResult { get; private set; }
        public bool ShowInsertModeOriginToLastPlaced { get; set; }

        private InsertUrlDialogMode _dialogMode;
        public InsertUrlDialogMode DialogMode
        {
            get => _dialogMode;
            set
            {
                _dialogMode = value;
                OnPropertyChanged(nameof(DialogMode));
            }
        }
        public string Url { get; set; }
        public ProjectSource Source { get; private set; }
        public PointCloudModel Model { get; private set; }

        private CancellationTokenSource _cancelLoading;

        private bool _isProcessing;
        public bool IsProcessing
        {
            get => _isProcessing;
            set
            {
                _isProcessing = value;
                OnPropertyChanged(nameof(IsProcessing));
            }
        }

        private bool _hasError;
        public bool HasError
        {
            get => _hasError;
            set
            {
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// If the load fails, the method returns without closing the dialog, so the error stays on
        /// screen. UseSpatialReference looks at the first CheckBox among the items of the clicked
        /// MenuItem's parent. It is true only when that box is checked, and false when the sender
        /// is not a MenuItem or there is no checkbox.
        /// </summary>
        private async void InsertPointCloudUrl(object sender, InsertMode mode)
        {
            if (!await LoadPointCloudUrl())
                return;

            InsertResult = new InsertResultType
            {
                Mode = mode,
                PointCloud = Model,
                Source = Source,
                UseSpatialReference = ((sender as MenuItem)?.Parent as ItemsControl)?.Items.OfType<CheckBox>().FirstOrDefault()?.IsChecked == true
            };
            DialogResult = true;
        }

        /// <summary>
        /// Closes the dialog once Source and Model are loaded, and leaves InsertResult as it was.
        /// </summary>
        private async void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (!await LoadPointCloudUrl())
                return;

            DialogResult = true;
        }

        /// <summary>
        /// Each call uses a new service and a new token. On success it copies Source and Model and
        /// returns true. On failure it copies the service's error and returns false. An exception,
        /// including one caused by cancellation, is shown through its Message, and IsProcessing is
        /// cleared in every case.
        /// </summary>
        private async Task<bool> LoadPointCloudUrl()
        {
            ShowInsertModeOriginToLastPlaced = false;
            HasError = false;
            ErrorMessage = string.Empty;
            var insertUrlService = new InsertUrlService();
            // The source is kept in a field so that Cancel and Closed can stop this load. Each new
            // call replaces it.
            _cancelLoading = new CancellationTokenSource();
            CancellationToken ct = _cancelLoading.Token;

            IsProcessing = true;
            try
            {
                bool success = await insertUrlService.PrepareInsertAsync(Url, ct, false);

                if (success)
                {
                    Source = insertUrlService.Source;
                    Model = insertUrlService.Model;

                    return true;
                }
                else
                {
                    ErrorMessage = insertUrlService.ErrorMessage;
                    HasError = insertUrlService.HasError;

                    return false;
                }
            }
            catch (Exception ex)
            {
                HasError = true;
                ErrorMessage = ex.Message;

                return false;
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// The checkbox is removed when Source has no spatial reference, and that includes the case
        /// where nothing has been loaded yet. Removing it takes it out of the Items collection, so
        /// later openings no longer find it. When Source does have a spatial reference, the
        /// checkbox starts out checked.
        /// </summary>
        private void MenuFlyout_Opened(object sender, object e)
        {
            var menuFlyout = sender as MenuFlyout;
            var checkbox = menuFlyout.Items.OfType<CheckBox>().FirstOrDefault();
            if (checkbox != null)
            {
                if (Source?.HasSpatialReference != true)
                    menuFlyout.Items.Remove(checkbox);
                else
                    checkbox.IsChecked = true;
            }
        }

        /// <summary>
        /// Each insert menu item calls the same loader with its own InsertMode.
        /// </summary>
        private void InsertCenter2Center_Click(object sender, RoutedEventArgs e) => InsertPointCloudUrl(sender, InsertMode.CenterToCenter);
        private void InsertOriginToOrigin_Click(object sender, RoutedEventArgs e) => InsertPointCloudUrl(sender, InsertMode.OriginToInternalOrigin);
        private void InsertBySharedCoordinates_Click(object sender, RoutedEventArgs e) => InsertPointCloudUrl(sender, InsertMode.BySharedCoordinates);
        private void InsertOriginToLastPlaced_Click(object sender, RoutedEventArgs e) => InsertPointCloudUrl(sender, InsertMode.OriginToLastPlaced);

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Cancels any load still in progress. _cancelLoading is null if no load has started yet.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            _cancelLoading?.Cancel();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _cancelLoading?.Cancel();
        }
    }
}
