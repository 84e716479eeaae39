/*
 * A user control that marks an IBoundingBox on a Canvas. When BoundingBox changes, it derives a
 * border line size from the box's smaller side. It then sizes itself to the box plus a margin on
 * each side and positions itself through Canvas.Left and Canvas.Top, offset by that margin. Color,
 * text and line size feed computed properties, and PropertyChanged is raised for those when their
 * sources change. A null box collapses the control.
 */
using Belsarel.VI.Core.Data;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// BoundingBoxRectangleLight.xaml の相互作用ロジック
    /// </summary>
    public partial class BoundingBoxRectangleLight : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Define DependencyProperty

        //・可視化する四角のBorder Brush
        public static readonly DependencyProperty BoundingBoxBorderColorProperty =
            DependencyProperty.Register("BoundingBoxBorderColor", typeof(System.Windows.Media.Color), typeof(BoundingBoxRectangleLight), new FrameworkPropertyMetadata(System.Windows.Media.Colors.Gray,
                new PropertyChangedCallback(
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        // The brush is computed from the color, so listeners are told the brush
                        // changed whenever the color does.
                        if ((s as BoundingBoxRectangleLight) is { } self) { self.RaisePropertyChanged(nameof(BoundingBoxBorderColorBrush)); }
                    }
                )));

        public System.Windows.Media.Color BoundingBoxBorderColor
        {
            get => (System.Windows.Media.Color)GetValue(BoundingBoxBorderColorProperty);
            set => SetValue(BoundingBoxBorderColorProperty, value);
        }

        //その四角に対応している文字列たち
        public static readonly DependencyProperty BoundingBoxTextProperty =
            DependencyProperty.Register("BoundingBoxText", typeof(string), typeof(BoundingBoxRectangleLight), new FrameworkPropertyMetadata(null,
                new PropertyChangedCallback(
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        // IsViewBoundingBoxText depends on the text, so its change is announced
                        // here.
                        if ((s as BoundingBoxRectangleLight) is { } self) { self.RaisePropertyChanged(nameof(IsViewBoundingBoxText)); }
                    }
                )));

        public string BoundingBoxText
        {
            get => (string)GetValue(BoundingBoxTextProperty);
            set => SetValue(BoundingBoxTextProperty, value);
        }

        public bool IsViewBoundingBoxText
        {
            get
            {
                // True only for a non-null, non-empty string.
                return BoundingBoxText != null && BoundingBoxText.Length > 0;
            }
        }

        //描写用のRectangle Boundary Area
        public static readonly DependencyProperty BoundingBoxProperty =
            DependencyProperty.Register("BoundingBox", typeof(IBoundingBox), typeof(BoundingBoxRectangleLight), new FrameworkPropertyMetadata(null
            , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                ,
                new PropertyChangedCallback(
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        // Runs only when a different IBoundingBox is assigned. Changes inside the
                        // same instance do not resize or move the control.
                        if ((s as BoundingBoxRectangleLight) is { } self) { self.UpdateValues(); }
                    }
                )));

        public Belsarel.VI.Core.Data.IBoundingBox BoundingBox
        {
            get => (Belsarel.VI.Core.Data.IBoundingBox)GetValue(BoundingBoxProperty);
            set => SetValue(BoundingBoxProperty, value);
        }

        #endregion

        #region Computed Properties

        /// <summary>
        /// Creates a new brush on every read, built from the current BoundingBoxBorderColor.
        /// </summary>
        public System.Windows.Media.Brush BoundingBoxBorderColorBrush => new System.Windows.Media.SolidColorBrush(BoundingBoxBorderColor);

        private int boundingBoxBorderLineSize = 1;
        public int BoundingBoxBorderLineSize
        {
            get => boundingBoxBorderLineSize;
            set
            {
                // After storing the value, notifies this property and the thickness and
                // corner-square values computed from it.
                boundingBoxBorderLineSize = value;

                RaisePropertyChanged(nameof(BoundingBoxBorderLineSize));

                RaisePropertyChanged(nameof(BoundingBoxBorderThickness));
                RaisePropertyChanged(nameof(FatBoundingBoxBorderThickness));
                RaisePropertyChanged(nameof(CornerSquareSize));
                RaisePropertyChanged(nameof(CornerSquarMargin));
                RaisePropertyChanged(nameof(CornerSquarMidSize));
            }
        }

        /// <summary>
        /// Floating-point halving, so a line size of 3 gives 1.5.
        /// </summary>
        public double HalfBoundingBoxBorderLineSize => boundingBoxBorderLineSize / 2.0;
        public System.Windows.Thickness BoundingBoxBorderThickness => new System.Windows.Thickness(BoundingBoxBorderLineSize);
        /// <summary>
        /// Two units wider than the line; a line size of 1 gives 3.
        /// </summary>
        public System.Windows.Thickness FatBoundingBoxBorderThickness => new System.Windows.Thickness(BoundingBoxBorderLineSize + 2);
        /// <summary>
        /// Integer division happens before the Thickness is built, so a line size of 3 gives 1, not
        /// 1.5.
        /// </summary>
        public System.Windows.Thickness HalfBoundingBoxBorderThickness => new System.Windows.Thickness(BoundingBoxBorderLineSize / 2);

        /// <summary>
        /// Always odd: a line size of 1 gives 11, and 2 gives 21. The margin halves this with
        /// integer division, so 11 gives 5. The mid size is 80 percent, which is 8.8 for 11.
        /// </summary>
        public int CornerSquareSize => BoundingBoxBorderLineSize * 10 + 1;

        /// <summary>カーソルがドラッグ開始できる外側の間隔</summary>
        public double CornerSquarMargin => CornerSquareSize / 2;

        /// <summary>カーソルがドラッグ開始できる内側の間隔</summary>
        public double CornerSquarMidSize => CornerSquareSize * 0.8;
        /// <summary>
        /// For size 11, the gap is (11 - 8.8) / 2 = 1.1.
        /// </summary>
        public double CornerSquarDistance => (CornerSquareSize - CornerSquarMidSize) / 2;

        /// <summary>
        /// Starts at 1.0. The setter notifies under its own property name through CallerMemberName.
        /// </summary>
        private double imageHorizontalFlipValue = 1.0;
        public double ImageHorizontalFlipValue
        {
            get => imageHorizontalFlipValue;
            set
            {
                imageHorizontalFlipValue = value;
                RaisePropertyChanged();
            }
        }

        private double imageVerticalFlipValue = 1.0;
        public double ImageVerticalFlipValue
        {
            get => imageVerticalFlipValue;
            set
            {
                imageVerticalFlipValue = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Both center coordinates start at 0, and each setter notifies listeners.
        /// </summary>
        private double centerX = 0;

        public double CenterX
        {
            get => centerX;
            set
            {
                centerX = value;
                RaisePropertyChanged();
            }
        }
        private double centerY = 0;
        public double CenterY
        {
            get => centerY;
            set
            {
                centerY = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region DependencyProperty

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is passed, which
        /// is why the setters call this with no arguments.
        /// </summary>
        private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public BoundingBoxRectangleLight()
        {
            this.InitializeComponent();
        }

        #region Notify Prop.

        /// <summary>
        /// The line size must be set before Width, Height and position are computed, because
        /// CornerSquarMargin is derived from it.
        /// </summary>
        private void UpdateValues()
        {
            var box = BoundingBox;
            if (box is not null)
            {
                this.Visibility = System.Windows.Visibility.Visible;

                // Five percent of the smaller side, truncated, with a floor of 1. A 200 x 100 box
                // gives 5; a 10 x 10 box gives 0.5, which truncates to 0 and is raised to 1.
                this.BoundingBoxBorderLineSize = Math.Max(1, (int)(Math.Min(this.BoundingBox.Width, this.BoundingBox.Height) * 0.05));

                // For a 200 x 100 box, line size 5 gives CornerSquareSize 51 and a margin of 25,
                // so the control is 250 x 150.
                this.Width = this.BoundingBox.Width + this.CornerSquarMargin * 2;
                this.Height = this.BoundingBox.Height + this.CornerSquarMargin * 2;

                // Shifting left and up by the margin keeps the box itself at X, Y while leaving
                // the margin free on every side.
                this.SetValue(Canvas.LeftProperty, this.BoundingBox.X - this.CornerSquarMargin);
                this.SetValue(Canvas.TopProperty, this.BoundingBox.Y - this.CornerSquarMargin);
            }
            else
            {
                // Only visibility changes here; the previous size and Canvas position stay set.
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #endregion

    }
}
