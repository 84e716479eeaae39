/*
 * Sizes the tabs of the TabControl it is attached to so they share the control's actual width
 * equally. It recalculates when the control loads, when it is resized, and when any hooked tab's
 * visibility changes. Loaded hooks the visibility handler on each TabItem then present, and
 * OnDetaching unhooks it along with the control events. Only items that are TabItem instances are
 * sized or hooked.
 */
using Microsoft.Xaml.Behaviors;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components
{
    public class StretchTabItemBehavior : Behavior<TabControl>
    {
        protected override void OnAttached()
        {
            AssociatedObject.Loaded += Control_Loaded;
            AssociatedObject.SizeChanged += Control_SizeChanged;

            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= Control_Loaded;
            AssociatedObject.SizeChanged -= Control_SizeChanged;

            foreach (var item in AssociatedObject.Items)
            {
                if (item is TabItem tabItem)
                {
                    tabItem.IsVisibleChanged -= TabItem_IsVisibleChanged;
                }
            }

            base.OnDetaching();
        }

        private void TabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateTabWidth();
        }

        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateTabWidth();
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var item in AssociatedObject.Items)
            {
                if (item is TabItem tabItem)
                {
                    // Removing before adding keeps a single subscription per tab even when Loaded
                    // fires more than once.
                    tabItem.IsVisibleChanged -= TabItem_IsVisibleChanged;
                    tabItem.IsVisibleChanged += TabItem_IsVisibleChanged;
                }
            }

            this.UpdateTabWidth();
        }

        private void UpdateTabWidth()
        {
            if (AssociatedObject.Items != null)
            {
                // Only Collapsed tabs are excluded, so Hidden tabs still take an equal share of
                // the width.
                var visibleTabItem = AssociatedObject.Items.OfType<TabItem>().Where(n => n?.Visibility != Visibility.Collapsed).ToList();
                if (visibleTabItem.Any())
                {
                    // For example, ActualWidth 300 with three visible tabs gives 100, so each tab
                    // gets width 98 after the 2-unit reduction below.
                    var width = AssociatedObject.ActualWidth / visibleTabItem.Count;
                    foreach (var item in visibleTabItem)
                    {
                        var tabWidth = width - 2d;
                        // When the share is under 2 units, the width is set to 0 instead of going
                        // negative.
                        if (tabWidth >= 0d)
                        {
                            item.Width = tabWidth;
                        }
                        else
                        {
                            item.Width = 0d;
                        }
                    }
                }
            }
        }
    }
}
