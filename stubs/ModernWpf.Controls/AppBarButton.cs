// Stand-in for ModernWpf's AppBarButton and AppBarToggleButton: WPF buttons that show their Label.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ModernWpf.Controls
{
    public class AppBarButton : Button
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(AppBarButton));

        public AppBarButton()
        {
            // Label is shown as the button's Content through this binding, unlike ModernWpf, whose
            // template places Label beside an Icon.
            SetBinding(ContentProperty, new Binding(nameof(Label)) { Source = this });
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
    }

    public class AppBarToggleButton : ToggleButton
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(AppBarToggleButton));

        public AppBarToggleButton()
        {
            SetBinding(ContentProperty, new Binding(nameof(Label)) { Source = this });
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
    }
}
