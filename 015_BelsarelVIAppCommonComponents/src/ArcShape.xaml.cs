/*
 * A WPF control that draws an arc, a ring segment or a pie wedge as one closed path figure. The
 * figure is built from one-degree arc steps, with optional content and a hover comment placed at
 * the middle angle. Properties that change geometry or placement call `Render`, which rebuilds the
 * whole figure and repopulates `ControlCanvas`. Style properties only copy their value onto
 * `Shape`. All drawing uses a square of side `2*Radius` whose centre is at (`Radius`, `Radius`),
 * with angles in degrees, 0 pointing right and angles growing clockwise on screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ArcShape.xaml の相互作用ロジック
    /// </summary>
    public partial class ArcShape : UserControl
    {
        /// <summary>
        /// Text shown next to the outer edge at the middle angle. A null or empty value leaves the
        /// comment block out of the canvas on the next `Render`.
        /// </summary>
        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register(
                "Comment",
                typeof(string),
                typeof(ArcShape),
                new PropertyMetadata(null, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.Render();
                    }
                })
                );

        public string Comment
        {
            get { return (string)GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }


        /// <summary>
        /// Element placed inside the ring at the middle angle and re-added to the canvas on every
        /// `Render`. Its `Width` and `Height` are overwritten there.
        /// </summary>
        public static readonly DependencyProperty ContentElementProperty =
            DependencyProperty.Register(
                nameof(ContentElement),
                typeof(FrameworkElement),
                typeof(ArcShape),
                new PropertyMetadata(null, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.Render();
                    }
                })
                );

        public FrameworkElement ContentElement
        {
            get { return (FrameworkElement)GetValue(ContentElementProperty); }
            set { SetValue(ContentElementProperty, value); }
        }


        /// <summary>
        /// Strokes the two radial edges. `Render` leaves them unstroked when the sweep truncates to
        /// 360, even if this is true.
        /// </summary>
        public static readonly DependencyProperty IsDrawSideLineProperty =
            DependencyProperty.Register(
                "IsDrawSideLine",
                typeof(bool),
                typeof(ArcShape),
                new PropertyMetadata(true, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.Render();
                    }
                })
                );

        public bool IsDrawSideLine
        {
            get { return (bool)GetValue(IsDrawSideLineProperty); }
            set { SetValue(IsDrawSideLineProperty, value); }
        }


        /// <summary>
        /// Strokes the outer and inner curved edges. The fill is unaffected.
        /// </summary>
        public static readonly DependencyProperty IsDrawArcLineProperty =
            DependencyProperty.Register(
                "IsDrawArcLine",
                typeof(bool),
                typeof(ArcShape),
                new PropertyMetadata(true, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.Render();
                    }
                })
                );

        public bool IsDrawArcLine
        {
            get { return (bool)GetValue(IsDrawArcLineProperty); }
            set { SetValue(IsDrawArcLineProperty, value); }
        }

        /// <summary>
        /// Added to both `StartAngle` and `EndAngle`, rotating the whole shape. `Render` also
        /// shifts the comment placement bounds by this amount.
        /// </summary>
        public static readonly DependencyProperty OffsetAngleProperty =
            DependencyProperty.Register(
                "OffsetAngle",
                typeof(double),
                typeof(ArcShape),
                new PropertyMetadata(0.0, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.Render();
                    }
                })
                );

        public double OffsetAngle
        {
            get { return (double)GetValue(OffsetAngleProperty); }
            set { SetValue(OffsetAngleProperty, value); }
        }


        /// <summary>
        /// Start of the sweep in degrees, before `OffsetAngle` is added. If it exceeds `EndAngle`,
        /// `Render` swaps the two.
        /// </summary>
        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register(
                "StartAngle",
                typeof(double),
                typeof(ArcShape),
                new PropertyMetadata(0.0, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.Render();
                    }
                })
                );

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }


        /// <summary>
        /// End of the sweep in degrees. With the default start of 0, the default 360 draws a full
        /// ring with no side lines.
        /// </summary>
        public static readonly DependencyProperty EndAngleProperty =
            DependencyProperty.Register(
                "EndAngle",
                typeof(double),
                typeof(ArcShape),
                new PropertyMetadata(360.0, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.Render();
                    }
                })
                );

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }


        /// <summary>
        /// Outer radius. If `InsideRadius` is larger, `Render` swaps the two.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register(
                "Radius",
                typeof(double),
                typeof(ArcShape),
                new PropertyMetadata(100.0, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.Render();
                    }
                })
                );

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }


        /// <summary>
        /// Inner radius. At 0 the inner points all fall on the centre, so the figure is a pie wedge
        /// instead of a ring segment.
        /// </summary>
        public static readonly DependencyProperty InsideRadiusProperty =
            DependencyProperty.Register(
                "InsideRadius",
                typeof(double),
                typeof(ArcShape),
                new PropertyMetadata(0.0, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.Render();
                    }
                })
                );

        public double InsideRadius
        {
            get { return (double)GetValue(InsideRadiusProperty); }
            set { SetValue(InsideRadiusProperty, value); }
        }


        /// <summary>
        /// This and the later stroke, cap, stretch and fill callbacks copy the value straight onto
        /// `Shape` without rebuilding the geometry. They run only on change, so the metadata
        /// default is not copied by them.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register(
                "StrokeThickness",
                typeof(double),
                typeof(ArcShape),
                new PropertyMetadata(1.0, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.UpdateStrokeThickness();
                    }
                })
                );

        private void UpdateStrokeThickness() => Shape.StrokeThickness = StrokeThickness;

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }


        /// <summary>
        /// A default brush in metadata is one instance shared by every `ArcShape` that does not set
        /// its own `Stroke`.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(
                "Stroke",
                typeof(Brush),
                typeof(ArcShape),
                new PropertyMetadata(new SolidColorBrush(Colors.Red), (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.UpdateStroke();
                    }
                })
                );

        private void UpdateStroke() => Shape.Stroke = Stroke;

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }


        public static readonly DependencyProperty StrokeStartLineCapProperty =
            DependencyProperty.Register(
                "StrokeStartLineCap",
                typeof(PenLineCap),
                typeof(ArcShape),
                new PropertyMetadata(PenLineCap.Flat, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.UpdateStrokeStartLineCap();
                    }
                })
                );


        /// <summary>
        /// Side length of `ContentElement` as a fraction of the ring thickness. For `Radius` 100
        /// and `InsideRadius` 40, the default 0.3 gives 60 × 0.3 = 18.
        /// </summary>
        public static readonly DependencyProperty ContentElementRatioProperty =
            DependencyProperty.Register(
                nameof(ContentElementRatio),
                typeof(double),
                typeof(ArcShape),
                new PropertyMetadata(0.3, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.Render();
                    }
                })
                );

        public double ContentElementRatio
        {
            get { return (double)GetValue(ContentElementRatioProperty); }
            set { SetValue(ContentElementRatioProperty, value); }
        }

        private void UpdateStrokeStartLineCap() => Shape.StrokeStartLineCap = StrokeStartLineCap;

        public PenLineCap StrokeStartLineCap
        {
            get { return (PenLineCap)GetValue(StrokeStartLineCapProperty); }
            set { SetValue(StrokeStartLineCapProperty, value); }
        }


        public static readonly DependencyProperty StrokeEndLineCapProperty =
            DependencyProperty.Register(
                "StrokeEndLineCap",
                typeof(PenLineCap),
                typeof(ArcShape),
                new PropertyMetadata(PenLineCap.Flat, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.UpdateStrokeEndLineCap();
                    }
                })
                );

        private void UpdateStrokeEndLineCap() => Shape.StrokeEndLineCap = StrokeEndLineCap;

        public PenLineCap StrokeEndLineCap
        {
            get { return (PenLineCap)GetValue(StrokeEndLineCapProperty); }
            set { SetValue(StrokeEndLineCapProperty, value); }
        }


        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register(
                "Stretch",
                typeof(Stretch),
                typeof(ArcShape),
                new PropertyMetadata(Stretch.None, (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.UpdateStretch();
                    }
                })
                );

        private void UpdateStretch() => Shape.Stretch = Stretch;

        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }


        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register(
                "Fill",
                typeof(Brush),
                typeof(ArcShape),
                new PropertyMetadata(new SolidColorBrush(Colors.Orange), (s, e) =>
                {
                    if (s is ArcShape ctl)
                    {
                        ctl.UpdateFill();
                    }
                })
                );

        private void UpdateFill() => Shape.Fill = Fill;

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        /// <summary>
        /// Creates the named elements that `Render` and the callbacks use, such as `Shape`,
        /// `ControlCanvas`, `CommnetBlock` and `CommnetText`.
        /// </summary>
        public ArcShape()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the geometry from the current property values, then re-lays out the canvas
        /// children. It can be called directly as well as from the property callbacks.
        /// </summary>
        public void Render()
        {
            var startAngle = StartAngle + OffsetAngle;
            var endAngle = EndAngle + OffsetAngle;
            var insideRadius = InsideRadius;
            var radius = Radius;

            // The swap compares the raw angles and adds the offset afterwards. Start 90 and end 30
            // draw from 30 to 90.
            if (StartAngle > EndAngle)
            {
                startAngle = EndAngle + OffsetAngle;
                endAngle = StartAngle + OffsetAngle;
            }

            if (InsideRadius > Radius)
            {
                insideRadius = Radius;
                radius = InsideRadius;
            }

            // `r` is the ring thickness. Adding it to a point from `GetArcPoint(insideRadius, …)`
            // moves the inner circle's centre from (`insideRadius`, `insideRadius`) to (`radius`,
            // `radius`), so both circles share one centre.
            double r = radius - insideRadius;
            var geo = new PathFigure();
            geo.IsClosed = true;

            // Compares the truncated sweep, so 0 to 360.7 also counts as a full circle, while 0 to
            // 359.9 truncates to 359 and keeps its side lines.
            bool isCircle = (int)(endAngle - startAngle) == 360;

            // The figure starts on the inner edge at the start angle.
            var p = GetArcPoint(insideRadius, startAngle); //移動開始
            geo.StartPoint = new Point(r + p.X, r + p.Y);
            // Radial line out to the outer edge. Outer points need no shift, because
            // `GetArcPoint(radius, …)` is already centred on (`radius`, `radius`).
            geo.Segments.Add(new LineSegment()
            {
                Point = GetArcPoint(radius, startAngle),
                IsStroked = !isCircle && IsDrawSideLine,
                IsSmoothJoin = true,
            });

            // One small clockwise arc per whole degree along the outer edge. For 0 to 360 this
            // adds 360 segments, each far below 180°, so `IsLargeArc` false is always correct
            // here.
            for (var i = startAngle + 1; i <= endAngle; i++)
            {
                geo.Segments.Add(new ArcSegment()
                {
                    IsLargeArc = false,
                    RotationAngle = 0,
                    Size = new Size(radius, radius),
                    Point = GetArcPoint(radius, i),
                    SweepDirection = SweepDirection.Clockwise,
                    IsStroked = IsDrawArcLine,
                    IsSmoothJoin = true,
                });
            }

            // Finishes the outer arc when the sweep has a fraction. For 10 to 13.2, the loop stops
            // at 13 and this adds 13 to 13.2.
            if (Math.Floor(endAngle - startAngle) < endAngle - startAngle)
            {
                geo.Segments.Add(new ArcSegment()
                {
                    IsLargeArc = false,
                    RotationAngle = 0,
                    Size = new Size(radius, radius),
                    Point = GetArcPoint(radius, endAngle),
                    SweepDirection = SweepDirection.Clockwise,
                    IsStroked = IsDrawArcLine,
                    IsSmoothJoin = true,
                });
            }

            // Radial line back in to the inner edge at the end angle, shifted by `r` like the
            // start point.
            p = GetArcPoint(insideRadius, endAngle);
            geo.Segments.Add(new LineSegment()
            {
                Point = new Point(r + p.X, r + p.Y),
                IsStroked = !isCircle && IsDrawSideLine,
                IsSmoothJoin = true,
            });

            // With an inner radius, the figure walks back along the inner edge one degree at a
            // time. For 10 to 13.2 the steps are 12.2, 11.2 and 10.2, and `IsClosed` then joins
            // the last point to `StartPoint`.
            if (insideRadius != 0)
            {
                for (var i = endAngle - 1; i >= startAngle; i--)
                {
                    var ip = GetArcPoint(insideRadius, i);
                    geo.Segments.Add(new ArcSegment()
                    {
                        IsLargeArc = false,
                        RotationAngle = 0,
                        Size = new Size(insideRadius, insideRadius),
                        Point = new Point(r + ip.X, r + ip.Y),
                        SweepDirection = SweepDirection.Clockwise,
                        IsStroked = IsDrawArcLine,
                        IsSmoothJoin = true,
                    });
                }
            }

            var pg = new PathGeometry();
            pg.Figures.Add(geo);
            // Replacing `Data` discards the previous figure, so repeated renders do not accumulate
            // geometry.
            Shape.Data = pg;

            var path = Shape;
            var textblock = CommnetBlock;
            // Middle of the sweep, with the offset already included. It positions both the content
            // element and the comment.
            var centerAngle = startAngle + (endAngle - startAngle) / 2;
            // Radius two-thirds of the way across the ring. For `Radius` 100 and `InsideRadius`
            // 40, `r` is 60 and `r1` is 40 + 40 = 80.
            var r1 = r / 3 * 2 + insideRadius;

            // Clearing and re-adding keeps the path first, so it is drawn beneath the optional
            // content and comment. Elements whose property was cleared drop out.
            ControlCanvas.Children.Clear();
            ControlCanvas.Children.Add(path);

            if (ContentElement != null)
            {
                ControlCanvas.Children.Add(ContentElement);

                ContentElement.Width = r * ContentElementRatio;
                ContentElement.Height = r * ContentElementRatio;

                // This point is centred on (`r1`, `r1`). Adding `radius - r1` recentres it on the
                // shape's centre, and subtracting half the size centres the element on it.
                var cep = GetArcPoint(r1, centerAngle);

                var half_cew = ContentElement.Width / 2;
                var half_ceh = ContentElement.Height / 2;

                Canvas.SetLeft(ContentElement, radius - r1 + cep.X - half_cew);
                Canvas.SetTop(ContentElement, radius - r1 + cep.Y - half_ceh);
            }

            // The comment box is `radius` wide and 20 high and is anchored at the outer edge point
            // for the middle angle.
            if (Comment != null && Comment?.Length > 0)
            {
                ControlCanvas.Children.Add(textblock);

                textblock.Width = radius * 1;
                textblock.Height = 20;

                CommnetText.Text = Comment;

                var point = GetArcPoint(radius, centerAngle);

                // The branch picks which corner of the box touches that point, so the box extends
                // away from the shape. Because y grows downward, 0–90 lies lower right, 90–180
                // lower left, 180–270 upper left, and anything else upper right. For a middle
                // angle of 135, no offset and radius 100, the point is about (29.3, 170.7), so the
                // box's left is -70.7 and its top is 170.7.
                if (0 < centerAngle && centerAngle <= 90 + OffsetAngle)
                {
                    Canvas.SetLeft(textblock, point.X);
                    Canvas.SetTop(textblock, point.Y);
                }
                else if (90 + OffsetAngle < centerAngle && centerAngle <= 180 + OffsetAngle)
                {
                    Canvas.SetLeft(textblock, point.X - textblock.Width);
                    Canvas.SetTop(textblock, point.Y);
                }
                else if (180 + OffsetAngle < centerAngle && centerAngle <= 270 + OffsetAngle)
                {
                    Canvas.SetLeft(textblock, point.X - textblock.Width);
                    Canvas.SetTop(textblock, point.Y - textblock.Height);
                }
                else
                {
                    Canvas.SetLeft(textblock, point.X);
                    Canvas.SetTop(textblock, point.Y - textblock.Height);
                }
            }
        }

        /// <summary>
        /// Converts degrees to radians and returns a point on a circle centred at (`radius`,
        /// `radius`), in a square whose top-left is the origin. For radius 100, 0° gives (200, 100)
        /// and 90° gives (100, 200), directly below the centre.
        /// </summary>
        private static Point GetArcPoint(double radius, double angle)
        {
            var x = radius + radius * Math.Cos(angle * Math.PI / 180);
            var y = radius + radius * Math.Sin(angle * Math.PI / 180);

            return new Point(x, y);
        }

        /// <summary>
        /// The comment block is visible only while the pointer is over the control. `OnMouseLeave`
        /// collapses it again.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            CommnetBlock.Visibility = Visibility.Visible;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            CommnetBlock.Visibility = Visibility.Collapsed;
        }
    }
}
