using System.Windows;

namespace RenderApp;

// Starts MainWindow (StartupUri); MainWindow.Window_Loaded reads the optional Potree 2 folder argument.
public partial class App : Application
{
}
