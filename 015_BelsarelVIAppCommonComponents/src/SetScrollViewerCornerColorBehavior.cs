/*
 * A behavior that fills a Rectangle inside a ScrollViewer with the Color brush, which defaults to
 * Transparent. On attach it hooks the host's Loaded event. When that fires, it uses the host if it
 * is itself a ScrollViewer, otherwise the first ScrollViewer found by a depth-first search of the
 * visual tree. It then fills the first Rectangle found under that ScrollViewer. The brush is
 * applied only in that Loaded handler, so changing Color later has no visible effect until the
 * host loads again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Media;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Belsarel.VI.App.Common.Components;

/// <summary>
/// ScrollViewer の隅にある格子部分の色を設定する Behavior
/// </summary>
public class SetScrollViewerCornerColorBehavior : Behavior<FrameworkElement>
{
    #region Color 依存関係プロパティ

    /// <summary>
    /// 格子部分の色
    /// </summary>
    public Brush Color
    {
        get { return (Brush)this.GetValue(ColorProperty); }
        set { this.SetValue(ColorProperty, value); }
    }

    /// <summary>
    /// <c>Color</c> プロパティの依存関係プロパティを表します。
    /// </summary>
    public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register(
            nameof(Color), typeof(Brush), typeof(SetScrollViewerCornerColorBehavior),
            new FrameworkPropertyMetadata(Brushes.Transparent,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    #endregion
    #region 自身の Loaded イベント

    /// <summary>
    /// ビヘイビアがアタッチされたコントールの初期化時に呼ばれるメソッド。
    /// </summary>
    protected override void OnAttached()
    {
        if (this.AssociatedObject != null)
        {
            // The search runs from Loaded, when the host's template-generated visual children are
            // present.
            this.AssociatedObject.Loaded += this.AssociatedObjectLoaded;
        }

        base.OnAttached();
    }

    /// <summary>
    /// ビヘイビアがアタッチされたコントールが終了処理に入ったときに呼ばれるメソッド。
    /// </summary>
    protected override void OnDetaching()
    {
        if (this.AssociatedObject != null)
        {
            // Unhooked so a detached behavior no longer repaints on later Loaded events.
            this.AssociatedObject.Loaded -= this.AssociatedObjectLoaded;
        }

        base.OnDetaching();
    }
    #endregion

    /// <summary>
    /// ビヘイビアがアタッチされたコントールの Loaded イベント
    /// </summary>
    private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
    {
        var scrollViewer = this.AssociatedObject as ScrollViewer
            ?? this.FindVisualChild<ScrollViewer>(this.AssociatedObject);

        if (scrollViewer is not null)
        {
            // Depth-first in child order, so the first Rectangle reached at any depth is the one
            // filled.
            var fillRectangle = this.FindVisualChild<Rectangle>(scrollViewer);
            if (fillRectangle is not null)
            {
                fillRectangle.Fill = this.Color;
            }
        }
    }

    /// <summary>
    /// VisualTree から指定したコントールを再帰的に探す。
    /// </summary>
    /// <typeparam name="T">コントールのタイプ</typeparam>
    /// <param name="obj">VisualTree ツリーのエントリの <see cref="DependencyObject"/> で、子を含むすべてのノードを検証します。</param>
    /// <returns>指定したコントール</returns>
    private T? FindVisualChild<T>(DependencyObject? obj)
        where T : FrameworkElement
    {
        // A null root yields null; the root itself is never tested, only its descendants.
        if (obj is null)
        {
            return null;
        }

        var childrenCount = VisualTreeHelper.GetChildrenCount(obj);
        // Pre-order search: each child is tested, and a non-matching child's whole subtree is
        // searched before the next sibling; null when nothing matches.
        for (int i = 0; i < childrenCount; i++)
        {
            var child = VisualTreeHelper.GetChild(obj, i);
            if (child is T)
            {
                return child as T;
            }
            else
            {
                var childOfChild = this.FindVisualChild<T>(child);
                if (childOfChild is not null)
                {
                    return childOfChild;
                }
            }
        }

        return null;
    }
}
