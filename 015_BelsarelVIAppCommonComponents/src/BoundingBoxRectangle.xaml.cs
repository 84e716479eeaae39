/*
 * A WPF overlay control draws an editable rectangle for an IBoundingBox on its parent Canvas, and
 * the user can move it, resize it from eight handles and rotate it. Each edit writes through the
 * Rect or Angle wrappers into the shared BoundingBox object. It then calls UpdateBoundingBoxView,
 * which resizes and repositions the control and recomputes the border and handle sizes. Derived
 * read-only properties are refreshed by explicit PropertyChanged calls so XAML bindings follow
 * them. Press handlers set a mode flag and capture the mouse, move handlers act only while that
 * flag is set, and release handlers clear it and raise BoundingBoxValueChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common.Components
{
	public partial class BoundingBoxRectangle : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Registered with an empty change callback, so a new value only reaches whatever binds to
		/// it; nothing in this class reads it back.
		/// </summary>
		public static readonly DependencyProperty BoundingBoxImageSourceProperty = DependencyProperty.Register("BoundingBoxImageSource", typeof(BitmapSource), typeof(BoundingBoxRectangle), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, delegate
		{
		}));

		public static readonly DependencyProperty IsEditableAngleProperty = DependencyProperty.Register("IsEditableAngle", typeof(bool), typeof(BoundingBoxRectangle), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, delegate
		{
		}));

		/// <summary>
		/// IsNonEditable is a plain CLR property derived from this one, so its notification has to
		/// be raised from this callback, which also runs when the value arrives through a binding
		/// or SetValue.
		/// </summary>
		public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(BoundingBoxRectangle), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			BoundingBoxRectangle boundingBoxRectangle = s as BoundingBoxRectangle;
			if (boundingBoxRectangle != null)
			{
				boundingBoxRectangle.OnPropertyChanged("IsNonEditable");
			}
		}));

		/// <summary>
		/// Raising IsFreeWH here covers values set through bindings, which skip the CLR setter
		/// below.
		/// </summary>
		public static readonly DependencyProperty IsSameWHProperty = DependencyProperty.Register("IsSameWH", typeof(bool), typeof(BoundingBoxRectangle), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			BoundingBoxRectangle boundingBoxRectangle = s as BoundingBoxRectangle;
			if (boundingBoxRectangle != null)
			{
				boundingBoxRectangle.OnPropertyChanged("IsFreeWH");
			}
		}));

		/// <summary>
		/// Read only by AdjustSize: when false, a resize is mirrored about the previous center
		/// instead of moving just the dragged edge.
		/// </summary>
		public static readonly DependencyProperty IsMovableProperty = DependencyProperty.Register("IsMovable", typeof(bool), typeof(BoundingBoxRectangle), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, delegate
		{
		}));

		/// <summary>
		/// Read on each UpdateBoundingBoxView call, so a change shows up at the next refresh.
		/// </summary>
		public static readonly DependencyProperty IsViewToolTipProperty = DependencyProperty.Register("IsViewToolTip", typeof(bool), typeof(BoundingBoxRectangle), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, delegate
		{
		}));

		/// <summary>
		/// Zero or negative values are replaced with 1, which re-enters this callback once with a
		/// valid value; every resize check compares against this minimum.
		/// </summary>
		public static readonly DependencyProperty MinBoundingBoxSizeProperty = DependencyProperty.Register("MinBoundingBoxSize", typeof(int), typeof(BoundingBoxRectangle), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.None, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			BoundingBoxRectangle boundingBoxRectangle = s as BoundingBoxRectangle;
			if (boundingBoxRectangle != null && boundingBoxRectangle.MinBoundingBoxSize <= 0)
			{
				boundingBoxRectangle.MinBoundingBoxSize = 1;
			}
		}));

		/// <summary>
		/// The brush property is rebuilt from this color on every read, so notifying it here is
		/// what makes the border repaint.
		/// </summary>
		public static readonly DependencyProperty BoundingBoxBorderColorProperty = DependencyProperty.Register("BoundingBoxBorderColor", typeof(System.Windows.Media.Color), typeof(BoundingBoxRectangle), new FrameworkPropertyMetadata(System.Windows.Media.Colors.Gray, FrameworkPropertyMetadataOptions.None, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			BoundingBoxRectangle boundingBoxRectangle = s as BoundingBoxRectangle;
			if (boundingBoxRectangle != null)
			{
				boundingBoxRectangle.OnPropertyChanged("BoundingBoxBorderColorBrush");
			}
		}));

		public static readonly DependencyProperty BoundingBoxTextProperty = DependencyProperty.Register("BoundingBoxText", typeof(string), typeof(BoundingBoxRectangle), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			BoundingBoxRectangle boundingBoxRectangle = s as BoundingBoxRectangle;
			if (boundingBoxRectangle != null)
			{
				boundingBoxRectangle.OnPropertyChanged("IsViewBoundingBoxText");
			}
		}));

		/// <summary>
		/// Binds two-way by default. The callback fires only when a different box object is
		/// assigned; edits through Rect and Angle mutate the same object in place, so they never
		/// trigger it and the edit handlers call UpdateBoundingBoxView themselves.
		/// </summary>
		public static readonly DependencyProperty BoundingBoxProperty = DependencyProperty.Register("BoundingBox", typeof(IBoundingBox), typeof(BoundingBoxRectangle), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			BoundingBoxRectangle boundingBoxRectangle = s as BoundingBoxRectangle;
			if (boundingBoxRectangle != null)
			{
				boundingBoxRectangle.OnPropertyChanged("Angle");
				boundingBoxRectangle.OnPropertyChanged("Rect");
				boundingBoxRectangle.UpdateBoundingBoxView();
			}
		}));

		private bool isSelected;

		/// <summary>
		/// Lower bound for AngleEditControlSize.
		/// </summary>
		private const double MinAngleEditControlSize = 10.0;

		private string toolTipText;

		private bool isUpdating;

		private bool isBoxDrag;

		private bool isBoxEditSize;

		/// <summary>
		/// A press on the rotation border followed by a release within this many milliseconds
		/// counts as a click that steps the angle, not a drag.
		/// </summary>
		private const double RotationClickMilliseconds = 500.0;

		private bool isMouseDownRotationBorder;

		/// <summary>
		/// Press point that started a rotation, in RotationBorder coordinates; with
		/// rotationStartAngle it is the fixed reference each mouse move measures against.
		/// </summary>
		private System.Windows.Point rotationStartPosition;

		private double rotationStartAngle;

		private System.Windows.Point rotationCurrentPosition;

		private double centerX;

		private double centerY;

		/// <summary>
		/// Offset of the press inside the grabbed element, subtracted from the pointer position so
		/// the box keeps its grab point instead of snapping its top-left corner to the cursor.
		/// </summary>
		private System.Drawing.Point dragOffset;

		/// <summary>
		/// Raised when a drag or a handle resize ends, carrying the box as it was left.
		/// </summary>
		public System.EventHandler<BoundingBoxChangedEventArgs> BoundingBoxValueChanged { get; set; }

		/// <summary>
		/// Raised when the box area is pressed, before any movement.
		/// </summary>
		public System.EventHandler<BoundingBoxChangedEventArgs> BoundingBoxSelected { get; set; }

		public BitmapSource BoundingBoxImageSource
		{
			get
			{
				return (BitmapSource)GetValue(BoundingBoxImageSourceProperty);
			}
			set
			{
				base.SetValue(BoundingBoxImageSourceProperty, value);
			}
		}

		public bool IsEditableAngle
		{
			get
			{
				return (bool)GetValue(IsEditableAngleProperty);
			}
			set
			{
				base.SetValue(IsEditableAngleProperty, value);
			}
		}

		public bool IsEditable
		{
			get
			{
				return (bool)GetValue(IsEditableProperty);
			}
			set
			{
				base.SetValue(IsEditableProperty, value);
			}
		}

		public bool IsNonEditable
		{
			get
			{
				return !IsEditable;
			}
		}

		public bool IsSameWH
		{
			get
			{
				return (bool)GetValue(IsSameWHProperty);
			}
			set
			{
				base.SetValue(IsSameWHProperty, value);
                this.OnPropertyChanged("IsFreeWH");
            }
		}

		public bool IsFreeWH
		{
			get
			{
				return !IsSameWH;
			}
		}

		public bool IsMovable
		{
			get
			{
				return (bool)GetValue(IsMovableProperty);
			}
			set
			{
				base.SetValue(IsMovableProperty, value);
			}
		}

		public bool IsViewToolTip
		{
			get
			{
				return (bool)GetValue(IsViewToolTipProperty);
			}
			set
			{
				base.SetValue(IsViewToolTipProperty, value);
			}
		}

		public int MinBoundingBoxSize
		{
			get
			{
				return (int)GetValue(MinBoundingBoxSizeProperty);
			}
			set
			{
				base.SetValue(MinBoundingBoxSizeProperty, value);
			}
		}

		public System.Windows.Media.Color BoundingBoxBorderColor
		{
			get
			{
				return (System.Windows.Media.Color)GetValue(BoundingBoxBorderColorProperty);
			}
			set
			{
				base.SetValue(BoundingBoxBorderColorProperty, value);
			}
		}

		public string BoundingBoxText
		{
			get
			{
				return (string)GetValue(BoundingBoxTextProperty);
			}
			set
			{
				base.SetValue(BoundingBoxTextProperty, value);
			}
		}

		/// <summary>
		/// True only for non-null, non-empty text; the BoundingBoxText callback re-notifies it.
		/// </summary>
		public bool IsViewBoundingBoxText
		{
			get
			{
				return BoundingBoxText != null && BoundingBoxText.Length > 0;
			}
		}

		public IBoundingBox BoundingBox
		{
			get
			{
				return (IBoundingBox)GetValue(BoundingBoxProperty);
			}
			set
			{
				base.SetValue(BoundingBoxProperty, value);
			}
		}

		/// <summary>
		/// Reads and writes go straight to the BoundingBox object; with no box the getter yields 0
		/// and the setter only raises the notification.
		/// </summary>
		public double Angle
		{
			get
			{
				if (BoundingBox == null)
				{
					return 0.0;
				}
				return BoundingBox.Angle;
			}
			set
			{
				if (BoundingBox != null)
				{
					// The % operator keeps the sign, so -30 stays -30 and the loop adds 360 to
					// give 330, while 725 becomes 5; the remainder is above -360, so the loop runs
					// at most once.
					double num = value % 360.0;
					while (num < 0.0)
					{
						num = 360.0 + num;
					}
					BoundingBox.Angle = num;
				}
                this.OnPropertyChanged("Angle");
            }
		}

		/// <summary>
		/// As with Angle, writes change the shared box in place and do not refresh the view;
		/// callers follow up with UpdateBoundingBoxView.
		/// </summary>
		public Rectangle Rect
		{
			get
			{
				if (BoundingBox == null)
				{
					// With no box, an empty rectangle at the origin is returned.
					return default(Rectangle);
				}
				return BoundingBox.Rect;
			}
			set
			{
				if (BoundingBox != null)
				{
					BoundingBox.Rect = value;
				}
                this.OnPropertyChanged("Rect");
            }
		}

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				isSelected = value;
                this.OnPropertyChanged();
            }
		}

		/// <summary>
		/// A new SolidColorBrush is created on every read.
		/// </summary>
		public System.Windows.Media.Brush BoundingBoxBorderColorBrush
		{
			get
			{
				return new SolidColorBrush(BoundingBoxBorderColor);
			}
		}

		/// <summary>
		/// Every size-derived property below depends on this value, so the setter notifies all of
		/// them. UpdateBoundingBoxView sets it on each refresh, and that is also what re-notifies
		/// AngleEditControlSize after the box size changes.
		/// </summary>
		public int BoundingBoxBorderLineSize { get => boundingBoxBorderLineSize;
			set
			{
				boundingBoxBorderLineSize = value;
                this.OnPropertyChanged("BoundingBoxBorderLineSize");
                this.OnPropertyChanged("BoundingBoxBorderThickness");
                this.OnPropertyChanged("FatBoundingBoxBorderThickness");
                this.OnPropertyChanged("HalfBoundingBoxBorderThickness");
                this.OnPropertyChanged("HalfBoundingBoxBorderLineSize");
                this.OnPropertyChanged("CornerSquareSize");
                this.OnPropertyChanged("CornerSquarMargin");
                this.OnPropertyChanged("CornerSquarMidSize");
                this.OnPropertyChanged("CornerSquarDistance");
                this.OnPropertyChanged("AngleEditControlSize");
            }
		}

		/// <summary>
		/// Ten percent of the shorter box side, never below 10: a 300×200 box gives 20, an 80×60
		/// box gives 10.
		/// </summary>
		public double AngleEditControlSize
		{
			get
			{
				double num = MinAngleEditControlSize;
				if (BoundingBox != null) 
				{
                    var bbs = Math.Min(BoundingBox.Width, BoundingBox.Height) * 0.1;
                    if (bbs > num)
						num = bbs;
				}
				return num;
			}
		}

		/// <summary>
		/// Half the line width as a double, so a width of 3 gives 1.5, whereas
		/// HalfBoundingBoxBorderThickness below uses integer division and gives 1.
		/// </summary>
		public double HalfBoundingBoxBorderLineSize
		{
			get
			{
				return (double)BoundingBoxBorderLineSize / 2.0;
			}
		}

		public System.Windows.Thickness BoundingBoxBorderThickness
		{
			get
			{
				return new System.Windows.Thickness(BoundingBoxBorderLineSize);
			}
		}

		public Thickness FatBoundingBoxBorderThickness
		{
			get
			{
				return new Thickness(BoundingBoxBorderLineSize + 2);
			}
		}

		public Thickness HalfBoundingBoxBorderThickness
		{
			get
			{
				return new Thickness(BoundingBoxBorderLineSize / 2);
			}
		}

		/// <summary>
		/// Side of the handle squares: a line size of 1 gives 11, a line size of 15 gives 151.
		/// </summary>
		public int CornerSquareSize
		{
			get
			{
				return BoundingBoxBorderLineSize * 10 + 1;
			}
		}

		/// <summary>
		/// Integer division happens before the cast, so a square of 11 gives a margin of 5;
		/// UpdateBoundingBoxView pads the box by this margin on every side.
		/// </summary>
		public double CornerSquarMargin
		{
			get
			{
				return (double)(CornerSquareSize / 2);
			}
		}

		public double CornerSquarMidSize
		{
			get
			{
				// For a square of 11 the inner square is 8.8, and CornerSquarDistance is (11 -
				// 8.8) / 2 = 1.1.
				return (double)CornerSquareSize * 0.8;
			}
		}

		public double CornerSquarDistance
		{
			get
			{
				return ((double)CornerSquareSize - CornerSquarMidSize) / 2.0;
			}
		}

		public string ToolTipText { get => toolTipText;
			set
			{
				toolTipText = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// True while a move drag, a handle resize or a timed Update display is active.
		/// </summary>
		public bool IsEditing
		{
			get
			{
				if (!IsBoxDrag)
				{
					if (!IsBoxEditSize)
					{
						return IsUpdating;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// The setters of IsUpdating, IsBoxDrag and IsBoxEditSize also notify IsEditing, because it
		/// is computed from all three.
		/// </summary>
		public bool IsUpdating
		{
			get
			{
				return isUpdating;
			}
			set
			{
				isUpdating = value;
                this.OnPropertyChanged("IsUpdating");
                this.OnPropertyChanged("IsEditing");
            }
		}

		public bool IsBoxDrag
		{
			get
			{
				return isBoxDrag;
			}
			set
			{
				isBoxDrag = value;
				this.OnPropertyChanged("IsBoxDrag");
				this.OnPropertyChanged("IsEditing");
			}
		}

		public bool IsBoxEditSize
		{
			get
			{
				return isBoxEditSize;
			}
			set
			{
				isBoxEditSize = value;
				this.OnPropertyChanged("IsBoxEditSize");
				this.OnPropertyChanged("IsEditing");
			}
		}

		public bool IsMouseDownRotationBorder
		{
			get
			{
				return isMouseDownRotationBorder;
			}
			set
			{
				isMouseDownRotationBorder = value;
                this.OnPropertyChanged();
                if (value)
				{
					// The time is stamped only on the change to true;
					// RotationAxisBorder_MouseLeftButtonUp compares against it to tell a click
					// from a drag.
					rotationMouseDownTime = DateTime.Now;
				}
			}
		}

		public double ImageHorizontalFlipValue { get => imageHorizontalFlipValue;
			set
			{
				imageHorizontalFlipValue = value;
				this.OnPropertyChanged("ImageHorizontalFlipValue");
			}
		}

		public double ImageVerticalFlipValue { get => imageVerticalFlipValue;
			set
			{
				imageVerticalFlipValue = value;
				this.OnPropertyChanged("ImageVerticalFlipValue");
			}
		}

		public double CenterX { get => centerX;
			set
			{
				centerX = value;
				this.OnPropertyChanged("CenterX");
			}
		}

		public double CenterY { get => centerY;
			set
			{
				centerY = value;
				this.OnPropertyChanged("CenterY");

            }
		}
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so setters that call this without
		/// an argument notify themselves.
		/// </summary>
		private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
		{
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private int boundingBoxBorderLineSize = 1;

		private DateTime rotationMouseDownTime = DateTime.Now;

		private double imageHorizontalFlipValue = 1.0;

		private double imageVerticalFlipValue = 1.0;

		/// <summary>
		/// A rotation starts with a press on RotationBorder, while the move, release and leave
		/// input comes from RotationAxisBorder.
		/// </summary>
		public BoundingBoxRectangle()
		{
			InitializeComponent();
			RotationBorder.MouseLeftButtonDown += RotationBorder_MouseLeftButtonDown;
			RotationBorder.MouseLeave += RotationBorder_MouseLeave;
			RotationAxisBorder.MouseLeftButtonUp += RotationAxisBorder_MouseLeftButtonUp;
			RotationAxisBorder.MouseMove += RotationAxisBorder_MouseMove;
			RotationAxisBorder.MouseLeave += RotationAxisBorder_MouseLeave;
		}

		/// <summary>
		/// Hides the rotation border when the pointer leaves it, except during a rotation, so the
		/// drag can continue.
		/// </summary>
		private void RotationBorder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!IsMouseDownRotationBorder)
			{
				RotationBorder.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Leaving the axis element ends the rotation, so later moves no longer change the angle.
		/// </summary>
		private void RotationAxisBorder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			IsMouseDownRotationBorder = false;
			e.Handled = true;
		}

		private void RotationAxisBorder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// A release after a hold of 500 ms or more was a drag, and the angle stays where the
			// moves left it.
			if ((DateTime.Now - rotationMouseDownTime).TotalMilliseconds < RotationClickMilliseconds)
			{
				// Holding S snaps to multiples of 15, and either Shift key steps backward. The
				// angle is truncated first, so 37.8 steps to 38 without snapping. With snapping,
				// 37 goes to 37 / 15 * 15 + 15 = 45 forward and 30 - 15 = 15 backward.
				bool isSnap = (Keyboard.GetKeyStates(Key.S) & KeyStates.Down) == KeyStates.Down;
				bool isReverse = (Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down || (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down;
				int step = 1;
				int snapStep = 15;
				int angle = (int)Angle;
				if (isReverse)
				{
					if (!isSnap)
					{
						// From 0 this gives -1, which the Angle setter turns into 359.
						Angle = angle - step;
					}
					else
					{
						Angle = angle / snapStep * snapStep - snapStep;
					}
				}
				else
				{
					if (!isSnap)
					{
						Angle = angle + step;
					}
					else
					{
						Angle = angle / snapStep * snapStep + snapStep;
					}
				}
			}
			IsMouseDownRotationBorder = false;
            e.Handled = true;
		}

		/// <summary>
		/// Records the start point and start angle that RotationAxisBorder_MouseMove measures every
		/// later move against.
		/// </summary>
		private void RotationBorder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			IsMouseDownRotationBorder = true;
			rotationStartPosition = e.GetPosition(RotationBorder);
			rotationStartAngle = Angle;
            e.Handled = true;
		}

		private void RotationAxisBorder_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!IsMouseDownRotationBorder)
			{
				return;
			}
            rotationCurrentPosition = e.GetPosition(RotationBorder);
			// Both positions become vectors from the center of RotationBorder with Y pointing up,
			// so GetPointAngle can measure them clockwise from straight up.
			double num = RotationBorder.ActualWidth / 2.0;
			double num2 = RotationBorder.ActualHeight / 2.0;
            var startPosition = rotationStartPosition;
            var currentPosition = rotationCurrentPosition;
            System.Windows.Point point = new System.Windows.Point(startPosition.X - num, num2 - startPosition.Y);
			System.Windows.Point point2 = new System.Windows.Point(currentPosition.X - num, num2 - currentPosition.Y);
			double num3 = GetPointAngle(point);
			// The swept angle from the press point to the current point is added to the angle at
			// press time. For example, pressing straight above the center and moving to straight
			// right of it adds 90 degrees. The Angle setter wraps results outside [0, 360).
			double num4 = GetPointAngle(point2) - num3;
			// A pointer exactly at the center gives a zero-length vector and a NaN angle, and such
			// moves are ignored.
			if (!double.IsNaN(num4))
			{
				Angle = rotationStartAngle + num4;
			}
            e.Handled = true;
		}

		/// <summary>
		/// Returns a vector's direction in degrees clockwise from straight up, in [0, 360): (0, 1)
		/// gives 0, (1, 0) gives 90, (0, -1) gives 180, (-1, 0) gives 270 and (-1, -1) gives 225.
		/// Each quadrant takes the arcsine of the coordinate measured from that quadrant's starting
		/// axis and adds 0, 90, 180 or 270. A zero-length vector divides 0 by 0 and yields NaN.
		/// </summary>
		private double GetPointAngle(System.Windows.Point point)
		{
			double result = double.NaN;
			var length = Math.Sqrt(Math.Pow(point.X, 2.0) + Math.Pow(point.Y, 2.0));
            if (point.X >= 0.0 && point.Y >= 0.0)
            {
                result = RadianToDegree(Math.Asin(point.X / length));
            }
            else if (point.X < 0.0 && point.Y >= 0.0)
            {
                result = RadianToDegree(Math.Asin(point.Y / length)) + 270.0;
            }
            else if (point.X < 0.0 && point.Y < 0.0)
            {
                result = RadianToDegree(Math.Asin(0.0 - point.X / length)) + 180.0;
            }
            else
            {
                result = RadianToDegree(Math.Asin(0.0 - point.Y / length)) + 90.0;
            }
            return result;
		}

		private static double RadianToDegree(double radian)
		{
			return radian * 180.0 / 3.141592653589793;
		}

		private void UpdateBoundingBoxView()
		{
			IBoundingBox boundingBox = BoundingBox;
			// With no box the whole control is collapsed.
			if (boundingBox == null)
			{
                Visibility = Visibility.Collapsed;
                return;
			}
			System.Windows.Visibility visibility = Visibility.Visible;
			// The border is 0.5 percent of the shorter side when editable and 5 percent when not,
			// at least 1. A 400×300 box gives 1.5, truncated to 1, when editable, and 15 when not.
			int num = (int)(Math.Min(BoundingBox.Width, BoundingBox.Height) * 0.005);
            int num2 = num;
            if (IsNonEditable)
            {
                num2 = (int)(Math.Min(BoundingBox.Width, BoundingBox.Height) * 0.05);
            }
            if (num2 < 1)
            {
                num2 = 1;
            }
            BoundingBoxBorderLineSize = num2;
            // This runs after the line size is set because the margin derives from it. The control
            // grows by the handle margin on every side and is shifted up and left by the same
            // margin, so the box itself sits at its own X and Y while the handles overhang it.
            Width = BoundingBox.Width + CornerSquarMargin * 2.0;
            Height = BoundingBox.Height + CornerSquarMargin * 2.0;
            Canvas.SetLeft(this, BoundingBox.X - CornerSquarMargin);
            Canvas.SetTop(this, BoundingBox.Y - CornerSquarMargin);
			Visibility = visibility;
			if (IsViewToolTip)
			{
				// Lists X, Y, W and H, one per line.
				string text = $"X : {BoundingBox.X}{Environment.NewLine}" + $"Y : {BoundingBox.Y}{Environment.NewLine}" + $"W : {BoundingBox.Width}{Environment.NewLine}" + $"H : {BoundingBox.Height}";
				ToolTipText = text;
			}
			else
			{
				ToolTipText = null;
			}
		}

		private void BoxArea_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			UIElement uIElement = sender as UIElement;
			if (uIElement != null)
			{
				IsBoxDrag = true;
				System.Windows.Point point = e.GetPosition(uIElement);
				// Truncated to whole pixels, matching the integer rectangle the box stores.
				dragOffset = new System.Drawing.Point((int)point.X, (int)point.Y);
				uIElement.CaptureMouse();
				// Handled, or the editor's AddBoxCanvas would start a new box and take the capture.
				e.Handled = true;
				// Marks the box selected and passes the current box to listeners before any
				// movement.
				IsSelected = true;
				this.BoundingBoxSelected?.Invoke(this, new BoundingBoxChangedEventArgs(BoundingBox));
			}
		}

		private void BoxArea_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (IsBoxDrag)
			{
				(sender as UIElement).ReleaseMouseCapture();
				IsBoxDrag = false;
				this.BoundingBoxValueChanged?.Invoke(this, new BoundingBoxChangedEventArgs(BoundingBox));
			}
		}

		private void BoxArea_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (IsBoxDrag)
			{
				// The pointer is read relative to Parent. If the grab point was (20, 10) inside
				// the box and the pointer is at (220, 110), the new top-left is (200, 100) and the
				// size is unchanged.
				System.Windows.Point point = System.Windows.Input.Mouse.GetPosition((IInputElement)Parent);
				System.Drawing.Point point2 = new System.Drawing.Point((int)(point.X - (double)dragOffset.X), (int)(point.Y - (double)dragOffset.Y));
				Rect = new System.Drawing.Rectangle(point2.X, point2.Y, BoundingBox.Width, BoundingBox.Height);
				UpdateBoundingBoxView();
			}
		}

		/// <summary>
		/// Moves the box to rect and shows it as updating for valueViewTime milliseconds, 1000 by
		/// default; a value of 0 or less skips the timed state. The wait runs on a pool thread, and
		/// the flag is cleared through the Dispatcher so its notifications are raised on the UI
		/// thread. As async void, the method cannot be awaited by callers.
		/// </summary>
		public async void Update(System.Drawing.Rectangle rect, int valueViewTime = 1000)
		{
			Rect = rect;
			UpdateBoundingBoxView();
			if (valueViewTime > 0)
			{
				IsUpdating = true;
				await Task.Run(delegate
				{
					Thread.Sleep(valueViewTime);
					base.Dispatcher.Invoke(delegate
					{
						if (IsUpdating)
						{
							IsUpdating = false;
						}
					});
				}).ConfigureAwait(continueOnCapturedContext: true);
			}
		}

		/// <summary>
		/// The pressed handle keeps the mouse capture, so its move handler keeps receiving input
		/// while the pointer is outside it.
		/// </summary>
		private void SizeHandle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (sender is UIElement uIElement)
			{
				IsBoxEditSize = true;
				uIElement.CaptureMouse();
				e.Handled = true;
			}
		}

		private void SizeHandle_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (IsBoxEditSize)
			{
				(sender as UIElement).ReleaseMouseCapture();
				IsBoxEditSize = false;
				this.BoundingBoxValueChanged?.Invoke(this, new BoundingBoxChangedEventArgs(BoundingBox));
			}
		}

		/// <summary>
		/// Post-processes a resize the handle has already applied, given the box as it was before
		/// that move. The steps run in order: mirroring about the previous center when not movable,
		/// then squaring when IsSameWH is set, then the minimum-size clamp.
		/// </summary>
		private void AdjustSize(IBoundingBox previous)
		{
			System.Drawing.Point point = new System.Drawing.Point(previous.X + previous.Width / 2, previous.Y + previous.Height / 2);
			if (!IsMovable)
			{
				if (previous.Width != BoundingBox.Width)
				{
					int num = BoundingBox.Width - previous.Width;
					int num2 = BoundingBox.Width + num;
                    // Example: the previous box has X 100 and W 50, so its center is 125. Dragging
                    // to W 60 gives a delta of 10, a new width of 70 and X = 125 - 35 = 90, so
                    // both edges move out by 10.
                    Rect = new System.Drawing.Rectangle(point.X - num2 / 2, point.Y - BoundingBox.Height / 2, num2, BoundingBox.Height);
				}
				if (previous.Height != BoundingBox.Height)
				{
                    int height = BoundingBox.Height - previous.Height;
					int num3 = BoundingBox.Height + height;
					Rect = new System.Drawing.Rectangle(point.X - BoundingBox.Width / 2, point.Y - num3 / 2, BoundingBox.Width, num3);
				}
			}
			if (IsSameWH)
			{
				System.Drawing.Point point2 = new System.Drawing.Point(previous.X + previous.Width / 2, previous.Y + previous.Height / 2);
				// The side whose size changed more wins, and a tie takes the width. For a previous
				// box of 50×40 at (100, 100), center (125, 120), becoming 60×42, the changes are
				// 10 and 2, the side is 60 and the result is (95, 90, 60, 60).
				int num4 = Math.Abs(BoundingBox.Width - previous.Width);
				int num5 = Math.Abs(BoundingBox.Height - previous.Height);
				int num6 = BoundingBox.Width;
				if (num4 < num5)
				{
					num6 = BoundingBox.Height;
				}
				Rect = new System.Drawing.Rectangle(point2.X - num6 / 2, point2.Y - num6 / 2, num6, num6);
			}
			// The clamp keeps X and Y and only raises width or height to the minimum, so a box
			// that is too small grows to the right or down.
			if (BoundingBox.Width < MinBoundingBoxSize)
			{
                Rect = new System.Drawing.Rectangle(BoundingBox.X, BoundingBox.Y, MinBoundingBoxSize, BoundingBox.Height);
			}
			if (BoundingBox.Height < MinBoundingBoxSize)
			{
                Rect = new System.Drawing.Rectangle(BoundingBox.X, BoundingBox.Y, BoundingBox.Width, MinBoundingBoxSize);
			}
		}

		/// <summary>
		/// Dragging the top-left corner keeps the right and bottom edges. With X 100 and W 50, a
		/// pointer at x 90 gives X 90 and W 60, and the right edge stays at 150. Each axis is
		/// applied only if it stays at least MinBoundingBoxSize. The clone is taken before any
		/// change so AdjustSize sees the previous box, and BoundingBox must be set.
		/// </summary>
		private void TopLeftHandle_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (IsBoxEditSize)
			{
                IBoundingBox clone = BoundingBox.Clone();
				System.Windows.Point point = System.Windows.Input.Mouse.GetPosition((IInputElement)Parent);
				System.Drawing.Point point2 = new System.Drawing.Point((int)point.X, (int)point.Y);
				System.Drawing.Size size = new System.Drawing.Size(BoundingBox.X - point2.X, BoundingBox.Y - point2.Y);
				int num = BoundingBox.Width + size.Width;
				int num2 = BoundingBox.Height + size.Height;
				if (num >= MinBoundingBoxSize)
				{
					// The height step that follows reads BoundingBox again, so it keeps the X and
					// width written here.
					Rect = new System.Drawing.Rectangle(point2.X, BoundingBox.Y, num, BoundingBox.Height);
				}
				if (num2 >= MinBoundingBoxSize)
				{
					Rect = new System.Drawing.Rectangle(BoundingBox.X, point2.Y, BoundingBox.Width, num2);
				}
				AdjustSize(clone);
				UpdateBoundingBoxView();
			}
		}

		/// <summary>
		/// The width runs from X to the pointer, so the left edge stays put, while the top edge
		/// follows the pointer as in the top-left handle.
		/// </summary>
		private void TopRightHandle_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (IsBoxEditSize)
			{
                IBoundingBox clone = BoundingBox.Clone();
				System.Windows.Point point = System.Windows.Input.Mouse.GetPosition((IInputElement)Parent);
				System.Drawing.Point point2 = new System.Drawing.Point((int)point.X, (int)point.Y);
				System.Drawing.Size size = new System.Drawing.Size(BoundingBox.X - point2.X, BoundingBox.Y - point2.Y);
				int num = point2.X - BoundingBox.X;
				int num2 = BoundingBox.Height + size.Height;
				if (num >= MinBoundingBoxSize)
				{
					Rect = new System.Drawing.Rectangle(BoundingBox.X, BoundingBox.Y, num, BoundingBox.Height);
				}
				if (num2 >= MinBoundingBoxSize)
				{
					Rect = new System.Drawing.Rectangle(BoundingBox.X, point2.Y, BoundingBox.Width, num2);
				}
                AdjustSize(clone);
                UpdateBoundingBoxView();
			}
		}

		/// <summary>
		/// Both sizes are measured from the fixed top-left corner to the pointer.
		/// </summary>
		private void BottomRightHandle_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (IsBoxEditSize)
			{
                IBoundingBox clone = BoundingBox.Clone();
				System.Windows.Point point = System.Windows.Input.Mouse.GetPosition((IInputElement)Parent);
				System.Drawing.Point point2 = new System.Drawing.Point((int)point.X, (int)point.Y);
				int num = point2.X - BoundingBox.X;
				int num2 = point2.Y - BoundingBox.Y;
				if (num >= MinBoundingBoxSize)
				{
					Rect = new System.Drawing.Rectangle(BoundingBox.X, BoundingBox.Y, num, BoundingBox.Height);
				}
				if (num2 >= MinBoundingBoxSize)
				{
					Rect = new System.Drawing.Rectangle(BoundingBox.X, BoundingBox.Y, BoundingBox.Width, num2);
				}
                AdjustSize(clone);
                UpdateBoundingBoxView();
			}
		}

		/// <summary>
		/// The left edge follows the pointer as in the top-left handle, while the height runs from
		/// the fixed top edge to the pointer.
		/// </summary>
		private void BottomLeftHandle_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (IsBoxEditSize)
			{
                IBoundingBox clone = BoundingBox.Clone();
				System.Windows.Point point = System.Windows.Input.Mouse.GetPosition((IInputElement)Parent);
				System.Drawing.Point point2 = new System.Drawing.Point((int)point.X, (int)point.Y);
				System.Drawing.Size size = new System.Drawing.Size(BoundingBox.X - point2.X, BoundingBox.Y - point2.Y);
				int num = BoundingBox.Width + size.Width;
				int num2 = point2.Y - BoundingBox.Y;
				if (num >= MinBoundingBoxSize)
				{
					Rect = new System.Drawing.Rectangle(point2.X, BoundingBox.Y, num, BoundingBox.Height);
				}
				if (num2 >= MinBoundingBoxSize)
				{
					Rect = new System.Drawing.Rectangle(BoundingBox.X, BoundingBox.Y, BoundingBox.Width, num2);
				}
                AdjustSize(clone);
                UpdateBoundingBoxView();
			}
		}

		/// <summary>
		/// Single-axis form of the top-left rule: only the left edge moves, and the right edge
		/// stays put.
		/// </summary>
		private void LeftHandle_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (IsBoxEditSize)
			{
                IBoundingBox clone = BoundingBox.Clone();
				System.Windows.Point point = System.Windows.Input.Mouse.GetPosition((IInputElement)Parent);
				System.Drawing.Point point2 = new System.Drawing.Point((int)point.X, (int)point.Y);
				System.Drawing.Size size = new System.Drawing.Size(BoundingBox.X - point2.X, BoundingBox.Y - point2.Y);
				int num = BoundingBox.Width + size.Width;
				if (num >= MinBoundingBoxSize)
				{
					Rect = new System.Drawing.Rectangle(point2.X, BoundingBox.Y, num, BoundingBox.Height);
				}
				AdjustSize(clone);
				UpdateBoundingBoxView();
			}
		}

		/// <summary>
		/// Only the top edge moves, and the bottom edge stays put.
		/// </summary>
		private void TopHandle_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (IsBoxEditSize)
			{
                IBoundingBox clone = BoundingBox.Clone();
				System.Windows.Point point = System.Windows.Input.Mouse.GetPosition((IInputElement)Parent);
				System.Drawing.Point point2 = new System.Drawing.Point((int)point.X, (int)point.Y);
				System.Drawing.Size size = new System.Drawing.Size(BoundingBox.X - point2.X, BoundingBox.Y - point2.Y);
				int num = BoundingBox.Height + size.Height;
				if (num >= MinBoundingBoxSize)
				{
					Rect = new System.Drawing.Rectangle(BoundingBox.X, point2.Y, BoundingBox.Width, num);
				}
				AdjustSize(clone);
				UpdateBoundingBoxView();
			}
		}

		/// <summary>
		/// Only the width changes, measured from the fixed left edge to the pointer.
		/// </summary>
		private void RightHandle_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (IsBoxEditSize)
			{
                IBoundingBox clone = BoundingBox.Clone();
				System.Windows.Point point = System.Windows.Input.Mouse.GetPosition((IInputElement)Parent);
				System.Drawing.Point point2 = new System.Drawing.Point((int)point.X, (int)point.Y);
				int num = point2.X - BoundingBox.X;
				if (num >= MinBoundingBoxSize)
				{
					Rect = new System.Drawing.Rectangle(BoundingBox.X, BoundingBox.Y, num, BoundingBox.Height);
				}
				AdjustSize(clone);
				UpdateBoundingBoxView();
			}
		}

		/// <summary>
		/// Only the height changes, measured from the fixed top edge to the pointer.
		/// </summary>
		private void BottomHandle_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (IsBoxEditSize)
			{
                IBoundingBox clone = BoundingBox.Clone();
				System.Windows.Point point = System.Windows.Input.Mouse.GetPosition((IInputElement)Parent);
				System.Drawing.Point point2 = new System.Drawing.Point((int)point.X, (int)point.Y);
				int num = point2.Y - BoundingBox.Y;
				if (num >= MinBoundingBoxSize)
				{
					Rect = new System.Drawing.Rectangle(BoundingBox.X, BoundingBox.Y, BoundingBox.Width, num);
				}
				AdjustSize(clone);
				UpdateBoundingBoxView();
			}
		}
	}
}
