// Stand-in for Microsoft.WindowsAPICodePack.Dialogs' CommonOpenFileDialog, CommonFileDialogFilter and CommonFileDialogResult:
// a folder or file picker handed on to WPF's OpenFolderDialog / OpenFileDialog.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// Unlike the public enum, this stub has no None value (0).
    /// </summary>
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2,
    }

    /// <summary>A named file type of the file picker, e.g. ("Panorama", "*.json").</summary>
    public class CommonFileDialogFilter
    {
        private readonly string _displayName;
        private readonly string _extensionList;

        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            _displayName = displayName;
            _extensionList = extensionList;
        }

        /// <summary>The filter in Microsoft.Win32's "name (pattern)|pattern" form.</summary>
        public override string ToString() => $"{_displayName} ({_extensionList})|{_extensionList}";
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public string Title { get; set; }
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        /// <summary>The folder or file picked.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog() => ShowDialog(null);

        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            CommonItemDialog dialog = IsFolderPicker
                ? new OpenFolderDialog()
                : new OpenFileDialog { Filter = string.Join("|", Filters.Select(f => f.ToString())) };
            dialog.Title = Title;
            bool? picked = ownerWindow != null ? dialog.ShowDialog(ownerWindow) : dialog.ShowDialog();
            if (picked != true)
                return CommonFileDialogResult.Cancel;

            FileName = dialog is OpenFolderDialog folderDialog ? folderDialog.FolderName : ((OpenFileDialog)dialog).FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
