/*
 * Mirrors a ListView's multi-selection into a bindable SelectedItems property and keeps a
 * right-click from losing it. Every SelectionChanged pushes a fresh copy of the view's selection
 * to the property, and setting the property to null clears the view's selection. The two
 * right-button handlers share the _list snapshot: the press records the selection and the release
 * re-adds any recorded items, so they must run in that order.
 */
using System.Collections;
using System.Windows;
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;
using System.Windows.Input;

namespace Belsarel.VI.App.Common.Components
{
    [TypeConstraint(typeof(System.Windows.Controls.ListView))]
    public class ListViewSelectedItemsBehavior : Behavior<ListView>
    {
        /// <summary>
        /// Binds two-way by default, so a plain binding writes each copied selection back to its
        /// source without setting Mode.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register(BelsarelResources.IList, typeof(IEnumerable), typeof(ListViewSelectedItemsBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemsPropertyChanged));

        public IEnumerable SelectedItems
        {
            get { return (IEnumerable)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// Snapshot of the selection taken at a right-button press; it is non-null only until the
        /// matching release.
        /// </summary>
        private IList _list;

        protected override void OnAttached()
        {
            AssociatedObject.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
            AssociatedObject.PreviewMouseRightButtonUp += OnPreviewMouseRightButtonUp;

            AssociatedObject.SelectionChanged += SelectionChanged;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseRightButtonDown -= OnPreviewMouseRightButtonDown;
            AssociatedObject.PreviewMouseRightButtonUp -= OnPreviewMouseRightButtonUp;

            AssociatedObject.SelectionChanged -= SelectionChanged;
            base.OnDetaching();
        }

        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The items are copied because the view's SelectedItems is live and may change before
            // the release.
            _list = new System.Collections.Generic.List<object>();
            foreach (object item in AssociatedObject.SelectedItems)
            {
                _list.Add(item);
            }

        }
        private void OnPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release with no preceding press in this view leaves _list null, and nothing is
            // restored.
            if (_list != null)
            {
                if (_list.Count > 0)
                {
                    // Walking Items rather than the snapshot re-adds items in list order and skips
                    // any item no longer in the list.
                    foreach (object itemInList in AssociatedObject.Items)
                    {
                        if (_list.Contains(itemInList))
                        {
                            AssociatedObject.SelectedItems.Add(itemInList);
                        }
                    }
                }
            }
            // Reset so that a later release without a press restores nothing.
            _list = null;
        }

        private static void OnSelectedItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as ListViewSelectedItemsBehavior;
            if (behavior != null)
            {
                // Only null is pushed back to the view; a non-null value does not change which
                // rows are selected.
                if (e.NewValue == null)
                    behavior.AssociatedObject.UnselectAll();
            }
        }
        /// <summary>
        /// A new list each time: the ListView keeps one SelectedItems collection, and setting the
        /// property to the same instance again would not reach the bound source.
        /// </summary>
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedItems = new ArrayList(AssociatedObject.SelectedItems);
        }
    }
}
