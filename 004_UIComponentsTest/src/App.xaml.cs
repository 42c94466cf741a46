/*
 * Sets the product, tags logging and event tracking with one version-and-commit string, then shows
 * the main window modally.
 */
using Quabevel;
using Logging;
using System.Windows;

namespace UIComponentsTest
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            EnvConfig.SetProduct(EnvConfig.ProductType.QuabevelTest);
            // Joins the renderer version and short commit hash with a dot, so logging and tracking
            // share one label.
            var sha = CLI.PointCloudRenderer.versionString() + "." + CLI.PointCloudRenderer.shortCommitSHA1();
            LoggingSentry.Init(sha);
            EventTracker.Inst.Init(EventTracker.Product.PointStreamCLI, sha);

            UIComponents.MainWindow win = new();
            // ShowDialog blocks OnStartup until the window closes.
            win.ShowDialog();
        }
    }
}
