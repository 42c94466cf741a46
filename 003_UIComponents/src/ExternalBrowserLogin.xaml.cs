using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace UIComponents
{
    /// <summary>
    /// Sign-in in the system browser: setting Source opens the sign-in page there and shows its address. The source
    /// itself notices the finished sign-in (IRemoteProjectSource.WaitForLogin).
    /// </summary>
    public partial class ExternalBrowserLogin : UserControl
    {
        private Uri _source;

        public ExternalBrowserLogin()
        {
            InitializeComponent();
        }

        public Uri Source
        {
            get => _source;
            set
            {
                _source = value;
                // A null Uri clears the box and opens nothing.
                UrlBox.Text = value?.AbsoluteUri ?? "";
                // Every assignment opens the browser, even when the same Uri is set again.
                OpenInBrowser();
            }
        }

        private void OpenInBrowser()
        {
            if (_source == null)
                return;
            try
            {
                // UseShellExecute lets the shell open the address with the default browser instead
                // of starting it as an executable.
                Process.Start(new ProcessStartInfo(_source.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception exception)
            {
                // A failure is only logged: the address stays in UrlBox, and OpenAgainButton_Click
                // retries.
                Debug.WriteLine("Could not open the browser for the sign-in: " + exception);
            }
        }

        private void OpenAgainButton_Click(object sender, RoutedEventArgs e)
        {
            OpenInBrowser();
        }
    }
}
