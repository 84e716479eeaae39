/*
 * Draws live stylus feedback with a pen built from PenThickness and the inherited
 * DrawingAttributes. OnStylusDown records the first touched point, and OnDraw reads it in Line
 * mode to draw a straight line from it to the latest point; Normal mode draws a closed polyline
 * through every point. Fill mode has no branch in OnDraw, so it draws nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    public class CustomDynamicRenderer : DynamicRenderer
    {
        bool _enableDraw = true;

        Point _beforePoints;

        public RendererMode CurrentRendererMode { get; set; }
        public double PenThickness { get; set; }

        protected override void OnStylusDown(RawStylusInput rawStylusInput)
        {
            if (rawStylusInput == null) throw new ArgumentNullException();

            // Keeps the first point of the down packet as the fixed start for Line mode; an empty
            // packet makes First throw.
            _beforePoints = rawStylusInput.GetStylusPoints().First().ToPoint();

            base.OnStylusDown(rawStylusInput);
        }

        protected override void OnDraw(DrawingContext drawingContext, StylusPointCollection stylusPoints, Geometry geometry, Brush fillBrush)
        {
            if (stylusPoints == null) throw new ArgumentNullException();
            if (drawingContext == null) throw new ArgumentNullException();

            var thicknessPen = GetPen();

            if (CurrentRendererMode == RendererMode.Normal)
            {
                // 描画するストロークがない(ストロークの配列が1未満)なら処理を終了
                if (stylusPoints.Count < 1)
                {
                    return;
                }

                var streamGeometry = new StreamGeometry();

                using (var streamGeometryContext = streamGeometry.Open())
                {
                    // The figure is filled and closed, so the outline joins the last point back to
                    // the first and fillBrush fills the enclosed area.
                    streamGeometryContext.BeginFigure(stylusPoints[0].ToPoint(), true, true);

                    var points = new PointCollection();

                    for (var i = 1; i < stylusPoints.Count; i++)
                    {
                        points.Add(stylusPoints[i].ToPoint());
                    }

                    streamGeometryContext.PolyLineTo(points, true, true);
                }

                drawingContext.DrawGeometry(fillBrush, thicknessPen, streamGeometry);
            }
            else if (CurrentRendererMode == RendererMode.Line)
            {
                // Every point but the last is removed, leaving only the current end point in the
                // collection.
                var beforeStroke = thicknessPen;
                var afterPoints = stylusPoints.Last();

                // 描画するストロークの軌跡の座標を全て消す

                for (var i = stylusPoints.Count - 2; i >= 0; i--)
                {
                    stylusPoints.RemoveAt(i);
                }

                // The flag is false only between Reset and the end of this branch, so an OnDraw
                // reached during Reset does not call Reset again.
                if (_enableDraw)
                {
                    _enableDraw = false;
                    Reset(Stylus.CurrentStylusDevice, stylusPoints);
                }

                // ストロークの軌道と終点を直線で結ぶ
                drawingContext.DrawLine(beforeStroke, _beforePoints, afterPoints.ToPoint());

                _enableDraw = true;

            }
        }

        Pen GetPen()
        {
            // Ellipse tips get round caps; Rectangle tips and any other value get square caps.
            bool IsCircle = default;

            switch (DrawingAttributes.StylusTip)
            {
                case StylusTip.Ellipse:
                    IsCircle = true;
                    break;
                case StylusTip.Rectangle:
                    IsCircle = false;
                    break;
            }

            return new Pen
            {
                Brush = new SolidColorBrush(DrawingAttributes.Color),
                Thickness = PenThickness,
                StartLineCap = IsCircle ? PenLineCap.Round : PenLineCap.Square,
                EndLineCap = IsCircle ? PenLineCap.Round : PenLineCap.Square
            };
        }

        public enum RendererMode
        {
            Normal,
            Line,
            Fill
        }
    }
}
