// Stand-in for ScottPlot's plottables (scatter and bar series): plain stand-in, the data of one series and its limits.
using System.Drawing;
using System.Linq;

namespace ScottPlot.Plottable
{
    internal interface IPlottable
    {
        string Label { get; }

        Color Color { get; }

        /// <summary>
        /// x min, x max, y min, y max of the data, or null without data.
        /// </summary>
        double[] GetLimits();
    }

    public class ScatterPlot : IPlottable
    {
        internal ScatterPlot(double[] xs, double[] ys, Color color, double lineWidth, double markerSize, string label, MarkerShape markerShape, LineStyle lineStyle)
        {
            Xs = xs;
            Ys = ys;
            Color = color;
            LineWidth = lineWidth;
            MarkerSize = markerSize;
            Label = label;
            MarkerShape = markerShape;
            LineStyle = lineStyle;
        }

        internal double[] Xs { get; }

        internal double[] Ys { get; }

        public Color Color { get; }

        internal double LineWidth { get; }

        internal double MarkerSize { get; }

        public string Label { get; }

        internal MarkerShape MarkerShape { get; }

        internal LineStyle LineStyle { get; }

        public double[] GetLimits()
        {
            return Xs.Length == 0 ? null : new[] { Xs.Min(), Xs.Max(), Ys.Min(), Ys.Max() };
        }
    }

    public class BarPlot : IPlottable
    {
        internal BarPlot(double[] positions, double[] values, string label, double barWidth, bool fill, Color color, double outlineWidth,
            Color outlineColor, bool horizontal, bool showValues, Color valueColor)
        {
            Positions = positions;
            Values = values;
            Label = label;
            BarWidth = barWidth;
            Fill = fill;
            Color = color;
            OutlineWidth = outlineWidth;
            OutlineColor = outlineColor;
            Horizontal = horizontal;
            ShowValues = showValues;
            ValueColor = valueColor;
        }

        internal double[] Positions { get; }

        internal double[] Values { get; }

        public string Label { get; }

        internal double BarWidth { get; }

        internal bool Fill { get; }

        public Color Color { get; }

        internal double OutlineWidth { get; }

        internal Color OutlineColor { get; }

        internal bool Horizontal { get; }

        internal bool ShowValues { get; }

        internal Color ValueColor { get; }

        public double[] GetLimits()
        {
            if (Positions.Length == 0)
            {
                return null;
            }

            // Bars stand on zero.
            double pMin = Positions.Min() - BarWidth / 2, pMax = Positions.Max() + BarWidth / 2;
            double vMin = System.Math.Min(0, Values.Min()), vMax = System.Math.Max(0, Values.Max());
            return Horizontal ? new[] { vMin, vMax, pMin, pMax } : new[] { pMin, pMax, vMin, vMax };
        }
    }
}
