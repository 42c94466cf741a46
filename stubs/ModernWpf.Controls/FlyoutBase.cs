// Stand-in for ModernWpf's FlyoutBase: what Flyout and MenuFlyout share (ShowAt, Opened, Closed).
using System;
using System.Windows;

namespace ModernWpf.Controls.Primitives
{
    public abstract class FlyoutBase
    {
        public event EventHandler<object> Opened;
        public event EventHandler<object> Closed;

        /// <summary>Shows the flyout below the given element.</summary>
        public abstract void ShowAt(FrameworkElement placementTarget);

        protected void OnOpened() => Opened?.Invoke(this, EventArgs.Empty);

        protected void OnClosed() => Closed?.Invoke(this, EventArgs.Empty);
    }
}
