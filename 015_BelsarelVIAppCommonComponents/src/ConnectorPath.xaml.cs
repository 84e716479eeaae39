/*
 * Draws a draggable connector: a cubic Bezier curve in MyPath whose ends carry two marker shapes,
 * StartElement and EndElement. Every dependency property shares one change callback that calls
 * SetLine, which restyles the markers and stroke, centers the markers on StartPoint and EndPoint,
 * and rebuilds the curve through DrawLine. Dragging a marker captures the mouse and writes the
 * pointer position into StartPoint or EndPoint, and that property change runs the same SetLine
 * path. The constructor does not call SetLine, so colors, sizes and the curve are first applied
 * when a property changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ConnectorPath.xaml の相互作用ロジック
    /// </summary>
    public partial class ConnectorPath : UserControl
    {
        /// <summary>
        /// コンテンツの接続時に使用するパスの色を表す依存関係プロパティです。
        /// </summary>
        public static readonly DependencyProperty PathColorProperty =
            DependencyProperty.Register(nameof(PathColor), typeof(Color), typeof(ConnectorPath),
                new PropertyMetadata(Colors.White, (s, e) =>
                {
                    // Like every other property of this control, any change redraws everything
                    // through SetLine, whichever property changed.
                    if (s is ConnectorPath connector)
                    {
                        connector.SetLine();
                    }
                }));

        /// <summary>
        /// コンテンツの接続時に使用するポイントの色を表す依存関係プロパティです。
        /// </summary>
        public static readonly DependencyProperty PointColorProperty =
            DependencyProperty.Register(nameof(PointColor), typeof(Color), typeof(ConnectorPath),
                new PropertyMetadata(Colors.White, (s, e) =>
                {
                    if (s is ConnectorPath connector)
                    {
                        connector.SetLine();
                    }
                }));

        /// <summary>
        /// パスを上から下に描画するかどうか
        /// </summary>
        public static readonly DependencyProperty IsUpToDownProperty =
            DependencyProperty.Register(nameof(IsUpToDown), typeof(bool), typeof(ConnectorPath),
                new PropertyMetadata(true, (s, e) =>
                {
                    if (s is ConnectorPath connector)
                    {
                        connector.SetLine();
                    }
                }));

        /// <summary>
        /// When true, SetLine replaces the solid stroke with a gradient whose white stop is
        /// animated along it.
        /// </summary>
        public static readonly DependencyProperty IsPathAnimationProperty =
            DependencyProperty.Register(nameof(IsPathAnimation), typeof(bool), typeof(ConnectorPath),
                new PropertyMetadata(false, (s, e) =>
                {
                    if (s is ConnectorPath connector)
                    {
                        connector.SetLine();
                    }
                }));

        /// <summary>
        /// When true, the stroke becomes a dashed line of equal dashes and gaps.
        /// </summary>
        public static readonly DependencyProperty IsPathDashArrayProperty =
            DependencyProperty.Register(nameof(IsPathDashArray), typeof(bool), typeof(ConnectorPath),
                new PropertyMetadata(false, (s, e) =>
                {
                    if (s is ConnectorPath connector)
                    {
                        connector.SetLine();
                    }
                }));

        /// <summary>
        /// パスのサイズ
        /// </summary>
        public static readonly DependencyProperty PathSizeProperty =
            DependencyProperty.Register(nameof(PathSize), typeof(double), typeof(ConnectorPath),
                new PropertyMetadata(1.5d, (s, e) =>
                {
                    if (s is ConnectorPath connector)
                    {
                        connector.SetLine();
                    }
                }));

        /// <summary>
        /// EndPointのサイズ
        /// </summary>
        public static readonly DependencyProperty EndPointSizeProperty =
             DependencyProperty.Register(nameof(EndPointSize), typeof(double), typeof(ConnectorPath),
                new PropertyMetadata(6.0, (s, e) =>
                {
                    if (s is ConnectorPath connector)
                    {
                        connector.SetLine();
                    }
                }));

        /// <summary>
        /// StartPointのサイズ
        /// </summary>
        public static readonly DependencyProperty StartPointSizeProperty =
             DependencyProperty.Register(nameof(StartPointSize), typeof(double), typeof(ConnectorPath),
                new PropertyMetadata(6.0, (s, e) =>
                {
                    if (s is ConnectorPath connector)
                    {
                        connector.SetLine();
                    }
                }));

        /// <summary>
        /// 始点の座標
        /// <remarks>0,0がデフォルトで左上なので注意</remarks>
        /// </summary>
        public static readonly DependencyProperty StartPointProperty =
            DependencyProperty.Register(nameof(StartPoint), typeof(Point), typeof(ConnectorPath),
                new PropertyMetadata(new Point(0, 0), (s, e) =>
                {
                    if (s is ConnectorPath connector)
                    {
                        connector.SetLine();
                    }
                }));

        /// <summary>
        /// 終点の座標
        /// </summary>
        public static readonly DependencyProperty EndPointProperty =
            DependencyProperty.Register(nameof(EndPoint), typeof(Point), typeof(ConnectorPath),
                new PropertyMetadata(new Point(50, 50), (s, e) =>
                {
                    if (s is ConnectorPath connector)
                    {
                        connector.SetLine();
                    }
                }));

        /// <summary>
        /// These CLR wrappers only forward to GetValue and SetValue; bindings and XAML set the
        /// dependency properties directly and skip them, so any reaction to a change belongs in the
        /// registered callbacks.
        /// </summary>
        public Color PathColor
        {
            get => (Color)GetValue(PathColorProperty);
            set => SetValue(PathColorProperty, value);
        }

        public Color PointColor
        {
            get => (Color)GetValue(PointColorProperty);
            set => SetValue(PointColorProperty, value);
        }

        public bool IsUpToDown
        {
            get => (bool)GetValue(IsUpToDownProperty);
            set => SetValue(IsUpToDownProperty, value);
        }

        public bool IsPathAnimation
        {
            get => (bool)GetValue(IsPathAnimationProperty);
            set => SetValue(IsPathAnimationProperty, value);
        }

        public bool IsPathDashArray
        {
            get => (bool)GetValue(IsPathDashArrayProperty);
            set => SetValue(IsPathDashArrayProperty, value);
        }

        public double PathSize
        {
            get => (double)GetValue(PathSizeProperty);
            set => SetValue(PathSizeProperty, value);
        }

        public double EndPointSize
        {
            get => (double)GetValue(EndPointSizeProperty);
            set => SetValue(EndPointSizeProperty, value);
        }

        public double StartPointSize
        {
            get => (double)GetValue(StartPointSizeProperty);
            set => SetValue(StartPointSizeProperty, value);
        }

        public Point StartPoint
        {
            get => (Point)GetValue(StartPointProperty);
            set => SetValue(StartPointProperty, value);
        }

        public Point EndPoint
        {
            get => (Point)GetValue(EndPointProperty);
            set => SetValue(EndPointProperty, value);
        }

        /// <summary>
        /// One flag serves both markers: it is set on mouse down over either marker and cleared on
        /// any mouse up.
        /// </summary>
        bool isDraging = false;

        /// <summary>
        /// Keyed by the two marker elements; MouseMove stores each marker's latest dragged position
        /// here.
        /// </summary>
        Dictionary<FrameworkElement, Point> PointDict = new Dictionary<FrameworkElement, Point>();

        public ConnectorPath()
        {
            // StartElement and EndElement are assigned during InitializeComponent, so the
            // dictionary keys and event handlers below must come after it.
            InitializeComponent();
            PointDict = new Dictionary<FrameworkElement, Point>();
            PointDict.Add(StartElement, new Point());
            PointDict.Add(EndElement, new Point());

            SetElementEvent(true);
        }

        /// <summary>
        /// Rebuilds the curve in place by mutating the first figure of MyPath.Data, so that data
        /// must be a PathGeometry whose first figure starts with a BezierSegment, or the casts and
        /// First calls throw.
        /// </summary>
        private void DrawLine(Point sPoint, Point ePoint, bool isUpToDown)
        {
            var pathFigure = ((PathGeometry)MyPath.Data).Figures.First();

            // When isUpToDown is false the ends are swapped, so the curve is always built from the
            // first point below towards the second.
            var tempSetPoint = sPoint;
            var tempEndPoint = ePoint;

            // 上から下に描画するため
            if (!isUpToDown)
            {
                tempSetPoint = ePoint;
                tempEndPoint = sPoint;
            }

            // Only the vertical distance shapes the control points; the horizontal distance is not
            // used in the final values.
            var diff_X = Math.Abs(tempEndPoint.X - tempSetPoint.X);
            var diff_Y = Math.Abs(tempEndPoint.Y - tempSetPoint.Y);

            var set1 = new Point(tempSetPoint.X - diff_X / 2, tempSetPoint.Y + diff_Y / 2);
            var set2 = new Point(tempEndPoint.X + diff_X / 2, tempEndPoint.Y - diff_Y / 2);

            // Control points sit straight below the start and straight above the end, half the
            // vertical gap away. Example: start (0,0), end (50,100) gives Point1 (0,50), Point2
            // (50,50), an S curve leaving downward and arriving from above. With start (0,100) and
            // end (50,0) the gap is still 100, giving Point1 (0,150) and Point2 (50,-50), so the
            // curve overshoots past both ends.
            set1.X = tempSetPoint.X;
            set1.Y = tempSetPoint.Y + diff_Y / 2;

            set2.X = tempEndPoint.X;
            set2.Y = tempEndPoint.Y - diff_Y / 2;

            BezierSegment bezierSegment = (BezierSegment)pathFigure.Segments.First();
            pathFigure.StartPoint = tempSetPoint;

            bezierSegment.Point1 = set1;
            bezierSegment.Point2 = set2;
            bezierSegment.Point3 = tempEndPoint;
        }

        /// <summary>
        /// Centers each marker on its point by shifting it up and left by half its size, through
        /// Canvas attached properties, which take effect when the markers sit in a Canvas. It
        /// relies on SetLine having set Width and Height first.
        /// </summary>
        private void SetElementData(Point sPoint, Point ePoint)
        {
            Canvas.SetLeft(StartElement, sPoint.X - StartElement.Width / 2);
            Canvas.SetTop(StartElement, sPoint.Y - StartElement.Height / 2);

            Canvas.SetLeft(EndElement, ePoint.X - EndElement.Width / 2);
            Canvas.SetTop(EndElement, ePoint.Y - EndElement.Height / 2);
        }

        /// <summary>
        /// Passing true attaches the same three handlers to both markers; passing false detaches
        /// them.
        /// </summary>
        private void SetElementEvent(bool isAdd)
        {
            if (isAdd)
            {
                StartElement.MouseLeftButtonDown += Element_MouseLeftButtonDown;
                StartElement.MouseLeftButtonUp += Element_MouseLeftButtonUp;
                StartElement.MouseMove += Element_MouseMove;

                EndElement.MouseLeftButtonDown += Element_MouseLeftButtonDown;
                EndElement.MouseLeftButtonUp += Element_MouseLeftButtonUp;
                EndElement.MouseMove += Element_MouseMove;
            }
            else
            {
                StartElement.MouseLeftButtonDown -= Element_MouseLeftButtonDown;
                StartElement.MouseLeftButtonUp -= Element_MouseLeftButtonUp;
                StartElement.MouseMove -= Element_MouseMove;

                EndElement.MouseLeftButtonDown -= Element_MouseLeftButtonDown;
                EndElement.MouseLeftButtonUp -= Element_MouseLeftButtonUp;
                EndElement.MouseMove -= Element_MouseMove;
            }
        }

        #region MouseEvent

        private void Element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = sender as UIElement;

            if (element != null)
            {
                isDraging = true;
                // Capturing keeps MouseMove and MouseLeftButtonUp coming to this marker while the
                // pointer moves faster than the small marker can follow.
                element.CaptureMouse();
            }
        }

        private void Element_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Capture is released only while a drag is in progress.
            if (isDraging)
            {
                (sender as UIElement).ReleaseMouseCapture();
            }

            isDraging = false;
        }

        private void Element_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDraging)
            {
                var element = (FrameworkElement)sender;

                // Both markers are measured against the start marker's parent, so the new point is
                // in the same coordinates as StartPoint and EndPoint.
                var parent = (FrameworkElement)StartElement.Parent;
                var newPoint = e.GetPosition(parent);

                PointDict[element] = newPoint;

                // Setting the dependency property fires its callback, which redraws both markers
                // and the curve for every mouse move during a drag.
                if (element == StartElement)
                {
                    StartPoint = newPoint;
                }
                else
                {
                    EndPoint = newPoint;
                }
            }
        }
        #endregion

        /// <summary>
        /// 線を再描画
        /// </summary>
        private void SetLine()
        {
            // One brush is shared by both markers, so they always have the same fill.
            var sPointColor = new SolidColorBrush(PointColor);

            StartElement.Fill = sPointColor;
            StartElement.Width = StartPointSize;
            StartElement.Height = StartPointSize;

            EndElement.Fill = sPointColor;
            EndElement.Width = EndPointSize;
            EndElement.Height = EndPointSize;

            // Each call builds a new brush; in animated mode it also starts a new animation, on
            // every property change.
            if (!IsPathAnimation)
            {
                MyPath.Stroke = new SolidColorBrush(PathColor);
            }
            else
            {
                LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();

                // The gradient runs vertically across the stroke's bounding box, from top (0) to
                // bottom (1).
                myLinearGradientBrush.StartPoint = new Point(0.5, 0);
                myLinearGradientBrush.EndPoint = new Point(0.5, 1);

                // The white stop is added first and its offset is animated, while the six
                // PathColor stops at 0 to 1 stay fixed; as the offset sweeps from 0 to 1, a white
                // band appears to travel from the top of the path to the bottom.
                GradientStop gs = new GradientStop(Colors.White, 0.5);
                myLinearGradientBrush.GradientStops.Add(gs);
                myLinearGradientBrush.GradientStops.Add(new GradientStop(PathColor, 0));
                myLinearGradientBrush.GradientStops.Add(new GradientStop(PathColor, 0.2));
                myLinearGradientBrush.GradientStops.Add(new GradientStop(PathColor, 0.4));
                myLinearGradientBrush.GradientStops.Add(new GradientStop(PathColor, 0.6));
                myLinearGradientBrush.GradientStops.Add(new GradientStop(PathColor, 0.8));
                myLinearGradientBrush.GradientStops.Add(new GradientStop(PathColor, 1));

                MyPath.Stroke = myLinearGradientBrush;

                // One sweep lasts one second and repeats until the stroke brush is replaced.
                DoubleAnimation myDoubleAnimation = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = new Duration(new TimeSpan(0, 0, 0, 1)),
                    RepeatBehavior = RepeatBehavior.Forever
                };

                gs.BeginAnimation(GradientStop.OffsetProperty, myDoubleAnimation);
            }

            MyPath.StrokeThickness = PathSize;

            if (IsPathDashArray)
            {
                // Dash and gap lengths are multiples of the stroke thickness, so with the default
                // PathSize of 1.5 each dash and each gap is 1.5 units long.
                MyPath.StrokeDashArray = new DoubleCollection() { 1, 1 };
            }
            else
            {
                MyPath.StrokeDashArray = null;
            }

            // Markers are positioned after their sizes are set above, because centering uses their
            // Width and Height.
            SetElementData(StartPoint, EndPoint);
            DrawLine(StartPoint, EndPoint, IsUpToDown);
        }
    }
}
