/*
 * A user control that exposes a nullable SelectedDate for its XAML to display and edit. The date
 * binds two-way by default, so edits made in the control flow back to the bound source without
 * setting Mode explicitly.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    ///     DatePickerTextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class DatePickerTextBox : UserControl
    {
        /// <summary>
        /// The default value is null, meaning no date is selected.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(
            nameof(SelectedDate), typeof(DateTime?), typeof(DatePickerTextBox),
            new FrameworkPropertyMetadata(default(DateTime?), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);

            set => SetValue(SelectedDateProperty, value);
        }

        public DatePickerTextBox() => InitializeComponent();
    }
}
