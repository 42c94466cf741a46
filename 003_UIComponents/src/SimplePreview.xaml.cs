using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using UI3DComponents;
using UIComponents.ProjectSources;

namespace UIComponents
{
    public partial class SimplePreview : UserControl
    {
        public SimplePreviewModel Model { get => DataContext as SimplePreviewModel; }
        public SimplePreview()
        {
            DataContext = new SimplePreviewModel();

            InitializeComponent();
        }

        /// <summary>
        /// Return a filled SimplePreview instance wrapped in a Popup Element.
        /// </summary>
        /// <param name="sender">The UI element that summoned this popup.</param>
        private static SimplePreview PrepareFlyout(object sender)
        {
            var preview = new SimplePreview();
            // Measures how long the popup stays open. The elapsed time is reported when it closes.
            var sw = Stopwatch.StartNew();

            Popup popup = new Popup()
            {
                Child = preview,
                PlacementTarget = sender as FrameworkElement,
                AllowsTransparency = true,
                StaysOpen = false,
                PopupAnimation = PopupAnimation.Fade
            };
            // Escape is handled both on the popup and on the owner window, because keyboard focus
            // may stay in the window. Marking it handled stops it from reaching other handlers.
            KeyEventHandler closePopupHandler = (s, e) =>
            {
                if (e.Key == Key.Escape && popup.IsOpen)
                {
                    popup.IsOpen = false;
                    e.Handled = true;
                    sw.Stop();
                }
            };
            popup.PreviewKeyDown += closePopupHandler;
            Window ownerWindow = Window.GetWindow(sender as DependencyObject);
            if (ownerWindow != null) ownerWindow.PreviewKeyDown += closePopupHandler;
            // On close, the window handler is unhooked so the window stops referencing this popup.
            // Loading is cancelled, and the embedded preview is disposed before the template that
            // holds it is dropped.
            popup.Closed += (s, e) =>
            {
                if (ownerWindow != null) ownerWindow.PreviewKeyDown -= closePopupHandler;
                preview.TrackEvent(sw.Elapsed);
                preview.Model.CancelInit();
                var container = preview.MainContent.Template.FindName("PreviewContainer", preview.MainContent);
                (container as EmbeddedPreview)?.Dispose();
                preview.MainContent.Template = null;
            };
            // The popup is opened before the caller starts Init, so loading happens while it is
            // visible.
            popup.IsOpen = true;
            return preview;
        }

        private void TrackEvent(System.TimeSpan duration)
        {
            // Tracking failures are swallowed so that closing the popup never throws.
            try
            {
                if (Model.Folder != null)
                    TrackedEventsUIC.PreviewFolderOpened(Model.Folder, Model.Source, duration, System.Enum.GetName(typeof(SimplePreviewModel.StateEnum), Model.State));
                else
                    TrackedEventsUIC.PreviewOpened(Model.Source, duration, System.Enum.GetName(typeof(SimplePreviewModel.StateEnum), Model.State));
            }
            catch { }
        }

        /// <summary>
        /// Create a SimplePreview instance for the given folder and show it as a popup.
        /// </summary>
        /// <param name="sender">The UI element that sent this command.</param>
        public static async Task ShowAsFlyout(object sender, ProjectFolderModel folder, ProjectSource source)
        {
            // If the popup is closed before Init finishes, CancelInit is called from the Closed
            // handler.
            await PrepareFlyout(sender).Model.Init(folder, source);
        }

        /// <summary>
        /// Create a SimplePreview instance for the point clouds of the given source and show it as a popup.
        /// </summary>
        /// <param name="sender">The UI element that sent this command.</param>
        public static async Task ShowAsFlyout(object sender, System.Collections.Generic.List<PointCloudModel> pointClouds, ProjectSource source)
        {
            await PrepareFlyout(sender).Model.Init(pointClouds, source);
        }
    }
}
