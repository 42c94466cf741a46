/*
 * Lets the user assign source locations to point clouds through an AssignSourcesViewModel held as
 * DataContext. The window passes itself to the view model as its IAssignSourcesDialogService, so
 * the view model can ask for folders, logins, confirmations and new sources through the dialog
 * methods below. The button handlers read the view model's selected point cloud and call its
 * commands or methods. Closing is guarded by _isCloseConfirmed: Cancel, Done and the closing
 * handler set it, so the discard prompt is not shown again once the close is settled, and a
 * confirmed close cancels the view model's running operations.
 */
using Ookii.Dialogs.Wpf;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using UIComponents.AssignPointClouds;
using UIComponents.Dialogs;
using UIComponents.ProjectSources;

namespace UIComponents
{
    public partial class AssignSourcesDialog : Window, IAssignSourcesDialogService
    {
        /// <summary>
        /// Set once the close has been approved (by Done, by a confirmed Cancel or in
        /// Window_Closing), so the Closing event raised by setting DialogResult does not prompt a
        /// second time.
        /// </summary>
        private bool _isCloseConfirmed;

        public AssignSourcesDialog(List<PointCloudInput> inputPcs)
        {
            // The view model gets this window as its dialog service and is in place before the
            // XAML is loaded.
            DataContext = new AssignSourcesViewModel(inputPcs, this, null);
            InitializeComponent();
        }

        # region GUI Callbacks

        private void AddLocationButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not AssignSourcesViewModel viewModel)
                return;

            var selectedPc = viewModel.SelectedPointCloud;
            if (selectedPc == null)
                return;

            // With no unused sources there is nothing to list, so the new-location command runs
            // directly and no menu is shown.
            var unusedSources = viewModel.GetUnusedSources(selectedPc);
            if (unusedSources.Count == 0)
            {
                // No new sources available
                if (viewModel.AddNewLocationCommand.CanExecute(null))
                    viewModel.AddNewLocationCommand.Execute(null);

                return;
            }

            // Create context menu for unused sources
            var contextMenu = new ModernWpf.Controls.MenuFlyout();

            foreach (var source in unusedSources)
            {
                var menuItemHeader = new TextBlock { Text = source.Identifier, TextWrapping = TextWrapping.Wrap };
                var menuItem = new MenuItem { Header = menuItemHeader };
                // SelectedAssignment.ModelId is read when the item is clicked, not when the menu
                // is built, so it uses the assignment selected at that moment.
                menuItem.Click += async (_, _) => await viewModel.InvestigateSource(source, selectedPc.SelectedAssignment.ModelId);
                contextMenu.Items.Add(menuItem);
            }

            // Add separator and "New Location ..." option
            contextMenu.Items.Add(new Separator());

            // The menu always ends with this entry, which runs the same CanExecute-guarded command
            // as the empty-list case.
            var newLocationItem = new MenuItem { Header = "New Location ..." };
            newLocationItem.Click += (_, _) =>
            {
                if (viewModel.AddNewLocationCommand.CanExecute(null))
                    viewModel.AddNewLocationCommand.Execute(null);
            };
            contextMenu.Items.Add(newLocationItem);

