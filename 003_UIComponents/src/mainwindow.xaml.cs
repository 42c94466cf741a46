using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UIComponents.Dialogs;
using UIComponents.Dialogs.AddSourceWizard;
using UIComponents.ProjectSources;
using UIComponents.Properties;
using ModernWpf.Controls;
using UIComponents.ProjectSources.Local;
using UIComponents.Dialogs.ProjectSettings;
using UIComponents.ProjectSources.Exchange;
using UIComponents.Services;
using UIComponents.ProjectSources.SharedProject;
using UIComponents.LocalComparerData;
using UIComponents.ProjectSources.Server.ServerComparison;
using UIComponents.ProjectSources.Server;

namespace UIComponents;

public partial class MainWindow : Window, IMainWindowDialogService
{
    public MainWindow()
    {
        Model = new MainWindowViewModel(this)
        {
            CanInsert = true,
            EnableInsertModeOriginToLastPlaced = false,
            EnableInsertModeBySharedCoordinates = true,
            ShowAsTiles = Settings.Default.ShowPCAsTiles,
            SortByDate = Settings.Default.SortPCByDate,
            UseSpatialReference = true
        };

        this.DataContext = Model;
        InitializeComponent();
    }

    private void MainPCWindow_Loaded(object sender, RoutedEventArgs e)
    {
        Model.LoadSources();
    }

    private void AboutButton_Click(object sender, RoutedEventArgs e)
    {
        var about = new AboutDialog();
        about.Topmost = true;
        about.Owner = this;
        about.Show();
    }

