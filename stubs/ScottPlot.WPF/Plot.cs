// Stand-in for ScottPlot 4.0's Plot (the `plt` of WpfPlot): plain stand-in. It keeps the series, ticks, colours,
// layout and axis limits that WpfPlot draws.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ScottPlot.Plottable;

namespace ScottPlot
{
    public enum LineStyle
    {
        None,
        Solid,
        Dash,
        DashDot,
        DashDotDot,
        Dot,
    }

    public enum MarkerShape
    {
        none,
        filledCircle,
        filledSquare,
        openCircle,
        openSquare,
        filledDiamond,
        openDiamond,
        asterisk,
        hashTag,
        cross,
        eks,
        verticalBar,
        triUp,
        triDown,
    }

    public class Plot
    {
        internal List<IPlottable> Plottables { get; } = new List<IPlottable>();

        internal double[] XTickPositions { get; private set; }

        internal string[] XTickLabels { get; private set; }

        internal bool DisplayTicksX { get; private set; } = true;

        internal bool DisplayTicksY { get; private set; } = true;

        internal bool DisplayTickLabelsX { get; private set; } = true;

        internal bool DisplayTickLabelsY { get; private set; } = true;

        internal double TickRotationX { get; private set; }

        internal double XScaleHeight { get; private set; } = 30;

        internal double YScaleWidth { get; private set; } = 40;

        internal Color FigureBackground { get; private set; } = Color.White;

        internal Color DataBackground { get; private set; } = Color.White;

        internal Color GridColor { get; private set; } = Color.LightGray;

        internal Color TickColor { get; private set; } = Color.Black;

        internal bool ShowLegend { get; private set; }

        /// <summary>
        /// Axis limits: x min, x max, y min, y max.
        /// </summary>
        internal double[] Limits { get; private set; } = { -10, 10, -10, 10 };

        public void Clear()
        {
            Plottables.Clear();
        }

        public ScatterPlot PlotScatter(double[] xs, double[] ys, Color? color = null, double lineWidth = 1, double markerSize = 5,
            string label = null, double[] errorX = null, double[] errorY = null, double errorLineWidth = 1, double errorCapSize = 3,
            MarkerShape markerShape = MarkerShape.filledCircle, LineStyle lineStyle = LineStyle.Solid)
        {
            // A null colour gives blue in this stub, where ScottPlot takes the next colour of its
            // palette. The error-bar arguments are ignored, where ScottPlot draws error bars.
            var scatter = new ScatterPlot(xs, ys, color ?? Color.Blue, lineWidth, markerSize, label, markerShape, lineStyle);
            Plottables.Add(scatter);
            return scatter;
        }

        public BarPlot PlotBar(double[] xs, double[] ys, double[] errorY = null, string label = null, double barWidth = 0.8,
            double xOffset = 0, bool fill = true, Color? fillColor = null, double outlineWidth = 1, Color? outlineColor = null,
            double errorLineWidth = 1, double errorCapSize = 0.38, Color? errorColor = null, bool horizontal = false,
            bool showValues = false, Color? valueColor = null, bool autoAxis = true)
        {
            // A null fillColor gives blue here, where ScottPlot takes the next palette colour.
            // errorY and the other error-bar arguments are ignored.
            var bar = new BarPlot(xs.Select(x => x + xOffset).ToArray(), ys, label, barWidth, fill, fillColor ?? Color.Blue, outlineWidth,
                outlineColor ?? Color.Black, horizontal, showValues, valueColor ?? Color.Black);
            Plottables.Add(bar);
            if (autoAxis)
            {
                AxisAuto();
            }

            return bar;
        }

        /// <summary>
        /// Labels the X axis at the given positions; null positions return it to numbered ticks.
        /// </summary>
        public void XTicks(double[] positions = null, string[] labels = null)
        {
            XTickPositions = positions;
            XTickLabels = labels;
        }

