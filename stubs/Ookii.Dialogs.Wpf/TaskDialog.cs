// Stand-in for Ookii.Dialogs.Wpf's TaskDialog: a plain modal WPF window with the icon, main instruction, content,
// expandable details, verification check box and buttons; ShowDialog returns the button pressed.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ookii.Dialogs.Wpf
{
    /// <summary>
    /// Builds a WPF window from plain controls on each ShowDialog, whereas Ookii shows the native
    /// Windows task dialog.
    /// </summary>
    public class TaskDialog : IDisposable
    {
        private Window _window;

        public string WindowTitle { get; set; }
        public string MainInstruction { get; set; }
        public string Content { get; set; }
        public string ExpandedInformation { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public string VerificationText { get; set; }
        public bool IsVerificationChecked { get; set; }
        public Collection<TaskDialogButton> Buttons { get; } = new Collection<TaskDialogButton>();

        /// <summary>Shows the dialog modally; returns the button pressed, or null when the window was closed without one.</summary>
        public TaskDialogButton ShowDialog(Window owner)
        {
            TaskDialogButton pressed = null;
            var panel = new StackPanel { Margin = new Thickness(16) };

            var header = new DockPanel();
            if (MainIcon != TaskDialogIcon.None)
            {
                // The icon is a text symbol in a colour chosen here, not the system icon that the
                // native dialog shows.
                var icon = new TextBlock { FontSize = 28, Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top };
                (icon.Text, icon.Foreground) = MainIcon switch
                {
                    TaskDialogIcon.Warning => ("\u26A0", Brushes.DarkOrange),
                    TaskDialogIcon.Error => ("\u26D4", Brushes.Firebrick),
                    _ => ("\u2139", Brushes.SteelBlue),
                };
                header.Children.Add(icon);
            }
            if (!string.IsNullOrEmpty(MainInstruction))
                header.Children.Add(new TextBlock { Text = MainInstruction, FontSize = 16, Foreground = Brushes.DarkBlue, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(header);

            if (!string.IsNullOrEmpty(Content))
                panel.Children.Add(new TextBlock { Text = Content, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0) });
            if (!string.IsNullOrEmpty(ExpandedInformation))
                panel.Children.Add(new Expander
                {
                    Header = "Details",
                    Content = new TextBlock { Text = ExpandedInformation, TextWrapping = TextWrapping.Wrap },
                    Margin = new Thickness(0, 12, 0, 0),
                });

            var footer = new DockPanel { Margin = new Thickness(0, 20, 0, 0), LastChildFill = false };
            CheckBox verification = null;
            if (!string.IsNullOrEmpty(VerificationText))
            {
                verification = new CheckBox { Content = VerificationText, IsChecked = IsVerificationChecked, VerticalAlignment = VerticalAlignment.Center };
                footer.Children.Add(verification);
            }
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(buttons, Dock.Right);
            foreach (var button in Buttons)
            {
                var control = new Button { Content = button.Text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0), Padding = new Thickness(8, 2, 8, 2), IsCancel = button.IsCancel };
                // The first button listed is always the default for Enter; in Ookii a button
                // becomes the default through its Default property, which this stub lacks.
                control.IsDefault = buttons.Children.Count == 0;
                control.Click += (s, e) =>
                {
                    pressed = button;
                    _window.Close();
                };
                buttons.Children.Add(control);
            }
            footer.Children.Add(buttons);
            panel.Children.Add(footer);

            _window = new Window
            {
                Title = WindowTitle ?? string.Empty,
                Content = panel,
                Owner = owner,
                Width = 460,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            };
            _window.ShowDialog();

            if (verification != null)
                IsVerificationChecked = verification.IsChecked == true;
            return pressed;
        }

        /// <summary>Lets go of the window the dialog was last shown in.</summary>
        public void Dispose()
        {
            _window = null;
        }
    }
}