    // HACK Bug fix in https://github.com/microsoft/microsoft-ui-xaml/issues/3207; cf https://stackoverflow.com/questions/750165/. is outdated, tho
    private void ItemsScrollView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        var listView = (ScrollViewer)sender;
        listView.ScrollToVerticalOffset(listView.VerticalOffset - e.Delta);
        e.Handled = true;
    }

    private void Window_Closed(object sender, EventArgs e)
    {
        var oldUuid = Settings.Default.LastSelectedSource;
        var newUuid = (SourcesBox.SelectedValue as ProjectSource)?.Uuid ?? "";
        Settings.Default.LastSelectedSource = newUuid;
        if (newUuid != oldUuid || Model.SortByDate != Settings.Default.SortPCByDate || Model.ShowAsTiles != Settings.Default.ShowPCAsTiles)
        {
            Settings.Default.SortPCByDate = Model.SortByDate;
            Settings.Default.ShowPCAsTiles = Model.ShowAsTiles;
            Settings.Default.Save();
        }

        Model.Dispose();
    }

    private void FileLogOpenLocationButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                UseShellExecute = true,
                Arguments = "/select,\"" + Settings.Default.FileLogPath + "\""
            });
        }
        catch
        {
            MessageBox.Show("Unfortunately, I could not open the explorer to point to the file " + Settings.Default.FileLogPath + ".",
                "Could not open explorer");
        }
    }

    private void FileLogSetToWarnButton_Click(object sender, RoutedEventArgs e)
    {
        Settings.Default.FileLogLevel = 3;
        Settings.Default.Save();

        Quabevel.Debugging.UpdateLogState();
    }

    private void FileLogConfigButton_Click(object sender, RoutedEventArgs e)
    {
        var configDialog = new SettingsWindow();
        configDialog.Owner = this;
        configDialog.OpenLogSettingsPage();
        configDialog.ShowDialog();
    }

    public ProjectSource AskSourceSetup(bool firstTime)
    {
        var wizard = new AddSourceWizard(firstTime)
        {
            Owner = this
        };
        wizard.ShowSourceSelection();

        var dialogResult = wizard.ShowDialog() ?? false;

        return dialogResult ? wizard.Source : null;
    }

    public void RequestSettingsPage(IMainWindowDialogService.SettingsPage page)
    {
        var settings = new SettingsWindow();
        settings.Owner = this;

        switch (page)
        {
            case IMainWindowDialogService.SettingsPage.General:
                settings.OpenGeneralSettingsPage();
                break;
            case IMainWindowDialogService.SettingsPage.Sources:
                settings.OpenProjectSourcePage();
                break;
            case IMainWindowDialogService.SettingsPage.Converter:
                settings.OpenConverterSettingsPage();
                break;
        }

        settings.ShowDialog();
    }
    
    public NewPointCloudModel RequestNewPointCloud(ProjectSource source)
    {
        var dialog = new NewPointCloudWindow(source as ProjectSourceLocal, this);
        // This is kind of strange, but we needed to access owner somehow in the viewmodel, and recursion at request time is easier than passing the owner
        dialog.Owner = Window.GetWindow(this);
        return dialog.ShowDialog() ?? false ? dialog.Infos : null;
    }
    
    public void RaiseInvalidPointCloudsInfo(List<PointCloudModel> invalidPCs)
    {
        var text = "";
        foreach (var pc in invalidPCs)
        {
            text += "* " + pc.Name + "\n";
        }

        if (invalidPCs.Count == 1)
            MessageBox.Show("Unable to insert the point cloud, as it cannot be accessed. Please make sure the data source is available and try again.", "Could not access point cloud", MessageBoxButton.OK, MessageBoxImage.Error);
        else
            MessageBox.Show($"The following point clouds could not be accessed:\n{text}\nPlease make sure that all models are available and try again", "Could not access all point clouds", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    public void RaiseDeleteFailedInfo(PointCloudModel pc, string error)
    {
        using var dialogDelete = new TaskDialog();
        dialogDelete.WindowTitle = "Deletion failed";
        dialogDelete.MainInstruction = "The point cloud could not be deleted.";
        dialogDelete.Content = $"Deletion of the point cloud {pc.Name} failed. Please make sure you have write access and that the drive is properly mounted.";
        dialogDelete.ExpandedInformation = "Windows provided the following information: " + error;

        dialogDelete.Buttons.Add(new TaskDialogButton(ButtonType.Ok));

        dialogDelete.ShowDialog(this);
    }
    
    public bool AskLogin(ProjectSource source)
    {
        return ModelDataInteractive.RunLoginWindow(source);
    }
    
    public void RequestClose(bool result)
    {
        DialogResult = result;
    }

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
        RequestSettingsPage(IMainWindowDialogService.SettingsPage.Sources);
    }

    public async Task<List<PointCloudModel>> AskFolderSelection(ProjectFolderModel folder, ProjectSource source)
    {
        var insertDialog = new InsertFolderDialog(folder, source);
        await insertDialog.ShowAsync();

        if (!insertDialog.IsSuccessful)
            return null;

        return insertDialog.GetSelectedItems();
    }

    public void RaiseDeleteConversionInfo(PointCloudModel pc)
    {
        if (Settings.Default.DialogRemoveFailedDoNotShow)
            return;

        bool doNotShowAgain = false;
        // Show confirmation dialog
        using (var dialogDelete = new TaskDialog())
        {
            dialogDelete.WindowTitle = "Removing Failed Conversion";
            dialogDelete.Content = "This will permanently remove the failed point cloud conversion attempt. The source point cloud files that were the input for conversion will not be removed.";
            dialogDelete.MainInstruction = $"Removing failed conversion of {pc.Name}.";
            dialogDelete.VerificationText = "Do not show again";
            var btnDelete = new TaskDialogButton(ButtonType.Ok);

            dialogDelete.Buttons.Add(btnDelete);

            var dialogDeleteResult = dialogDelete.ShowDialog(this);
            doNotShowAgain = dialogDeleteResult == btnDelete && dialogDelete.IsVerificationChecked;
        }

        if (doNotShowAgain)
        {
            Settings.Default.DialogRemoveFailedDoNotShow = true;
            Settings.Default.Save();
        }
    }

    public void RaiseAddPointCloudUnsuccessful()
    {
        using var addFailedDialog = new TaskDialog();
        addFailedDialog.WindowTitle = "Conversion failure.";
        addFailedDialog.MainInstruction = "No valid point clouds found.";
        addFailedDialog.Content = $"{Quabevel.EnvConfig.ProductName} is unable to determine needed properties from any of the "
                                               + "provided point clouds, thus conversion cannot continue.";
        addFailedDialog.ExpandedInformation = "Normally, you should not be able to ever see this error, as the previous dialog "
                                           + "should not have let you start the conversion in the first place. This means you "
                                           + "encountered a bug in the software and we would very much appreciate you getting in "
                                           + "touch with us about this incident. Please send an email to support@pointcloud-vendor.example.";

        addFailedDialog.Buttons.Add(new TaskDialogButton(ButtonType.Ok));

        addFailedDialog.ShowDialog(this);
    }
}
