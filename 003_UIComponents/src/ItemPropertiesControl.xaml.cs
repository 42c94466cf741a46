/*
 * Shows and acts on the properties of the point cloud bound as DataContext, using the source and
 * the delete command given to the constructor. When the DataContext changes, it asks the source to
 * complete the cloud's data. The control can open the cloud's location in the shell, remove it
 * after a Yes/No confirmation, fetch panoramas when the panorama tab is selected, and preview a
 * panorama in a flyout. A single cancellation source is shared by all panorama fetches. Close
 * cancels it and it is never replaced, so fetches started after Close also get a cancelled token.
 */
using CommunityToolkit.Mvvm.Input;
using ModernWpf.Controls.Primitives;
using Ookii.Dialogs.Wpf;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using UIComponents.ProjectSources;

namespace UIComponents
{
    /// <summary>
    /// Interaction logic for ItemPropertiesControl.xaml
    /// </summary>
    public partial class ItemPropertiesControl : UserControl
    {
        public ProjectSource Source { get; set; }
        public IRelayCommand DeleteCommand { get; }
        public bool HasPanos { get; set; }

        private CancellationTokenSource _cancelSource;

        public ItemPropertiesControl(ProjectSource source, IRelayCommand deleteCommand)
        {
            Source = source;
            DeleteCommand = deleteCommand;
            // Computed once from the source's type. The control raises no property-change
            // notification, so assigning it later won't refresh bindings.
            HasPanos = source is IPanoramaProvider;
            _cancelSource = new CancellationTokenSource();
            // Runs on every DataContext change. A context that isn't a PointCloudModel is passed
            // to the source as null.
            DataContextChanged += async (s, e) =>
            {
                var pc = DataContext as PointCloudModel;
                await Source?.CompletePointCloud(pc, false);
            };
            InitializeComponent();
        }

        public void Close()
        {
            _cancelSource.Cancel();
        }

        private void OpenLocationButton_Click(object sender, RoutedEventArgs e)
        {
            PointCloudModel pc = DataContext as PointCloudModel;
            // Any failure is swallowed, including a DataContext that isn't a point cloud, so a
            // failed open has no visible effect.
            try
            {
                var procStartInfo = new ProcessStartInfo
                {
                    FileName = pc.Location,
                    UseShellExecute = true
                };
                // Shell execution lets the system open Location with its associated handler, such
                // as a folder window for a directory.
                Process.Start(procStartInfo);
            }
            catch
            {
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement senderFE = sender as FrameworkElement;
            PointCloudModel pc = DataContext as PointCloudModel;

            using (var td = new TaskDialog())
            {
                td.WindowTitle = "Remove Conversion?";
                td.Content = $"This will permanently remove the conversion that {Quabevel.EnvConfig.ProductName} created. The source point cloud files that were the input for conversion will not be removed.";
                td.MainInstruction = $"Remove point cloud {pc.Name}?";

                var tbYes = new TaskDialogButton(ButtonType.Yes);
                var tbNo = new TaskDialogButton(ButtonType.No);

                td.Buttons.Add(tbYes);
                td.Buttons.Add(tbNo);

                // Closing the dialog or choosing No returns here, so only Yes reaches the command,
                // after the using block has disposed the dialog.
                if (td.ShowDialog(Window.GetWindow(senderFE)) != tbYes) return;
            }
            DeleteCommand.Execute(pc);
        }

        private async void PropsTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PanoTab.IsSelected)
            {
                var source = Source as IPanoramaProvider;
                // Passes the shared token so that Close can cancel this fetch.
                await source.FetchPanoramas(DataContext as PointCloudModel, _cancelSource.Token, false);
            }
        }

        private async void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            var senderElement = sender as FrameworkElement;
            var pm = senderElement.DataContext as PanoramaModel;


            // This proved to be necessary. The MakeBitmap function did not work reliably when executed synchronously in the UI thread.
            // Thus, we show a Spinner instead of the actual preview first and offload the imaging to the thread pool.
            var flyout = new ModernWpf.Controls.Flyout();
            // Placeholder shown until the image is ready: a 400-wide grid holding an active 50×50
            // ring. The image that replaces it keeps the same width.
            var pg = new Grid();
            pg.Width = 400;
            var pr = new ModernWpf.Controls.ProgressRing();
            pr.IsActive = true;
            pr.Width = pr.Height = 50;
            pg.Children.Add(pr);
            flyout.Content = pg;

            flyout.ShowAt(senderElement);

            // The loader is obtained on the UI thread, and only the image creation moves to the
            // thread pool.
            var loader = (Source as IPanoramaProvider).GetPanoLoaderObject(pm);
            await Task.Run(() =>
            {
                var previewImage = loader.previewImage();

                //make sure we can pass the image obj to the Dispatcher w/o problems
                //not doing this caused an exception
                previewImage.Freeze();

                // Invoke blocks the pool thread until the UI thread has swapped the spinner for
                // the image, so the awaited task completes only after the preview is shown.
                Dispatcher.Invoke(new Action(() =>
                {
                    var img = new Image { Width = 400, Source = previewImage };
                    flyout.Content = img;
                }));

            });

        }

    }
}
