// Stand-in for Ookii.Dialogs.Wpf's TaskDialogButton, ButtonType and TaskDialogIcon.
namespace Ookii.Dialogs.Wpf
{
    /// <summary>The standard buttons a task dialog can show.</summary>
    public enum ButtonType
    {
        Ok,
        Cancel,
        Yes,
        No,
    }

    /// <summary>The icon shown beside the main instruction.</summary>
    public enum TaskDialogIcon
    {
        None,
        Warning,
        Information,
        Error,
    }

    /// <summary>A button of a task dialog; ShowDialog returns the one pressed.</summary>
    public class TaskDialogButton
    {
        public TaskDialogButton(ButtonType type)
        {
            Text = type switch
            {
                ButtonType.Ok => "OK",
                ButtonType.Cancel => "Cancel",
                ButtonType.Yes => "Yes",
                _ => "No",
            };
            IsCancel = type == ButtonType.Cancel || type == ButtonType.No;
        }

        public TaskDialogButton(string text)
        {
            Text = text;
        }

        internal string Text { get; }

        /// <summary>Pressed by the Escape key.</summary>
        internal bool IsCancel { get; }
    }
}
