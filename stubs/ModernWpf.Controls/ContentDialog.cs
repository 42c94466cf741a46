// Stand-in for ModernWpf's ContentDialog: a modal window showing the dialog's content above its primary, secondary and
// close buttons (template in Themes/Generic.xaml, parts PrimaryButton, SecondaryButton, CloseButton).
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ModernWpf.Controls
{
    /// <summary>Which button closed the dialog; None when it was closed otherwise.</summary>
    public enum ContentDialogResult
    {
        None,
        Primary,
        Secondary,
    }

    public class ContentDialogButtonClickEventArgs
    {
        /// <summary>Set to keep the dialog open.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Unlike ModernWpf, whose closing arguments also carry the Result the dialog is closing with,
    /// handlers here cannot tell which button closed it.
    /// </summary>
    public class ContentDialogClosingEventArgs
    {
        /// <summary>Set to keep the dialog open.</summary>
        public bool Cancel { get; set; }
    }

    public class ContentDialog : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(object), typeof(ContentDialog));
        public static readonly DependencyProperty PrimaryButtonTextProperty =
            DependencyProperty.Register(nameof(PrimaryButtonText), typeof(string), typeof(ContentDialog), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty SecondaryButtonTextProperty =
            DependencyProperty.Register(nameof(SecondaryButtonText), typeof(string), typeof(ContentDialog), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty CloseButtonTextProperty =
            DependencyProperty.Register(nameof(CloseButtonText), typeof(string), typeof(ContentDialog), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty IsPrimaryButtonEnabledProperty =
            DependencyProperty.Register(nameof(IsPrimaryButtonEnabled), typeof(bool), typeof(ContentDialog), new PropertyMetadata(true));

        private Window _host;
        private ContentDialogResult _result;
        private ContentDialogResult _closingResult;

        static ContentDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentDialog), new FrameworkPropertyMetadata(typeof(ContentDialog)));
        }

        public event TypedEventHandler<ContentDialog, ContentDialogButtonClickEventArgs> PrimaryButtonClick;
        public event TypedEventHandler<ContentDialog, ContentDialogButtonClickEventArgs> SecondaryButtonClick;
        public event TypedEventHandler<ContentDialog, ContentDialogClosingEventArgs> Closing;

        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string PrimaryButtonText
        {
            get => (string)GetValue(PrimaryButtonTextProperty);
            set => SetValue(PrimaryButtonTextProperty, value);
        }

        public string SecondaryButtonText
        {
            get => (string)GetValue(SecondaryButtonTextProperty);
            set => SetValue(SecondaryButtonTextProperty, value);
        }

        public string CloseButtonText
        {
            get => (string)GetValue(CloseButtonTextProperty);
            set => SetValue(CloseButtonTextProperty, value);
        }

        public bool IsPrimaryButtonEnabled
        {
            get => (bool)GetValue(IsPrimaryButtonEnabledProperty);
            set => SetValue(IsPrimaryButtonEnabledProperty, value);
        }

        /// <summary>Shows the dialog modally over the active window; completes with the button that closed it.</summary>
        public Task<ContentDialogResult> ShowAsync()
        {
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            _result = ContentDialogResult.None;
            _host = new Window
            {
                Title = Title?.ToString() ?? string.Empty,
                Content = this,
                Owner = owner,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
            };
            _host.Closing += Host_Closing;
            // ShowDialog blocks until the window closes, so the task returned below has already
            // completed; in ModernWpf, ShowAsync returns first and its task completes later, once
            // the dialog has closed.
            _host.ShowDialog();
            _host.Content = null;
            _host = null;
            return Task.FromResult(_result);
        }

        /// <summary>Closes the dialog (the Closing handlers may keep it open); the result is None.</summary>
        public void Hide() => Close(ContentDialogResult.None);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PrimaryButton") is ButtonBase primary)
                primary.Click += (s, e) => OnButtonClick(PrimaryButtonClick, ContentDialogResult.Primary);
            if (GetTemplateChild("SecondaryButton") is ButtonBase secondary)
                secondary.Click += (s, e) => OnButtonClick(SecondaryButtonClick, ContentDialogResult.Secondary);
            // The close button raises no click event here, whereas ModernWpf raises
            // CloseButtonClick before closing.
            if (GetTemplateChild("CloseButton") is ButtonBase close)
                close.Click += (s, e) => Close(ContentDialogResult.None);
        }

        private void OnButtonClick(TypedEventHandler<ContentDialog, ContentDialogButtonClickEventArgs> handler, ContentDialogResult result)
        {
            var args = new ContentDialogButtonClickEventArgs();
            handler?.Invoke(this, args);
            if (!args.Cancel)
                Close(result);
        }

        private void Close(ContentDialogResult result)
        {
            if (_host == null)
                return;
            _closingResult = result;
            _host.Close();
            _closingResult = ContentDialogResult.None;
        }

        private void Host_Closing(object sender, CancelEventArgs e)
        {
            var args = new ContentDialogClosingEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel)
                e.Cancel = true;
            else
                _result = _closingResult;
        }
    }
}
