// Stand-in for ModernWpf's Flyout: a light-dismiss WPF Popup showing one element below its target.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using ModernWpf.Controls.Primitives;

namespace ModernWpf.Controls
{
    [ContentProperty(nameof(Content))]
    public class Flyout : FlyoutBase
    {
        private readonly Border _border;
        private readonly Popup _popup;

        public Flyout()
        {
            _border = new Border
            {
                Background = SystemColors.WindowBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(12),
            };
            // This popup always opens below its target, while ModernWpf's Flyout places itself
            // according to its Placement property.
            _popup = new Popup
            {
                Child = _border,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
            };
            _popup.Opened += (s, e) => OnOpened();
            _popup.Closed += (s, e) => OnClosed();
        }

        /// <summary>What the flyout shows; may be replaced while it is open.</summary>
        public UIElement Content
        {
            get => _border.Child;
            set => _border.Child = value;
        }

        public override void ShowAt(FrameworkElement placementTarget)
        {
            _popup.PlacementTarget = placementTarget;
            _popup.IsOpen = true;
        }
    }
}
