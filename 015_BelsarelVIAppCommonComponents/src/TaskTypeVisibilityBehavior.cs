/*
 * Shows or collapses the attached FrameworkElement according to whether the current TaskType is
 * among up to three allowed task types. Each dependency property's change callback and the
 * element's Loaded event call Check, which recomputes Visibility from scratch, so the order in
 * which properties are set does not matter. UnconditionalCollapsed wins over everything else, and
 * a null ValidTaskType leaves the element visible whatever the other two slots hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

using Microsoft.Xaml.Behaviors;


namespace Belsarel.VI.App.Common.Components
{
    public class TaskTypeVisibilityBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Defaults to TaskType.Classification; every change re-runs Check.
        /// </summary>
        public static readonly DependencyProperty TaskTypeProperty
            = DependencyProperty.Register(nameof(TaskType), typeof(TaskType), typeof(TaskTypeVisibilityBehavior), new PropertyMetadata(TaskType.Classification, (sender, e) =>
            {
                if (sender is TaskTypeVisibilityBehavior behavior) behavior.Check();
            }));

        /// <summary>
        /// The primary allowed type; while it is null, Check shows the element without looking at
        /// ValidTaskType2 or ValidTaskType3.
        /// </summary>
        public static readonly DependencyProperty ValidTaskTypeProperty
           = DependencyProperty.Register(nameof(ValidTaskType), typeof(TaskType?), typeof(TaskTypeVisibilityBehavior), new PropertyMetadata(null, (sender, e) =>
           {
               if (sender is TaskTypeVisibilityBehavior behavior) behavior.Check();
           }));

        /// <summary>
        /// Extra allowed types; they only count when ValidTaskType has a value, and a null slot is
        /// simply skipped.
        /// </summary>
        public static readonly DependencyProperty ValidTaskType2Property
           = DependencyProperty.Register(nameof(ValidTaskType2), typeof(TaskType?), typeof(TaskTypeVisibilityBehavior), new PropertyMetadata(null, (sender, e) =>
           {
               if (sender is TaskTypeVisibilityBehavior behavior) behavior.Check();
           }));

        public static readonly DependencyProperty ValidTaskType3Property
           = DependencyProperty.Register(nameof(ValidTaskType3), typeof(TaskType?), typeof(TaskTypeVisibilityBehavior), new PropertyMetadata(null, (sender, e) =>
           {
               if (sender is TaskTypeVisibilityBehavior behavior) behavior.Check();
           }));

        /// <summary>
        /// When true, Check forces Collapsed regardless of any task type.
        /// </summary>
        public static readonly DependencyProperty UnconditionalCollapsedProperty
            = DependencyProperty.Register(nameof(UnconditionalCollapsed), typeof(bool), typeof(TaskTypeVisibilityBehavior), new PropertyMetadata(false, (sender, e) =>
            {
                if (sender is TaskTypeVisibilityBehavior behavior) behavior.Check();
            }));

        #region プロパティ

        public TaskType TaskType
        {
            get { return (TaskType)GetValue(TaskTypeProperty); }
            set { SetValue(TaskTypeProperty, value); }
        }

        public TaskType? ValidTaskType
        {
            get { return (TaskType?)GetValue(ValidTaskTypeProperty); }
            set { SetValue(ValidTaskTypeProperty, value); }
        }

        public TaskType? ValidTaskType2
        {
            get { return (TaskType?)GetValue(ValidTaskType2Property); }
            set { SetValue(ValidTaskType2Property, value); }
        }

        public TaskType? ValidTaskType3
        {
            get { return (TaskType?)GetValue(ValidTaskType3Property); }
            set { SetValue(ValidTaskType3Property, value); }
        }

        public bool UnconditionalCollapsed
        {
            get { return (bool)GetValue(UnconditionalCollapsedProperty); }
            set { SetValue(UnconditionalCollapsedProperty, value); }
        }

        #endregion 


        #region メソッド

        /// <summary>
        /// オブジェクトが結合されたとき発生します。
        /// </summary>
        protected override void OnAttached()
        {
            // Property callbacks that run before attachment find AssociatedObject null and do
            // nothing, so Loaded applies the current values once the element is loaded.
            AssociatedObject.Loaded += Loaded;

            base.OnAttached();
        }

        /// <summary>
        /// オブジェクトが結合解除されたとき発生します。
        /// </summary>
        protected override void OnDetaching()
        {
            // Unsubscribing stops the detached element's Loaded event from reaching Check.
            AssociatedObject.Loaded -= Loaded;

            base.OnDetaching();
        }


        /// <summary>
        /// 画面が読み込まれたとき
        /// </summary>
        private void Loaded(object sender, RoutedEventArgs e)
        {
            Check();
        }

        /// <summary>
        /// 表示の確認
        /// </summary>
        private void Check()
        {
            if (AssociatedObject == null) return;

            if (UnconditionalCollapsed)
            {
                AssociatedObject.Visibility = Visibility.Collapsed;
                return;
            }

            if (!ValidTaskType.HasValue)
            {
                AssociatedObject.Visibility = Visibility.Visible;
                return;
            }

            // Null slots are filtered out before the lookup. Example: ValidTaskType A,
            // ValidTaskType2 null, ValidTaskType3 B; TaskType B is found and the element is
            // visible, while TaskType C collapses it.
            var validTaskList = new List<TaskType?>()
            {
                ValidTaskType, ValidTaskType2, ValidTaskType3,
            }.Where(taskType => taskType.HasValue);

            if (validTaskList.Contains(TaskType))
            {
                AssociatedObject.Visibility = Visibility.Visible;
            }
            else
            {
                AssociatedObject.Visibility = Visibility.Collapsed;
            }
        }

        #endregion
    }
}
