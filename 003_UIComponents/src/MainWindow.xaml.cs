/*
 * Acts as the view and dialog service for MainWindowViewModel. The constructor creates the model
 * with this window as its IMainWindowDialogService and sets its insert and display flags. It then
 * binds the model as DataContext. The model loads its sources on Loaded, and on close the selected
 * source and view preferences are saved and the model is disposed. The public interface methods
 * open dialogs owned by this window and turn a cancelled or unsuccessful dialog into null. The
 * click handlers pass item actions to PointCloudsViewUIActions and handle the log file buttons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ookii.Dialogs.Wpf;
using Quabevel;
using UIComponents.Dialogs.AddSourceWizard;
using UIComponents.Properties;
using UIComponents.ProjectSources;
using UIComponents.ProjectSources.Local;

namespace UIComponents;

/// <summary>
///     Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window, IMainWindowDialogService
{
    public MainWindowViewModel Model { get; private set; }

    public MainWindow()
    {
        // The model receives this window as its dialog service, so the dialogs it requests are
        // opened by the public methods below.
        Model = new MainWindowViewModel(this);
        Model.CanInsert = true;
        Model.EnableInsertModeOriginToLastPlaced = false;
        Model.EnableInsertModeBySharedCoordinates = true;
        // Both display preferences come from saved settings, and Window_Closed writes them back
        // only when they differ.
        Model.ShowAsTiles = Settings.Default.ShowPCAsTiles;
        Model.SortByDate = Settings.Default.SortPCByDate;
        Model.UseSpatialReference = true;

        // DataContext is assigned before InitializeComponent so that bindings created while the
        // XAML loads find the model at once.
        DataContext = Model;
        InitializeComponent();
    }

    private void MainPCWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Source loading waits for Loaded, so the window exists when it runs.
        Model.LoadSources();
    }

    #region Menu buttons

    /// <summary>
    ///     Opens the about dialog.
    /// </summary>
    private void AboutButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new AboutDialog();
        dialog.Topmost = true;
        dialog.Owner = this;
        // Show is modeless, and because of the Owner the about window stays with this window when
        // it is minimized or closed.
        dialog.Show();
    }

    #endregion

    #region Interactions

    private void ItemsScrollView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        var scrollview = (ScrollViewer)sender;
        // Subtracting Delta turns a downward wheel step of -120 into an offset 120 larger. Handled
        // stops the default wheel scrolling from running on top of this.
        scrollview.ScrollToVerticalOffset(scrollview.VerticalOffset - e.Delta);
        e.Handled = true;
    }

    private async void PreviewButton_Click(object sender, RoutedEventArgs e)
    {
        // The clicked element's DataContext is the bound item; any other item type, or a sender
        // that is not a FrameworkElement, does nothing.
        var item = (sender as FrameworkElement)?.DataContext;
        if (item is PointCloudModel pc)
            await PointCloudsViewUIActions.ShowPreview(sender, Model.SelectedSource, pc);
        else if (item is ProjectFolderModel folder)
            await PointCloudsViewUIActions.ShowPreview(sender, Model.SelectedSource, folder);
    }

    private void PropertiesButton_Click(object sender, RoutedEventArgs e)
    {
        // If the DataContext is not a PointCloudModel, pc is null and is passed on as null.
        var pc = (sender as FrameworkElement)?.DataContext as PointCloudModel;
        PointCloudsViewUIActions.ShowProperties(sender, Model.SelectedSource, pc, Model.DeletePointCloudCommand);
    }

    private void Window_Closed(object sender, EventArgs e)
    {
        var oldSourceId = Settings.Default.LastSelectedSource;
        var newSourceId =
            (SourcesBox.SelectedValue as ProjectSource)?.Uuid ?? "";
        Settings.Default.LastSelectedSource = newSourceId;
        // Settings are saved only if the selection or either view preference changed, which avoids
        // a write on every close.
        if (newSourceId != oldSourceId || Model.SortByDate != Settings.Default.SortPCByDate || Model.ShowAsTiles != Settings.Default.ShowPCAsTiles)
        {
            Settings.Default.SortPCByDate = Model.SortByDate;
            Settings.Default.ShowPCAsTiles = Model.ShowAsTiles;
            Settings.Default.Save();
        }

        // The model is disposed last, after its values have been copied into the settings.
        Model.Dispose();
    }

    private void FileLogOpenLocationButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The /select argument makes explorer open the containing folder with the log file
            // highlighted; the quotes keep paths with spaces intact.
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                UseShellExecute = true,
                Arguments = $"/select,\"{Settings.Default.FileLogPath}\""
            });
        }
        catch
        {
            // Any failure to start explorer is shown to the user instead of being thrown.
            MessageBox.Show(
                $"Unfortunately, I could not open the explorer to point to the file {Settings.Default.FileLogPath}.",
                "Could not open explorer");
        }
    }

    private void FileLogSetToWarnButton_Click(object sender, RoutedEventArgs e)
    {
        Settings.Default.FileLogLevel = (int)CLI.LogLevel.Warn;
        Settings.Default.Save();
        // Called after the stored level changes and has been saved.
        Quabevel.Debugging.UpdateLogState();
    }

    private void FileLogConfigButton_Click(object sender, RoutedEventArgs e)
    {
        SettingsWindow w = new SettingsWindow();
        w.Owner = this;
        w.OpenLogSettingsPage();
        w.ShowDialog();
    }
    #endregion

    public ProjectSource? AskSourceSetup(bool firstTime)
    {
        AddSourceWizard dialog = new AddSourceWizard(firstTime);
        dialog.Owner = this;
        dialog.ShowSourceSelection();
        bool? result = dialog.ShowDialog();
        // This parses as (result ?? false) ? Source : null, so only a true dialog result returns
        // the wizard's source; false or null returns null.
        return result ?? false ? dialog.Source : null;
    }

    public void RequestSettingsPage(IMainWindowDialogService.SettingsPage page)
    {
        SettingsWindow dialog = new SettingsWindow();
        dialog.Owner = this;
        // For a page not listed here, the settings window opens on whatever page it shows by
        // default.
        switch (page)
        {
            case IMainWindowDialogService.SettingsPage.General:
                dialog.OpenGeneralSettingsPage();
                break;
            case IMainWindowDialogService.SettingsPage.Sources:
                dialog.OpenProjectSourcePage();
                break;
            case IMainWindowDialogService.SettingsPage.Converter:
                dialog.OpenConverterSettingsPage();
                break;
        }

        dialog.ShowDialog();
    }

    public Dialogs.NewPointCloudModel? RequestNewPointCloud(UIComponents.ProjectSources.ProjectSource source)
    {
        // The `as` cast passes null for any source that is not a ProjectSourceLocal.
        // GetWindow(this) returns this window itself.
        NewPointCloudWindow dialog = new NewPointCloudWindow(source as ProjectSourceLocal, this);
        dialog.Owner = Window.GetWindow(this);
        bool? result = dialog.ShowDialog();
        return result ?? false ? dialog.Infos : null;
    }

    public void RaiseInvalidPointCloudsInfo(List<PointCloudModel> invalidPCs)
    {
        string mods = "";
        foreach (PointCloudModel pc in invalidPCs)
        {
            // Builds one "* name" line per point cloud. The list appears only in the several-item
            // message, and an empty list also ends up there, with no names.
            mods = mods + "* " + pc.Name + "\n";
        }
        if (invalidPCs.Count == 1)
            MessageBox.Show("Unable to insert the point cloud, as it cannot be accessed. Please make sure the data source is available and try again.", "Could not access point cloud", MessageBoxButton.OK, MessageBoxImage.Error);
        else
            MessageBox.Show("The following point clouds could not be accessed:\n" + mods + "\nPlease make sure that all models are available and try again", "Could not access all point clouds", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    public void RaiseDeleteFailedInfo(PointCloudModel pc, string error)
    {
        using TaskDialog dialog = new TaskDialog();
        dialog.WindowTitle = "Deletion failed";
        dialog.MainInstruction = "The point cloud could not be deleted.";
        dialog.Content = $"Deletion of the point cloud {pc.Name} failed. Please make sure you have write access and that the drive is properly mounted.";
        dialog.ExpandedInformation = $"Windows provided the following information: {error}";
        dialog.Buttons.Add(new TaskDialogButton(ButtonType.Ok));
        dialog.ShowDialog(this);
    }

    public bool AskLogin(ProjectSource source)
    {
        return ModelDataInteractive.RunLoginWindow(source);
    }

    public void RequestClose(bool result)
    {
        // Setting DialogResult closes the window; WPF allows it only on a window opened with
        // ShowDialog.
        DialogResult = result;
    }

    /// <summary>
    /// Checks, if the user has ever started the app with a valid, non-expired license.
    /// 
    /// </summary>
    /// <returns>Wether to continue staring the app or not.</returns>
    public bool RequestLicenseCheck()
    {
        return FirstLicenseWindow.Check(this);
    }

    private void OpenSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        RequestSettingsPage(IMainWindowDialogService.SettingsPage.Sources);
    }

    private void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        // Opens the Sources page, the same as OpenSettingsButton_Click.
        RequestSettingsPage(IMainWindowDialogService.SettingsPage.Sources);
    }

    public async Task<List<PointCloudModel>?> AskFolderSelection(ProjectFolderModel folder, ProjectSource source)
    {
        InsertFolderDialog insertDialog = new InsertFolderDialog(folder, source);
        await insertDialog.ShowAsync();
        // A dialog that was not completed successfully yields null rather than an empty list.
        if (!insertDialog.IsSuccessful)
            return null;
        return insertDialog.GetSelectedItems();
    }

    public void RaiseDeleteConversionInfo(PointCloudModel pc)
    {
        // Once the user has opted out, the notice is skipped entirely.
        if (Settings.Default.DialogRemoveFailedDoNotShow)
            return;
        bool doNotShowAgain = false;
        using (TaskDialog dialog = new TaskDialog())
        {
            dialog.WindowTitle = "Removing Failed Conversion";
            dialog.Content = "This will permanently remove the failed point cloud conversion attempt. The source point cloud files that were the input for conversion will not be removed.";
            dialog.MainInstruction = $"Removing failed conversion of {pc.Name}.";
            dialog.VerificationText = "Do not show again";
            var deleteButton = new TaskDialogButton(ButtonType.Ok);
            dialog.Buttons.Add(deleteButton);
            TaskDialogButton pressed = dialog.ShowDialog(this);
            // The checkbox counts only when OK was pressed, so closing the dialog another way
            // leaves the notice enabled.
            doNotShowAgain = pressed == deleteButton && dialog.IsVerificationChecked;
        }
        if (doNotShowAgain)
        {
            // The opt-out is saved after the dialog has been disposed.
            Settings.Default.DialogRemoveFailedDoNotShow = true;
            Settings.Default.Save();
        }
    }

    public void RaiseAddPointCloudUnsuccessful()
    {
        using (TaskDialog dialog = new TaskDialog())
        {
            dialog.WindowTitle = "Conversion failure.";
            dialog.MainInstruction = $"No valid point clouds found.";
            // The product name is inserted from EnvConfig.
            dialog.Content = $"{EnvConfig.ProductName} is unable to determine needed properties from any of the provided point clouds, thus conversion cannot continue.";
            dialog.ExpandedInformation = "Normally, you should not be able to ever see this error, as the previous dialog should not have let you start the conversion in the first place. This means you encountered a bug in the software and we would very much appreciate you getting in touch with us about this incident. Please send an email to support@vendor.example.";
            dialog.Buttons.Add(new TaskDialogButton(ButtonType.Ok));
            dialog.ShowDialog(this);
        }
    }
}
