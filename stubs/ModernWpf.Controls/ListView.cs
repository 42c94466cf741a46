// Stand-in for ModernWpf's ListView and ListViewItem: a WPF ListBox whose item containers are ModernWpf ListViewItems.
namespace ModernWpf.Controls
{
    public class ListView : System.Windows.Controls.ListBox
    {
        protected override System.Windows.DependencyObject GetContainerForItemOverride() => new ListViewItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is ListViewItem;
    }

    public class ListViewItem : System.Windows.Controls.ListBoxItem
    {
    }
}
