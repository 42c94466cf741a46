using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.WindowsAPICodePack.Dialogs;
using Ookii.Dialogs.Wpf;
using UIComponents.AssignPointClouds;
using UIComponents.Dialogs;
using UIComponents.Dialogs.AddSourceWizard;
using UIComponents.ProjectSources;

namespace UIComponents;

/// <summary>
/// Dialog for manually assigning PointClouds.
/// </summary>
public partial class AssignSourcesDialog : Window, IAssignSourcesDialogService
{
    public AssignSourcesDialog(List<PointCloudInput> inputPcs)
    {
        // Initialize using the interface from this class.
        DataContext = new AssignSourcesViewModel(inputPcs, this, null);
        InitializeComponent();
    }

    private void AddLocationButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not AssignSourcesViewModel viewModel)
            return;

        var selectedPc = viewModel.SelectedPointCloud;
        if (selectedPc == null)
            return;

        var source = sender as FrameworkElement;
        var unusedSources = viewModel.GetUnusedSources(selectedPc);
        if (unusedSources.Count == 0)
        {
            if (viewModel.AddNewLocationCommand.CanExecute(null))
                viewModel.AddNewLocationCommand.Execute(null);
            return;
        }

        var menu = new ModernWpf.Controls.MenuFlyout();
        foreach (var unusedSource in unusedSources)
        {
            var item = new MenuItem
            {
                Header = new TextBlock { Text = unusedSource.Identifier, TextWrapping = TextWrapping.Wrap }
            };
            item.Click += async (_, __) =>
                await viewModel.InvestigateSource(unusedSource, selectedPc.SelectedAssignment.ModelId);
            menu.Items.Add(item);
        }

        menu.Items.Add(new Separator());
        var newLoc = new MenuItem { Header = "New Location ..." };
        newLoc.Click += (_, __) =>
        {
            if (viewModel.AddNewLocationCommand.CanExecute(null))
                viewModel.AddNewLocationCommand.Execute(null);
        };
        menu.Items.Add(newLoc);

        if (source != null)
            menu.ShowAt(source);
    }

    public bool AskLogin(ProjectSource source, string modelId) =>
        ModelDataInteractive.RunLoginWindow(source, modelId);

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is AssignSourcesViewModel viewModel)
            await viewModel.UpdateAsync();
    }

    private async void PreviewButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not AssignSourcesViewModel viewModel)
            return;

        var assignment = viewModel.SelectedPointCloud?.SelectedAssignment;
        if (assignment == null || string.IsNullOrWhiteSpace(assignment.Path))
            return;

        var (pc, source, _) = ModelDataInteractive.Get(assignment.Path);
        if (pc == null || source == null)
            return;

        await SimplePreview.ShowAsFlyout(sender, new List<PointCloudModel> { pc }, source);
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (DataContext is AssignSourcesViewModel vm)
            vm.CancelOperations();

        if (_isCloseConfirmed)
            return;

        if (HasDiscardChangesConfirmed())
            _isCloseConfirmed = true;
        else
            e.Cancel = true;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        if (HasDiscardChangesConfirmed())
        {
            _isCloseConfirmed = true;
            DialogResult = false;
        }
    }

    private void DoneButton_Click(object sender, RoutedEventArgs e)
    {
        _isCloseConfirmed = true;
        DialogResult = true;
    }

    private bool HasDiscardChangesConfirmed()
    {
        if (DataContext is not AssignSourcesViewModel viewModel || !viewModel.HasChanges)
            return true;

        using var dialog = new TaskDialog();
        dialog.WindowTitle = "Discard changes?";
        dialog.MainInstruction = "Changes will be lost.";
        dialog.Content = "You have unsaved changes in point cloud locations. Do you want to close anyway?";
        dialog.MainIcon = TaskDialogIcon.Warning;

        var okButton = new TaskDialogButton(ButtonType.Ok);
        dialog.Buttons.Add(okButton);
        dialog.Buttons.Add(new TaskDialogButton(ButtonType.Cancel));

        return dialog.ShowDialog(Window.GetWindow(this)) == okButton;
    }

    private void PathAssignmentsGrid_TargetUpdated(object sender, DataTransferEventArgs e)
    {
    }

    private void PathAssignmentsGrid_Loaded(object sender, RoutedEventArgs e)
    {
        PathAssignmentsGrid_TargetUpdated(sender, null);
    }

    public string AskLocalFolder(string title)
    {
        var dialog = new CommonOpenFileDialog
        {
            IsFolderPicker = true,
            Title = title
        };

        var result = dialog.ShowDialog(Window.GetWindow(this));
        return result != CommonFileDialogResult.Ok ? null : dialog.FileName;
    }

    public bool ConfirmNameMismatch(string currentName, string selectedName)
    {
        using var dialog = new TaskDialog();
        dialog.WindowTitle = "Name mismatch";
        dialog.MainInstruction = "The selected location name does not match.";
        dialog.Content =
            $"Current: {currentName}\n" +
            $"Selected: {selectedName}\n\n" +
            "They might be different point clouds, which would change the point cloud depending on availability.\n" +
            "Do you want to proceed?";
        dialog.MainIcon = TaskDialogIcon.Warning;

        var okButton = new TaskDialogButton(ButtonType.Ok);
        dialog.Buttons.Add(okButton);
        dialog.Buttons.Add(new TaskDialogButton(ButtonType.Cancel));

        return dialog.ShowDialog(Window.GetWindow(this)) == okButton;
    }

    public IReadOnlyList<SourceMatch> ConfirmAssignAdditional(IReadOnlyList<SourceMatch> matches, string selectedName, string selectedFoundPath)
    {
        if (matches == null || matches.Count == 0)
            return null;

        using (var prompt = new TaskDialog())
        {
            prompt.WindowTitle = "Match found";
            prompt.MainInstruction = $"Found match for \"{selectedName}\".";
            prompt.Content = $"Path: {selectedFoundPath}\n\n" +
                             $"Found {matches.Count} other match(es). Do you want to assign additional point clouds?";
            prompt.MainIcon = TaskDialogIcon.Information;

            var assignOthersButton = new TaskDialogButton("Assign others");
            var skipButton = new TaskDialogButton("Skip");
            prompt.Buttons.Add(assignOthersButton);
            prompt.Buttons.Add(skipButton);

            // Anything other than "Assign others" ⇒ keep just the selected assignment.
            if (prompt.ShowDialog(Window.GetWindow(this)) != assignOthersButton)
                return null;
        }

        var selectionDialog = new ConfirmOtherMatchesDialog(matches)
        {
            Owner = this
        };

        return selectionDialog.ShowDialog() == true ? selectionDialog.SelectedMatches : null;
    }

    public bool ConfirmRemovePathFromOthers(int count)
    {
        using var dialog = new TaskDialog();
        dialog.WindowTitle = "Remove from other point clouds";
        dialog.MainInstruction = $"The containing location is used by {count} other point cloud(s).";
        dialog.Content = "Do you want to remove it from those as well?";
        dialog.MainIcon = TaskDialogIcon.Warning;

        var yesButton = new TaskDialogButton(ButtonType.Yes);
        dialog.Buttons.Add(yesButton);
        dialog.Buttons.Add(new TaskDialogButton(ButtonType.No));

        return dialog.ShowDialog(Window.GetWindow(this)) == yesButton;
    }

    public void ShowNoMatchesFound()
    {
        using var dialog = new TaskDialog();
        dialog.WindowTitle = "Not found";
        dialog.MainInstruction = "Point cloud not found in the data source.";
        dialog.Content = "Check that the source is available and contains the point cloud.";
        dialog.MainIcon = TaskDialogIcon.Error;
        dialog.Buttons.Add(new TaskDialogButton(ButtonType.Ok));
        dialog.ShowDialog(Window.GetWindow(this));
    }

    public ProjectSource AskSourceSetup(string typeId, string identifier)
    {
        var wizard = new AddSourceWizard(false);
        wizard.ShortcutToSourceSetup(typeId, identifier);
        return wizard.ShowDialog() == true ? wizard.Source : null;
    }

    public (ProjectSource source, PointCloudModel model) AskHttpPointCloud()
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
}
