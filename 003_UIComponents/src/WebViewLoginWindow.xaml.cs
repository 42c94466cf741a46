using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using UIComponents.ProjectSources;
using UIComponents.Dialogs.AddSourceWizard;
using UIComponents.ProjectSources.Local;

namespace UIComponents;

public partial class WebViewLoginWindow : Window
{
    public bool HasError { get; private set; }
    public bool IsLoggedIn { get; private set; }

    private readonly ProjectSource _source;
    private readonly string _modelToFetch;
    /// <summary>
    /// Created only once the login page is shown. Window_Closing cancels it, which ends the login
    /// wait and any download.
    /// </summary>
    private CancellationTokenSource _cancelAsync;

    public WebViewLoginWindow(ProjectSource source, string modelToFetch = null)
    {
        HasError = false;
        IsLoggedIn = false;
        _source = source;
        _modelToFetch = modelToFetch;
        InitializeComponent();
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        _cancelAsync?.Cancel();
    }

    private async Task InitWebView(Uri uri)
    {
        // A missing login URL, including one whose lookup threw, closes the window with HasError
        // set.
        if (uri == null)
        {
            HasError = true;
            // HACK
            DialogResult ??= false;
            return;
        }

        MainWebView.Source = uri;
        // Show WebView, hide spinner
        MainSpinner.Visibility = Visibility.Hidden;
        MainWebView.Visibility = Visibility.Visible;

        _cancelAsync = new CancellationTokenSource();
        var cancelAsync = _cancelAsync.Token;

        // Wait until login window gets close event or interaction, then start model download if needed
        IsLoggedIn = await (_source as IRemoteProjectSource).WaitForLogin(cancelAsync);
        if (IsLoggedIn && _modelToFetch != null)
        {
            // Awaiting the dispatcher makes sure the spinner is shown before the download starts.
            await Dispatcher.BeginInvoke(() =>
            {
                // Show spinner, hide WebView
                MainSpinner.Visibility = Visibility.Visible;
                MainWebView.Visibility = Visibility.Hidden;
            });

            // Start downloading the remote PCs though model url
            await _source.FetchProjectFolders(cancelAsync, false); // Need to import the one single fetched model into a folder
            // Skipped when the window was closed during the folder fetch.
            if (!cancelAsync.IsCancellationRequested)
                await _source.FetchSingleModel(_modelToFetch, cancelAsync, false);
        }

        // Can't set DialogResult beforehand as it will hide the window
        await Dispatcher.BeginInvoke(() =>
        {
            // Only sets a result if none is set yet. It is true even when login did not succeed,
            // so callers check IsLoggedIn.
            DialogResult ??= true;
        });       
    }

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Get URI as task instead of blocking
        Uri uri = null;
        try
        {
            // GetLoginUrl runs on a pool thread to keep the UI responsive. A source that is not an
            // IRemoteProjectSource yields null.
            uri = await Task.Run(() => (_source as IRemoteProjectSource)?.GetLoginUrl());
        }
        catch (Exception exception)
        {
            Debug.WriteLine("Error while getting login URL: " + exception);
        }

        await InitWebView(uri);
    }

}
