/*
 * Scrolls a ListView to its selection each time the selection changes. The handler is attached in
 * OnAttached and removed in OnDetaching; a cleared (null) selection scrolls nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Belsarel.VI.App.Common.Components
{
    public class ListViewScrollBehavior : Behavior<ListView>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= OnSelectionChanged;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AssociatedObject.SelectedValue != null)
            {
                // SelectedValue is the item itself unless SelectedValuePath is set, in which case
                // that path's value is passed to ScrollIntoView.
                AssociatedObject.ScrollIntoView(AssociatedObject.SelectedValue);
            }
        }
    }
}
