/*
 * Dialog for picking point clouds out of a project folder. Its InsertFolderDialogModel, built from
 * the folder and source, is the DataContext, and it loads the folder contents asynchronously on
 * Initialized and again on Retry. The primary button awaits CompleteSelection while
 * _preventClosing blocks closing. Closing cancels the loading token, or the completion token if
 * loading was already cancelled. IsSuccessful records whether completion ran without that
 * cancellation.
 */
using ConverterCommunicationModels;
using Logging;
using ModernWpf.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using UIComponents.InsertFolderDialogTypes;

namespace UIComponents
{
    public partial class InsertFolderDialog : ContentDialog
    {

        /// <summary>
        /// Null if the DataContext is ever replaced with another type.
        /// </summary>
        public InsertFolderDialogModel Model => DataContext as InsertFolderDialogModel;
        public bool IsSuccessful { get; private set; }

        /// <summary>
        /// True only while CompleteSelection is awaited, so Closing cancels any close request
        /// during that time.
        /// </summary>
        private bool _preventClosing;

        public InsertFolderDialog(ProjectFolderModel folder, UIComponents.ProjectSources.ProjectSource source)
        {
            DataContext = new InsertFolderDialogModel(folder, source);
            InitializeComponent();
        }


        private async void InsertFolderDialog_Initialized(object sender, EventArgs e)
        {
            await Model.LoadContents(Dispatcher);
        }


        private async void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            var f = (sender as FrameworkElement).DataContext as PointCloudInsertModel;
            await SimplePreview.ShowAsFlyout(sender, new List<PointCloudModel>() { f.Model }, this.Model.Source);
        }

        /// <summary>
        /// Keeps the dialog open and previews every selected item in a flyout anchored to the
        /// template's SecondaryButton.
        /// </summary>
        private async void InsertFolderDialogInst_SecondaryButtonClick(object sender, ContentDialogButtonClickEventArgs args)
        {
            var dialog = sender as ContentDialog;
            var btn = dialog.Template.FindName("SecondaryButton", dialog);
            args.Cancel = true; //  Stop the dialog from closing immediately

            await SimplePreview.ShowAsFlyout(btn, GetSelectedItems(), this.Model.Source); //  Show the sub dialog
        }

        private async void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the error flag before reloading, so the error state shows again only if the
            // new load also fails.
            Model.HasError = false;
            await Model.LoadContents(Dispatcher);
        }

        public List<PointCloudModel> GetSelectedItems() => Model.GetSelectedItems();

        /// <summary>
        /// Forces an indeterminate (null) check state to false, then pushes the folder's selection
        /// state down to its children, with null read as false.
        /// </summary>
        private void FolderCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;

            if (cb.IsChecked == null)
                cb.IsChecked = false;

            var model = cb.DataContext as FolderInsertModel;
            Model.UpdateChildrenState(model, model.IsSelected.GetValueOrDefault());
        }

        private void InsertFolderDialogInst_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            // A close while loading is still running stops loading. A further close stops
            // completion, which makes IsSuccessful false.
            if (!Model.CancelLoading.IsCancellationRequested)
                Model.CancelLoading.Cancel();
            else
                Model.CancelCompletion.Cancel();

            if (_preventClosing) args.Cancel = true;
        }

        private async void InsertFolderDialogInst_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            _preventClosing = true;
            await Model.CompleteSelection();

            IsSuccessful = !Model.CancelCompletion.IsCancellationRequested;

            _preventClosing = false;
            Hide();
        }
    }
}
