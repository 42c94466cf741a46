using System.Windows;

namespace PanoApp;

// Starts MainWindow (StartupUri); MainWindow.Window_Loaded reads the optional panorama .json argument.
public partial class App : Application
{
}
