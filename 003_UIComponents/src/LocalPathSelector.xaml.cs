/*
 * Lets the user pick a folder, checks it with the local point-cloud source, and exposes the
 * outcome as Result and IsValid for binding. Path is a dependency property, so a value from the
 * folder dialog and a value set from outside both run validation through its change callback.
 * PathChanged handlers then see the path and result and may replace the result, after which
 * IsValid is recomputed. The other properties raise PropertyChanged for binding.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;
using UIComponents.ProjectSources.Local;

namespace UIComponents
{
    /// <summary>
    /// Interaction logic for LocalPathSelector.xaml
    /// </summary>
    public partial class LocalPathSelector : UserControl, INotifyPropertyChanged
    {
        public LocalPathSelector()
        {
            InitializeComponent();
        }

        #region Event Handlers

        public event EventHandler<PathChangedArgs> PathChanged;
        /// <summary>
        /// Handlers may overwrite Result on the instance they receive. ValidatePath reads it back
        /// afterwards, so a handler's value overrides the built-in check.
        /// </summary>
        public class PathChangedArgs
        {
            public string Path { get; set; }
            public PathSourceResult Result { get; set; }
        }
        #endregion

        #region Notifiable properties

        private string _header;
        public string Header
        {
            get { return _header; }
            set { _header = value; OnPropertyChanged("Header"); }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        private string _placeholder;
        public string Placeholder
        {
            get { return _placeholder; }
            set { _placeholder = value; OnPropertyChanged("Placeholder"); }
        }

        /// <summary>
        /// Has no change notification and is read only when the folder dialog opens, where it
        /// becomes the dialog title.
        /// </summary>
        public string FileSelectBoxTitle { get; set; }

        // DependencyProperty for hadning external assignments of the Path property
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(
            "Path", typeof(string), typeof(LocalPathSelector), new PropertyMetadata(
                "", (d, e) =>
                {
                    // WPF calls this only when the value actually changes, so assigning the same
                    // path again does not revalidate.
                    var lps = d as LocalPathSelector;
                    // A null path skips validation and keeps the previous Result and IsValid. An
                    // empty string is still validated.
                    if (lps.Path != null)
                    {
                        lps.ValidatePath(lps.Path);
                    }
                }
                )
            );

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        /// <summary>
        /// Starts false, because the "" default never fires the change callback. Only validation
        /// updates it.
        /// </summary>
        private bool _isValid;
        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            private set
            {
                _isValid = value;
                OnPropertyChanged("IsValid");
            }
        }

        /// <summary>
        /// Changing this does not revalidate. IsValid reflects the new value only after the next
        /// path validation.
        /// </summary>
        private bool _mustBeWritable;
        public bool MustBeWritable
        {
            get { return _mustBeWritable; }
            set { _mustBeWritable = value; OnPropertyChanged("MustBeWritable"); }
        }

        private PathSourceResult _result;
        public PathSourceResult Result
        {
            get
            {
                return _result;
            }
            private set
            {
                _result = value;
                OnPropertyChanged("Result");
            }
        }
        #endregion
        #region Event handlers

        private void SelectPathButton_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog()
            {
                IsFolderPicker = true,
                Title = FileSelectBoxTitle
            };
            // Cancelling leaves Path untouched. Choosing a folder sets Path, and its change
            // callback validates it.
            if (dialog.ShowDialog(Window.GetWindow(this)) != CommonFileDialogResult.Ok)
                return;
            Path = dialog.FileName;
        }

        // Validate path and update UI representation
        private void ValidatePath(string path)
        {
            Result = PointCloudsLocalSource.IsPathValid(path);
            UpdateValidFlag();

            if (PathChanged != null)
            {
                var args = new PathChangedArgs()
                {
                    Path = path,
                    Result = Result
                };
                PathChanged?.Invoke(this, args);
                // A handler's replacement result takes over and IsValid is recomputed. PathChanged
                // is not raised again for the change.
                if (Result != args.Result)
                {
                    Result = args.Result;
                    UpdateValidFlag();
                }
            }


        }

        private void UpdateValidFlag()
        {
            // Accepts Valid, LowMemory, and NotWritable unless MustBeWritable is set. For example,
            // a NotWritable path is valid when MustBeWritable is false and invalid when it is
            // true. Every other result is invalid.
            IsValid = (Result == PathSourceResult.Valid ||
                (Result == PathSourceResult.NotWritable && !MustBeWritable) ||
                Result == PathSourceResult.LowMemory
                );
        }

        #endregion
        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
