/*
 * Pushes an element's chosen title content into the TitleEx property of the FramelessWindow that
 * hosts the element. Changing TitleContent or ShowContent calls SetTitleContent, which does
 * nothing until the behavior is attached and the element sits inside a FramelessWindow. When
 * ShowContent is false, TitleEx is cleared instead.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// 设置FramelessWindow标题行为
    /// </summary>
    public class FramelessWindowSetTitleBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// 自定义标题内容属性
        /// </summary>
        public static readonly DependencyProperty TitleContentProperty = DependencyProperty.Register(
            "TitleContent", typeof(FrameworkElement), typeof(FramelessWindowSetTitleBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTitileContentChanged));

        /// <summary>
        /// 自定义标题内容属性
        /// </summary>
        public FrameworkElement TitleContent
        {
            get => (FrameworkElement)GetValue(TitleContentProperty);
            set => SetValue(TitleContentProperty, value);
        }

        /// <summary>
        /// 是否显示自定义内容属性
        /// </summary>
        public static readonly DependencyProperty ShowContentProperty = DependencyProperty.Register(
            "ShowContent", typeof(bool), typeof(FramelessWindowSetTitleBehavior),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,OnShowContentChanged));

        /// <summary>
        /// 是否显示自定义内容属性
        /// </summary>
        public bool ShowContent
        {
            get => (bool)GetValue(ShowContentProperty);
            set => SetValue(ShowContentProperty, value);
        }

        /// <summary>
        /// Both change callbacks rebuild the title from the current values of both properties, so
        /// once attached, the order in which they are set does not matter.
        /// </summary>
        private static void OnTitileContentChanged(DependencyObject a, DependencyPropertyChangedEventArgs b)
        {
            (a as FramelessWindowSetTitleBehavior).SetTitleContent();
        }

        private static void OnShowContentChanged(DependencyObject a, DependencyPropertyChangedEventArgs b)
        {
            (a as FramelessWindowSetTitleBehavior).SetTitleContent();
        }

        private void SetTitleContent()
        {
            // Before the behavior is attached, AssociatedObject is null and the change is ignored.
            if(this.AssociatedObject is null)
            {
                return;
            }
            // Window.GetWindow returns null for an element not yet in a window, and other window
            // types fail the pattern, so nothing is set in either case.
            if (Window.GetWindow(this.AssociatedObject) is FramelessWindow window)
            {
                if (ShowContent)
                {
                    if (TitleContent != null)
                    {
                        // Gives the title content's bindings the element's DataContext; the copy
                        // is taken at the moment of the change.
                        TitleContent.DataContext = this.AssociatedObject.DataContext;
                    }
                    // A null TitleContent with ShowContent true also clears TitleEx.
                    window.TitleEx = TitleContent;

                }
                else
                {
                    window.TitleEx = null;

                }
            }
        }



    }
}
