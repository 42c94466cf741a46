/*
 * Shows the renderer's version string and short commit hash in a window that can be dragged with
 * the left mouse button. The window closes on Enter, on the Close button or when it loses focus,
 * and can copy both values to the clipboard. mIsClosing is shared by every close path, so each
 * path calls Close only once.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using CLI;
namespace UIComponents;

public partial class AboutDialog
{
    /// <summary>
    /// Set before each Close call, so a Deactivated event raised while the window is closing does
    /// not call Close again.
    /// </summary>
    private bool mIsClosing;

    public AboutDialog()
    {
        mIsClosing = false;
        InitializeComponent();
        VersionBox.Text = PointCloudRenderer.versionString();
        HashBox.Text = PointCloudRenderer.shortCommitSHA1();
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
            DragMove();
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && !mIsClosing)
        {
            mIsClosing = true;
            Close();
        }
    }

    private void Window_Deactivated(object sender, EventArgs e)
    {
        if (!mIsClosing)
        {
            mIsClosing = true;
            Close();
        }
    }

    private void CopyClipboardButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // If setting the clipboard throws, the confirmation text stays hidden.
            Clipboard.SetText("Version: " + PointCloudRenderer.versionString() +
                              ", SHA1: " + PointCloudRenderer.shortCommitSHA1());
        }
        catch
        {
            return; // do nothing and don't show confirmation
        }

        ConfirmBox.Visibility = Visibility.Visible;
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        mIsClosing = true;
        Close();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            // UseShellExecute lets the operating system open the link with its default handler;
            // any failure is ignored.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }
        catch
        {
        }
    }
}