        /// <summary>
        /// Sets what the axes show; a null argument keeps the current setting.
        /// </summary>
        public void Ticks(bool? displayTicksX = null, bool? displayTicksY = null, bool? displayTicksXminor = null, bool? displayTicksYminor = null,
            bool? displayTickLabelsX = null, bool? displayTickLabelsY = null, Color? color = null, bool? useMultiplierNotation = null,
            bool? useOffsetNotation = null, bool? useExponentialNotation = null, bool? dateTimeX = null, bool? dateTimeY = null,
            bool? rulerModeX = null, bool? rulerModeY = null, bool? invertSignX = null, bool? invertSignY = null,
            string fontName = null, float? fontSize = null, double? xTickRotation = null)
        {
            // Only tick and label visibility, the tick colour and the x rotation are kept. Minor
            // ticks, the notation and date-time modes, ruler mode, sign inversion and the font are
            // ignored, where ScottPlot applies them.
            DisplayTicksX = displayTicksX ?? DisplayTicksX;
            DisplayTicksY = displayTicksY ?? DisplayTicksY;
            DisplayTickLabelsX = displayTickLabelsX ?? DisplayTickLabelsX;
            DisplayTickLabelsY = displayTickLabelsY ?? DisplayTickLabelsY;
            TickColor = color ?? TickColor;
            TickRotationX = xTickRotation ?? TickRotationX;
        }

        /// <summary>
        /// Sets the space around the data area; a null argument keeps the current size.
        /// </summary>
        public void Layout(double? yLabelWidth = null, double? yScaleWidth = null, double? y2LabelWidth = null, double? y2ScaleWidth = null,
            double? titleHeight = null, double? xLabelHeight = null, double? xScaleHeight = null)
        {
            // Only the two scale sizes are kept. The label, title and second-axis sizes are
            // ignored.
            YScaleWidth = yScaleWidth ?? YScaleWidth;
            XScaleHeight = xScaleHeight ?? XScaleHeight;
        }

        /// <summary>
        /// Sets the colours; a null argument keeps the current colour.
        /// </summary>
        public void Style(Color? figBg = null, Color? dataBg = null, Color? grid = null, Color? tick = null, Color? label = null, Color? title = null)
        {
            // The label and title colours are ignored in this stub.
            FigureBackground = figBg ?? FigureBackground;
            DataBackground = dataBg ?? DataBackground;
            GridColor = grid ?? GridColor;
            TickColor = tick ?? TickColor;
        }

        /// <summary>
        /// Zooms around the centre of the view: a fraction above 1 zooms in, below 1 out.
        /// </summary>
        public void AxisZoom(double xFrac = 1, double yFrac = 1)
        {
            double xCenter = (Limits[0] + Limits[1]) / 2, xHalf = (Limits[1] - Limits[0]) / 2 / xFrac;
            double yCenter = (Limits[2] + Limits[3]) / 2, yHalf = (Limits[3] - Limits[2]) / 2 / yFrac;
            Limits = new[] { xCenter - xHalf, xCenter + xHalf, yCenter - yHalf, yCenter + yHalf };
        }

        /// <summary>
        /// Fits the axes to the data, with a margin of the given fractions of the span.
        /// </summary>
        public void AxisAuto(double horizontalMargin = 0.05, double verticalMargin = 0.1)
        {
            var bounds = Plottables.Select(p => p.GetLimits()).Where(l => l != null).ToList();
            if (bounds.Count == 0)
            {
                return;
            }

            double xMin = bounds.Min(b => b[0]), xMax = bounds.Max(b => b[1]), yMin = bounds.Min(b => b[2]), yMax = bounds.Max(b => b[3]);
            double xSpan = xMax > xMin ? xMax - xMin : 1, ySpan = yMax > yMin ? yMax - yMin : 1;
            Limits = new[]
            {
                xMin - xSpan * horizontalMargin, xMax + xSpan * horizontalMargin,
                yMin - ySpan * verticalMargin, yMax + ySpan * verticalMargin,
            };
        }

        public void Legend(bool enableLegend = true)
        {
            ShowLegend = enableLegend;
        }
    }
}
