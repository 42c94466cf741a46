// Stand-in for ModernWpf's VisualTree helper: finds an element below another in the visual tree.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ModernWpf
{
    public static class VisualTree
    {
        /// <summary>The first descendant of type T, nearest levels first; null if there is none.</summary>
        public static T FindDescendant<T>(DependencyObject element) where T : DependencyObject
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is T found)
                        return found;
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
