// Stand-in for ModernWpf's MenuFlyout: a WPF ContextMenu opened below its target.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using ModernWpf.Controls.Primitives;

namespace ModernWpf.Controls
{
    [ContentProperty(nameof(Items))]
    public class MenuFlyout : FlyoutBase
    {
        private readonly ContextMenu _menu = new ContextMenu { Placement = PlacementMode.Bottom };

        public MenuFlyout()
        {
            _menu.Opened += (s, e) => OnOpened();
            _menu.Closed += (s, e) => OnClosed();
        }

        /// <summary>The menu's entries (MenuItem, Separator or any element).</summary>
        public ItemCollection Items => _menu.Items;

        public override void ShowAt(FrameworkElement placementTarget)
        {
            _menu.PlacementTarget = placementTarget;
            _menu.IsOpen = true;
        }
    }
}
