/*
 * Runs a multi-page dialog that builds one project source. The user picks a SourceType, the
 * matching start page is shown, and each Next press runs the page's optional AdvanceCondition
 * before moving to its NextId. Pages are PageConfig values kept in _pages by PageId. SwitchPage
 * pushes the current id onto _prevIds so Back can pop it. CanAdvance, IsProcessing, Error and
 * ErrorMessage drive the bound buttons and messages through PropertyChanged. The new Source is
 * only added to ProjectSourcesManager and saved on Finish, and the async checks share
 * _cancelAsync, which Back and window closing cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Quabevel;
using CLI.NavVis.Ivion;
using UIComponents.ProjectSources;
using UIComponents.ProjectSources.Local;
using UIComponents.ProjectSources.NavVis;
using UIComponents.ProjectSources.PointSharePlus;


namespace UIComponents.Dialogs.AddSourceWizard
{
    /// <summary>
    /// Interaction logic for AddSourceWizard.xaml
    /// </summary>
    public partial class AddSourceWizard : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// PageConfig is a struct, so this holds a copy of the entry in _pages; writing a member of
        /// _page changes the shown page but not the stored entry.
        /// </summary>
        private PageConfig _page;
        private bool _canAdvance;
        private bool _isProcessing;
        private ErrorState _error;
        private string _errorMessage;
        /// <summary>
        /// SwitchPage pushes onto this stack and Back pops it; Stack.Pop throws on an empty stack,
        /// so Back relies on at least one earlier SwitchPage.
        /// </summary>
        private Stack<PageId> _prevIds;
        private Dictionary<PageId, PageConfig> _pages;
        /// <summary>
        /// Shared by URL resolution, login waits and PSP calls. A cancelled source stays cancelled,
        /// which is why Back replaces it after cancelling.
        /// </summary>
        private CancellationTokenSource _cancelAsync;

        /// <summary>
        /// Setting Page raises PropertyChanged so the bound content can swap to the template for
        /// the new page.
        /// </summary>
        public PageConfig Page
        {
            get => _page;
            set
            {
                _page = value;
                NotifyPropertyChanged("Page");
            }
        }

        public bool CanAdvance
        {
            get => _canAdvance;
            set
            {
                _canAdvance = value;
                NotifyPropertyChanged("CanAdvance");
            }
        }

        public bool IsProcessing
        {
            get => _isProcessing;
            set
            {
                _isProcessing = value;
                NotifyPropertyChanged("IsProcessing");
            }
        }

        public ErrorState Error
        {
            get => _error;
            set
            {
                _error = value;
                NotifyPropertyChanged("Error");
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                NotifyPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Filled from the PSP login boxes on every change; read by PSPLoginCheckValid and by
        /// PSPLogin.
        /// </summary>
        private string Username {
            get;
            set;
        }

        private string Password
        {
            get;
            set;
        }


        public ProjectSource Source { get; set; }
        public List<SourceType> NewSourceTypes { get; set; }
        public bool ShowFirstTimeWelcome { get; set; }

        /// <summary>
        /// Describes one wizard page. A null AdvanceCondition lets Next move on at once, IsInfoOnly
        /// makes SwitchPage enable Next on arrival, and PageId.None marks a page with no further
        /// step.
        /// </summary>
        public struct PageConfig
        {
            public PageId Id { get; set; }
            public PageId NextId { get; set; }
            public bool HideNavButtons { get; set; }
            public bool IsInfoOnly { get; set; }
            public Func<Task<bool>> AdvanceCondition { get; set; }
        }

        /// <summary>
        /// One entry on the type selection page; Create builds the source, StartPage is opened by
        /// SourceSelected, and TypeId is the key ShortcutToSourceSetup searches for.
        /// </summary>
        public class SourceType
        {
            public string Title { get; set; }
            public string Description { get; set; }
            public PageId StartPage { get; set; }
            public string Icon { get; set; }
            public Func<ProjectSource> Create { get; set; }
            public string TypeId { get; set; }
        }

        /// <summary>
        /// Every page is registered before InitializeComponent, and Dictionary.Add throws on a
        /// repeated Id. No page is shown yet, so a caller must follow with ShowSourceSelection or
        /// ShortcutToSourceSetup.
        /// </summary>
        public AddSourceWizard(bool showFirstTimeWelcome = false)
        {
            DataContext = this;
            ShowFirstTimeWelcome = showFirstTimeWelcome;
            _prevIds = new Stack<PageId>();
            _pages = new Dictionary<PageId, PageConfig>();
            // SelectType has no NextId; it is left through SourceSelected rather than Next, and
            // its nav buttons are hidden.
            AddPage(new PageConfig            {
                Id = PageId.SelectType,
                HideNavButtons = true
            });
            AddPage(new PageConfig
            {
                Id = PageId.LocalSourceSetPath,
                NextId = PageId.None
            });
            AddPage(new PageConfig
            {
                Id = PageId.NavVisSetUrl,
                NextId = PageId.NavVisLogin,
                AdvanceCondition = NavVisVerifyUrl
            });
            AddPage(new PageConfig
            {
                Id = PageId.NavVisLogin,
                NextId= PageId.NavVisLoginSuccess,
            });
            AddPage(new PageConfig
            {
                Id = PageId.NavVisLoginSuccess,
                NextId = PageId.None,
                IsInfoOnly = true,
            });
            AddPage(new PageConfig
            {
                Id = PageId.NavVisPublicSuccess,
                NextId = PageId.None,
                IsInfoOnly = true
            });
            AddPage(new PageConfig
            {
                Id = PageId.PSPLogin,
                NextId = PageId.PSPOrgSelection,
                AdvanceCondition = PSPLogin
            });
            // Marked info-only so Next is enabled at once; PSPFinalize then reads the organization
            // choice when Next is pressed.
            AddPage(new PageConfig
            {
                Id = PageId.PSPOrgSelection,
                IsInfoOnly = true,
                NextId = PageId.PSPLoginSuccess,
                AdvanceCondition = PSPFinalize
            });
            AddPage(new PageConfig
            {
                Id = PageId.PSPLoginSuccess,
                NextId = PageId.None,
                IsInfoOnly = true
            });
            _cancelAsync = new CancellationTokenSource();
            // NewSourceTypes raises no change notification, so it is filled before the XAML is
            // loaded.
            SetupSourceTypes();
            InitializeComponent();
            TrackedEventsUIC.SourceCreateOpened();
        }

        /// <summary>
        /// DialogResult is true only after FinishButton_Click; every other close is reported as
        /// cancelled, with Source still null if no type was chosen.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult.HasValue && DialogResult.Value)
                TrackedEventsUIC.SourceCreateFinished(Source);
            else
                TrackedEventsUIC.SourceCreateCancelled(Source);
            base.OnClosing(e);
        }

        private void SetupSourceTypes()
        {
            NewSourceTypes = new List<SourceType>();
            // Only add the local source type for products other than PointSharePlus
            if (EnvConfig.Product != EnvConfig.ProductType.PointSharePlus)
            {
                NewSourceTypes.Add(new SourceType
                {
                    Title = "Local or Network",
                    Description = "Data from a local drive, a removable drive or an attached network storage.",
                    StartPage = PageId.LocalSourceSetPath,
                    Icon = "pack://application:,,,/UIComponents;component/graphics/local-logo.png",
                    Create = () => new ProjectSourceLocal(),
                    TypeId = "Local"
                });
            }
            // Added for every product; the TypeId strings here must match the "NavVis" checks in
            // ShortcutToSourceSetup and the "Local" filter in the path handler.
            NewSourceTypes.Add(new SourceType
            {
                Title = "NavVis",
                Description = "Stream your data directly from the NavVis cloud.",
                StartPage = PageId.NavVisSetUrl,
                Icon = "pack://application:,,,/UIComponents;component/graphics/navvis-logo.png",
                Create = () => new ProjectSourceNavVis(),
                TypeId = "NavVis"
            });
        }

        /// <summary>
        /// Sets Page directly instead of through SwitchPage, so nothing is pushed onto the back
        /// stack.
        /// </summary>
        public void ShowSourceSelection()
        {
            Page = _pages[PageId.SelectType];
        }

        /// <summary>
        /// An unknown typeId falls back to the selection page. For a known type the || chain
        /// short-circuits: PageFromNavVisIdentifier runs only for "NavVis" with a non-empty
        /// identifier, and if it fails the plain start page opens. For example, ("NavVis", "") goes
        /// straight to SourceSelected and the URL page with Next disabled.
        /// </summary>
        public void ShortcutToSourceSetup(string typeId, string identifier)
        {
            var type = NewSourceTypes.FirstOrDefault(s => s.TypeId == typeId);
            if (type == null)
            {
                ShowSourceSelection();
            }
            else if (string.IsNullOrEmpty(identifier) || typeId != "NavVis" || !PageFromNavVisIdentifier(identifier))
            {
                SourceSelected(type);
            }
        }

        /// <summary>
        /// Returns false with no side effects when the NavVis type is absent or the identifier
        /// cannot be parsed. Otherwise it selects the type, copies URL and IsPublic into the new
        /// config and queues AdvancePage at Background priority, so the URL check runs after the
        /// page switch already in progress.
        /// </summary>
        private bool PageFromNavVisIdentifier(string identifier)
        {
            var type = NewSourceTypes.FirstOrDefault(s => s.TypeId == "NavVis");
            if (type == null)
            {
                return false;
            }
            var config = ProjectSourceNavVis.ConfigFromIdentifier(identifier);
            if (config == null)
            {
                return false;
            }
            SourceSelected(type);
            // The cast assumes ProjectSourceNavVis carries a NavVisConfig, as NavVisVerifyUrl also
            // does.
            var navConfig = Source.Config as ProjectSourceNavVis.NavVisConfig;
            navConfig.URL = config.URL;
            navConfig.IsPublic = config.IsPublic;
            Dispatcher.BeginInvoke(new Action(async () =>
            {
                await AdvancePage();
            }), System.Windows.Threading.DispatcherPriority.Background);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
 
        private void AddPage(PageConfig config)
        {
            _pages.Add(config.Id, config);
        }

        /// <summary>
        /// The id pushed is the page being left, so the first switch away from the selection page
        /// pushes SelectType. CanAdvance is reset for each new page.
        /// </summary>
        private void SwitchPage(PageId newPage)
        {
            // store this page so that the back button can open it up again
            _prevIds.Push(Page.Id);
            Page = _pages[newPage];
            // immediatly allow advancing only for info pages
            CanAdvance = Page.IsInfoOnly;
        }

        private void AddLocalSourceButton_Click(object sender, RoutedEventArgs e)
        {
            Source = new ProjectSourceLocal();
            SwitchPage(PageId.LocalSourceSetPath);
        }

        /// <summary>
        /// Enables Next only for a valid path; an invalid path leaves CanAdvance as it was. The
        /// PathChangedArgs overload below also disables Next and checks that the path is not
        /// already used.
        /// </summary>
        private void TargetPathSelector_PathChanged(object sender, string e)
        {
            var pathSelector = sender as LocalPathSelector;
            if (!pathSelector.IsValid)
                return;
            CanAdvance = true;
            var src = Source as ProjectSourceLocal;
            src.UpdateConfig(pathSelector.Path, true);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Page is set directly so the popped id is not pushed again; Next is re-enabled
            // because the earlier page had already been passed.
            var prevId = _prevIds.Pop();
            Page = _pages[prevId];
            CanAdvance = true;
            // reset error and cancellation setting in case the previous action was cancelled
            Error = ErrorState.NoError;
            // Cancelling stops a pending URL check, login wait or PSP request.
            _cancelAsync?.Cancel();
            _cancelAsync = new CancellationTokenSource();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// The source is initialised before it is added, WriteSettings persists the list, and
        /// setting DialogResult closes the window so OnClosing reports a finished source.
        /// </summary>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            Source.Init();
            ProjectSourcesManager.Instance.Sources.Add(Source);
            ProjectSourcesManager.Instance.WriteSettings();
            DialogResult = true;
        }

        private void SelectSourceButton_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the SourceType item it was generated for.
            var fe = sender as FrameworkElement;
            var src = fe.DataContext as SourceType;
            SourceSelected(src);            
        }

        /// <summary>
        /// A new source replaces any earlier one, so picking again after Back discards the previous
        /// choice.
        /// </summary>
        private void SourceSelected(SourceType sourceType)
        {
            Source = sourceType.Create();
            Source.Uuid = Guid.NewGuid().ToString(); // a uuid for each project source
            SwitchPage(sourceType.StartPage);
            // Runs after SwitchPage so start pages stay disabled until their input is valid, even
            // if they are marked info-only.
            CanAdvance = false;
            TrackedEventsUIC.SourceCreateStarted(Source);
        }
        private async Task<bool> NavVisVerifyUrl()
        {
            var source = Source as ProjectSourceNavVis;
            var config = source.Config as ProjectSourceNavVis.NavVisConfig;
            string url = config.URL;

            // Cleaning up source first in case the user goes back/forth a lot.
            source.Shutdown(true);

            // Check if URL is valid and HTTPS
            if (url is null || url == String.Empty)
            {
                Error = ErrorState.NavVisUrlMalformed;
                return false;
            }

            if (!url.Contains("://"))
                url = "https://" + url;

            bool isValidURL = Uri.TryCreate(url, UriKind.Absolute, out Uri uriResult) && uriResult.Scheme == Uri.UriSchemeHttps;
            if (!isValidURL)
            {
                Error = ErrorState.NavVisUrlMalformed;
                return false;
            }

            // Remove any excess URL components before trying to connect.
            url = uriResult.GetLeftPart(UriPartial.Authority);
            config.URL = url;

            // The URL element of the wizard has changed by now, so we need to update it ourselves.
            FrameworkElement textBox = WizardContent.Template.FindName("NavVisUrlBox", WizardContent) as FrameworkElement;
            // FindName returns null if the template is not applied yet; the null-conditional calls
            // then skip the text box refresh.
            var binding = textBox?.GetBindingExpression(TextBox.TextProperty);
            binding?.UpdateTarget();

            // Start with our first check if the URL exists.
            IsProcessing = true;
            Uri responseUrl = await ResolveResponseUrl(url, _cancelAsync.Token);
            if (responseUrl is null)
            {
                Error = ErrorState.NavVisUrlNotReachable;
                IsProcessing = false;
                return false;
            }

            url = responseUrl.AbsoluteUri;
            config.URL = url;
            binding?.UpdateTarget();

            // Next, check if the server is running Ivion (we are expecting a valid TOS response)
            ValidateInstanceUrlResult validationResult = await CheckValidIvionEndpoint(url);

            // Cleared before the result checks, so every return below leaves IsProcessing false,
            // including the TryMakePublic call.
            IsProcessing = false;

            if (validationResult == ValidateInstanceUrlResult.NotAnIvionInstance)
            {
                Error = ErrorState.NavVisUrlInvalid;
                return false;
            }
            if (validationResult == ValidateInstanceUrlResult.NotCompatibleVersion)
            {
                Error = ErrorState.NavVisUrlIncompatible;
                return false;
            }

            Error = ErrorState.NoError;
            if (config.IsPublic)
            {
                if (await source.TryMakePublic(false))
                {
                    // Only the current page copy gets the new NextId, so AdvancePage moves to the
                    // public success page this time while the stored NavVisSetUrl entry keeps
                    // NavVisLogin.
                    _page.NextId = PageId.NavVisPublicSuccess;
                }
                else
                {
                    Error = ErrorState.NavVisNotPublic;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends a GET with redirects allowed and a 5 second timeout, reading headers only. On a
        /// 2xx status it returns the URI of the last request made, so a redirect target replaces
        /// the input URL. A non-success status, a network failure, a timeout or a cancellation
        /// gives null, because HttpClient reports timeouts as TaskCanceledException.
        /// </summary>
        private async Task<Uri> ResolveResponseUrl(string url, CancellationToken cancelled)
        {
            using (HttpClient httpClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }))
            {
                httpClient.Timeout = TimeSpan.FromMilliseconds(5000);
                try
                {
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                    HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancelled);
                    return response.IsSuccessStatusCode ? response.RequestMessage.RequestUri : null;
                }
                catch (HttpRequestException)
                {
                    return null; // No valid HTTP response
                }
                catch (TaskCanceledException)
                {
                    return null; // If the operation was cancelled, return null instead of throwing
                }
            }
        }

        /// <summary>
        /// Runs the blocking validateInstanceUrl call on the thread pool so the UI thread stays
        /// responsive while IsProcessing is shown.
        /// </summary>
        private async Task<ValidateInstanceUrlResult> CheckValidIvionEndpoint(string url)
        {
            return await Task.Run(() =>
            {
                return CLI.NavVis.Ivion.IvionApi.validateInstanceUrl(url);
            });
        }

        private async void NextButton_Click(object sender, RoutedEventArgs e)
        {
            await AdvancePage();
        }
        /// <summary>
        /// Page is read again after the condition is awaited, so a condition that changes Page or
        /// _page.NextId decides where the wizard goes. A false result leaves the page in place,
        /// with the condition having set Error. Pages whose NextId is PageId.None must not be
        /// advanced this way, as None has no entry in _pages.
        /// </summary>
        private async Task AdvancePage()
        {
            if ((Page.AdvanceCondition == null) || await Page.AdvanceCondition())
            {
                CanAdvance = false;
                SwitchPage(Page.NextId);
            }
        }

        /// <summary>
        /// Next only requires a non-empty URL here; all real validation happens in NavVisVerifyUrl.
        /// </summary>
        private void NavVisUrlBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var config = Source.Config as ProjectSourceNavVis.NavVisConfig;
            CanAdvance = !string.IsNullOrEmpty(config.URL);
        }

        private void NavVisPublicCheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs when the login view loads. It pushes the verified URL into the source, initialises
        /// it, fetches the login URL off the UI thread, hands it to the ExternalBrowserLogin
        /// control and then waits on the shared token. Success switches page without Next; a false
        /// result changes nothing, and any exception shows the not-reachable error.
        /// </summary>
        private async void NavVisWebView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string url;
                var source = Source as ProjectSourceNavVis;
                url = (source.Config as ProjectSourceNavVis.NavVisConfig).URL;
                source.UpdateConfig(url);
                source.Init();
                var requestUrl = await Task.Run(() => source.GetLoginUrl());
                var browserLogin = sender as ExternalBrowserLogin;
                browserLogin.Source = requestUrl;
                // wait until the login has been completed
                if (await source.WaitForLogin(_cancelAsync.Token))
                    SwitchPage(PageId.NavVisLoginSuccess);
            }
            catch
            {
                Error = ErrorState.NavVisUrlNotReachable;
            }
        }
        /// <summary>
        /// AdvanceCondition of the PSP login page. ErrorMessage shows the login message, and
        /// organizations are fetched only after a successful login. If none exist, Page is set
        /// straight to PSPOrgSelection with no push, so AdvancePage then follows that page's NextId
        /// to PSPLoginSuccess and skips the organization choice.
        /// </summary>
        private async Task<bool> PSPLogin()
        {
            var PSPSource = Source as ProjectSourcePSP;
            var config = PSPSource.Config as ProjectSourcePSP.PSPConfig;
            Source.Init();
            IsProcessing = true;
            config.UserName = Username;
            (bool LoginSuccess, string Message) = await PSPSource.Login(Password, _cancelAsync.Token);
            ErrorMessage = Message;
            bool result = LoginSuccess;
            if (result)
                result &= await PSPSource.FetchOrganizations(_cancelAsync.Token);
            IsProcessing = false;
            Error = result ? ErrorState.NoError : ErrorState.PSPLoginFailed;

            CanAdvance = result;
            if(CanAdvance && !PSPSource.Organizations.Any() )
            {
                PSPSource.SetOrganization(null);
                Page = _pages[PageId.PSPOrgSelection];
            }
            return result;
        }

        /// <summary>
        /// A checked no-organization box clears the organization; otherwise the list's selected
        /// item is used, which is null when nothing is selected. It completes synchronously but
        /// keeps the Task signature that AdvanceCondition requires.
        /// </summary>
        private Task<bool> PSPFinalize()
        {
            var PSPSource = Source as ProjectSourcePSP;
            bool NoOrg = (WizardContent.Template.FindName("PSPNoOrgCheckbox", WizardContent) as CheckBox).IsChecked ?? false;
            if (NoOrg)
            {
                PSPSource.SetOrganization(null);
                return Task.FromResult(true);
            }
            else
            {
                var listView = WizardContent.Template.FindName("PSPOrgSelection", WizardContent) as ModernWpf.Controls.ListView;

                var selectedItem = listView.SelectedItem as CLI.PointSharePlus.Organization;

                // Proceed with the selected item
                PSPSource.SetOrganization(selectedItem);
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Cancels pending waits so login and URL checks end when the dialog closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _cancelAsync?.Cancel();
        }

        /// <summary>
        /// Besides validity, this rejects a path already used as the TargetPath of an existing
        /// Local source and reports NotUnique through e.Result. The comparison is plain string
        /// equality, so paths that differ only in case or a trailing separator count as distinct.
        /// </summary>
        private void TargetPathSelector_PathChanged(object sender, LocalPathSelector.PathChangedArgs e)
        {
            var pathSelector = sender as LocalPathSelector;
            if (!pathSelector.IsValid)
            {
                CanAdvance = false;                
                return;
            }
            var existingSources = ProjectSourcesManager.Instance.Sources.Where(s => s.TypeId == "Local").Cast<ProjectSourceLocal>();
            if(existingSources.FirstOrDefault(s => (s.Config as ProjectSourceLocal.LocalConfig).TargetPath == e.Path) != null)
            {
                e.Result = PathSourceResult.NotUnique;
                CanAdvance = false;
                return;
            }
            CanAdvance = true;
            var src = Source as ProjectSourceLocal;
            src.UpdateConfig(e.Path, true);

        }

        private void PSPLoginCheckValid()
        {
            CanAdvance = 
                !string.IsNullOrEmpty(this.Password )&&
                !string.IsNullOrEmpty(this.Username) &&
                Regex.IsMatch(this.Username, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
        }
        /// <summary>
        /// Each keystroke stores the text and re-evaluates CanAdvance.
        /// </summary>
        private void PSPLoginEmail_TextChanged(object sender, RoutedEventArgs e)
        {
            this.Username =  (sender as TextBox).Text;
            PSPLoginCheckValid();
        }

        /// <summary>
        /// The password is kept in memory only for PSPLogin and is re-checked on every change.
        /// </summary>
        private void PSPLoginPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.Password = (sender as PasswordBox).Password;
            PSPLoginCheckValid();
        }
       
    }
}
