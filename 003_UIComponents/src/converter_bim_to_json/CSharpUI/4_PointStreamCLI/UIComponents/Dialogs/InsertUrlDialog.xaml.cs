using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ModernWpf.Controls;
using UIComponents.ProjectSources;

namespace UIComponents.Dialogs
{
    /// <summary>
    /// Interaction logic for InsertUrlDialog.xaml
    /// </summary>
    public partial class InsertUrlDialog : Window, INotifyPropertyChanged
    {
        CancellationTokenSource _cancelLoading;
        bool _isProcessing;
        bool _hasError;
        string _errorMessage;

        public InsertResultType InsertResult { get; private set; }
        public bool ShowInsertModeOriginToLastPlaced { get; set; }
        public InsertUrlDialogMode DialogMode { get; set; }
        public string Url { get; set; }
        public ProjectSource Source { get; private set; }
        public PointCloudModel Model { get; private set; }

        public bool IsProcessing
        {
            get => _isProcessing;
            set { _isProcessing = value; OnPropertyChanged("IsProcessing"); }
        }

        public bool HasError
        {
            get => _hasError;
            set { _hasError = value; OnPropertyChanged("HasError"); }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set { _errorMessage = value; OnPropertyChanged("ErrorMessage"); }
        }

        async void InsertPointCloudUrl(object sender, InsertMode mode)
        {
            bool success = await LoadPointCloudUrl();
            if (success)
            {
                InsertResult = new InsertResultType() { Mode = mode, PointCloud = Model, Source = Source, UseSpatialReference = false };
                DialogResult = true;
            }
        }

        async void AddButton_Click(object sender, RoutedEventArgs e)
        {
            bool success = await LoadPointCloudUrl();
            if (success)
            {
                DialogResult = true;
            }
        }

        async System.Threading.Tasks.Task<bool> LoadPointCloudUrl()
        {
            ShowInsertModeOriginToLastPlaced = false;
            HasError = false;
            ErrorMessage = string.Empty;

            var service = new InsertUrlService();
            _cancelLoading = new CancellationTokenSource();
            var ct = _cancelLoading.Token;

            IsProcessing = true;
            try
            {
                bool success = await service.PrepareInsertAsync(Url, ct, false);
                if (success)
                {
                    Source = service.Source;
                    Model = service.Model;
                    return true;
                }
                else
                {
                    ErrorMessage = service.ErrorMessage;
                    HasError = service.HasError;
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

        void MenuFlyout_Opened(object sender, object e)
        {
            MenuFlyout flyout = sender as MenuFlyout;
            CheckBox cb = flyout.Items.OfType<CheckBox>().FirstOrDefault();
            if (cb != null)
            {
                ProjectSource source = this.DataContext as ProjectSource;
                if (!source.HasSpatialReference)
                    flyout.Items.Remove(cb);
                else
                    cb.IsChecked = true;
            }
        }

        void InsertCenter2Center_Click(object sender, RoutedEventArgs e)
        {
            InsertPointCloudUrl(sender, InsertMode.CenterToCenter);
        }

        void InsertOriginToOrigin_Click(object sender, RoutedEventArgs e)
        {
            InsertPointCloudUrl(sender, InsertMode.OriginToInternalOrigin);
        }

        void InsertBySharedCoordinates_Click(object sender, RoutedEventArgs e)
        {
            InsertPointCloudUrl(sender, InsertMode.BySharedCoordinates);
        }

        void InsertOriginToLastPlaced_Click(object sender, RoutedEventArgs e)
        {
            InsertPointCloudUrl(sender, InsertMode.OriginToLastPlaced);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void Window_Closed(object sender, EventArgs e)
        {
            // Cancel any ongoing operation if the dialog is closed.
            _cancelLoading?.Cancel();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _cancelLoading?.Cancel();
        }
    }
}
