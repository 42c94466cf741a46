/*
 * Signs in to a credentials source with the typed password and, if the caller named a model, loads
 * the folders and then that model. It closes with DialogResult true once all steps succeed.
 * Closing the window cancels the shared token, which stops whichever step is pending.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using UIComponents.ProjectSources;

namespace UIComponents
{
    /// <summary>
    /// Login with user name and password to a source that needs one (ICredentialsProjectSource, e.g. PointShare Plus);
    /// like the WebViewLoginWindow it then fetches the model the caller asks for.
    /// </summary>
    public partial class PasswordLoginWindow : Window
    {
        /// <summary>
        /// True only when login or fetching throws something other than a cancellation. A rejected
        /// password shows its message but leaves this false.
        /// </summary>
        public bool HasError { get; private set; }

        private readonly ProjectSource _source;
        private readonly string _modelToFetch;
        private readonly CancellationTokenSource _cancelAsync = new CancellationTokenSource();

        public PasswordLoginWindow(ProjectSource source, string modelToFetch = null)
        {
            _source = source;
            _modelToFetch = modelToFetch;
            InitializeComponent();
            // Prefills the user name when the source takes credentials, and leaves it empty
            // otherwise.
            UserNameBox.Text = (source as ICredentialsProjectSource)?.UserName;
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            var credentials = _source as ICredentialsProjectSource;
            CancellationToken cancelled = _cancelAsync.Token;
            // Blocks a second login while one is running; the finally block re-enables it.
            LoginButton.IsEnabled = false;
            Spinner.IsActive = true;
            ErrorText.Text = "";
            try
            {
                var (success, errorMessage) = await credentials.Login(PasswordBox.Password, cancelled);
                if (!success)
                {
                    ErrorText.Text = errorMessage;
                    return;
                }

                if (_modelToFetch != null)
                {
                    // Loads the folder tree before fetching the single model.
                    await _source.FetchProjectFolders(cancelled, false);
                    // Checks for cancellation between steps, so closing the window during the
                    // folder fetch does not start the model fetch.
                    if (!cancelled.IsCancellationRequested)
                        await _source.FetchSingleModel(_modelToFetch, cancelled, false);
                }
                // Set only while the window has not been closed, since the token is cancelled once
                // closing has begun.
                if (!cancelled.IsCancellationRequested)
                    DialogResult = true;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Any other failure is shown in the form. A cancellation is ignored.
                HasError = true;
                ErrorText.Text = exception.Message;
            }
            finally
            {
                LoginButton.IsEnabled = true;
                Spinner.IsActive = false;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stops a pending login or fetch, whose awaits then end with
            // OperationCanceledException.
            _cancelAsync.Cancel();
        }
    }
}
