// Stand-in for ModernWpf's PopupEx: the popup the VisibilityManager and ClipManager views are built on.
// Its callers use only what WPF's Popup already has (IsOpen, Opened, Child, Resources).
using System.Windows.Controls.Primitives;

namespace ModernWpf.Controls.Primitives
{
    public class PopupEx : Popup
    {
    }
}
