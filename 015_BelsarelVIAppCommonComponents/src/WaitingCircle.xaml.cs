/*
 * Draws a waiting spinner: the constructor adds fourteen arc segments around one circle on
 * MainCanvas, each more transparent than the last, and starts an endless stepwise rotation on the
 * RotateTransform element. Changing CircleColor repaints the existing segments with the new color
 * while keeping each segment's alpha, so the fade survives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// WaitingCircle.xaml の相互作用ロジック
    /// </summary>
    public partial class WaitingCircle : UserControl
    {
        /// <summary>
        /// The default color is used for the segments built in the constructor; later changes go
        /// through OnCircleColorPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty CircleColorProperty = DependencyProperty.Register(
              "CircleColor",
              typeof(Color),
              typeof(WaitingCircle),
              new UIPropertyMetadata(Color.FromRgb(90, 117, 153), (d, e) => (d as WaitingCircle).OnCircleColorPropertyChanged())
          );
        public Color CircleColor
        {
            get { return (Color)GetValue(CircleColorProperty); }
            set { SetValue(CircleColorProperty, value); }
        }

        public WaitingCircle()
        {
            InitializeComponent();

            // Segments are centred at (50, 50) on radius 45; with stroke 10 they span 40 to 50
            // from the centre.
            double x = 50;
            double y = 50;
            double r1 = 45;
            int splitCount = 14;
            // With 14 segments, baseAngle is about 25.71°; deltaAngle, about 5.14°, is cut from
            // each arc's end to leave a gap.
            double baseAngle = 360.0 / splitCount;
            double deltaAngle = baseAngle * 0.2;

            for (int i = 0; i < splitCount; i++)
            {
                // Degrees are converted to radians. Segment i starts at 270 − i·baseAngle; with y
                // growing downward, i = 0 starts at (50, 5), the top of the circle.
                double sin1 = Math.Sin((270 - i * baseAngle) / 180 * Math.PI);
                double cos1 = Math.Cos((270 - i * baseAngle) / 180 * Math.PI);
                double sin2 = Math.Sin((270 - (i + 1) * baseAngle + deltaAngle) / 180 * Math.PI);
                double cos2 = Math.Cos((270 - (i + 1) * baseAngle + deltaAngle) / 180 * Math.PI);

                double px1 = r1 * cos1 + x;
                double py1 = r1 * sin1 + y;
                double px2 = r1 * cos2 + x;
                double py2 = r1 * sin2 + y;

                Path path = new Path();
                path.Data = Geometry.Parse(
                    $"M {px1},{py1} A {r1},{r1} 0 0,1 {px2},{py2}"
                );
                // Alpha falls in integer steps: i = 0 gives 255, i = 1 gives 237 and i = 13 gives
                // 18, so no segment is fully transparent.
                path.Stroke = new SolidColorBrush(Color.FromArgb((byte)(255 - i * 256 / splitCount), CircleColor.R, CircleColor.G, CircleColor.B));
                path.StrokeThickness = 10;

                MainCanvas.Children.Add(path);
            }

            var animation = new DoubleAnimationUsingKeyFrames();
            animation.RepeatBehavior = RepeatBehavior.Forever;
            for (int i = 0; i < splitCount; i++)
            {
                // Discrete frames make the ring jump by one segment angle every 80 ms instead of
                // turning smoothly.
                animation.KeyFrames.Add(new DiscreteDoubleKeyFrame() { KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(i * 80)), Value = i * baseAngle });
            }
            RotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
        }

        public void OnCircleColorPropertyChanged()
        {
            if (MainCanvas == null)
            {
                return;
            }
            if (MainCanvas.Children == null)
            {
                return;
            }
            // The casts rely on MainCanvas holding only the Paths with SolidColorBrush strokes
            // that the constructor added; any other child or brush would throw here.
            foreach (Shape path in MainCanvas.Children)
            {
                byte opacity = ((SolidColorBrush) path.Stroke).Color.A;
                path.Stroke = new SolidColorBrush(Color.FromArgb(opacity, CircleColor.R, CircleColor.G, CircleColor.B));
            }
        }
    }
}
