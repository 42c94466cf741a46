/*
 * Dialog that takes a point cloud URL and, through InsertUrlService, resolves it to a source and
 * model, then closes with an InsertResultType describing how to place it. Each insert handler
 * calls InsertPointCloudUrl with its own InsertMode. The dialog is its own binding target. Its
 * processing flag, error flag and message properties raise PropertyChanged, so the XAML can show
 * progress and errors.
 */
using ModernWpf.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using UIComponents;
using UIComponents.ProjectSources;

namespace PointStreamRevit
{
    public partial class InsertUrlDlg : Window, INotifyPropertyChanged
    {
        public InsertUrlDlg()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this dialog from
            // the start.
            DataContext = this;
            InitializeComponent();
        }

        public InsertResultType InsertResult { get; private set; }

        public string Url { get; set; }
        public UIComponents.ProjectSources.ProjectSource Source { get; private set; }
        public PointCloudModel Model { get; private set; }

        private bool _isProcessing = false;
        public bool IsProcessing { get => _isProcessing;
            set
            {
                _isProcessing = value;
                OnPropertyChanged(nameof(IsProcessing));
            } }

        private bool _hasError = false;
        public bool HasError { get => _hasError; set {
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
            } }


        private string _errorMessage = null;
        public string ErrorMessage { get => _errorMessage; set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            } }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// async void because it is started from click handlers; success is signalled only by
        /// setting DialogResult at the end.
        /// </summary>
        private async void InsertPointCloudUrl(object sender, InsertMode mode)
        {
            // trims the defined suffixes from the url, fetches the model and lets the user log in where needed
            var insertUrlService = new InsertUrlService();

            // IsProcessing is raised before the await and cleared in finally, so the loading state
            // ends on both the failure and success paths.
            IsProcessing = true;
            try
            {
                bool success = await insertUrlService.PrepareInsertAsync(Url, System.Threading.CancellationToken.None, false);
                if (!success)
                {
                    // On failure the method returns without setting DialogResult, leaving the
                    // dialog open with the service's message shown.
                    HasError = true;
                    ErrorMessage = insertUrlService.ErrorMessage;
                    return;
                }
            }
            // Hide loading, show button
            finally
            {
                IsProcessing = false;
            }

            Source = insertUrlService.Source;
            Model = insertUrlService.Model;

            // Close the dialog with a result
            InsertResult = new InsertResultType
            {
                Mode = mode,
                PointCloud = Model,
                Source = Source,
                UseSpatialReference = false
            };
            // Setting DialogResult closes the dialog and makes ShowDialog return true, with
            // InsertResult already filled in.
            this.DialogResult = true;
        }

        /// <summary>
        /// Removes the flyout's first CheckBox item when the data context's source has no spatial
        /// reference. Nothing adds it back, so it stays removed on later openings of the same
        /// flyout.
        /// </summary>
        private void MenuFlyout_Opened(object sender, object e)
        {
            var menuFlyout = sender as MenuFlyout;
            var checkbox = menuFlyout.Items.OfType<CheckBox>().FirstOrDefault();
            if (checkbox != null)
            {
                var source = this.DataContext as ProjectSource;
                if (!source.HasSpatialReference)
                {
                    // remove items with checkboxes since we cannot compute the transform
                    menuFlyout.Items.Remove(checkbox);
                }
            }
        }

        private void InsertCenter2Center_Click(object sender, RoutedEventArgs e)
        {
            InsertPointCloudUrl(sender, InsertMode.CenterToCenter);
        }

        private void InsertOriginToOrigin_Click(object sender, RoutedEventArgs e)
        {
            InsertPointCloudUrl(sender, InsertMode.OriginToInternalOrigin);
        }

        private void InsertBySharedCoordinates_Click(object sender, RoutedEventArgs e)
        {
            InsertPointCloudUrl(sender, InsertMode.BySharedCoordinates);
        }

        private void InsertOriginToLastPlaced_Click(object sender, RoutedEventArgs e)
        {
            InsertPointCloudUrl(sender, InsertMode.OriginToLastPlaced);
        }
    }
}
