/*
 * Draws a pie chart by turning each PieChartSeries into an ArcShape on ValuesCanvas, sized by that
 * series' share of the total Value. Every change to the series list, the in-chart text switch, the
 * text color or the zero-value switch reruns DrawSeriesArc, which clears the canvas and rebuilds
 * all arcs from scratch. Arcs are laid end to end clockwise from angle 0, each starting where the
 * previous one ended. HalfSizeConverter halves or doubles a double for bindings, and
 * PieChartSeries carries one slice's name, color and value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// PieChart.xaml の相互作用ロジック
    /// </summary>
    public partial class PieChart : UserControl
    {
        /// <summary>
        /// When true, each arc also shows its name and percentage as content inside the slice, not
        /// only as a tooltip.
        /// </summary>
        public static readonly DependencyProperty IsViewTextInChartProperty =
            DependencyProperty.Register(
            nameof(IsViewTextInChart),
            typeof(bool),
            typeof(PieChart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, (s, e) =>
            {
                if (s is PieChart pieChart)
                {
                    pieChart.DrawSeriesArc();
                }
            }));
        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register(
            nameof(TextColor),
            typeof(Color),
            typeof(PieChart),
            new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.AffectsRender, (s, e) =>
            {
                if (s is PieChart pieChart)
                {
                    pieChart.DrawSeriesArc();
                }
            }));
        /// <summary>
        /// When false, series whose Value is exactly 0 get no arc. When true they get a zero-width
        /// arc that still carries a tooltip and text.
        /// </summary>
        public static readonly DependencyProperty ViewZeroValueSeriesProperty =
            DependencyProperty.Register(
            nameof(ViewZeroValueSeries),
            typeof(bool),
            typeof(PieChart),
            new FrameworkPropertyMetadata(false, (s, e) =>
            {
                if (s is PieChart pieChart)
                {
                    pieChart.DrawSeriesArc();
                }
            }));
        /// <summary>
        /// The default is one empty list that is never drawn. Changing the property to a new list
        /// redraws, but changing items inside the same list does not.
        /// </summary>
        public static readonly DependencyProperty SeriesListProperty =
            DependencyProperty.Register(
            nameof(SeriesList),
            typeof(IReadOnlyList<PieChartSeries>),
            typeof(PieChart),
            new FrameworkPropertyMetadata(new List<PieChartSeries>(), (s, e) =>
            {
                if (s is PieChart pieChart)
                {
                    pieChart.DrawSeriesArc();
                }
            }));
        public bool IsViewTextInChart
        {
            get => (bool)GetValue(IsViewTextInChartProperty);
            set => SetValue(IsViewTextInChartProperty, value);
        }
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }
        public bool ViewZeroValueSeries
        {
            get => (bool)GetValue(ViewZeroValueSeriesProperty);
            set => SetValue(ViewZeroValueSeriesProperty, value);
        }
        public IReadOnlyList<PieChartSeries> SeriesList
        {
            get => (IReadOnlyList<PieChartSeries>)GetValue(SeriesListProperty);
            set => SetValue(SeriesListProperty, value);
        }
        public PieChart()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Rebuilds the whole chart. Clearing first means repeated calls replace the arcs instead
        /// of stacking them.
        /// </summary>
        private void DrawSeriesArc()
        {
            ValuesCanvas.Children.Clear();
            if (SeriesList != null && 0 < SeriesList.Count)
            {
                double maxAngle = 360;
                double startAngle = 0;
                var sum = SeriesList.Select(s => s.Value).Sum();
                // If the values are all zero, or sum to zero or less, the canvas stays empty,
                // which also avoids dividing by zero below.
                if (0 < sum)
                {
                    foreach (var series in SeriesList)
                    {
                        // 表示設定で非表示、値0は飛ばす
                        if (!ViewZeroValueSeries && series.Value == 0) continue;
                        var arcShape = new ArcShape();
                        arcShape.StartAngle = startAngle;
                        // This is the fraction of the whole, in the range 0 to 1 for non-negative
                        // values, and not an angle in degrees.
                        var angle = series.Value / sum;
                        // Truncates the percentage to one decimal place. For example, 1 of a total
                        // 3 gives 0.3333, then 333.33, floored to 333, shown as 33.3.
                        var ratio = Math.Floor(angle * 1000) / 10;
                        var tip = series.Name + Environment.NewLine + ratio.ToString() + "%";
                        arcShape.ToolTip = tip;
                        arcShape.Fill = new SolidColorBrush(series.SeriesColor);
                        if (IsViewTextInChart)
                        {
                            // Textboxだと透過やAntialiasing が効かないので、viewboxを使用している。
                            var textbox = new Viewbox();
                            var text = new TextBlock()
                            {
                                Text = tip,
                                Foreground = new SolidColorBrush(TextColor),
                            };
                            textbox.Child = text;
                            arcShape.ContentElement = textbox;
                        }
                        // Advances the running angle. With values 1 and 3, the first arc runs from
                        // 0 to 90 and the next one starts at 90.
                        startAngle = angle * maxAngle + startAngle;
                        // This compares references against the final list item. That item's end is
                        // pinned to 360 so floating-point error cannot leave a sliver of the
                        // circle open.
                        if (series != SeriesList[SeriesList.Count - 1])
                        {
                            arcShape.EndAngle = startAngle;
                        }
                        else
                        {
                            arcShape.EndAngle = maxAngle;
                        }
                        ValuesCanvas.Children.Add(arcShape);
                    }
                }
            }
        }
    }
    public class HalfSizeConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The value must be a boxed double, or the cast throws. For example, a width of 200
        /// becomes 100, such as a radius taken from a diameter.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (double)value / 2d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (double)value * 2d;
        }
    }
    /// <summary>
    /// One slice of the chart. Value is compared against the sum of all slices, so only relative
    /// sizes matter.
    /// </summary>
    public class PieChartSeries
    {
        public string Name { get; set; }
        public Color SeriesColor { get; set; }
        public double Value { get; set; }
    }
}
