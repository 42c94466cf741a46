// Stand-in for ModernWpf's TypedEventHandler: the delegate of ContentDialog's events.
namespace ModernWpf
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
