using ModernWpf.Controls;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;
using Quabevel;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using UIComponents.ProjectSources;
using static CLI;

namespace UIComponents
{
    /// <summary>
    /// Interaction logic for ItemPropertiesControl.xaml
    /// </summary>
    public partial class ItemPropertiesControl : UserControl
    {
        private readonly CancellationTokenSource _cancelSource;

        public ProjectSource Source { get; set; }
        public CommunityToolkit.Mvvm.Input.IRelayCommand DeleteCommand { get; }
        public bool HasPanos { get; set; }

        public ItemPropertiesControl(ProjectSource source, CommunityToolkit.Mvvm.Input.IRelayCommand deleteCommand)
        {
            Source = source;
            DeleteCommand = deleteCommand;
            HasPanos = source is IPanoramaProvider;
            _cancelSource = new CancellationTokenSource();
            DataContextChanged += async (s, e) =>
            {
                var pc = DataContext as PointCloudModel;
                await Source?.CompletePointCloud(pc, onlyLocal:false);
            };
            InitializeComponent();
        }

        public void Close()
        {
            _cancelSource.Cancel();
        }

        private void OpenLocationButton_Click(object sender, RoutedEventArgs e)
        {
            var model = DataContext as PointCloudModel;
            try
            {
                ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = model.Location,
                    UseShellExecute = true
                };

                Process.Start(startInfo);
            }
            catch { }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var origin = sender as FrameworkElement;
            var model = DataContext as PointCloudModel;
            using (var dlg = new TaskDialog())
            {
                dlg.WindowTitle = "Remove Conversion?";
                dlg.Content = "This will permanently remove the conversion that " + EnvConfig.ProductName + " created. The source point cloud files that were the input for conversion will not be removed.";
                dlg.MainInstruction = "Remove point cloud " + model.Name + "?";
                var yesButton = new TaskDialogButton(ButtonType.Yes);
                var noButton = new TaskDialogButton(ButtonType.No);
                dlg.Buttons.Add(yesButton);
                dlg.Buttons.Add(noButton);

                var result = dlg.ShowDialog(Window.GetWindow(origin));
                if (result != yesButton)
                    return;
            }

            DeleteCommand.Execute(model);
        }

        private async void PropsTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PanoTab.IsSelected)
            {
                var panoSource = Source as IPanoramaProvider;
                await panoSource.FetchPanoramas(DataContext as PointCloudModel, _cancelSource.Token, onlyLocal: false);
            }
        }

        private async void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            var pano = button.DataContext as PanoramaModel;

            var flyout = new Flyout();
            var grid = new Grid() { Width = 400 };
            var progressRing = new ProgressRing { IsActive = true, Width = 50, Height = 50 };
            grid.Children.Add(progressRing);
            flyout.Content = grid; ;
            flyout.ShowAt(button);

            var panoSource = Source as IPanoramaProvider;
            var loader1 = panoSource.GetPanoLoaderObject(pano);
            await Task.Run(() =>
            {
                var previewImage = loader1.previewImage();
                previewImage.Freeze();
                Dispatcher.Invoke(() =>
                {
                    var image = new Image() { Width = 400, Source = previewImage };
                    flyout.Content = image;
                });
            });
        }
    }
}
