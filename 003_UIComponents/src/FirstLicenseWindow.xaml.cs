/*
 * Runs the license gate and the license dialog. The static Check asks the CLI license checker
 * first and only opens this window when that check fails, then checks again after the dialog
 * closes. Inside the window, calcStatus turns the checker's results into bindable properties.
 * Those are LicenseStatus, LicenseValid, DaysRemaining, LicenseEmail and PasswordCanBeChanged. The
 * button handlers either set these properties directly to switch the view, or call the checker and
 * then run calcStatus again.
 */
using CLI;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace UIComponents
{
    /// <summary>
    /// Interaction logic for FirstLicenseWindow.xaml
    /// </summary>
    public partial class FirstLicenseWindow : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Returns true at once when the license check passes. Otherwise it shows this window
        /// modally over win, then runs a fresh check, and its result is the return value. The
        /// dialog's own DialogResult is not used.
        /// </summary>
        public static bool Check(Window win)
        {

            CLI.QuabevelForRevitLicenseCheck lq = new CLI.QuabevelForRevitLicenseCheck();
            LicenseCheckResult res = lq.check();
            if (res!= LicenseCheckResult.OK)
            {
                FirstLicenseWindow dlg = new FirstLicenseWindow();
                dlg.Owner = win;
                dlg.ShowDialog();
                CLI.QuabevelForRevitLicenseCheck lq2 = new CLI.QuabevelForRevitLicenseCheck();
                res = lq2.check();
                // For example, if the user activates successfully inside the dialog, the second
                // check returns OK and Check returns true even though the first check failed.
                return res == LicenseCheckResult.OK;
            }
            return true;
        }

        public FirstLicenseWindow()
        {
            // Fields are set directly rather than through the properties because no bindings exist
            // yet, so no change notifications are needed.
            _licenseStatus = LicenseStatusType.NO_LICENSE;
            _licenseEmail = "";

            _password = "";
            _daysRemaining = 0;
            _licenseValid = true;
            _passwordCanBeChanged = false;

            // The window is its own binding source, so the XAML bindings resolve against the
            // properties below.
            this.DataContext = this;
            InitializeComponent();
            // Runs after InitializeComponent so the PropertyChanged events it raises reach
            // bindings that already exist.
            calcStatus();
        }
        #region interface INotifyPropertyChanged methods and event
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        private LicenseStatusType _licenseStatus;
        public LicenseStatusType LicenseStatus
        {
            get => _licenseStatus;
            set
            {
                _licenseStatus = value;
                OnPropertyChanged("LicenseStatus");
            }
        }

        private string _licenseEmail;
        public string LicenseEmail
        {
            get => _licenseEmail;
            set
            {
                _licenseEmail = value;
                OnPropertyChanged("LicenseEmail");
            }
        }

        /// <summary>
        /// Held in a plain field because the PasswordBox's Password is not a dependency property
        /// and can't be bound. It is captured in PasswordBox_PasswordChanged and passed to
        /// activateLicense.
        /// </summary>
        private string _password;

        private bool _passwordFilled = false;
        public bool PasswordFilled
        {
            get => _passwordFilled;
            set
            {
                _passwordFilled = value;
                OnPropertyChanged("PasswordFilled");
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _password = (sender as System.Windows.Controls.PasswordBox).Password;
            PasswordFilled = ! String.IsNullOrEmpty(_password);
        }

        private int _daysRemaining;
        public int DaysRemaining
        {
            get => _daysRemaining;
            set
            {
                _daysRemaining = value;
                OnPropertyChanged("DaysRemaining");
            }
        }

        private bool _licenseValid;
        public bool LicenseValid
        {
            get => _licenseValid;
            set
            {
                _licenseValid = value;
                OnPropertyChanged("LicenseValid");
            }
        }

        private bool _passwordCanBeChanged;
        public bool PasswordCanBeChanged
        {
            get => _passwordCanBeChanged;
            set
            {
                _passwordCanBeChanged = value;
                OnPropertyChanged("PasswordCanBeChanged");
            }
        }

        /// <summary>
        /// Rebuilds the displayed state in three steps: the basic check decides NO_LICENSE or
        /// ACTIVATION_FULL, licenseState refines this with expiry and trial data, and id supplies
        /// the email. If licenseState or id does not return OK, the values from the earlier steps
        /// are kept.
        /// </summary>
        private void calcStatus()
        {
            CLI.QuabevelForRevitLicenseCheck lq = new CLI.QuabevelForRevitLicenseCheck();
            LicenseCheckResult licres = lq.check();
            if (licres != LicenseCheckResult.OK)
            {
                LicenseStatus = LicenseStatusType.NO_LICENSE;
                LicenseValid = false;
            }
            else
            {
                LicenseStatus = LicenseStatusType.ACTIVATION_FULL;
                LicenseValid = true;
            }

            CLI.QuabevelForRevitLicenseCheck lq2 = new CLI.QuabevelForRevitLicenseCheck();
            int nDays;
            bool expired, subscription, flowLimitation, featureLimitation, trialFeature;
            string limitationText;
            LicenseCheckResult licState = lq2.licenseState(out nDays, out expired, out subscription, out flowLimitation, out featureLimitation, out trialFeature, out limitationText);
            if (licState == LicenseCheckResult.OK)
            {
                DaysRemaining = nDays;
                // For example, check OK, state OK, expired true and Trial true gives TRIAL_EXPIRED
                // with LicenseValid false, so PasswordCanBeChanged ends up false.
                if (expired) // trial or subscription end
                {
                    LicenseStatus = lq2.Trial ? LicenseStatusType.TRIAL_EXPIRED : LicenseStatusType.SUBSCRIPTION_EXPIRED;
                    LicenseValid = false;
                }
                else
                    if (LicenseValid)
                    LicenseStatus = lq2.Trial ? LicenseStatusType.TRIAL : LicenseStatusType.FEATURE_FULL;
            }

            PasswordCanBeChanged = LicenseValid && LicenseStatus != LicenseStatusType.PASSWORD_CHANGE;

            LicenseCheckResult licId;
            string m, email;
            licId = lq2.id(out email, out m);
            if (licId == LicenseCheckResult.OK)
            {
                LicenseEmail = email;
            }
        }

        /// <summary>
        /// An unknown user only switches the status to ACTIVATION_FAILED and does not recompute it.
        /// Any other result, even a failure reported in a message box, is followed by calcStatus so
        /// the view shows what the checker now reports.
        /// </summary>
        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            CLI.QuabevelForRevitLicenseCheck lq = new CLI.QuabevelForRevitLicenseCheck();
            LicenseCheckResult res = lq.activateLicense(_licenseEmail, _password);
            if (res == LicenseCheckResult.USER_UNKNOWN)
                LicenseStatus = LicenseStatusType.ACTIVATION_FAILED;
            else
            {
                if (res != LicenseCheckResult.OK)
                    MessageBox.Show(this, "Activation has failed (Details: " + res.ToString() + ").", "Activation failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                calcStatus();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Switches the view into password-change mode. The change-password handlers below leave
        /// this mode by recomputing the status.
        /// </summary>
        private void ChangePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseStatus = LicenseStatusType.PASSWORD_CHANGE;
            PasswordCanBeChanged = false;
        }

        private void ChangePassword_OnCanceled(object sender, RoutedEventArgs e)
        {
            calcStatus();
        }

        private void ChangePassword_OnChanged(object sender, RoutedEventArgs e)
        {
            calcStatus();
        }

        /// <summary>
        /// Opens the link with the shell's default handler. Any exception while launching is
        /// swallowed with no message.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Forces the unlicensed state without consulting the checker, so the email and password
        /// entry view can be shown again.
        /// </summary>
        private void EnterDataButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseStatus = LicenseStatusType.NO_LICENSE;
            LicenseValid = false;
            PasswordCanBeChanged = false;
        }

        /// <summary>
        /// If the browser can't be started, the order address is shown in a message box instead.
        /// </summary>
        private void OrderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://vendor.example/Order") { UseShellExecute = true });
            }
            catch
            {
                MessageBox.Show("Unfortunately, I was not able to open a browser window. To purchase a license, please visit https://vendor.example/Order.");
            }
        }

        private void SurveyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://survey.example/form") { UseShellExecute = true });
            }
            catch
            {
                MessageBox.Show("Unfortunately, I was not able to open a browser window. To participate in the survey, please visit https://survey.example/form.");
            }
        }
    }
}
