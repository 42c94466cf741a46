using System;
using System.ComponentModel;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.WindowsAPICodePack.Dialogs;
using UIComponents.ProjectSources;
using UIComponents.ProjectSources.Local;

namespace UIComponents
{
    public partial class LocalPathSelector : UserControl, INotifyPropertyChanged
    {
        public class PathChangedArgs
        {
            public string Path;
            public PathSourceResult Result;
        }

        public event EventHandler<PathChangedArgs> PathChanged;

        protected string _header;
        public string Header
        {
            get { return _header; }
            set { _header = value; OnPropertyChanged("Header"); }
        }

        protected string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        protected string _placeholder;
        public string Placeholder
        {
            get { return _placeholder; }
            set { _placeholder = value; OnPropertyChanged("Placeholder"); }
        }

        public string FileSelectBoxTitle { get; set; }

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(LocalPathSelector), new PropertyMetadata(
                "",
                (d, e) =>
                {
                    var o = d as LocalPathSelector;
                    if (o.Path != null) // guard against nulls
                        o.ValidatePath(o.Path);
                }));

        protected bool _isValid;
        public bool IsValid
        {
            get { return _isValid; }
            private set { _isValid = value; OnPropertyChanged("IsValid"); }
        }


        protected bool _mustBeWritable;
        public bool MustBeWritable
        {
            get { return _mustBeWritable; }
            set { _mustBeWritable = value; OnPropertyChanged("MustBeWritable"); }
        }

        protected PathSourceResult _result;
        public PathSourceResult Result
        {
            get { return _result; }
            private set { _result = value; OnPropertyChanged("Result"); }
        }

        private void SelectPathButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                Title = this.FileSelectBoxTitle
            };
            if (dialog.ShowDialog(Window.GetWindow(this)) != CommonFileDialogResult.Ok)
                return;

            Path = dialog.FileName;
        }

        private void ValidatePath(string path)
        {
            Result = PointCloudsLocalSource.IsPathValid(path);
            UpdateValidFlag();

            if (PathChanged != null)
            {
                var evtArgs = new PathChangedArgs { Path = path, Result = Result };
                PathChanged?.Invoke(this, evtArgs);
                if (Result != evtArgs.Result)
                {
                    Result = evtArgs.Result;
                    UpdateValidFlag();
                }
            }
        }

        private void UpdateValidFlag()
        {
            IsValid = (Result == PathSourceResult.Ok)
                || ((Result == PathSourceResult.NotWritable) && !MustBeWritable) 
                || (Result == PathSourceResult.LowMemory);
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
