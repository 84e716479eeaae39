/*
 * Shows or collapses the WPF element this behavior is attached to, depending on whether its
 * TaskCategory matches one of up to three allowed categories. Each of the five dependency
 * properties calls UpdateVisibility when its value changes, and the element's Loaded event calls
 * it again. This way the result is applied whether the property values arrive before or after the
 * element loads. UpdateVisibility checks its rules in a fixed order: a forced collapse wins first,
 * then an unset first allowed category means always visible, and otherwise membership in the
 * allowed list decides.
 */
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.App.Common.Components
{
    public class TaskCategoryVisibilityBehavior : Microsoft.Xaml.Behaviors.Behavior<System.Windows.FrameworkElement>
    {
        public static readonly System.Windows.DependencyProperty TaskCategoryProperty = System.Windows.DependencyProperty.Register("TaskCategory", typeof(TaskCategory), typeof(TaskCategoryVisibilityBehavior), new System.Windows.PropertyMetadata(default(TaskCategory), (System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e) =>
        {
            // The change callback is static and shared by all instances, so the sender is cast
            // back to the behavior whose value changed.
            if (sender is TaskCategoryVisibilityBehavior behavior)
            {
                behavior.UpdateVisibility();
            }
        }));
        /// <summary>
        /// Nullable so that null can mean no filter at all; with this default of null the element
        /// stays visible for any TaskCategory.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValidTaskCategoryProperty = System.Windows.DependencyProperty.Register("ValidTaskCategory", typeof(TaskCategory?), typeof(TaskCategoryVisibilityBehavior), new System.Windows.PropertyMetadata(null, (System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e) =>
        {
            if (sender is TaskCategoryVisibilityBehavior behavior)
            {
                behavior.UpdateVisibility();
            }
        }));
        /// <summary>
        /// Only consulted when ValidTaskCategory is set; if ValidTaskCategory is null, this value
        /// is ignored even when it is non-null.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValidTaskCategory2Property = System.Windows.DependencyProperty.Register("ValidTaskCategory2", typeof(TaskCategory?), typeof(TaskCategoryVisibilityBehavior), new System.Windows.PropertyMetadata(null, (System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e) =>
        {
            if (sender is TaskCategoryVisibilityBehavior behavior)
            {
                behavior.UpdateVisibility();
            }
        }));
        public static readonly System.Windows.DependencyProperty ValidTaskCategory3Property = System.Windows.DependencyProperty.Register("ValidTaskCategory3", typeof(TaskCategory?), typeof(TaskCategoryVisibilityBehavior), new System.Windows.PropertyMetadata(null, (System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e) =>
        {
            if (sender is TaskCategoryVisibilityBehavior behavior)
            {
                behavior.UpdateVisibility();
            }
        }));
        /// <summary>
        /// Checked before every category rule, so true collapses the element whatever the
        /// categories are.
        /// </summary>
        public static readonly System.Windows.DependencyProperty UnconditionalCollapsedProperty = System.Windows.DependencyProperty.Register("UnconditionalCollapsed", typeof(bool), typeof(TaskCategoryVisibilityBehavior), new System.Windows.PropertyMetadata(false, (System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e) =>
        {
            if (sender is TaskCategoryVisibilityBehavior behavior)
            {
                behavior.UpdateVisibility();
            }
        }));

        public TaskCategory TaskCategory
        {
            get => (TaskCategory)(GetValue(TaskCategoryProperty));
            set => SetValue(TaskCategoryProperty, value);
        }
        public TaskCategory? ValidTaskCategory
        {
            get => (TaskCategory?)(GetValue(ValidTaskCategoryProperty));
            set => SetValue(ValidTaskCategoryProperty, value);
        }
        public TaskCategory? ValidTaskCategory2
        {
            get => (TaskCategory?)(GetValue(ValidTaskCategory2Property));
            set => SetValue(ValidTaskCategory2Property, value);
        }
        public TaskCategory? ValidTaskCategory3
        {
            get => (TaskCategory?)(GetValue(ValidTaskCategory3Property));
            set => SetValue(ValidTaskCategory3Property, value);
        }
        public bool UnconditionalCollapsed
        {
            get => (bool)(GetValue(UnconditionalCollapsedProperty));
            set => SetValue(UnconditionalCollapsedProperty, value);
        }

        protected override void OnAttached()
        {
            // OnAttached does not call UpdateVisibility itself. Values that were set before
            // attachment are applied once the element raises Loaded.
            this.AssociatedObject.Loaded += this.OnLoaded;

            base.OnAttached();
        }
        protected override void OnDetaching()
        {
            // Unsubscribing keeps a detached behavior from changing the element's visibility on
            // later Loaded events.
            this.AssociatedObject.Loaded -= this.OnLoaded;

            base.OnDetaching();
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.UpdateVisibility();
        }
        private void UpdateVisibility()
        {
            // Property changes that arrive before the behavior is attached are dropped here. The
            // Loaded handler applies them later.
            if (this.AssociatedObject == null)
            {
                return;
            }

            if (this.UnconditionalCollapsed)
            {
                this.AssociatedObject.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (this.ValidTaskCategory == null)
            {
                this.AssociatedObject.Visibility = System.Windows.Visibility.Visible;
            }
            else if (new List<TaskCategory?> { ValidTaskCategory, ValidTaskCategory2, ValidTaskCategory3 }.Where(taskCategory => taskCategory != null).Contains(this.TaskCategory))
            {
                // The visible case when ValidTaskCategory is set: null slots are filtered out, and
                // TaskCategory is compared against the rest. For example, ValidTaskCategory A,
                // ValidTaskCategory2 null and ValidTaskCategory3 B give the list {A, B}. A
                // TaskCategory of B shows the element, while C falls through to the collapse
                // below.
                this.AssociatedObject.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // A filter is set but TaskCategory matches none of the non-null allowed
                // categories.
                this.AssociatedObject.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
