using System;
using System.Collections.Generic;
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
        public SimplePreviewModel Model => DataContext as SimplePreviewModel;
        
        public SimplePreview()
        {
            this.DataContext = new SimplePreviewModel();
            InitializeComponent();
        }

        private static SimplePreview PrepareFlyout(object sender)
        {
            var preview = new SimplePreview();
            var sw = Stopwatch.StartNew();
            var popup = new Popup
            {
                Child = preview,
                PlacementTarget = sender as FrameworkElement,

                AllowsTransparency = true,
                StaysOpen = false,
                PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade
            };

            KeyEventHandler closePopupHandler = (s, e) =>
            {
                if (e.Key != Key.Escape || !popup.IsOpen)
                    return;

                popup.IsOpen = false;
                e.Handled = true;

                sw.Stop();
            };

            popup.PreviewKeyDown += closePopupHandler;
            var win = Window.GetWindow(sender as DependencyObject);
            if (win != null)
                win.PreviewKeyDown += closePopupHandler;
            popup.Closed += (s, e) =>
            {
                if (win!=null)
                    win.PreviewKeyDown -= closePopupHandler;

                preview.TrackEvent(sw.Elapsed);
                preview.Model.CancelInit();

                var template = preview.MainContent.Template;
                var el = template.FindName("PreviewContainer", preview.MainContent);
                var em = el as EmbeddedPreview;
                em?.Dispose();

                preview.MainContent.Template = null;
            };
            popup.IsOpen = true;

            return preview;
        }

        private void TrackEvent(TimeSpan duration)
        {
            try
            {
                if (Model.Folder != null)
                    TrackedEventsUIC.PreviewFolderOpened(Model.Folder, Model.Source, duration, Enum.GetName(typeof(SimplePreviewModel.StateEnum), Model.State));
                else
                    TrackedEventsUIC.PreviewOpened(Model.Source, duration, Enum.GetName(typeof(SimplePreviewModel.StateEnum), Model.State));
            }
            catch { }
        }

        public static async Task ShowAsFlyout(object sender, ProjectFolderModel folder, ProjectSource source)
        {
            var preview = PrepareFlyout(sender);
            await preview.Model.Init(folder, source);
        }

        public static async Task ShowAsFlyout(object sender, List<PointCloudModel> pointClouds, ProjectSource source)
        {
            var preview = PrepareFlyout(sender);
            await preview.Model.Init(pointClouds, source);
        }
    }
}
