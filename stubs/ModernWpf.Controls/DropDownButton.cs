// Stand-in for ModernWpf's DropDownButton: a WPF button that opens its Flyout below itself when clicked.
using System.Windows.Controls;
using ModernWpf.Controls.Primitives;

namespace ModernWpf.Controls
{
    public class DropDownButton : Button
    {
        public FlyoutBase Flyout { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            Flyout?.ShowAt(this);
        }
    }
}
