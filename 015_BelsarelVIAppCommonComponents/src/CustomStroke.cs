/*
 * Renders an ink stroke in one of several modes chosen through CurrentStrokeMode. A filled closed
 * polygon, a straight segment between the first and last stylus points, or the default WPF
 * rendering. DrawCore checks its arguments, builds one pen and one brush from the drawing
 * attributes, and then picks a branch. Only Fill, Line and Normal have a drawing branch.
 */
using System;
using System.Linq;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components;

public class CustomStroke : Stroke
{
    public enum StrokeMode
    {
        Normal,
        Line,
        Fill,
        FillAuto
    }


    public StrokeMode CurrentStrokeMode { get; set; }


    public CustomStroke(StylusPointCollection stylusPoints) : base(stylusPoints)
    {
    }


    public CustomStroke(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes)
        : base(stylusPoints, drawingAttributes)
    {
    }

    /// <summary>
    /// Called by WPF ink rendering. Both arguments must be non-null or an ArgumentNullException is
    /// thrown before anything is drawn.
    /// </summary>
    protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
    {
        if (null == drawingContext)
        {
            throw new ArgumentNullException("drawingContext");
        }

        if (null == drawingAttributes)
        {
            throw new ArgumentNullException("drawingAttributes");
        }

        var pen = CreatePen(drawingAttributes);
        // Freezing the pen and brush makes them read-only, so WPF can skip change tracking while
        // it renders them.
        pen.Freeze();
        var brush = new SolidColorBrush(drawingAttributes.Color);
        brush.Freeze();

        if (CurrentStrokeMode == StrokeMode.Fill)
        {
            // A polygon needs at least three vertices, so shorter strokes are skipped without
            // drawing anything.
            if (StylusPoints.Count < 3) return;
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                // The figure starts at the first point and is closed back to it. With points
                // (0,0), (10,0), (0,10), a triangle is filled with the brush and outlined with the
                // pen.
                context.BeginFigure(StylusPoints[0].ToPoint(), isFilled: true, isClosed: true);
                var poly = new PointCollection();
                for (var i = 1; i < StylusPoints.Count; i++)
                {
                    poly.Add(StylusPoints[i].ToPoint());
                }

                context.PolyLineTo(poly, isStroked: true, isSmoothJoin: false);
            }

            drawingContext.DrawGeometry(brush, pen, geometry);
            return;
        }

        if (CurrentStrokeMode == StrokeMode.Line)
        {
            // Only the first and last points are used, so the path between them is ignored.
            drawingContext.DrawLine(pen, StylusPoints[0].ToPoint(), StylusPoints.Last().ToPoint());
            return;
        }

        if (CurrentStrokeMode == StrokeMode.Normal)
        {
            base.DrawCore(drawingContext, drawingAttributes);
        }
    }

    private Pen CreatePen(DrawingAttributes drawingAttributes)
    {
        // The pen thickness comes from the attribute Height, not Width.
        var flag = drawingAttributes.StylusTip == StylusTip.Rectangle;
        return new Pen
        {
            Brush = new SolidColorBrush(drawingAttributes.Color),
            Thickness = drawingAttributes.Height,
            StartLineCap = (flag ? PenLineCap.Round : PenLineCap.Flat),
            EndLineCap = (flag ? PenLineCap.Round : PenLineCap.Flat)
        };
    }
}
