// Stand-in for gong-wpf-dragdrop's utilities: plain stand-in, finds the drop handler of an element.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    internal static class DropHandlerLookup
    {
        public static IDropTarget Find(UIElement element)
        {
            return DragDrop.GetDropHandler(element) ?? (element as FrameworkElement)?.DataContext as IDropTarget;
        }
    }
}
