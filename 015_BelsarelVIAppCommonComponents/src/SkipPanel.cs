/*
 * A panel that reports the last child's desired size as its own. It stacks children downward, each
 * one starting twice the previous child's height below that child's top, leaving a gap equal to
 * that height; e.g. heights 10 and 20 arrange at y = 0 and y = 20.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components;

public class SkipPanel : Panel
{
    protected override Size MeasureOverride(Size availableSize)
    {
        Size size = new Size();
        foreach (UIElement child in this.Children)
        {
            child.Measure(availableSize);
            size = child.DesiredSize;
        }

        return size;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        double y = 0;

        foreach (UIElement child in this.Children)
        {
            child.Arrange(new Rect(new Point(0, y), child.DesiredSize));
            y += child.DesiredSize.Height * 2;
        }

        return finalSize;
    }
}
