// Stand-in for ScottPlot 4.0's WPF control (ScottPlot.WpfPlot): plain stand-in renderer. It draws the plot's
// backgrounds, scatter lines with round markers, bars, the axis tick labels and the legend.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ScottPlot.Plottable;

namespace ScottPlot
{
    /// <summary>
    /// Draws the plot from the Plot's stored settings whenever WPF renders it. Unlike ScottPlot's
    /// WpfPlot, it handles no mouse input, so dragging or scrolling neither pans nor zooms the
    /// view.
    /// </summary>
    public class WpfPlot : FrameworkElement
    {
        private const double Margin = 10;

        public Plot plt { get; } = new Plot();

        /// <summary>
        /// Raised by Render once the plot has been drawn again.
        /// </summary>
        public event EventHandler Rendered;

        public void Render()
        {
            InvalidateVisual();
            Rendered?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnRender(DrawingContext dc)
        {
            var size = new Size(ActualWidth, ActualHeight);
            dc.DrawRectangle(Brush(plt.FigureBackground), null, new Rect(size));
            var area = new Rect(plt.YScaleWidth, Margin, Math.Max(1, size.Width - plt.YScaleWidth - Margin), Math.Max(1, size.Height - plt.XScaleHeight - Margin));
            dc.DrawRectangle(Brush(plt.DataBackground), new Pen(Brush(plt.GridColor), 1), area);

            var limits = plt.Limits;
            Func<double, double, Point> toPixel = (x, y) => new Point(
                area.Left + (x - limits[0]) / (limits[1] - limits[0]) * area.Width,
                area.Bottom - (y - limits[2]) / (limits[3] - limits[2]) * area.Height);

            DrawTicks(dc, area, toPixel);
            dc.PushClip(new RectangleGeometry(area));
            foreach (var plottable in plt.Plottables)
            {
                switch (plottable)
                {
                    case ScatterPlot scatter:
                        DrawScatter(dc, scatter, toPixel);
                        break;
                    case BarPlot bar:
                        DrawBars(dc, bar, toPixel);
                        break;
                }
            }

            dc.Pop();
            if (plt.ShowLegend)
            {
                DrawLegend(dc, area);
            }
        }

        private void DrawTicks(DrawingContext dc, Rect area, Func<double, double, Point> toPixel)
        {
            var limits = plt.Limits;
            var tickBrush = Brush(plt.TickColor);
            if (plt.DisplayTicksX)
            {
                var positions = plt.XTickPositions ?? Steps(limits[0], limits[1]);
                for (var i = 0; i < positions.Length; i++)
                {
                    var x = toPixel(positions[i], limits[2]).X;
                    if (x < area.Left || x > area.Right)
                    {
                        continue;
                    }

                    dc.DrawLine(new Pen(tickBrush, 1), new Point(x, area.Bottom), new Point(x, area.Bottom + 4));
                    if (plt.DisplayTickLabelsX)
                    {
                        var text = Text(plt.XTickLabels != null && i < plt.XTickLabels.Length ? plt.XTickLabels[i] : Number(positions[i]), tickBrush);
                        dc.PushTransform(new RotateTransform(plt.TickRotationX, x, area.Bottom + 6));
                        dc.DrawText(text, new Point(x - text.Width / 2, area.Bottom + 6));
                        dc.Pop();
                    }
                }
            }

            if (plt.DisplayTicksY)
            {
                foreach (var value in Steps(limits[2], limits[3]))
                {
                    var y = toPixel(limits[0], value).Y;
                    dc.DrawLine(new Pen(tickBrush, 1), new Point(area.Left - 4, y), new Point(area.Left, y));
                    if (plt.DisplayTickLabelsY)
                    {
                        var text = Text(Number(value), tickBrush);
                        dc.DrawText(text, new Point(area.Left - 6 - text.Width, y - text.Height / 2));
                    }
                }
            }
        }

        private static void DrawScatter(DrawingContext dc, ScatterPlot scatter, Func<double, double, Point> toPixel)
        {
            var brush = Brush(scatter.Color);
            var points = scatter.Xs.Zip(scatter.Ys, toPixel).ToList();
            if (scatter.LineStyle != LineStyle.None && scatter.LineWidth > 0)
            {
                var pen = new Pen(brush, scatter.LineWidth) { DashStyle = Dash(scatter.LineStyle) };
                for (var i = 1; i < points.Count; i++)
                {
                    dc.DrawLine(pen, points[i - 1], points[i]);
                }
            }

            if (scatter.MarkerShape != MarkerShape.none && scatter.MarkerSize > 0)
            {
                foreach (var point in points)
                {
                    // Every marker shape other than none is drawn here as a filled circle.
                    // ScottPlot draws the shape that was asked for, such as open squares or
                    // diamonds.
                    dc.DrawEllipse(brush, null, point, scatter.MarkerSize / 2, scatter.MarkerSize / 2);
                }
            }
        }

        private void DrawBars(DrawingContext dc, BarPlot bar, Func<double, double, Point> toPixel)
        {
            var fill = bar.Fill ? Brush(bar.Color) : null;
            var pen = bar.OutlineWidth > 0 ? new Pen(Brush(bar.OutlineColor), bar.OutlineWidth) : null;
            for (var i = 0; i < bar.Positions.Length && i < bar.Values.Length; i++)
            {
                double p0 = bar.Positions[i] - bar.BarWidth / 2, p1 = bar.Positions[i] + bar.BarWidth / 2, value = bar.Values[i];
                var rect = bar.Horizontal ? new Rect(toPixel(0, p0), toPixel(value, p1)) : new Rect(toPixel(p0, 0), toPixel(p1, value));
                dc.DrawRectangle(fill, pen, rect);
                if (bar.ShowValues)
                {
                    var text = Text(Number(value), Brush(bar.ValueColor));
                    dc.DrawText(text, new Point(rect.Left + (rect.Width - text.Width) / 2, rect.Top - text.Height));
                }
            }
        }

        private void DrawLegend(DrawingContext dc, Rect area)
        {
            var entries = plt.Plottables.Where(p => !string.IsNullOrEmpty(p.Label)).ToList();
            var y = area.Top + 4;
            foreach (var entry in entries)
            {
                var text = Text(entry.Label, Brush(plt.TickColor));
                var x = area.Right - text.Width - 20;
                dc.DrawRectangle(Brush(entry.Color), null, new Rect(x, y + text.Height / 2 - 4, 10, 8));
                dc.DrawText(text, new Point(x + 14, y));
                y += text.Height + 2;
            }
        }

        /// <summary>
        /// About five round-numbered steps between the limits.
        /// </summary>
        private static double[] Steps(double min, double max)
        {
            var span = max - min;
            if (!(span > 0) || double.IsInfinity(span))
            {
                return new double[0];
            }

            var step = Math.Pow(10, Math.Floor(Math.Log10(span / 5)));
            step *= span / step > 25 ? 5 : span / step > 10 ? 2 : 1;
            var first = Math.Ceiling(min / step) * step;
            return Enumerable.Range(0, (int)((max - first) / step) + 1).Select(i => first + i * step).ToArray();
        }

        private static string Number(double value) => Math.Round(value, 6).ToString("G6", CultureInfo.CurrentCulture);

        private FormattedText Text(string text, Brush brush)
        {
            // The font is fixed at Segoe UI, size 11, so the fontName and fontSize passed to
            // Plot.Ticks have no effect here. ScottPlot applies them.
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, brush,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        private static DashStyle Dash(LineStyle style)
        {
            switch (style)
            {
                case LineStyle.Dash:
                    return DashStyles.Dash;
                case LineStyle.DashDot:
                    return DashStyles.DashDot;
                case LineStyle.DashDotDot:
                    return DashStyles.DashDotDot;
                case LineStyle.Dot:
                    return DashStyles.Dot;
                default:
                    return DashStyles.Solid;
            }
        }

        private static SolidColorBrush Brush(System.Drawing.Color color)
        {
            var brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }
    }
}
