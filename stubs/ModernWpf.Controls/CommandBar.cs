// Stand-in for ModernWpf's CommandBar: a WPF ToolBar holding the app bar buttons.
using System.Windows.Controls;

namespace ModernWpf.Controls
{
    public class CommandBar : ToolBar
    {
    }
}
