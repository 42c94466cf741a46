/*
 * Opens flyouts for point clouds and folders: a preview flyout handled by SimplePreview, and a
 * properties flyout hosting an ItemPropertiesControl bound to the model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using ModernWpf.Controls;
using UIComponents.ProjectSources;

namespace UIComponents
{
    internal class PointCloudsViewUIActions
    {
        public static async Task ShowPreview(object o, ProjectSources.ProjectSource source, PointCloudModel pc)
        {
            await SimplePreview.ShowAsFlyout(o, new List<PointCloudModel>() { pc }, source);
        }

        public static async Task ShowPreview(object o, ProjectSources.ProjectSource source, ProjectFolderModel folder)
        {
            await SimplePreview.ShowAsFlyout(o, folder, source);
        }

        /// <summary>
        /// o is cast to FrameworkElement as the flyout's anchor, so any other object throws. The
        /// Closed handler calls Close on the hosted control when the flyout goes away.
        /// </summary>
        public static void ShowProperties(object o, ProjectSources.ProjectSource source, PointCloudModel pc, IRelayCommand deleteCommand)
        {
            Flyout flyout = new Flyout();
            ItemPropertiesControl propertiesControl = new ItemPropertiesControl(source, deleteCommand);
            propertiesControl.Width = 350;
            propertiesControl.Height = 300;
            propertiesControl.DataContext = pc;
            flyout.Content = propertiesControl;
            flyout.ShowAt((FrameworkElement)o);
            flyout.Closed += (s, ev) =>
            {
                var control = flyout.Content as ItemPropertiesControl;
                control?.Close();
            };
            var tabControl = ModernWpf.VisualTree.FindDescendant<System.Windows.Controls.TabControl>(flyout.Content);
            if (tabControl != null)
            {
                // Setting -1 and then 0 forces a selection change even if the first tab was
                // already selected, so its selection handling runs again.
                tabControl.SelectedIndex = -1;
                tabControl.SelectedIndex = 0;
            }
        }
    }

}
