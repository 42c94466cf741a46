using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Shapes;
using UIComponents.Dialogs.AddSourceWizard;
using UIComponents.ProjectSources;
using UIComponents.Properties;
using CLI;
using System.ComponentModel;
using System.Net.Http;
using Newtonsoft.Json;
using ModernWpf.Controls;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;


namespace UIComponents
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        public ObservableCollection<ProjectSource> Sources { get; set; }

        private bool _converterSettingsChanged;
        public bool ConverterSettingsChanged
        {
            get { return _converterSettingsChanged; }
            set
            {
                _converterSettingsChanged = value;
                OnPropertyChanged("ConverterSettingsChanged");
            }
        }

        private ModeLicenseTabType _modeLicenseTab = ModeLicenseTabType.UNKNOWN;

        public ModeLicenseTabType ModeLicenseTab
        {
            get => _modeLicenseTab;
            set
            {
                _modeLicenseTab = value;
                OnPropertyChanged("ModeLicenseTab");
            }
        }
        
        private string _licenseEmail = "";
        
        public string LicenseEmail
        {
            get => _licenseEmail;
            set
            {
                _licenseEmail = value;
                OnPropertyChanged("LicenseEmail");
            }
        }
        
        private string _licensePassword = "";

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _licensePassword = (sender as PasswordBox).Password;
            LicensePasswordFilled = !String.IsNullOrEmpty(_licensePassword);
        }
        
        
        private string _licenseType = "";
        public string LicenseType
        {
            get => _licenseType;
            set
            {
                _licenseType = value;
                OnPropertyChanged("LicenseType");
            }
        }
        
        private bool _licenseIsExpired = false;
        public bool LicenseIsExpired
        {
            get => _licenseIsExpired;
            set
            {
                _licenseIsExpired = value;
                OnPropertyChanged("LicenseIsExpired");
            }
        }
        
        private string _licenseFinalDate = "";
        public string LicenseFinalDate
        {
            get => _licenseFinalDate;
            set
            {
                _licenseFinalDate = value;
                OnPropertyChanged("LicenseFinalDate");
            }
        }
        
        private string _licenseRemainingDays = "";
        public string LicenseRemainingDays
        {
            get => _licenseRemainingDays;
            set
            {
                _licenseRemainingDays = value;
                OnPropertyChanged("LicenseRemainingDays");
            }
        }
        
        
        private bool _licensePasswordFilled = false;
        public bool LicensePasswordFilled
        {
            get => _licensePasswordFilled;
            set
            {
                _licensePasswordFilled = value;
                OnPropertyChanged("LicensePasswordFilled");
            }
        }
        
        
        private bool _licenseOfflineActivated = false;
        public bool LicenseOfflineActivated
        {
            get => _licenseOfflineActivated;
            set
            {
                _licenseOfflineActivated = value;
                OnPropertyChanged("LicenseOfflineActivated");
            }
        }
        
        private bool _fileLogEnabled;
        public bool FileLogEnabled
        {
            get => _fileLogEnabled;
            set
            {
                _fileLogEnabled = value;
                OnPropertyChanged("FileLogEnabled");
            }
        }
        
        private int _fileLogLevel;
        public int FileLogLevel
        {
            get => _fileLogLevel;
            set
            {
                _fileLogLevel = value;
                OnPropertyChanged("FileLogLevel");
            }
        }
        
        private string _fileLogPath;
        public string FileLogPath
        {
            get => _fileLogPath;
            set
            {
                _fileLogPath = value;
                OnPropertyChanged("FileLogPath");
            }
        }

        private bool _fileLogFailed;
        public bool FileLogFailed
        {
            get => _fileLogFailed;
            set
            {
                _fileLogFailed = value;
                OnPropertyChanged("FileLogFailed");
            }
        }

        
        public Visibility RequestTrialVisibility => Quabevel.EnvConfig.Product == Quabevel.EnvConfig.ProductType.QstreamForRevit
            ? Visibility.Collapsed
            : Visibility.Visible;
        
        public Visibility OrderVisibility => Quabevel.EnvConfig.Product == Quabevel.EnvConfig.ProductType.QstreamForRevit
            ? Visibility.Collapsed
            : Visibility.Visible;
            
            
        public Visibility ManageBillingVisibility => Quabevel.EnvConfig.Product == Quabevel.EnvConfig.ProductType.QstreamForRevit
            ? Visibility.Collapsed
            : Visibility.Visible;
            

        private Task updateLicenseInfo()
        {
            return Task.Run(() =>
            {
                // initialize license check
                var lic = new CLI.QuabevelForRevitLicenseCheck();

                // license check
                ModeLicenseTab = (lic.check() == CLI.LicenseCheckResult.CheckSucceeded)
                    ? ModeLicenseTabType.HASLIC
                    : ModeLicenseTabType.NOLIC;
                var licenseType = "Subscription";
                string activationType = "";
                bool offlineActivated = false;

                // get license state
                int remainingDays;
                bool licenseIsExpired;
                bool test;
                bool standalone;
                bool com;
                bool inGracePeriod;
                string ft;
                CLI.LicenseCheckResult licenseStateResult = lic.licenseState(out remainingDays, out licenseIsExpired, out test, out standalone, out com, out inGracePeriod, out ft);
                if (licenseStateResult == CLI.LicenseCheckResult.CheckSucceeded)
                {
                    LicenseRemainingDays = remainingDays.ToString();
                    var finalDate = DateTime.Today.AddDays(remainingDays);
                    LicenseFinalDate = finalDate.ToShortDateString();
                    LicenseIsExpired = licenseIsExpired;
                    if(lic.isOfflineActivated(ref offlineActivated) == CLI.LicenseCheckResult.CheckSucceeded)
                        if(offlineActivated)
                            activationType = " (Offline)";
                    if (inGracePeriod) activationType = " (Grace Period)";
                    licenseType = ft.ToString();
                }

                // user check
                string email, devId;
                CLI.LicenseCheckResult id = lic.id(out email, out devId);
                if (id == CLI.LicenseCheckResult.CheckSucceeded)
                    LicenseEmail = email;
                LicenseType = lic.Trial ? "Trial" : licenseType;
                LicenseType += activationType;
                if (offlineActivated) this.LicenseOfflineActivated = true;
            });
        }
        
        public SettingsWindow()
        {
            this.DataContext = this;
            
            // get a reference to the sources manager
            ProjectSourcesManager SourcesManager = ProjectSourcesManager.Instance;

            // see if we have a list, if not, try to read again
            if (SourcesManager.Sources.Any() == false)
            {
                // try again reading settings
                SourcesManager.ReadSettings();
            }

            // assign as source
            this.Sources = SourcesManager.Sources;

            InitializeComponent();

            
            Quabevel.EnvConfig.ProductType product = Quabevel.EnvConfig.Product;
            
            setVisibility(this.LicenseOptionItem, product == Quabevel.EnvConfig.ProductType.QuabevelForRevit || product == Quabevel.EnvConfig.ProductType.QstreamForRevit);
            setVisibility(this.UpdateOptionItem, product == Quabevel.EnvConfig.ProductType.QuabevelForRevit || product == Quabevel.EnvConfig.ProductType.QstreamForRevit);
            setVisibility(this.ConverterOptionItem, product != Quabevel.EnvConfig.ProductType.QstreamForRevit);
            DownloadUrl = Quabevel.EnvConfig.Product switch
            {
                Quabevel.EnvConfig.ProductType.QuabevelForRevit => "https://vendor.example/Download",
                Quabevel.EnvConfig.ProductType.QstreamForRevit => "https://vendor.example/release/QStream/",
                _ => "https://vendor.example/Download"
            };
        }

        public void OpenProjectSourcePage()
        {
            this.SourcesTab.IsSelected = true;
        }

        public void OpenLicenseSettingsPage()
        {
            this.LicenseTab.IsSelected = true;
        }

        public void OpenUpdateSettingsPage()
        {
            this.UpdateTab.IsSelected = true;
        }
        
        public void OpenConverterSettingsPage()
        {
            this.ConverterTab.IsSelected = true;
        }
        
        public void OpenGeneralSettingsPage()
        {
            this.GeneralSettingsListView.SelectedIndex = 0;
        }

        public void OpenLogSettingsPage()
        {
            this.LoggingTab.IsSelected = true;
        }
        
        private void TempPathSelector_PathChanged(object sender, LocalPathSelector.PathChangedArgs e)
        {
            if (e.Path == null || e.Path == "") return;
            if ((sender as LocalPathSelector).IsValid) _processingPath = e.Path;
            ConverterSettingsChanged = true;
        }
        
        
        private void ConverterApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.ProcessingPath = _processingPath;
            Settings.Default.Save();
            ConverterSettingsChanged = false;
        }
        
        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void AddSourceButton_Click(object sender, RoutedEventArgs e)
        {
            var wizard = new AddSourceWizard(false);
            wizard.ShowSourceSelection();
            wizard.Owner = this;
            var settings = wizard.ShowDialog();
        }
        
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void DeleteSourceButton_Click(object sender, RoutedEventArgs e)
        {
            // find out which source to remove
            var source = (sender as FrameworkElement).DataContext as ProjectSource;

            // ask user to really remove this source
            var result = MessageBox.Show(this,
                "This will remove this data source from your list. All your data will be kept intact. Are you sure to detach this source?",
                "Detach source?", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;

            // clean-up
            source.Shutdown(true);

            // remove from list
            this.Sources.Remove(source);

            // write all settings back
            ProjectSourcesManager.Instance.WriteSettings();

            // track
            TrackedEventsUIC.SourceRemoved(source);
        }

        private async void LicenseActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // initialize license check
            var lic = new CLI.QuabevelForRevitLicenseCheck();

            // activation
            var activationResult = lic.activateLicense(_licenseEmail, _licensePassword);
            
            // log result
            Logging.LoggingSentry.Write("LicenseActivation","LicenseCheckResult", activationResult.ToString());
            
            if (activationResult != CLI.LicenseCheckResult.CheckSucceeded)
            {
                // --- LOGIC TO DETERMINE MESSAGE ---
                string title;
                string message;
                string instruction;

                switch (activationResult)
                {
                    case CLI.LicenseCheckResult.InvalidEmailPasswordCombination:
                        // USER ERROR: Wrong email or password
                        title = "Login failed";
                        message = "The email or password you entered is incorrect.";
                        instruction = "Please double-check your credentials. If you've forgotten your password, use the \"Forgot Password\" link below.";
                        break;

                    case CLI.LicenseCheckResult.NoInternetConnection:
                        // ENVIRONMENT ERROR: Offline
                        title = "No Internet Connection";
                        message = "We couldn't verify your license because you’re currently offline.";
                        instruction = "Please check your internet connection and try again.";
                        break;

                    case CLI.LicenseCheckResult.ConnectionTimeout:
                        // ENVIRONMENT ERROR: Firewall/Proxy/Slow Net
                        title = "Connection Timed Out";
                        message = "We couldn't reach the verification server.";
                        instruction = "Check your signal strength, firewall, or proxy configuration. Contact IT if you are behind a corporate proxy.";
                        break;

                    case CLI.LicenseCheckResult.NoMatchingLicense:
                        // LICENSING ERROR: Logged in, but no valid seat
                        title = "No License Assigned";
                        message = $"We found your account, but there is no active license for {Quabevel.EnvConfig.ProductName} associated with it.";
                        instruction = "Ensure your subscription is active or contact your administrator to assign a seat to your account.";
                        break;

                    default:
                        // UNKNOWN ERROR
                        title = "Activation failed";
                        message = $"Activation has failed. Your license is expired, not valid or the internet connection does not work. (Detail: {activationResult.ToString()}).\n";
                        instruction = "If the problem persists, contact our technical support.";
                        break;
                }
                
                // --- SHOW MESSAGE ---
                MessageBox.Show(
                    this,
                    $"{message}\n\n{instruction}",
                    title,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            await updateLicenseInfo();
        }

        private async void LicenseDeactivateButton_Click(object sender, RoutedEventArgs e)
        {
            var lic = new CLI.QuabevelForRevitLicenseCheck();
            var r = lic.deactivateLicense();
            if (r != CLI.LicenseCheckResult.CheckSucceeded)
            {
                var info =
                    $"Something went wrong with the deactivation ({r.ToString()}). Please check your internet connection.";
                MessageBox.Show(
                    this,
                    info,
                    "Deactivation failed",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            await updateLicenseInfo();
            
        }

        private void CopyClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = 
                    $"Trial: https://vendor.example/Trial\n" +
                    $"Purchase: https://vendor.example/Order\n" +
                    $"Licenses: https://users.licensespring.com/login\n" +
                    $"Billing: https://billing.stripe.com/p/login/BILLING_PORTAL_ID";
                Clipboard.SetText(text);
            }
            catch
            {
                // ignoored
            }
        }

        private void LicenseChangePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            ModeLicenseTab = ModeLicenseTabType.PASSWORDCHANGE;
        }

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

        private ModeUpdateTabType updateModeUpdateTab = ModeUpdateTabType.UNKNOWN;
        
        public ModeUpdateTabType ModeUpdateTab
        {
            get => updateModeUpdateTab;
            set
            {
                updateModeUpdateTab = value;
                OnPropertyChanged("ModeUpdateTab");
            }
        }
        
        private string _updateVersionCurrent = "";
        public string UpdateVersionCurrent
        {
            get => _updateVersionCurrent;
            set
            {
                _updateVersionCurrent = value;
                OnPropertyChanged("UpdateVersionCurrent");
            }
        }
        
        private string _updateVersionLatest = "";
        public string UpdateVersionLatest
        {
            get => _updateVersionLatest;
            set
            {
                _updateVersionLatest = value;
                OnPropertyChanged("UpdateVersionLatest");
            }
        }
        
        public string DownloadUrl { get; set; }


        internal static void setVisibility(UIElement element, bool condition) => element.Visibility = condition? Visibility.Visible : Visibility.Collapsed;
        private Task updateSoftwareUpdateInfo()
        {
            return Task.Run(() =>
            {
                // initialize license check
                var lic = new CLI.QuabevelForRevitLicenseCheck();

                var currentVersion = lic.CurrentVersion;
                CLI.ProductInfo productInfo = new ProductInfo();
                var latestVersionResult = lic.latestVersion(ref productInfo, "release", "win64");
                if (latestVersionResult == CLI.LicenseCheckResult.CheckSucceeded &&
                    productInfo.Version != "" &&
                    new Version(currentVersion) < new Version(productInfo.Version))
                    ModeUpdateTab = ModeUpdateTabType.UPDATEPOSSIBLE;
                else
                    ModeUpdateTab = ModeUpdateTabType.NOUPDATE;
                UpdateVersionCurrent = currentVersion;
                UpdateVersionLatest = productInfo.Version;
            });
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = e.Uri.ToString(),
                    UseShellExecute = true
                });
            }
            catch
            {
                // ignored
            }
        }

        private void initFileLogSettings()
        {
            FileLogEnabled = Settings.Default.FileLogEnabled;
            FileLogLevel = Settings.Default.FileLogLevel;
            FileLogPath = Settings.Default.FileLogPath;

            FileLogFailed = Log.LogInitFailed;
            
            if (String.IsNullOrEmpty(FileLogPath))
                FileLogPath = Log.DefaultLogFilePath();
        }

        private void FileLogApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.FileLogPath = FileLogPath;
            Settings.Default.FileLogLevel = FileLogLevel;
            Settings.Default.FileLogEnabled = FileLogEnabled;
            Settings.Default.Save();
            
            Quabevel.Debugging.UpdateLogState();
            FileLogFailed = Log.LogInitFailed;
        }
        
        private void SelectFileLogPathButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SaveFileDialog
            {
                Title = "Choose File Name for Log File",
                OverwritePrompt = true,
                Filter = "Text Files|*.txt"
            };

            if (dlg.ShowDialog(this) != true) return;
            FileLogPath = dlg.FileName;
        }

        private async void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source != MainTabControl) return;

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
