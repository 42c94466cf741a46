using System.Windows;

namespace RenderApp;

// Asks for the URL of a point cloud on a server (Potree or Entwine); Cancel or closing gives false.
public partial class OpenServerUrlDialog : Window
{
    public OpenServerUrlDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The raw text, neither trimmed nor checked.
    /// </summary>
    public string Url => UrlTextBox.Text;

    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes the window, and ShowDialog returns true.
        DialogResult = true;
    }
}
