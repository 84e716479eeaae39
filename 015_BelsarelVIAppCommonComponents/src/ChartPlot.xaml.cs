/*
 * Wraps a ScottPlot WPF control, referenced as Plot, in a user control whose dependency properties
 * set the chart's colours, its tick and label settings and the list of series to draw. Changing
 * ChartSeriesList rebuilds the chart: RefreshSeriesData clears the plot and hands each series to
 * PlotLine, PlotBar or PlotStackedBar by its runtime type. It then applies the tick settings, and
 * DefaultLayout autoscales the axes, adds the legend and renders. Each change to a colour, tick or
 * label property calls RefreshColor, which only restyles and does not render, while the tick and
 * label values themselves reach ScottPlot only in RefreshSeriesData. After each render,
 * OnPlotRendered applies ScaleHeightX to the layout and renders once more.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ScottPlot;
using UserControl = System.Windows.Controls.UserControl;

namespace Belsarel.VI.App.Common.Components
{

    /// <summary>
    /// ChartPlot.xaml の相互作用ロジック
    /// </summary>
    public partial class ChartPlot : UserControl, System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// 背景色プロパティ
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
            nameof(BackgroundColor), typeof(Color), typeof(ChartPlot),
            new FrameworkPropertyMetadata(
                Colors.WhiteSmoke,
                FrameworkPropertyMetadataOptions.None,
                (s, e) => (s as ChartPlot)?.RefreshColor()
            ));

        /// <summary>
        /// プロットエリア周辺背景色プロパティ
        /// </summary>
        public static readonly DependencyProperty PlotAreaBackgroundColorProperty = DependencyProperty.Register(
            nameof(PlotAreaBackgroundColor), typeof(Color?), typeof(ChartPlot),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                (s, e) => (s as ChartPlot)?.RefreshColor()
            ));

        /// <summary>
        /// 図前景色プロパティ
        /// </summary>
        public static readonly DependencyProperty ForegroundColorProperty = DependencyProperty.Register(
            nameof(ForegroundColor), typeof(Color), typeof(ChartPlot),
            new FrameworkPropertyMetadata(
                Colors.Black,
                FrameworkPropertyMetadataOptions.None,
                (s, e) => (s as ChartPlot)?.RefreshColor()
            ));

        /// <summary>
        /// グリッド色プロパティ
        /// </summary>
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register(
            nameof(GridColor), typeof(Color), typeof(ChartPlot),
            new FrameworkPropertyMetadata(
                Colors.Black,
                FrameworkPropertyMetadataOptions.None,
                (s, e) => (s as ChartPlot)?.RefreshColor()
            ));

        /// <summary>
        /// X目盛表示プロパティ
        /// </summary>
        public static readonly DependencyProperty DisplayTicksXProperty = DependencyProperty.Register(
            nameof(DisplayTicksX), typeof(bool?), typeof(ChartPlot),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                (s, e) => (s as ChartPlot)?.RefreshColor()
            ));

        /// <summary>
        /// X目盛表示回転角プロパティ
        /// </summary>
        public static readonly DependencyProperty TickRotationXProperty = DependencyProperty.Register(
            nameof(TickRotationX), typeof(double?), typeof(ChartPlot),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                (s, e) => (s as ChartPlot)?.RefreshColor()
            ));

        /// <summary>
        /// X目盛表示度盛幅プロパティ
        /// </summary>
        public static readonly DependencyProperty ScaleHeightXProperty = DependencyProperty.Register(
            nameof(ScaleHeightX), typeof(double?), typeof(ChartPlot),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                (s, e) => (s as ChartPlot)?.RefreshColor()
            ));

        /// <summary>
        /// Y目盛表示プロパティ
        /// </summary>
        public static readonly DependencyProperty DisplayTicksYProperty = DependencyProperty.Register(
            nameof(DisplayTicksY), typeof(bool?), typeof(ChartPlot),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                (s, e) => (s as ChartPlot)?.RefreshColor()
            ));

        /// <summary>
        /// X軸ラベル表示プロパティ
        /// </summary>
        public static readonly DependencyProperty DisplayXLabelProperty = DependencyProperty.Register(
            nameof(DisplayXLabel), typeof(bool?), typeof(ChartPlot),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                (s, e) => (s as ChartPlot)?.RefreshColor()
            ));

        /// <summary>
        /// Y軸ラベル表示プロパティ
        /// </summary>
        public static readonly DependencyProperty DisplayYLabelProperty = DependencyProperty.Register(
            nameof(DisplayYLabel), typeof(bool?), typeof(ChartPlot),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                (s, e) => (s as ChartPlot)?.RefreshColor()
            ));

        /// <summary>
        /// 系列データプロパティ
        /// </summary>
        public static readonly DependencyProperty ChartSeriesListProperty = DependencyProperty.Register(
            nameof(ChartSeriesList), typeof(IReadOnlyList<IChartSeries>), typeof(ChartPlot),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.None,
                (s, e) => (s as ChartPlot)?.RefreshSeriesData()
            ));


        /// <summary>
        /// X軸プロットエリア拡大ボタン表示プロパティ
        /// </summary>
        public static readonly DependencyProperty DisplayMaximizeButtonProperty = DependencyProperty.Register(
            nameof(DisplayMaximizeButton), typeof(bool), typeof(ChartPlot),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, (s, e) => { }));


        /// <summary>
        /// 背景色
        /// </summary>
        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        /// <summary>
        /// プロットエリア周辺背景色
        /// </summary>
        public Color? PlotAreaBackgroundColor
        {
            // Null means the area around the plot takes BackgroundColor, through the fallback in
            // RefreshColor.
            get => (Color?)GetValue(PlotAreaBackgroundColorProperty);
            set => SetValue(PlotAreaBackgroundColorProperty, value);
        }

        /// <summary>
        /// 図前景色
        /// </summary>
        public Color ForegroundColor
        {
            get => (Color)GetValue(ForegroundColorProperty);
            set => SetValue(ForegroundColorProperty, value);
        }

        /// <summary>
        /// グリッド色
        /// </summary>
        public Color GridColor
        {
            get => (Color)GetValue(GridColorProperty);
            set => SetValue(GridColorProperty, value);
        }

        /// <summary>
        /// X目盛表示プロパティ
        /// </summary>
        public bool? DisplayTicksX
        {
            // Changing this calls RefreshColor, but the value is passed to ScottPlot only by the
            // Ticks call in RefreshSeriesData, so it shows after the next series rebuild.
            get => (bool?)GetValue(DisplayTicksXProperty);
            set => SetValue(DisplayTicksXProperty, value);
        }

        /// <summary>
        /// X目盛表示回転角プロパティ
        /// </summary>
        public double? TickRotationX
        {
            // Passed as the last argument of the Ticks call in RefreshSeriesData, so a new angle
            // appears once the series list is set again.
            get => (double?)GetValue(TickRotationXProperty);
            set => SetValue(TickRotationXProperty, value);
        }

        /// <summary>
        /// X目盛度盛幅プロパティ
        /// </summary>
        public double? ScaleHeightX
        {
            // Read in OnPlotRendered after every render and passed as the last argument of Layout,
            // so a change takes effect on the next render.
            get => (double?)GetValue(ScaleHeightXProperty);
            set => SetValue(ScaleHeightXProperty, value);
        }

        /// <summary>
        /// Y目盛表示プロパティ
        /// </summary>
        public bool? DisplayTicksY
        {
            get => (bool?)GetValue(DisplayTicksYProperty);
            set => SetValue(DisplayTicksYProperty, value);
        }

        /// <summary>
        /// X軸ラベル表示プロパティ
        /// </summary>
        public bool? DisplayXLabel
        {
            get => (bool?)GetValue(DisplayXLabelProperty);
            set => SetValue(DisplayXLabelProperty, value);
        }

        /// <summary>
        /// Y軸ラベル表示プロパティ
        /// </summary>
        public bool? DisplayYLabel
        {
            get => (bool?)GetValue(DisplayYLabelProperty);
            set => SetValue(DisplayYLabelProperty, value);
        }

        /// <summary>
        /// 系列データプロパティ
        /// </summary>
        public IReadOnlyList<IChartSeries>? ChartSeriesList
        {
            // WPF runs the change callback only when a different value is assigned, so adding to
            // or changing the same list does not redraw, and a new list must be set instead.
            get => (IReadOnlyList<IChartSeries>?)GetValue(ChartSeriesListProperty);
            set => SetValue(ChartSeriesListProperty, value);
        }


        /// <summary>
        /// X軸プロットエリア拡大ボタン表示プロパティ
        /// </summary>
        public bool DisplayMaximizeButton
        {
            // The change callback registered for this property does nothing, so setting it has no
            // effect on the plot in this class.
            get => (bool)GetValue(DisplayMaximizeButtonProperty);
            set => SetValue(DisplayMaximizeButtonProperty, value);
        }

        /// <summary>
        /// プロパティが変更されるとき発生するイベント
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propName with the name of the calling member when no argument is
        /// given.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propName = "")
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }


        /// <summary>
        /// グラフを作成
        /// </summary>
        public ChartPlot()
        {
            this.InitializeComponent();
            // Every render of the ScottPlot control from now on runs OnPlotRendered, which applies
            // the X scale height.
            this.Plot.Rendered += this.OnPlotRendered;
        }


        private void OnPlotRendered(object sender, EventArgs e)
        {
            // The first six layout arguments are null and ScaleHeightX is passed last. The handler
            // is detached around Render so that this nested render does not run the handler again
            // and loop, and it is attached again afterwards.
            this.Plot.plt.Layout(null, null, null, null, null, null, this.ScaleHeightX);
            this.Plot.Rendered -= this.OnPlotRendered;
            this.Plot.Render();
            this.Plot.Rendered += this.OnPlotRendered;
        }


        private void RefreshColor()
        {
            // Takes the figure background, the plot area background (PlotAreaBackgroundColor, or
            // BackgroundColor when that is null), the grid colour, and then ForegroundColor three
            // times. No Render call follows, so the new colours show on the next render.
            this.Plot.plt.Style(
                ColorConverter.ToDrawingColor(this.BackgroundColor),
                ColorConverter.ToDrawingColor(this.PlotAreaBackgroundColor ?? this.BackgroundColor),
                ColorConverter.ToDrawingColor(this.GridColor),
                ColorConverter.ToDrawingColor(this.ForegroundColor),
                ColorConverter.ToDrawingColor(this.ForegroundColor),
                ColorConverter.ToDrawingColor(this.ForegroundColor)
            );
        }


        private void RefreshSeriesData()
        {
            // Starts from an empty plot, so series from the previous list do not remain.
            this.Plot.plt.Clear();
            // Clear keeps custom X ticks, so they are reset here; a series with tick labels sets them again.
            this.Plot.plt.XTicks(null, null);
            // Hides the control when the list is null or empty. A list that holds only empty
            // series still gets opacity 1, though nothing is drawn.
            this.Plot.Opacity = this.ChartSeriesList?.Any() == true ? 1 : 0;

            // A null list skips plotting but still runs the tick settings and DefaultLayout below.
            if (this.ChartSeriesList is not null)
                foreach (var series in this.ChartSeriesList)
                {
                    // The first matching case wins, so StackedBarChartSeries is tested before
                    // BarChartSeries. A series of any other type is skipped without error.
                    switch (series)
                    {
                        case LineChartSeries lineChartSeries:
                            {
                                this.PlotLine(lineChartSeries);
                                break;
                            }
                        case StackedBarChartSeries stackedBarChartSeries:
                            {
                                this.PlotStackedBar(stackedBarChartSeries);
                                break;
                            }
                        case BarChartSeries barChartSeries:
                            {
                                this.PlotBar(barChartSeries);
                                break;
                            }
                    }
                }
            // Runs after every series is drawn, so the display, label and rotation settings apply
            // to the whole chart. The nullable properties are passed as they are, so an unset one
            // reaches ScottPlot as null.
            this.Plot.plt.Ticks(
                this.DisplayTicksX, this.DisplayTicksY, null, null,
                this.DisplayXLabel, this.DisplayYLabel,
                null, null, null, null, null, null, null, null, null, null, null, null,
                this.TickRotationX);

            this.DefaultLayout();
        }


        private void PlotLine(LineChartSeries series)
        {
            // A null or empty series draws nothing and returns, so the rest of the list is still
            // plotted.
            if (series.Values is null || !series.Values.Any())
                return;

            var itemsXPoint = series.Values.Select(data => data.X).ToArray();
            var itemsYPoint = series.Values.Select(data => data.Y).ToArray();
            double[]? customTickPositions = null;
            string[]? customTickLabels = null;
            string? seriesName = null;
            // Only points with an XTick get a label, placed at their own X. For points (1,5,"A"),
            // (2,7,null) and (3,4,"B"), the positions are [1,3] and the labels are ["A","B"].
            if (series.Values.Any(data => data.XTick is not null))
            {
                var customTickValues = series.Values.Where(data => data.XTick is not null);
                customTickPositions = customTickValues.Select(data => data.X).ToArray();
                customTickLabels = customTickValues.Select(data => data.XTick!).ToArray();
            }
            // When labels are off, the name is passed as null.
            if (series.IsViewLabel)
                seriesName = series.Name;

            this.Plot.plt.PlotScatter(itemsXPoint, itemsYPoint, ColorConverter.ToDrawingColor(series.Color), series.LineWidth, series.MarkerSize, seriesName, null, null, series.LineWidth, series.MarkerSize, series.MarkerShape.Normalize(), series.LineStyle.GetCastedScottPlotLineStyle());
            // Called only when this series has tick labels, so earlier labels are kept otherwise.
            // A series that returns early makes no call.
            if (customTickPositions is not null && customTickLabels is not null)
                this.Plot.plt.XTicks(customTickPositions, customTickLabels);
        }


        /// <summary>
        /// Builds its X and Y arrays, tick labels and optional name in the same way as PlotLine,
        /// but draws bars with the series' width, fill, outline, orientation and value-label
        /// settings.
        /// </summary>
        private void PlotBar(BarChartSeries series)
        {
            if (series.Values is null || !series.Values.Any())
                return;

            var itemsXPoint = series.Values.Select(data => data.X).ToArray();
            var itemsYPoint = series.Values.Select(data => data.Y).ToArray();
            double[]? customTickPositions = null;
            string[]? customTickLabels = null;
            string? seriesName = null;
            if (series.Values.Any(data => data.XTick is not null))
            {
                var customTickValues = series.Values.Where(data => data.XTick is not null);
                customTickPositions = customTickValues.Select(data => data.X).ToArray();
                customTickLabels = customTickValues.Select(data => data.XTick!).ToArray();
            }
            if (series.IsViewLabel)
                seriesName = series.Name;

            this.Plot.plt.PlotBar(itemsXPoint, itemsYPoint, null, seriesName, series.BarWidth, 0, series.Fill, ColorConverter.ToDrawingColor(series.Color), series.BarOutLineWidth, ColorConverter.ToDrawingColor(series.BarOutLineColor), 1, 0.38, null, series.Horizontal, series.ShowValues, ColorConverter.ToDrawingColor(series.ValueColor), series.AutoAxis);
            // Each call passes only this series' positions and labels, and it runs only when this
            // series supplies some.
            if (customTickPositions is not null && customTickLabels is not null)
                this.Plot.plt.XTicks(customTickPositions, customTickLabels);
        }


        /// <summary>
        /// Stacks the layers by drawing, for each layer, a bar whose height is the sum of that
        /// layer and all the layers below it, tallest first, so that each shorter bar is drawn over
        /// the lower part of the taller one.
        /// </summary>
        private void PlotStackedBar(StackedBarChartSeries series)
        {
            if (series.SeriesValues is null || !series.SeriesValues.Any())
                return;
            // A first layer with no points draws nothing, even if later layers have points.
            if (!series.SeriesValues[0].Any())
                return;

            // Xs gives the bar positions for every layer, and each layer's summed heights are
            // matched to them by index.
            var itemsXPoint = series.Xs;
            double[]? customTickPositions = null;
            string[]? customTickLabels = null;
            // Ticks maps a tick position (key) to its label (value), and an empty map leaves the X
            // ticks as they are.
            if (series.Ticks is { } customTicks)
                if (customTicks.Any())
                {
                    customTickPositions = customTicks.Keys.ToArray();
                    customTickLabels = customTicks.Values.ToArray();
                }
            var itemsYPointsList = new List<double[]>();
            var seriesNames = new List<string>();
            var seriesColors = new List<Color>();
            // Each stack starts at zero. ToDictionary throws if Xs contains the same X twice.
            var yStacks = itemsXPoint.ToDictionary(data => data, data => 0.0);
            for (var i = 0; i < series.SeriesValues.Count; i++)
            {
                // Adds the running total under the same X to each point of this layer. A layer
                // with a repeated X throws, and an X missing from the previous layer throws
                // KeyNotFoundException. Example: Xs [1,2], layer 0 {1:3, 2:4} gives [3,4], and
                // layer 1 {1:2, 2:1} gives [5,5].
                yStacks = series.SeriesValues[i]
                    .ToDictionary(data => data.X, data => data.Y)
                    .ToDictionary(data => data.Key, data => data.Value + yStacks[data.Key]);
                // The totals are taken in the dictionary's enumeration order and paired with Xs by
                // position, so each layer should list its X values in the order of Xs.
                itemsYPointsList.Add(yStacks.Values.ToArray());
                // Names and Colors are indexed by layer, so they need at least as many entries as
                // SeriesValues. Layer names are used whatever IsViewLabel is.
                seriesNames.Add(series.Names[i]);
                seriesColors.Add(series.Colors[i]);
            }
            // Draws from the last layer, which holds the largest totals, to the first. In the
            // example, the [5,5] bars are drawn first and the [3,4] bars over them.
            for (var i = itemsYPointsList.Count - 1; i >= 0; i--)
            {
                var itemsYPoint = itemsYPointsList[i];
                this.Plot.plt.PlotBar(itemsXPoint, itemsYPoint, null, seriesNames[i], series.BarWidth, 0, series.Fill, ColorConverter.ToDrawingColor(seriesColors[i]), series.BarOutLineWidth, ColorConverter.ToDrawingColor(series.BarOutLineColor), 1, 0.38, null, series.Horizontal, series.ShowValues, ColorConverter.ToDrawingColor(series.ValueColor), series.AutoAxis);
            }
            if (customTickPositions is not null && customTickLabels is not null)
                this.Plot.plt.XTicks(customTickPositions, customTickLabels);
        }


        /// <summary>
        /// X軸のみを拡大/縮小
        /// </summary>
        public void AxisZoom(double x, double y)
        {
            // Both factors go to ScottPlot unchanged, and nothing here renders, so the zoom shows
            // on the next render.
            this.Plot.plt.AxisZoom(x, y);
        }


        /// <summary>
        /// デフォルトレイアウト設定
        /// </summary>
        public void DefaultLayout()
        {
            // Fits the axes to all the data, adds the legend, and renders. That render also runs
            // OnPlotRendered.
            this.Plot.plt.AxisAuto();
            this.Plot.plt.Legend();
            this.Plot.Render();
        }


        /// <summary>
        /// Puts the view back to the autoscaled DefaultLayout, undoing any zoom or pan.
        /// </summary>
        private void OnMaximizeButtonClick(object sender, RoutedEventArgs e)
        {
            this.DefaultLayout();
        }
    }

}
