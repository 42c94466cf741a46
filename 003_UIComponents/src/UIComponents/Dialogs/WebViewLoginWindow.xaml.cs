using System.Windows;
using UIComponents.ProjectSources;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.ComponentModel;

namespace UIComponents
{
    /// <summary>
    /// Interaction logic for WebViewLoginWindow.xaml
    /// </summary>
    public partial class WebViewLoginWindow : Window
    {
        public WebViewLoginWindow(UIComponents.ProjectSources.ProjectSource source, string? modelToFetch = null)
        {
            HasError = false;
            IsLoggedIn = false;
            _source = source;
            _modelToFetch = modelToFetch;
            InitializeComponent();
        }

        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            _cancelAsync?.Cancel();
        }

        private async Task InitWebView(Uri? uri)
        {
            if (uri == null)
            {
                HasError = true;
                DialogResult ??= false;
                return;
            }

            MainWebView.Source = uri;
            MainSpinner.Visibility = Visibility.Hidden;
            MainWebView.Visibility = Visibility.Visible;
            _cancelAsync = new();
            CancellationToken cancelled = _cancelAsync.Token;
            IsLoggedIn = await (_source as IRemoteProjectSource)!.WaitForLogin(cancelled);

            if (IsLoggedIn && _modelToFetch != null)
            {
                await Dispatcher.BeginInvoke(() =>
                {
                    MainSpinner.Visibility = Visibility.Visible;
                    MainWebView.Visibility = Visibility.Hidden;
                });
                await _source.FetchProjectFolders(cancelled);
                if (!cancelled.IsCancellationRequested)
                {
                    await _source.FetchSingleModel(_modelToFetch, cancelled);
                }
            }

            await Dispatcher.BeginInvoke(() =>
            {
                DialogResult ??= true;
            });
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Uri? uri = null;
            try
            {
                await Task.Run(() => uri = (_source as IRemoteProjectSource)?.GetLoginUrl());
            }
            catch
            {
            }
            await InitWebView(uri);
        }
    }
}
