/*
 * Collects scan files and a name into Infos and refreshes the form after every change. Convert is
 * enabled only when the trimmed name is not blank and at least one chosen file exists on disk.
 * Pressing it sets DialogResult to true, and the caller then reads Infos.
 */
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using UIComponents.Dialogs;
using UIComponents.Properties;
using UIComponents.ProjectSources.Local;

namespace UIComponents
{
    /// <summary>
    /// Asks for the scan files and the name of a new point cloud that the converter adds to a local source.
    /// </summary>
    public partial class NewPointCloudWindow : Window
    {
        public NewPointCloudModel Infos { get; }

        private readonly MainWindow _mainWindow;

        public NewPointCloudWindow(ProjectSourceLocal source, MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            // TargetPath is null when there is no source or its Config is not a LocalConfig.
            // TempPath keeps the processing path from the settings.
            Infos = new NewPointCloudModel
            {
                TargetPath = (source?.Config as ProjectSourceLocal.LocalConfig)?.TargetPath
            };
            InitializeComponent();
            // Runs after InitializeComponent because it writes to the named controls.
            UpdateForm();
        }

        private void UpdateForm()
        {
            // Assigns a fresh copy so that the list shows in-place changes to FileNames, which is
            // a plain List and raises no change notifications.
            FilesList.ItemsSource = Infos.FileNames.ToList();
            TargetText.Text = Infos.TargetPath;
            TempText.Text = Infos.TempPath;
            ConvertButton.IsEnabled = !string.IsNullOrWhiteSpace(Infos.PCName) && Infos.ValidFileNames().Any();
        }

        private void AddFilesButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Choose the scan files",
                Multiselect = true,
                Filter = "All files|*.*"
            };
            if (dialog.ShowDialog(this) != true)
                return;

            // Except skips files already chosen and repeats within the selection. For example,
            // picking a.e57 and b.e57 when a.e57 is already listed adds only b.e57.
            Infos.FileNames.AddRange(dialog.FileNames.Except(Infos.FileNames));
            // Defaults the name to the first picked file, for example "hall" for
            // "C:\scans\hall.e57". Setting the text raises TextChanged, which stores the name in
            // PCName.
            if (string.IsNullOrWhiteSpace(NameBox.Text))
                NameBox.Text = Path.GetFileNameWithoutExtension(dialog.FileNames.First());
            UpdateForm();
        }

        private void ClearFilesButton_Click(object sender, RoutedEventArgs e)
        {
            Infos.FileNames.Clear();
            UpdateForm();
        }

        private void NameBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Infos.PCName = NameBox.Text.Trim();
            UpdateForm();
        }

        private void ConverterSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.RequestSettingsPage(IMainWindowDialogService.SettingsPage.Converter);
            // Rereads the processing path because the settings page may have changed it.
            Infos.TempPath = Settings.Default.ProcessingPath;
            UpdateForm();
        }

        private void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and reports success to the caller.
            DialogResult = true;
        }
    }
}