            // Show context menu
            if (sender is FrameworkElement element)
                contextMenu.ShowAt(element);
        }

        /// <summary>
        /// Returns the login window's result unchanged.
        /// </summary>
        public bool AskLogin(ProjectSource source, string modelId)
        {
            return ModelDataInteractive.RunLoginWindow(source, modelId);
        }

        # endregion

        /// <summary>
        /// An async void handler: the view model's update starts only after the window has loaded,
        /// and the window stays usable while it runs.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is AssignPointClouds.AssignSourcesViewModel viewModel)
            {
                await viewModel.UpdateAsync();
            }
        }

        private async void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            // Retrieve the currently selected model from ViewModel
            if (DataContext is not AssignSourcesViewModel viewModel)
                return;

            var selectedAssignment = viewModel.SelectedPointCloud?.SelectedAssignment;
            // A missing or blank path leaves nothing to resolve, so no preview is shown.
            if (selectedAssignment == null || string.IsNullOrWhiteSpace(selectedAssignment.Path))
                return;

            // Resolves the assignment path into a model and a source. Both are needed for the
            // preview.
            var (model, source, resolvedPath) = ModelDataInteractive.Get(selectedAssignment.Path);
            if (model == null || source == null)
                return;

            // The preview is anchored to the clicked button and receives a one-item model list.
            await SimplePreview.ShowAsFlyout(sender, [model], source);
        }


        /// <summary>
        /// Handles every way of closing, including the title-bar close. The user is asked only when
        /// the close is not yet approved and the view model reports changes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Skip confirmation if already confirmed
            if (!_isCloseConfirmed && !HasDiscardChangesConfirmed())
            {
                // Cancelling the event keeps the window open with its changes.
                e.Cancel = true;
                return;
            }

            // Mark the close as approved before cancelling operations, so a later Closing event
            // does not prompt again.
            _isCloseConfirmed = true;
            (DataContext as AssignSourcesViewModel)?.CancelOperations();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (HasDiscardChangesConfirmed())
            {
                _isCloseConfirmed = true;
                // Setting DialogResult closes the window and raises Window_Closing. The flag set
                // just above makes that handler skip the prompt.
                DialogResult = false;
            }
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // Done accepts the changes, so the close is approved without asking.
            _isCloseConfirmed = true;
            DialogResult = true;
        }

        /// <summary>
        /// Check if user has unsaved changes and asks to confirm.
        /// </summary>
        /// <returns>True if it is okay to discard the changes, false otherwise.</returns>
        private bool HasDiscardChangesConfirmed()
        {
            // Without a view model or without changes there is nothing to lose, so discarding
            // counts as confirmed.
            if (DataContext is not AssignSourcesViewModel viewModel || !viewModel.HasChanges)
                return true;

            using var dialog = new TaskDialog
            {
                WindowTitle = "Discard changes?",
                MainInstruction = "Changes will be lost.",
                Content = "You have unsaved changes in point cloud locations. Do you want to close anyway?",
                MainIcon = TaskDialogIcon.Warning
            };

            var ok = new TaskDialogButton(ButtonType.Ok);
            dialog.Buttons.Add(ok);
            dialog.Buttons.Add(new TaskDialogButton(ButtonType.Cancel));
            // Only the OK button instance counts. Cancel, or closing the task dialog, gives false.
            return dialog.ShowDialog(Window.GetWindow(this)) == ok;
        }


        private void PathAssignmentsGrid_TargetUpdated(object? sender, System.Windows.Data.DataTransferEventArgs e)
        {

        }

        private void PathAssignmentsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Reuses the TargetUpdated handler with null event args, so that handler must accept a
            // null argument.
            PathAssignmentsGrid_TargetUpdated(sender, null);
        }

        # region IAssignSourcesDialogService : Dialog Methods


        /// <summary>
        /// Returns the chosen folder path, or null when the picker is not confirmed with OK.
        /// </summary>
        public string? AskLocalFolder(string title)
        {
            var commonFileDialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog
            {
                IsFolderPicker = true,
                Title = title
            };

            if (commonFileDialog.ShowDialog(Window.GetWindow(this)) != Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                return null;

            return commonFileDialog.FileName;
        }

        /// <summary>
        /// Returns true only when the user picks OK.
        /// </summary>
        public bool ConfirmNameMismatch(string currentName, string selectedName)
        {
            using var dialog = new TaskDialog
            {
                WindowTitle = "Name mismatch",
                MainInstruction = "The selected location name does not match.",
                Content = $"Current: {currentName}\nSelected: {selectedName}\n\nThey might be different point clouds, which would change the point cloud depending on availability.\nDo you want to proceed?",
                MainIcon = TaskDialogIcon.Warning
            };

            var ok = new TaskDialogButton(ButtonType.Ok);
            dialog.Buttons.Add(ok);
            dialog.Buttons.Add(new TaskDialogButton(ButtonType.Cancel));
            return dialog.ShowDialog(Window.GetWindow(this)) == ok;
        }

        /// <summary>
        /// Asks in two steps: first whether to assign others at all, then which ones in
        /// ConfirmOtherMatchesDialog. It returns null for empty input, for Skip, or when the second
        /// dialog is not accepted.
        /// </summary>
        public IReadOnlyList<SourceMatch>? ConfirmAssignAdditional(IReadOnlyList<SourceMatch> matches, string selectedName, string selectedFoundPath)
        {
            if (matches == null || matches.Count == 0)
                return null;

            using (var dialog = new TaskDialog
            {
                WindowTitle = "Match found",
                MainInstruction = $"Found match for \"{selectedName}\".",
                Content = $"Path: {selectedFoundPath}\n\n" +
                          $"Found {matches.Count} other match(es). Do you want to assign additional point clouds?",
                MainIcon = TaskDialogIcon.Information
            })
            {
                var assignOthers = new TaskDialogButton("Assign others");
                var skip = new TaskDialogButton("Skip");

                dialog.Buttons.Add(assignOthers);
                dialog.Buttons.Add(skip);

                if (dialog.ShowDialog(Window.GetWindow(this)) != assignOthers)
                    return null;
            }

            // Owner is this window, so the selection dialog opens over it.
            var otherMatchesDialog = new ConfirmOtherMatchesDialog(matches) { Owner = this };
            return otherMatchesDialog.ShowDialog() == true ? otherMatchesDialog.SelectedMatches : null;
        }

        /// <summary>
        /// Returns true only for Yes. The count appears only in the message text.
        /// </summary>
        public bool ConfirmRemovePathFromOthers(int count)
        {
            using var dialog = new TaskDialog
            {
                WindowTitle = "Remove from other point clouds",
                MainInstruction = $"The containing location is used by {count} other point cloud(s).",
                Content = "Do you want to remove it from those as well?",
                MainIcon = TaskDialogIcon.Warning
            };

            var yes = new TaskDialogButton(ButtonType.Yes);
            dialog.Buttons.Add(yes);
            dialog.Buttons.Add(new TaskDialogButton(ButtonType.No));
            return dialog.ShowDialog(Window.GetWindow(this)) == yes;
        }

        /// <summary>
        /// Tells the user that no match was found and offers only an OK button, so nothing is
        /// returned.
        /// </summary>
        public void ShowNoMatchesFound()
        {
            using var dialog = new TaskDialog
            {
                WindowTitle = "Not found",
                MainInstruction = "Point cloud not found in the data source.",
                Content = "Check that the source is available and contains the point cloud.",
                MainIcon = TaskDialogIcon.Error
            };

            dialog.Buttons.Add(new TaskDialogButton(ButtonType.Ok));
            dialog.ShowDialog(Window.GetWindow(this));
        }

        /// <summary>
        /// Opens the add-source wizard directly at the setup step for the given type and
        /// identifier, and returns the created source or null if the wizard is not accepted.
        /// </summary>
        public ProjectSource? AskSourceSetup(string typeId, string identifier)
        {
            var wizard = new Dialogs.AddSourceWizard.AddSourceWizard(false);
            wizard.ShortcutToSourceSetup(typeId, identifier);
            return wizard.ShowDialog() == true ? wizard.Source : null;
        }

        /// <summary>
        /// Returns both values from the URL dialog, or a pair of nulls when it is not confirmed.
        /// </summary>
        public (ProjectSource?, PointCloudModel?) AskHttpPointCloud()
        {
            var dialog = new InsertUrlDialog
            {
                DialogMode = InsertUrlDialogMode.Add,
                Owner = this
            };

            if (dialog.ShowDialog() != true)
                return (null, null);

            return (dialog.Source, dialog.Model);
        }

        # endregion
    }
}
