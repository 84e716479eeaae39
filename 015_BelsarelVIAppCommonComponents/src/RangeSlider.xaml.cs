/*
 * Two overlaid sliders select a lower and an upper value, and each slider's change clamps the
 * other so lower never exceeds upper. After each change, three borders are resized in proportion
 * to Minimum and Maximum: the span below the lower thumb, the span between the thumbs, and the
 * span above the upper thumb. IsOutRange is mirrored as its negation into the plain IsInRange
 * property, raising PropertyChanged for bindings that need change notification. Handlers are
 * attached in Loaded so the sliders and their widths exist before the first redraw.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// RangeSlider.xaml の相互作用ロジック
    /// </summary>
    public partial class RangeSlider : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string name = "") => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(
            nameof(Minimum),
            typeof(double),
            typeof(RangeSlider),
            new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty LowerValueProperty =
            DependencyProperty.Register(
            nameof(LowerValue),
            typeof(double),
            typeof(RangeSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, (s, e) =>
            {
            }));
        public static readonly DependencyProperty UpperValueProperty =
            DependencyProperty.Register(
            nameof(UpperValue),
            typeof(double),
            typeof(RangeSlider),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, (s, e) =>
            {
            }));
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(
            nameof(Maximum),
            typeof(double),
            typeof(RangeSlider),
            new UIPropertyMetadata(1.0));
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }

        public double LowerValue
        {
            get { return (double)GetValue(LowerValueProperty); }
            set
            {
                SetValue(LowerValueProperty, value);
            }
        }
        public double UpperValue
        {
            get { return (double)GetValue(UpperValueProperty); }
            set
            {
                SetValue(UpperValueProperty, value);
            }
        }
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }
        /// <summary>
        /// Kept in step with IsOutRange by that property's change callback. Setting it directly
        /// does not change IsOutRange.
        /// </summary>
        private bool _isInRange = true;
        public bool IsInRange
        {
            get => _isInRange;
            set
            {
                _isInRange = value;
                OnPropertyChanged();
            }
        }
        public static readonly DependencyProperty IsOutRangeProperty =
            DependencyProperty.Register(
            nameof(IsOutRange),
            typeof(bool),
            typeof(RangeSlider),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, (s, e) =>
            {
                if (s is RangeSlider rs)
                {
                    rs.IsInRange = !rs.IsOutRange;
                }
            }));
        public static readonly DependencyProperty InRangeBrushProperty =
             DependencyProperty.Register(
             nameof(InRangeBrush),
             typeof(Brush),
             typeof(RangeSlider),
             new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Transparent), FrameworkPropertyMetadataOptions.AffectsRender, (s, e) => {
             }));
        public static readonly DependencyProperty OutRangeBrushProperty =
                 DependencyProperty.Register(
                 nameof(OutRangeBrush),
                 typeof(Brush),
                 typeof(RangeSlider),
                 new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Transparent), FrameworkPropertyMetadataOptions.AffectsRender, (s, e) => {
                 }));
        public bool IsOutRange
        {
            get => (bool)GetValue(IsOutRangeProperty);
            set => SetValue(IsOutRangeProperty, value);
        }
        public Brush InRangeBrush
        {
            get => (Brush)GetValue(InRangeBrushProperty);
            set => SetValue(InRangeBrushProperty, value);
        }
        public Brush OutRangeBrush
        {
            get => (Brush)GetValue(OutRangeBrushProperty);
            set => SetValue(OutRangeBrushProperty, value);
        }
        public RangeSlider()
        {
            InitializeComponent();

            // ActualWidth is zero before layout, so the first border sizing waits for Loaded.
            Loaded += delegate
            {
                LowerSlider.ValueChanged += LowerSlider_ValueChanged;
                if (UpperSlider != null)
                {
                    UpperSlider.ValueChanged += UpperSlider_ValueChanged;
                }
                // Clicking the track pages the thumb instead of jumping it to the click point.
                LowerSlider.IsMoveToPointEnabled = false;
                if (UpperSlider != null)
                {
                    UpperSlider.IsMoveToPointEnabled = false;
                }

                OutRangeRectUpdate();
            };
        }

        private void LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // If the lower thumb passes the upper one, the upper thumb is pushed along to the same
            // value. That in turn fires the upper handler, which leaves the lower value unchanged.
            UpperSlider.Value = Math.Max(UpperSlider.Value, LowerSlider.Value);
            OutRangeRectUpdate();
        }

        private void UpperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // If the upper thumb drops below the lower one, the lower thumb is pulled down to
            // match.
            LowerSlider.Value = Math.Min(UpperSlider.Value, LowerSlider.Value);
            OutRangeRectUpdate();
        }
        /// <summary>
        /// RangeColor
        /// </summary>
        private void OutRangeRectUpdate()
        {
            // Values are mapped to fractions of the track. For example, with Minimum 0, Maximum
            // 100, lower 20, upper 70 and a 200-wide track, the lower border is 40 wide, the upper
            // border is 60 wide, and the in-range border is 100 wide starting at 40.
            var baseL = Maximum - Minimum;
            if (baseL != 0)
            {
                var l = (LowerSlider.Value - Minimum) / baseL;
                // This measures from the right end: the fraction of the track above the upper
                // thumb.
                var u = 1 - (UpperSlider.Value - Minimum) / baseL;
                OutRangeLowerBorder.Width = SliderBorder.ActualWidth * l;
                OutRangeUpperBorder.Width = SliderBorder.ActualWidth * u;

                var n = (UpperSlider.Value - LowerSlider.Value) / baseL;
                InRangeBorder.Width = SliderBorder.ActualWidth * n;
                // The left margin places the in-range border so it starts where the lower
                // out-range border ends.
                InRangeBorder.Margin = new Thickness(SliderBorder.ActualWidth * l, 0, 0, 0);
            }
            else
            {
                // With an empty range there is no proportion to compute, so both out-range borders
                // fill the track and the in-range border vanishes.
                OutRangeLowerBorder.Width = SliderBorder.ActualWidth;
                OutRangeUpperBorder.Width = SliderBorder.ActualWidth;
                InRangeBorder.Width = 0;
            }
        }
    }
}
