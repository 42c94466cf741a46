/*
 * Backs a settings window whose XAML binds to the window itself, exposing converter, license,
 * update, logging and project-source settings as properties that raise PropertyChanged through
 * OnPropertyChanged. License and update data are fetched on background tasks the first time their
 * tab is selected while the matching mode is still UNKNOWN. The license buttons refresh that data
 * after every activation, deactivation or password-change outcome. Logging values are reloaded
 * from Properties.Settings.Default whenever the logging tab is shown and are written back only on
 * Apply, and the processing path also waits for its own Apply button. Project sources come from
 * the shared ProjectSourcesManager collection, so removing one here also changes the manager's
 * list before it is written back.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ModernWpf.Controls;
using CLI;
using System.IO;
using Logging;
using Quabevel;
using UIComponents.Dialogs;

namespace UIComponents
{
    /// <summary>
    /// Interaktionslogik für SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned in the constructor to the very collection held by
        /// ProjectSourcesManager.Instance, so adding or removing items through this property
        /// changes the manager's list as well.
        /// </summary>
        public ObservableCollection<ProjectSources.ProjectSource> Sources { get; set; }

        #region Settings Page - General

        /// <summary>
        /// Drives the converter Apply button: true only after the path selector reports a valid
        /// path, and reset to false once the path has been saved.
        /// </summary>
        private bool _converterSettingsChanged = false;

        /// <summary>
        /// Holds the last valid path reported by the path selector. An invalid path later on leaves
        /// this value untouched and only clears ConverterSettingsChanged.
        /// </summary>
        private string _processingPath;

        public bool ConverterSettingsChanged
        {
            get { return _converterSettingsChanged; }
            set
            {
                _converterSettingsChanged = value;
                OnPropertyChanged("ConverterSettingsChanged");
            }
        }

        #endregion

        #region Settings Page - Licensing

        /// <summary>
        /// UNKNOWN means the license data has not been fetched yet; TabControl_SelectionChanged
        /// relies on this to decide whether to load it.
        /// </summary>
        private ModeLicenseTabType _modeLicenseTab = ModeLicenseTabType.UNKNOWN;

        public ModeLicenseTabType ModeLicenseTab
        {
            get { return _modeLicenseTab; }
            set
            {
                _modeLicenseTab = value;
                OnPropertyChanged("ModeLicenseTab");
            }
        }

        private string _licenseEmail = "";

        public string LicenseEmail
        {
            get { return _licenseEmail; }
            set
            {
                _licenseEmail = value;
                OnPropertyChanged("LicenseEmail");
            }
        }

        private string _licensePassword = "";




        /// <summary>
        /// Collapsed, unlike Hidden, also frees the element's layout space, so options hidden for a
        /// product leave no gap.
        /// </summary>
        internal static void SetVisible(UIElement element, bool condition) =>
    element.Visibility = condition
        ? Visibility.Visible
        : Visibility.Collapsed;

        /// <summary>
        /// Runs the license queries on a thread-pool task and publishes the results through the
        /// bound properties. It is awaited on first display of the license tab and after
        /// activation, deactivation and the password-change outcomes.
        /// </summary>
        private async Task updateLicenseInfo()
        {
            await Task.Run(() =>
            {
                QuabevelForRevitLicenseCheck licenseCheck = new QuabevelForRevitLicenseCheck();

                // The tab shows the licensed or unlicensed layout based solely on whether check()
                // returns OK, independent of the detailed state read below.
                ModeLicenseTab = (licenseCheck.check() == LicenseCheckResult.OK) ? ModeLicenseTabType.HASLIC : ModeLicenseTabType.NOLIC;

                // Kept as the displayed type when licenseState fails, so the label falls back to
                // this default rather than staying empty.
                string licenseType = "Subscription"; // Default
                string additional = "";
                bool offline = false;

                // Of these outputs only RemainingDays, IsExpired, IsInGracePeriod and
                // alActiveLabel are used below.
                LicenseCheckResult res = licenseCheck.licenseState(out int RemainingDays, out bool IsExpired, out bool IsLocalFloatingActive, out bool IsOfflineActive, out bool IsInGracePeriod, out bool IsRemoteFloatingActive,out string alActiveLabel);

                if (res == LicenseCheckResult.OK)
                {
                    LicenseRemainingDays = RemainingDays.ToString();
                    // The end date is today plus the remaining days. With 30 days left it is the
                    // date 30 days ahead, formatted with the current culture's short date pattern.
                    DateTime now = System.DateTime.Today;
                    DateTime lfd = now.AddDays(RemainingDays);
                    LicenseFinalDate = lfd.ToShortDateString();
                    LicenseIsExpired = IsExpired;

                    if (licenseCheck.isOfflineActivated(ref offline) == LicenseCheckResult.OK && offline)
                        additional = " (Offline)";
                    // Checked after the offline test, so a license that is both offline and in
                    // grace shows " (Grace Period)", not " (Offline)".
                    if (IsInGracePeriod)
                        additional = " (Grace Period)";
                    licenseType = alActiveLabel.ToString();
                }

                LicenseCheckResult resId;
                string email;
                string password = "";
                // Only the email output is used; the returned password is discarded.
                resId = licenseCheck.id(out email, out password);

                if (resId == LicenseCheckResult.OK)
                    LicenseEmail = email;
                // A trial overrides the type label, but the suffix is still appended. An offline
                // trial therefore reads "Trial (Offline)".
                LicenseType = licenseCheck.Trial ? "Trial" : licenseType;
                LicenseType += additional;
                // Only ever raised to true; nothing in this window sets the flag back to false.
                if (offline) LicenseOfflineActivated = true;
            });
        }

        #region Form handling

        public string LicenseType
        {
            get { return _licenseType; }
            set
            {
                _licenseType = value;
                OnPropertyChanged("LicenseType");
            }
        }
        public bool LicenseIsExpired
        {
            get { return _licenseIsExpired; }
            set
            {
                _licenseIsExpired = value;
                OnPropertyChanged("LicenseIsExpired");
            }
        }

        public string LicenseFinalDate
        {
            get { return _licenseFinalDate; }
            set
            {
                _licenseFinalDate = value;
                OnPropertyChanged("LicenseFinalDate");
            }
        }
        public string LicenseRemainingDays
        {
            get { return _licenseRemainingDays; }
            set
            {
                _licenseRemainingDays = value;
                OnPropertyChanged("LicenseRemainingDays");
            }
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be data-bound, so the text
        /// is copied by hand into the field used for activation.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _licensePassword = (sender as PasswordBox).Password;
            LicensePasswordFilled = !String.IsNullOrEmpty(_licensePassword);
        }

        /// <summary>
        /// Both outcomes of the password-change view return the tab to the licensed layout and
        /// re-query the license, so the displayed data reflects whatever the change did.
        /// </summary>
        private async void ChangePassword_OnChanged(object sender, RoutedEventArgs e)
        {
            ModeLicenseTab = ModeLicenseTabType.HASLIC;
            await updateLicenseInfo();
        }

        private async void ChangePassword_OnCanceled(object sender, RoutedEventArgs e)
        {
            ModeLicenseTab = ModeLicenseTabType.HASLIC;
            await updateLicenseInfo();
        }

        private bool _licenseIsExpired = false;
        private string _licenseType = "";
        private string _licenseFinalDate = "";

        #endregion

        #region Form input validation

        private string _licenseRemainingDays = "";

        /// <summary>
        ///     Has password enter in password change process (enables/disable save button)
        /// </summary>
        private bool _licensePasswordFilled = false;

        public bool LicensePasswordFilled
        {
            get { return _licensePasswordFilled; }
            set
            {
                _licensePasswordFilled = value;
                OnPropertyChanged("LicensePasswordFilled");
            }
        }

        /// <summary>
        ///     Whether current license is "Offline" activated
        /// </summary>
        private bool _licenseOfflineActivated = false;

        public bool LicenseOfflineActivated
        {
            get { return _licenseOfflineActivated; }
            set
            {
                _licenseOfflineActivated = value;
                OnPropertyChanged("LicenseOfflineActivated");
            }
        }

        #endregion

        #endregion

        #region Settings Page - Logging

        /// <summary>
        /// The four logging fields mirror Properties.Settings.Default and Log.LogInitFailed for
        /// display; edits stay here until FileLogApplyButton_Click stores them.
        /// </summary>
        private bool _fileLogEnabled = false;

        public bool FileLogEnabled
        {
            get { return _fileLogEnabled; }
            set
            {
                _fileLogEnabled = value;
                OnPropertyChanged("FileLogEnabled");
            }
        }

        private int _fileLogLevel = 0;

        public int FileLogLevel
        {
            get { return _fileLogLevel; }
            set
            {
                _fileLogLevel = value;
                OnPropertyChanged("FileLogLevel");
            }
        }

        private string _fileLogPath = "";

        public string FileLogPath
        {
            get { return _fileLogPath; }
            set
            {
                _fileLogPath = value;
                OnPropertyChanged("FileLogPath");
            }
        }

        private bool _fileLogFailed = false;

        public bool FileLogFailed
        {
            get { return _fileLogFailed; }
            set
            {
                _fileLogFailed = value;
                OnPropertyChanged("FileLogFailed");
            }
        }

        #endregion

        #region Settings Page - Order / Trial / Manage Billing visibility

        /// <summary>
        /// These three visibilities are computed on every read from EnvConfig.Product and raise no
        /// change notification, so they are fixed for the window's lifetime.
        /// </summary>
        public Visibility RequestTrialVisibility
        {
            get => Quabevel.EnvConfig.Product == Quabevel.EnvConfig.ProductType.QstreamForRevit
                ? Visibility.Collapsed
                : Visibility.Visible;
        }
        public Visibility OrderVisibility
        {
            get => Quabevel.EnvConfig.Product == Quabevel.EnvConfig.ProductType.QstreamForRevit
                ? Visibility.Collapsed
                : Visibility.Visible;
        }
        public Visibility ManageBillingVisibility
        {
            get => Quabevel.EnvConfig.Product == Quabevel.EnvConfig.ProductType.QstreamForRevit
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        #endregion

        #region Settings Page - Updates

        /// <summary>
        /// UNKNOWN marks update info as not yet fetched, which TabControl_SelectionChanged uses to
        /// trigger the first lookup.
        /// </summary>
        private ModeUpdateTabType _modeUpdateTab = ModeUpdateTabType.UNKNOWN;

        public ModeUpdateTabType ModeUpdateTab
        {
            get { return _modeUpdateTab; }
            set
            {
                _modeUpdateTab = value;
                OnPropertyChanged("ModeUpdateTab");
            }
        }

        private string _updateVersionCurrent = "";

        public string UpdateVersionCurrent
        {
            get { return _updateVersionCurrent; }
            set
            {
                _updateVersionCurrent = value;
                OnPropertyChanged("UpdateVersionCurrent");
            }
        }

        private string _updateVersionLatest = "";

        public string UpdateVersionLatest
        {
            get { return _updateVersionLatest; }
            set
            {
                _updateVersionLatest = value;
                OnPropertyChanged("UpdateVersionLatest");
            }
        }

        public string DownloadUrl { get; set; }

        /// <summary>
        /// Compares the installed version with the latest one reported for the "release" and
        /// "win64" arguments on a thread-pool task, then sets the update mode and both version
        /// strings.
        /// </summary>
        private async Task updateSoftwareUpdateInfo()
        {
            await Task.Run(() =>
            {
                QuabevelForRevitLicenseCheck licenseCheck = new QuabevelForRevitLicenseCheck();

                string cur_version = licenseCheck.CurrentVersion;
                ProductInfo prod_info = new ProductInfo();
                LicenseCheckResult result = licenseCheck.latestVersion(ref prod_info, "release", "win64");
                // The empty-string test must come first, because new Version("") throws. Version
                // compares each part numerically, so "1.4.2" < "1.10.0" holds and yields
                // UPDATEPOSSIBLE, although a plain string comparison would order them the other
                // way.
                if (result == LicenseCheckResult.OK && prod_info.Version != "" &&
                    new Version(cur_version) < new Version(prod_info.Version))
                {
                    ModeUpdateTab = ModeUpdateTabType.UPDATEPOSSIBLE;
                }
                else
                {
                    ModeUpdateTab = ModeUpdateTabType.NOUPDATE;
                }

                // Set whatever the result was, so a failed lookup shows the current version and
                // whatever Version the ProductInfo holds.
                UpdateVersionCurrent = cur_version;
                UpdateVersionLatest = prod_info.Version;
            });
        }

        /// <summary>
        /// UseShellExecute lets the shell open the link with its associated handler. Errors from
        /// starting the process are ignored, so a failed launch leaves the window unchanged.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                var psi = new ProcessStartInfo()
                {
                    FileName = e.Uri.ToString(),
                    UseShellExecute = true,
                };

                Process.Start(psi);
            }
            catch
            {

            }

        }

        #endregion

        #region Settings Page - Logging

        /// <summary>
        /// Runs each time the logging tab is selected, so unsaved edits are replaced by the stored
        /// settings.
        /// </summary>
        private void initFileLogSettings()
        {
            FileLogEnabled = Properties.Settings.Default.FileLogEnabled;
            FileLogLevel = Properties.Settings.Default.FileLogLevel;
            FileLogPath = Properties.Settings.Default.FileLogPath;
            FileLogFailed = Log.LogInitFailed;

            // The default path only fills the field for display; it is written to the settings
            // only if the user presses Apply.
            if (String.IsNullOrEmpty(FileLogPath))
                FileLogPath = Log.DefaultLogFilePath();
        }

        /// <summary>
        /// The values are saved first so Debugging.UpdateLogState sees them. Log.LogInitFailed is
        /// read afterwards so the failure flag shows the state after that call.
        /// </summary>
        private void FileLogApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.FileLogPath = FileLogPath;
            Properties.Settings.Default.FileLogLevel = FileLogLevel;
            Properties.Settings.Default.FileLogEnabled = FileLogEnabled;
            Properties.Settings.Default.Save();

            Debugging.UpdateLogState();

            FileLogFailed = Log.LogInitFailed;
        }

        /// <summary>
        ///     Let user select a new file log path
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event properties</param>
        private void SelectFileLogPathButton_Click(object sender, RoutedEventArgs e)
        {
            var selector = new SaveFileDialog()
            {
                Title = "Choose File Name for Log File",
                OverwritePrompt = true,
                Filter = "Text Files|*.txt"
            };

            bool? fileSelected = selector.ShowDialog(this);

            // ShowDialog returns false or null when the dialog is dismissed; the current path is
            // then kept.
            if (!fileSelected.HasValue || !fileSelected.Value)
                return;

            FileLogPath = selector.FileName;
        }

        #endregion

        public SettingsWindow()
        {
            // DataContext is set before InitializeComponent so the XAML bindings to this window's
            // properties resolve while the controls are created.
            DataContext = this;

            // Attach new project source provider
            ProjectSources.ProjectSourcesManager sourcesInstance = ProjectSources.ProjectSourcesManager.Instance;

            // The manager is shared, so sources are read from settings only when its list is still
            // empty, and any loaded list is reused as it is.
            if (!sourcesInstance.Sources.Any())
                sourcesInstance.ReadSettings();

            this.Sources = sourcesInstance.Sources;

            // GUI init and final properties

            InitializeComponent();

            // Init Layout options by Product
            var prod = EnvConfig.Product;

            // Runs after InitializeComponent because the named option items exist only once the
            // XAML has been loaded. License and update options appear for both products, and
            // converter options for every product except QstreamForRevit.
            SetVisible(LicenseOptionItem, prod == EnvConfig.ProductType.QuabevelForRevit || prod == EnvConfig.ProductType.QstreamForRevit);
            SetVisible(UpdateOptionItem, prod == EnvConfig.ProductType.QuabevelForRevit || prod == EnvConfig.ProductType.QstreamForRevit);
            SetVisible(ConverterOptionItem, prod != EnvConfig.ProductType.QstreamForRevit);

            // The default branch matches the QuabevelForRevit choice, so any other product type
            // gets the same download location.
            DownloadUrl = (Quabevel.EnvConfig.Product) switch
            {
                EnvConfig.ProductType.QuabevelForRevit => "https://vendor.example/Download",
                EnvConfig.ProductType.QstreamForRevit => "https://vendor.example/release/QStream/",
                _ => "https://vendor.example/Download"
            };
        }

        // user input handling

        public void OpenProjectSourcePage()
        {
            // Selecting a tab raises SelectionChanged, so when MainTabControl is the event's
            // source, TabControl_SelectionChanged runs the same lazy loading as a user click.
            SourcesTab.IsSelected = true;
        }

        public void OpenLicenseSettingsPage()
        {
            LicenseTab.IsSelected = true;
        }

        public void OpenUpdateSettingsPage()
        {
            UpdateTab.IsSelected = true;
        }

        public void OpenConverterSettingsPage()
        {
            ConverterTab.IsSelected = true;
        }

        public void OpenGeneralSettingsPage()
        {
            // The general page is reached by selecting the first entry of GeneralSettingsListView
            // rather than a tab.
            GeneralSettingsListView.SelectedIndex = 0;
        }

        public void OpenLogSettingsPage()
        {
            LoggingTab.IsSelected = true;
        }

        private void TempPathSelector_PathChanged(object sender, LocalPathSelector.PathChangedArgs e)
        {
            // A null or empty path is ignored entirely, so neither the stored path nor
            // ConverterSettingsChanged changes.
            if (e.Path == null || e.Path == "") return;       

            if((sender as LocalPathSelector).IsValid)
                _processingPath = e.Path;

            ConverterSettingsChanged = (sender as LocalPathSelector).IsValid;
        }

        private void ConverterApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Saves whatever valid path was last reported; the flag then drops to false until the
            // selector reports another valid path.
            Properties.Settings.Default.ProcessingPath = _processingPath;
            Properties.Settings.Default.Save();

            ConverterSettingsChanged = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanged is null when no binding has subscribed, so the event is raised only if
        /// it has handlers.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void AddSourceButton_Click(object sender, RoutedEventArgs e)
        {
            var wizardWindow = new Dialogs.AddSourceWizard.AddSourceWizard(false);

            // Select Source Page
            wizardWindow.ShowSourceSelection();

            // The owner is set before ShowDialog, which blocks until the wizard closes and keeps
            // it in front of this window.
            wizardWindow.Owner = this;
            wizardWindow.ShowDialog();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window that was opened with ShowDialog, which then
            // returns false.
            this.DialogResult = false;
        }

        private void DeleteSourceButton_Click(object sender, RoutedEventArgs e)
        {
            // The source is taken from the clicked element's DataContext, which inside the item
            // template is the ProjectSource of that row.
            var sender_elem = sender as System.Windows.FrameworkElement;
            var source = sender_elem.DataContext as ProjectSources.ProjectSource;

            var result = MessageBox.Show(this, "This will remove this data source from your list. All your data will be kept intact. Are you sure to detach this source?",
                "Detach source?", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes)
                return;

            // After confirmation the source is shut down, then removed from the shared collection
            // so the bound list updates. WriteSettings runs only after that, so the stored list no
            // longer contains it.
            source.Shutdown(true);
            this.Sources.Remove(source);

            ProjectSources.ProjectSourcesManager.Instance.WriteSettings();
            TrackedEventsUIC.SourceRemoved(source);
        }

        /// <summary>
        /// Activation runs on the calling thread with the email and password kept in the fields.
        /// The result is logged, failures are mapped to a caption, message and suggestion, and the
        /// license data is refreshed whatever the result.
        /// </summary>
        private async void LicenseActivateButton_Click(object sender, RoutedEventArgs e)
        {
            QuabevelForRevitLicenseCheck licenseCheck = new QuabevelForRevitLicenseCheck();
            LicenseCheckResult result = licenseCheck.activateLicense(_licenseEmail, _licensePassword);
            Logging.LoggingSentry.Write("LicenseActivation", "LicenseCheckResult", result.ToString());

            if (result != LicenseCheckResult.OK)
            {
                LicenseCheckResult errorCode = result;

                string errorMessage;
                string caption;
                string suggestion;

                switch (errorCode)
                {
                    case LicenseCheckResult.INVALID_PASSWORD:
                        caption = "Login failed";
                        errorMessage = "The email or password you entered is incorrect.";
                        suggestion = "Please double-check your credentials. If you've forgotten your password, use the \"Forgot Password\" link below.";
                        break;

                    case LicenseCheckResult.CONNECTION_ERROR:
                        caption = "No Internet Connection";
                        errorMessage = "We couldn't verify your license because you’re currently offline.";
                        suggestion = "Please check your internet connection and try again.";
                        break;

                    case LicenseCheckResult.TIMEOUT:
                        caption = "Connection Timed Out";
                        errorMessage = "We couldn't reach the verification server.";
                        suggestion = "Check your signal strength, firewall, or proxy configuration. Contact IT if you are behind a corporate proxy.";
                        break;

                    case LicenseCheckResult.NO_LIC_ASSIGNED:
                        caption = "No License Assigned";
                        errorMessage = $"We found your account, but there is no active license for {Quabevel.EnvConfig.ProductName} associated with it.";
                        suggestion = "Ensure your subscription is active or contact your administrator to assign a seat to your account.";
                        break;

                    default:
                        caption = "Activation failed";
                        // Any code without its own case, expiry included, falls here, and the raw
                        // result name is shown so it can be quoted to support.
                        errorMessage = $"Activation has failed. Your license is expired, not valid or the internet connection does not work. (Detail: {result.ToString()}).\n";
                        suggestion = "If the problem persists, contact our technical support.";
                        break;
                }

                // Show the combined message
                MessageBox.Show(this,
                                $"{errorMessage}\n\n{suggestion}",
                                caption,
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
            }



            // Reached after success and after a dismissed error alike, so the tab always reflects
            // the license state after the attempt.
            await updateLicenseInfo();
        }

        private async void LicenseDeactivateButton_Click(object sender, RoutedEventArgs e)
        {
            QuabevelForRevitLicenseCheck licenseCheck = new QuabevelForRevitLicenseCheck();
            // As with activation, the license info is refreshed afterwards even if deactivation
            // failed.
            LicenseCheckResult result = licenseCheck.deactivateLicense();

            if (result != LicenseCheckResult.OK)
            {
                string message = $"Something went wrong with the deactivation ({result.ToString()}). Please check your internet connection.";
                MessageBox.Show(this, message, "Deactivation failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            await updateLicenseInfo();
        }

        private void CopyClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard.SetText can throw when another process holds the clipboard; the
                // exception is ignored and nothing is copied.
                System.Windows.Clipboard.SetText(
                    "Trial: https://vendor.example/Trial\n" +
                    "Purchase: https://vendor.example/Order\n" +
                    "Licenses: https://users.licensespring.com/login\n" +
                    "Billing: https://billing.stripe.com/p/login/BILLING_PORTAL_ID");
            }
            catch { }
        }

        private void LicenseChangePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // Only switches the license tab into its password-change layout; the change handlers
            // above later return it to HASLIC.
            ModeLicenseTab = ModeLicenseTabType.PASSWORDCHANGE;
        }

        private async void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that bubbles up from nested selectors such as
            // list views, so events that do not come from MainTabControl itself are ignored.
            if (e.Source != MainTabControl) return;

            // License and update info are loaded only while their mode is still UNKNOWN, so
            // switching back to those tabs does not query again.
            if (LicenseTab.IsSelected && ModeLicenseTab == ModeLicenseTabType.UNKNOWN)
            {
                await updateLicenseInfo();
            }

            if (UpdateTab.IsSelected && ModeUpdateTab == ModeUpdateTabType.UNKNOWN)
            {
                await updateSoftwareUpdateInfo();
            }

            if (LoggingTab.IsSelected)
            {
                initFileLogSettings();
            }
        }
    }
}
