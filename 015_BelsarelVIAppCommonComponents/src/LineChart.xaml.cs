/*
 * WPF line-chart control that redraws itself whenever SeriesList is assigned a new list.
 * OnSeriesListChange picks a start offset (XOffset), fills the axis labels and works out
 * pixel-per-sample and pixel-per-value ratios from the canvas's current size. Those same ratios
 * are passed to two renderers. CreateImageBuffer paints the background and dot markers into an
 * Rgb24ImageBuffer, which is exposed through ImageSource and announced with PropertyChanged.
 * DrawLineChart rebuilds one vector Path per series on PathLineCanvas. The other dependency
 * properties have empty change callbacks, except ViewAxisText, so colours, axis range and flags
 * only take effect on the next SeriesList change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Belsarel.VI.Core.Data;
using Point = System.Drawing.Point;

namespace Belsarel.VI.App.Common.Components
{
    public partial class LineChart : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Default white, two-way. Read only during a redraw, where it sets the control's
        /// Background and fills every pixel of the image buffer.
        /// </summary>
        public static readonly DependencyProperty BackGroundColorProperty = DependencyProperty.Register("BackGroundColor", typeof (Color), typeof (LineChart), new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => { }));

        /// <summary>
        /// Default gray. Applied to GridBorder's brush on the next redraw.
        /// </summary>
        public static readonly DependencyProperty AxisColorProperty = DependencyProperty.Register("AxisColor", typeof (Color), typeof (LineChart), new FrameworkPropertyMetadata(Colors.Gray, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => { }));

        /// <summary>
        /// Top of the vertical range. MaxAxisY minus MinAxisY is the divisor for yRatio, so
        /// together they fix how many pixels one value unit takes.
        /// </summary>
        public static readonly DependencyProperty MaxAxisYProperty = DependencyProperty.Register("MaxAxisY", typeof (double), typeof (LineChart), new FrameworkPropertyMetadata(10.0, (s, e) => { }));
        /// <summary>
        /// Bottom of the vertical range. It maps to the bottom pixel row and is subtracted from
        /// every sample before scaling.
        /// </summary>
        public static readonly DependencyProperty MinAxisYProperty = DependencyProperty.Register("MinAxisY", typeof (double), typeof (LineChart), new FrameworkPropertyMetadata(0.0, (s, e) => { }));

        /// <summary>
        /// Unlike the other properties, this callback acts at once: false collapses the Y-max,
        /// X-max and X-min label viewboxes, and true makes them visible again.
        /// </summary>
        public static readonly DependencyProperty ViewAxisTextProperty = DependencyProperty.Register("ViewAxisText", typeof (bool), typeof (LineChart), new FrameworkPropertyMetadata(true, (s, e) =>
        {
            var chart = s as LineChart;
            if (chart != null)
            {
                var visibility = Visibility.Visible;
                if (!chart.ViewAxisText)
                {
                    visibility = Visibility.Collapsed;
                }
                chart.YMaxValueTextViewBox.Visibility = visibility;
                chart.XMaxValueTextViewBox.Visibility = visibility;
                chart.XMinValueTextViewBox.Visibility = visibility;
            }
        }));
        /// <summary>
        /// When true, the next redraw starts the x axis just before the first in-range sample
        /// instead of at sample 0.
        /// </summary>
        public static readonly DependencyProperty AutoAxisXProperty = DependencyProperty.Register("AutoAxisX", typeof (bool), typeof (LineChart), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => { }));
        /// <summary>
        /// Spacing, in value units, between the dashed horizontal rows that DrawAxisLine paints.
        /// </summary>
        public static readonly DependencyProperty YGridPtichProperty = DependencyProperty.Register("YGridPtich", typeof (double), typeof (LineChart), new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => { }));
        /// <summary>
        /// The only property whose change re-renders the chart. The callback runs only when a
        /// different list instance is set, so adding values to an existing LineSeries shows nothing
        /// until a new list is assigned. The default empty list is one instance shared by every
        /// LineChart.
        /// </summary>
        public static readonly DependencyProperty SeriesListProperty = DependencyProperty.Register("SeriesList", typeof (IReadOnlyList<LineSeries>), typeof (LineChart), new FrameworkPropertyMetadata(new List<LineSeries>(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
        {
            var chart = s as LineChart;
            chart?.OnSeriesListChange();
        }));

        /// <summary>
        /// Raised only for ImageSource; the dependency properties notify bindings on their own.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling member's name, so the ImageSource setter raises
        /// "ImageSource" without passing it.
        /// </summary>
        private void NotifyPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName]
            string property = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// チャートの背景色を取得、または設定する。
        /// </summary>
        public Color BackGroundColor
        {
            get { return (Color) GetValue(BackGroundColorProperty); }
            set { SetValue(BackGroundColorProperty, value); }
        }

        /// <summary>
        /// チャートの軸の色を取得、または設定する。
        /// </summary>
        public Color AxisColor
        {
            get { return (Color) GetValue(AxisColorProperty); }
            set { SetValue(AxisColorProperty, value); }
        }

        /// <summary>
        /// チャートの縦軸最大値を取得、または設定する。
        /// </summary>
        public double MaxAxisY
        {
            get { return (double) GetValue(MaxAxisYProperty); }
            set { SetValue(MaxAxisYProperty, value); }
        }

        /// <summary>
        /// チャートの縦軸最小値を取得、または設定する。
        /// </summary>
        public double MinAxisY
        {
            get { return (double) GetValue(MinAxisYProperty); }
            set { SetValue(MinAxisYProperty, value); }
        }

        public bool ViewAxisText
        {
            get { return (bool) GetValue(ViewAxisTextProperty); }
            set { SetValue(ViewAxisTextProperty, value); }
        }

        public bool AutoAxisX
        {
            get { return (bool) GetValue(AutoAxisXProperty); }
            set { SetValue(AutoAxisXProperty, value); }
        }

        /// <summary>
        /// チャートの縦軸グリッドの間隔を取得、または設定する。
        /// </summary>
        public double YGridPtich
        {
            get { return (double) GetValue(YGridPtichProperty); }
            set { SetValue(YGridPtichProperty, value); }
        }

        /// <summary>
        /// チャートに描画するセンサ値のリストを取得、または設定する。
        /// </summary>
        public IReadOnlyList<LineSeries> SeriesList
        {
            get { return (IReadOnlyList<LineSeries>) GetValue(SeriesListProperty); }
            set { SetValue(SeriesListProperty, value); }
        }

        /// <summary>
        /// Backing field for the rendered bitmap; null until the first non-empty SeriesList is
        /// drawn.
        /// </summary>
        private ImageSource? imageSource = null;
        /// <summary>
        /// チャートのイメージソースを取得する。
        /// </summary>
        public ImageSource? ImageSource
        {
            get { return this.imageSource; }
            // Every assignment raises PropertyChanged, even when the same image is set again, so a
            // binding on ImageSource picks up each new frame.
            set
            {
                this.imageSource = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Index of the first sample drawn. Set in OnSeriesListChange before the ratios are
        /// computed, then read by DrawLineChart and DrawSquareGridPlot. Both subtract it from a
        /// sample's index, so sample XOffset lands at x = 0.
        /// </summary>
        private int XOffset;

        /// <summary>
        /// LineChartを初期化する。
        /// </summary>
        public LineChart()
        {
            this.InitializeComponent();
            // Bindings inside TopGrid resolve against this control (for example ImageSource). The
            // control's own DataContext is left to the host for its bindings to the dependency
            // properties.
            TopGrid.DataContext = this;
        }


        /// <summary>
        /// SeriesListが変更された場合のハンドラ
        /// </summary>
        private void OnSeriesListChange()
        {
            var series = SeriesList;
            // A null or empty list only hides TopGrid; the last image and paths are kept, not
            // cleared.
            if (series is not null && SeriesList.Any())
            {
                TopGrid.Visibility = Visibility.Visible;
                // Copied into a List because CreateImageBuffer takes an IList.
                var seriesList = new List<LineSeries>();
                foreach (var s in SeriesList)
                {
                    seriesList.Add(s);
                }
                {
                    // Reset first so that, with AutoAxisX off, drawing starts at sample 0 even
                    // after an earlier auto offset.
                    this.XOffset = 0;
                    if (this.AutoAxisX)
                    {
                        // Start value larger than any realistic index, so the index found below
                        // replaces it.
                        var firstPosition = 100000000;
                        var minSensorValue = this.MinAxisY;
                        var maxSensorValue = this.MaxAxisY;

                        // The reference series is the one with the largest maximum. Max over
                        // double? skips nulls and gives null for an empty or all-null list. A
                        // comparison with null is false, hence the extra clause. Example:
                        // reference all null, other max 3, so the other is taken.
                        var standardSeries = SeriesList[0];
                        foreach (var otherSeries in SeriesList.Skip(1))
                        {
                            var otherMax = otherSeries.Values.Max();
                            var standardMax = standardSeries.Values.Max();
                            if (otherMax > standardMax || (standardMax is null && otherMax is not null))
                            {
                                standardSeries = otherSeries;
                            }
                        }

                        // Finds the first non-null sample inside [MinAxisY, MaxAxisY]. If there is
                        // none, index ends at the reference series' Count.
                        var index = 0;
                        foreach (var v in standardSeries.Values)
                        {
                            if (v is not null && !(v < minSensorValue || v > maxSensorValue))
                            {
                                break;
                            }
                            index++;
                        }
                        if (firstPosition > index)
                        {
                            firstPosition = index;
                        }

                        // Steps back one sample. Example: first in-range value at index 5 gives
                        // XOffset 4; index 0 stays 0.
                        if (firstPosition != 0)
                        {
                            firstPosition--;
                        }
                        this.XOffset = firstPosition;
                    }

                    this.XMinValueText.Text = 0.ToString();
                    if (seriesList.Count > 0)
                    {
                        // The left x label shows the offset, so the axis reads from the first
                        // drawn sample's index.
                        this.XMinValueText.Text = this.XOffset.ToString();
                    }
                    this.Background = new SolidColorBrush(this.BackGroundColor);
                    this.GridBorder.BorderBrush = new SolidColorBrush(this.AxisColor);
                    // Values below 0.1 or above 100 get ten fixed decimals, e.g. 0.05 shows
                    // "0.0500000000" and 250 shows "250.0000000000"; values in between use the
                    // default format, e.g. 10 shows "10".
                    if (this.MaxAxisY < 0.1 || this.MaxAxisY > 100)
                    {
                        this.YMaxValueText.Text = $"{this.MaxAxisY:f10}";
                    }
                    else
                    {
                        this.YMaxValueText.Text = $"{this.MaxAxisY}";
                    }
                    if (seriesList.Count > 0)
                    {
                        // The right x label is the longest series' sample count, not counted from
                        // XOffset.
                        this.XMaxValueText.Text = seriesList.Max(s => s.Values.Count).ToString();
                    }
                    else
                    {
                        this.XMaxValueText.Text = 0.ToString();
                    }

                    // ActualWidth and ActualHeight are 0 before layout. A redraw at that point
                    // leaves both ratios at 0, gives a 1x1 image and collapses the path canvas.
                    var drawAreaWidth = (int) GraphDrawCanvas.ActualWidth;
                    var drawAreaHeight = (int) GraphDrawCanvas.ActualHeight;

                    var xRatio = 0.0;
                    var yRatio = 0.0;
                    if (seriesList != null && seriesList.Count > 0 && drawAreaWidth > 1 && drawAreaHeight > 1)
                    {
                        // Pixels per sample, e.g. width 400, longest series 105 samples and
                        // XOffset 5 give 400 / 100 = 4. The y ratio is pixels per value unit, e.g.
                        // height 200 over range 0 to 10 gives 20.
                        xRatio = (double) drawAreaWidth / (seriesList.Max(s => s.Values.Count) - this.XOffset);
                        var sensorValueRange = this.MaxAxisY - this.MinAxisY;
                        yRatio = drawAreaHeight / sensorValueRange;
                    }
                    // The bitmap carries background and dots only. Lines are drawn separately by
                    // DrawLineChart as vector paths using the same ratios.
                    Rgb24ImageBuffer? frame = null;
                    frame = this.CreateImageBuffer(drawAreaWidth, drawAreaHeight, xRatio, yRatio, seriesList);
                    this.ImageSource = ImageFactory.CreateImageSource(frame);
                    this.DrawLineChart(drawAreaWidth, drawAreaHeight, xRatio, yRatio);
                }
            }
            else
            {
                // Hidden rather than Collapsed, so the chart keeps its layout space.
                TopGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 折れ線グラフをWPF的に描画します
        /// </summary>
        /// <param name="drawAreaWidth"></param>
        /// <param name="drawAreaHeight"></param>
        /// <param name="xRatio"></param>
        /// <param name="yRatio"></param>
        private void DrawLineChart(int drawAreaWidth, int drawAreaHeight, double xRatio, double yRatio)
        {
            // Collapsing hides the previous paths without removing them; they are cleared on the
            // next full draw.
            if (drawAreaWidth < 1 || drawAreaHeight < 1 || this.SeriesList is null || SeriesList.Count == 0)
            {
                //ドロー処理をしないので、もし描画してたら消す
                this.PathLineCanvas.Visibility = Visibility.Collapsed;
                return;
            }

            //前回のパスは必要ないので消す
            this.PathLineCanvas.Children.Clear();
            this.PathLineCanvas.Visibility = Visibility.Visible;
            // One Path per series with IsDrawLine. Later series are added later, so in the canvas
            // they render above earlier ones.
            foreach (var lineSeries in SeriesList)
            {
                if (lineSeries.IsDrawLine)
                {
                    var path = new Path();
                    this.PathLineCanvas.Children.Add(path);
                    path.Stroke = new SolidColorBrush(lineSeries.LineColor);

                    path.Data = new PathGeometry();
                    var previewFigure = new PathFigure();
                    // Cast back to the PathGeometry just assigned so the figure can be attached to
                    // it.
                    var pathGeometry = (PathGeometry) path.Data;
                    pathGeometry.Figures.Add(previewFigure);
                    previewFigure.Segments.Clear();

                    var positions = new List<System.Windows.Point>();
                    //座標を抽出
                    for (var i = this.XOffset; i < lineSeries.Values.Count; i++)
                    {
                        // Null samples are skipped, so the line joins the neighbouring points
                        // across a gap instead of breaking.
                        var sensorValue = lineSeries.Values[i];
                        if (sensorValue is not null)
                        {
                            var drawX = (int) Math.Floor(xRatio * (i - this.XOffset));
                            // The y axis is flipped so MinAxisY sits at the bottom. Example:
                            // height 200, yRatio 20, MinAxisY 0, value 2.5 gives 200 - 50 = 150.
                            // A value below MinAxisY lands below the bottom edge.
                            var drawY = (int) Math.Floor(drawAreaHeight - yRatio * (sensorValue.Value - MinAxisY));
                            // Values above MaxAxisY give a negative y and are pinned to the top
                            // row, e.g. height 200, yRatio 20, value 12 gives 200 - 240 = -40,
                            // which becomes 0.
                            if (drawY < 0)
                            {
                                drawY = 0;
                            }

                            positions.Add(new System.Windows.Point(drawX, drawY));
                        }
                    }

                    // 2個点以上あるときは描画
                    if (positions.Count >= 2)
                    {
                        // With fewer than two points the Path is still added but has no segments,
                        // so nothing shows for that series.
                        if (!lineSeries.IsFill)
                        {
                            // 単純なライン描画モード
                            var before = positions.First();
                            // Each later point becomes one segment whose start is the end of the
                            // previous one.
                            previewFigure.StartPoint = before;
                            for (var i = 1; i < positions.Count; i++)
                            {
                                if (lineSeries.IsBezierCurve)
                                {
                                    var nextSegment = new BezierSegment();
                                    previewFigure.Segments.Add(nextSegment);
                                    // Only the previous and current points are passed;
                                    // SetBezierSegmentEx uses the first as the curve start and the
                                    // last as its end.
                                    SetBezierSegmentEx(new List<System.Windows.Point> {positions[i - 1], positions[i]}, nextSegment);
                                }
                                else
                                {
                                    var nextSegment = new LineSegment();
                                    previewFigure.Segments.Add(nextSegment);
                                    SetLineSegment(positions[i], nextSegment);
                                }
                            }
                        }
                        else
                        {
                            // 描画ラインLineをFillするため、Pathを自己完結したモードの場合はこちらの分岐を処理する。
                            path.Fill = path.Stroke;

                            //左下
                            var startPoint = new System.Windows.Point(0, drawAreaHeight);
                            // The fill shape starts at the bottom-left corner, rises to the first
                            // point, follows the data, then drops to the bottom below the last
                            // point. WPF fills the figure as if it were closed, so the area under
                            // the line is filled along the bottom edge. x = 0 lines up with the
                            // first point only when the sample at XOffset is non-null.
                            previewFigure.StartPoint = startPoint;
                            {
                                var nextSegment = new LineSegment();
                                previewFigure.Segments.Add(nextSegment);
                                SetLineSegment(positions.First(), nextSegment);
                            }
                            //受け取った座標をソレに従って処理
                            for (var i = 1; i < positions.Count; i++)
                            {
                                if (lineSeries.IsBezierCurve)
                                {
                                    var nextSegment = new BezierSegment();
                                    previewFigure.Segments.Add(nextSegment);
                                    SetBezierSegmentEx(new List<System.Windows.Point> {positions[i - 1], positions[i]}, nextSegment);
                                }
                                else
                                {
                                    var nextSegment = new LineSegment();
                                    previewFigure.Segments.Add(nextSegment);
                                    SetLineSegment(positions[i], nextSegment);
                                }
                            }
                            {
                                //右下
                                var nextSegment = new LineSegment();
                                previewFigure.Segments.Add(nextSegment);
                                // Bottom-right corner, straight below the last data point rather
                                // than at the canvas's right edge.
                                SetLineSegment(new System.Windows.Point(positions.Last().X, drawAreaHeight), nextSegment);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the end point is set; the segment starts wherever the previous segment ended.
        /// </summary>
        private static void SetLineSegment(System.Windows.Point nextPoint, LineSegment segment)
        {
            segment.Point = nextPoint;
        }

        /// <summary>
        /// Builds a cubic segment whose two control points sit halfway along x, the first at p1's
        /// height and the second at p2's. This gives a horizontal tangent at every sample.
        /// </summary>
        private static void SetBezierSegmentEx(IList<System.Windows.Point> nextPoints, BezierSegment nextSegment)
        {
            var p1 = nextPoints.First();
            var p2 = nextPoints.Last();

            var xDiff = Math.Abs(p2.X - p1.X);
            var dx = xDiff;
            var dy = Math.Abs(p2.Y - p1.Y);
            var q1 = new System.Windows.Point(p1.X - dx / 2, p1.Y + dy / 2);
            var q2 = new System.Windows.Point(p2.X + dx / 2, p2.Y - dy / 2);

            // Example: p1 (0,100) and p2 (10,50) give dx 10, q1 (5,100) and q2 (5,50), and the
            // segment ends at p2.
            q1.X = p1.X + dx / 2;
            q1.Y = p1.Y;
            q2.X = p2.X - dx / 2;
            q2.Y = p2.Y;

            nextSegment.Point1 = q1;
            nextSegment.Point2 = q2;
            nextSegment.Point3 = p2;
        }

        /// <summary>
        /// イメージバッファを作る。
        /// </summary>
        /// <param name="frameWidth"></param>
        /// <param name="frameHeight"></param>
        /// <param name="xRatio"></param>
        /// <param name="yRatio"></param>
        /// <param name="seriesList"></param>
        /// <returns></returns>
        private Rgb24ImageBuffer CreateImageBuffer(int frameWidth, int frameHeight, double xRatio, double yRatio,
            IList<LineSeries> seriesList)
        {
            // A zero-sized canvas yields a 1x1 buffer that is not filled with the background
            // colour.
            if (frameWidth < 1 || frameHeight < 1)
            {
                return new Rgb24ImageBuffer(1, 1);
            }
            var buffer = new Rgb24ImageBuffer(frameWidth, frameHeight);

            //背景色で初期化
            for (var y = 0; y < frameHeight; y++)
            {
                for (var x = 0; x < frameWidth; x++)
                {
                    buffer.SetPixel(x, y, BackGroundColor);
                }
            }

            // When no series has samples beyond XOffset, the image is background only.
            if (seriesList.All(s => s.Values.Count <= this.XOffset))
            {
                return buffer;
            }

            if (frameWidth < 1 || frameHeight < 1)
            {
                return buffer;
            }


            //描画
            this.DrawSquareGridPlot(frameWidth, frameHeight, buffer, xRatio, yRatio, seriesList);
            return buffer;
        }

        /// <summary>
        /// イメージバッファに対し、プロットを描写する。
        /// </summary>
        /// <param name="frameWidth"></param>
        /// <param name="frameHeight"></param>
        /// <param name="buffer"></param>
        /// <param name="xRatio"></param>
        /// <param name="yRatio"></param>
        private void DrawSquareGridPlot(int frameWidth, int frameHeight, Rgb24ImageBuffer buffer, double xRatio, double yRatio,
            IList<LineSeries> seriesList)
        {
            // Only series with IsDrawDot add pixels. A later series overwrites earlier ones where
            // dots overlap.
            foreach (var lineSeries in seriesList)
            {
                if (lineSeries.IsDrawDot)
                {
                    for (var i = this.XOffset; i < lineSeries.Values.Count; i++)
                    {
                        var sensorValue = lineSeries.Values[i];
                        if (sensorValue is not null)
                        {
                            var drawX = (int) Math.Floor(xRatio * (i - this.XOffset));
                            // Unlike DrawLineChart, y is not pinned here; dots outside the frame
                            // are dropped pixel by pixel by the bounds check below.
                            var drawY = (int) Math.Floor(frameHeight - yRatio * (sensorValue.Value - MinAxisY));

                            //プロットの描画
                            var drawablePoints = DrawDot(drawX, drawY, lineSeries.DotSize, lineSeries.DotType);
                            foreach (var p in drawablePoints)
                            {
                                if (p.Y < frameHeight && p.Y >= 0 && p.X < frameWidth && p.X >= 0)
                                {
                                    buffer.SetPixel(p.X, p.Y, lineSeries.LineColor);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the pixel coordinates of one marker centred on (x, y), always including the
        /// centre. The radius is DotSize / 2 in integer division, so DotSize 1 gives a single pixel
        /// and DotSize 5 a radius of 2. Duplicate coordinates can appear and only repaint the same
        /// pixel. Any dot type other than the three handled gives just the centre.
        /// </summary>
        private static List<Point> DrawDot(int x, int y, int dotSize, LineChartDotType dotType)
        {
            var result = new List<Point>
            {
                new Point(x, y)
            };

            //プロットの大きさ調整(dotは点の半径)
            var dot = dotSize / 2;
            if (dot <= 0)
            {
                return result;
            }

            //大きさ分の点をプロット
            switch (dotType)
            {
                //四角形を作成
                case LineChartDotType.Square:
                    // Square: (2*dot+1)^2 pixels, e.g. radius 2 gives a 5x5 block.
                    for (var i = y - dot; i <= y + dot; i++)
                    {
                        for (var j = x - dot; j <= x + dot; j++)
                        {
                            result.Add(new Point(j, i));
                        }
                    }
                    break;
                //十字型を作成
                case LineChartDotType.Cross:
                    // Cross: a horizontal and a vertical bar, each 2*dot+1 long, through the
                    // centre.
                    for (var i = -dot; i <= dot; i++)
                    {
                        result.Add(new Point(x + i, y));
                        result.Add(new Point(x, y + i));
                    }
                    break;
                //円型を作成
                //縦1列ごとに中央と予定直径から、横の点の数を求めて、結合する
                case LineChartDotType.Circle:
                    var k = y - dot;
                    while (k <= y + dot)
                    {
                        var dotRange = 0;
                        var radius = 0;
                        // Widens the row until the distance to (x - dotRange, k), truncated to an
                        // int, reaches dot. Example: dot 2 on the centre row stops at dotRange 2
                        // (5 pixels). On the row 2 above, it stops at dotRange 1, since sqrt(1 +
                        // 4) truncates to 2, giving 3 pixels. Every row is at least 3 pixels wide.
                        while (dot > radius)
                        {
                            dotRange++;
                            radius = (int) Math.Sqrt(Math.Pow(x - (x - dotRange), 2) + Math.Pow(y - k, 2));
                        }

                        var count = x - dotRange;
                        while (count <= x + dotRange)
                        {
                            result.Add(new Point(count, k));
                            count++;
                        }

                        k++;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// グラフの縦軸・横軸の描画
        /// </summary>
        /// <param name="frameWidth"></param>
        /// <param name="frameHeight"></param>
        /// <param name="buffer"></param>
        /// <param name="xRatio"></param>
        /// <param name="yRatio"></param>
        private void DrawAxisLine(int frameWidth, int frameHeight, Rgb24ImageBuffer buffer, double xRatio, double yRatio)
        {
            var oneValueToPixel = (int) Math.Floor(frameHeight - Math.Abs(yRatio * xRatio));

            for (var i = 0; i < frameWidth; i++)
            {
                buffer.SetPixel(i, oneValueToPixel, AxisColor);
            }

            var num = 0;
            int y;
            while (true)
            {
                // Rows one grid step apart, stepping toward larger y (down) from the base row
                // until the bottom row is reached.
                y = (int) (oneValueToPixel + yRatio * num * this.YGridPtich);
                if (y >= frameHeight - 1)
                {
                    //上側のラインを描き終わったらループを抜ける
                    break;
                }
                //y行目を描く
                for (var x = 0; x < frameWidth; x++)
                {
                    // Dash pattern of 4 pixels on and 3 off, repeating every 7 columns.
                    if (x % 7 > 2)
                    {
                        buffer.SetPixel(x, y, AxisColor);
                    }
                }
                num++;
            }

            num = 0;
            while (true)
            {
                // The same dashed rows stepping toward smaller y (up) until the top edge is
                // passed.
                y = (int) (oneValueToPixel - yRatio * num * this.YGridPtich);
                if (y < 0)
                {
                    //下側のラインを描き終わったらループを抜ける
                    break;
                }
                //y行目を描く
                for (var x = 0; x < frameWidth; x++)
                {
                    if (x % 7 > 2)
                    {
                        buffer.SetPixel(x, y, AxisColor);
                    }
                }
                num++;
            }

            //グリッド線手書き
            double divX = frameWidth / 10;
            for (var y1 = 0; y1 < frameHeight; y1++)
            {
                for (var x = 0; x < frameWidth; x++)
                {
                    // Vertical dashes at each x that is a multiple of frameWidth / 10, divided as
                    // integers first; e.g. width 405 gives 40, so x = 0, 40 and so on up to 400.
                    // The test y1 % 7 > 2 gives them the same 4-on, 3-off pattern.
                    if (x % divX == 0 && y1 % 7 > 2)
                    {
                        buffer.SetPixel(x, y1, AxisColor);
                    }
                }
            }
        }
    }
}
