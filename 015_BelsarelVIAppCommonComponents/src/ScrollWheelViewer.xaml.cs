/*
 * Hosts one content element on a canvas inside a ScrollViewer, zooms it with the mouse wheel and
 * pans it by dragging with the left button. ReloadLayout and ScrollToRectangle clear the
 * NaturalSizeTransform group and add one fit-to-view ScaleTransform. Each later zoom inserts a
 * relative ScaleTransform at the front of that group and shifts the scroll offsets so the zoom
 * centre stays in place. Scale holds the product of all these factors. Loading, content changes
 * and optional control resizes refit the view, while ROI and Zoom(IBoundingBox) fit a chosen
 * rectangle after a Dispatcher deferral.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Belsarel.VI.Core.Data;
using Rectangle = System.Drawing.Rectangle;

namespace Belsarel.VI.App.Common.Components;

/// <summary>
/// ScrollWheelViewer.xaml の相互作用ロジック
/// </summary>
public partial class ScrollWheelViewer : UserControl
{
    /// <summary>
    /// Raised from the Scale setter, and only when the combined factor actually changes.
    /// </summary>
    public event EventHandler? ScaleChanged;
    /// <summary>
    /// Raised in two ways: forwarded from the inner ScrollViewer, with that ScrollViewer as sender
    /// and ScrollChangedEventArgs, and from SetROI, with this control as sender and
    /// EventArgs.Empty. Handlers should not rely on the argument type.
    /// </summary>
    public event EventHandler? ScrollChanged;
    /// <summary>
    /// Raised by a wheel turn with a positive Delta while the right button is held; NextItemChanged
    /// takes every other Delta, including zero.
    /// </summary>
    public event EventHandler? PrevItemChanged;
    public event EventHandler? NextItemChanged;

    /// <summary>
    /// When true, the wheel no longer zooms and a left press no longer starts a pan; stepping items
    /// with the right button held still works.
    /// </summary>
    public bool IsZoomPanFrozen { get; set; } = false;

    public double VerticalOffset
    {
        get
        {
            return this.ScrollViewer.VerticalOffset;
        }
    }

    /// <summary>
    /// When true, every SizeChanged of this control calls ReloadLayout, which discards the current
    /// zoom and refits the content; defaults to false.
    /// </summary>
    public bool IsSizeChangedReloadLayout
    {
        get { return (bool)this.GetValue(IsSizeChangedReloadLayoutProperty); }
        set { this.SetValue(IsSizeChangedReloadLayoutProperty, value); }
    }

    public static readonly DependencyProperty IsSizeChangedReloadLayoutProperty
        = DependencyProperty.Register("IsSizeChangedReloadLayout", typeof(bool), typeof(ScrollWheelViewer), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
            (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
            {
            }));

    /// <summary>
    /// Backing value for Scale: the product of every ScaleX in NaturalSizeTransform.
    /// </summary>
    private double _scale = 1.0;

    /// <summary>
    /// Set on right button down, cleared on right button up and on MouseLeave, so a release outside
    /// the control does not leave the wheel in item-stepping mode.
    /// </summary>
    private bool isRightButtonDown;

    /// <summary>
    /// Last zoom centre in unscaled ZoomPanCanvas coordinates; null after a layout reset, in which
    /// case Zoom(double) falls back to the canvas middle.
    /// </summary>
    private Point? mouseCenter;

    /// <summary>
    /// Pointer position relative to the ScrollViewer at the start of a left-button drag;
    /// scrollOffset below holds the scroll offsets taken at the same moment.
    /// </summary>
    private Point mouseDown;

    private Point scrollOffset;

    /// <summary>
    /// Kept as a single delegate instance so the -= in OnMouseLeftButtonUp removes the same handler
    /// that the press added.
    /// </summary>
    private MouseEventHandler? mouseMoveHandler;

    public ScrollWheelViewer()
    {
        this.InitializeComponent();

        this.InitializeEvents();

        this.Loaded += this.ScrollWheelViewer_Loaded;
        this.ScrollViewer.ScrollChanged += this.ScrollViewer_ScrollChanged;
        this.SizeChanged += this.ScrollWheelViewer_SizeChanged;
    }

    private void ScrollWheelViewer_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (this.IsSizeChangedReloadLayout)
        {
            this.ReloadLayout();
        }
    }

    private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        this.ScrollChanged?.Invoke(sender, e);
    }

    public void ScrollToVerticalOffset(double offset)
    {
        this.ScrollViewer.ScrollToVerticalOffset(offset);
    }

    private void ScrollWheelViewer_Loaded(object sender, RoutedEventArgs e)
    {
        this.ReloadLayout();
    }

    public static readonly DependencyProperty ContentElementProperty = DependencyProperty
        .Register(
            "ContentElement", typeof(FrameworkElement),
            typeof(ScrollWheelViewer), new PropertyMetadata(null,
            (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
            {
                var viewer = (ScrollWheelViewer)s;
                // Unhook the previous element so that its resizing no longer triggers a refit of
                // this viewer.
                if (e.OldValue is FrameworkElement old)
                {
                    old.SizeChanged -= viewer.ContentElementSizeChanged;
                }

                // ClearContents removes every child of ContentCanvas, so the canvas ends up
                // holding at most the new element; when that is null the canvas stays empty and
                // RectangeSize falls back to 1 x 1.
                viewer.ClearContents();
                if (viewer.ContentElement is not null)
                {
                    var _ = viewer.ContentCanvas.Children.Add(viewer.ContentElement);
                }

                if (e.NewValue is FrameworkElement element)
                {
                    element.SizeChanged += viewer.ContentElementSizeChanged;
                }

                viewer.ReloadLayout();
            }));

    public FrameworkElement ContentElement
    {
        get { return (FrameworkElement)GetValue(ContentElementProperty); }
        set { SetValue(ContentElementProperty, value); }
    }

    /// <summary>
    /// Binds two-way by default; each change calls SetROI with the new value, which may be null.
    /// </summary>
    public static readonly DependencyProperty ROIProperty = DependencyProperty
        .Register(
            "ROI", typeof(IBoundingBox),
            typeof(ScrollWheelViewer), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (DependencyObject sender, DependencyPropertyChangedEventArgs eventArgs) =>
            {
                if (sender is ScrollWheelViewer viewer)
                {
                    viewer.SetROI(eventArgs.NewValue as IBoundingBox);
                }
            }));

    public IBoundingBox ROI
    {
        get { return (IBoundingBox)GetValue(ROIProperty); }
        set { SetValue(ROIProperty, value); }
    }

    /// <summary>
    /// Total zoom relative to the content's natural size, e.g. 0.5 after fitting 1600-wide content
    /// into an 800-wide view, then 1.0 after Zoom(2).
    /// </summary>
    public double Scale
    {
        get { return this._scale; }
        private set
        {
            if (this._scale != value)
            {
                this._scale = value;
                this.ScaleChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    private void SetROI(IBoundingBox? roi)
    {
        // A null roi, or one equal to a new BoundingBox, is replaced by the whole ContentCanvas,
        // with its Width and Height truncated to int.
        if (roi is null || roi == new BoundingBox())
        {
            roi = new BoundingBox
            {
                Angle = 0,
                Rect = new Rectangle(0, 0, (int)this.ContentCanvas.Width, (int)this.ContentCanvas.Height),
            };
        }

        // Deferred to Loaded priority so the fit runs after pending layout; the ScrollChanged
        // raised below therefore fires before the view actually moves.
        this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
        {
            this.ScrollToRectangle(roi);
        }));

        this.ScrollChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Multiplies the current scale by a relative factor around the last zoom centre, e.g. Zoom(2)
    /// doubles Scale. With no stored centre it stores the middle of ZoomPanCanvas, and it does so
    /// before the negative-factor return.
    /// </summary>
    public void Zoom(double scale)
    {
        if (this.mouseCenter is null)
        {
            this.mouseCenter =
                new Point(this.ZoomPanCanvas.Width / 2, this.ZoomPanCanvas.Height / 2);
        }

        if (scale < 0)
        {
            return;
        }

        this.ScaleAndCenterAt(scale, this.mouseCenter.Value);
    }

    public void Zoom(IBoundingBox roi)
    {
        if (roi is null || roi == new BoundingBox())
        {
            roi = new BoundingBox
            {
                Angle = 0,
                Rect = new Rectangle(0, 0, (int)this.ContentCanvas.Width, (int)this.ContentCanvas.Height),
            };
        }

        // ReloadLayout first resets Scale to the whole-content fit, so dividing by it below turns
        // the roi fit into a relative factor.
        this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
        {
            this.ReloadLayout();

            // Example: an 800 x 600 control with 1600 x 1200 content (fit 0.5) and a 400 x 300 roi
            // (fit 2.0) gives a factor of 4 and a total of 2.0, centred on the roi's middle.
            var scaleX = Math.Min(this.ActualWidth / roi.Rect.Width, this.ActualHeight / roi.Rect.Height);
            var mouseCenter = new Point(roi.Rect.Left + (roi.Rect.Width / 2), roi.Rect.Top + (roi.Rect.Height / 2));

            this.ScaleAndCenterAt(
                scaleX / this.Scale,
                mouseCenter);
        }));
    }

    /// <summary>
    /// Shows only the roi's extent. ZoomPanCanvas takes the roi's size and ContentCanvas moves by
    /// minus its top-left corner, so that corner sits at the canvas origin. One fit scale is then
    /// applied, measured against this control's ActualWidth and ActualHeight rather than the
    /// ScrollViewer's as in ReloadLayout.
    /// </summary>
    private void ScrollToRectangle(IBoundingBox roi)
    {
        var transformGroup = this.NaturalSizeTransform.Children;
        transformGroup.Clear();

        this.ZoomPanCanvas.Width = roi.Rect.Width;
        this.ZoomPanCanvas.Height = roi.Rect.Height;

        Canvas.SetLeft(this.ContentCanvas, -(roi.Rect.Left + 0));
        Canvas.SetTop(this.ContentCanvas, -(roi.Rect.Top + 0));

        var scaleX = Math.Min(this.ActualWidth / roi.Rect.Width, this.ActualHeight / roi.Rect.Height);
        this.NaturalSizeTransform.Children.Add(new ScaleTransform
        {
            ScaleX = scaleX,
            ScaleY = scaleX,
        });

        this.Scale = scaleX;

        this.mouseCenter = null;
    }

    /// <summary>
    /// Any resize of the hosted element discards the current zoom and refits.
    /// </summary>
    private void ContentElementSizeChanged(object sender, SizeChangedEventArgs e)
    {
        this.ReloadLayout();
    }

    public void ClearContents()
    {
        this.ContentCanvas.Children.Clear();
        // Forgetting the centre makes the next Zoom(double) start from the canvas middle.
        this.mouseCenter = null;
    }

    private void ScaleAndCenterAt(double newScale, Point mouseInCanvasPosition)
    {
        // Applies a relative zoom of newScale around a point in unscaled ZoomPanCanvas coordinates
        // and keeps that point fixed on screen; it does nothing while ZoomPanCanvas has no
        // children.
        if (this.ZoomPanCanvas.Children.Count == 0)
            return;

        var delta = new ScaleTransform();

        delta.ScaleX = newScale;
        delta.ScaleY = newScale;

        delta.CenterX = mouseInCanvasPosition.X;
        delta.CenterY = mouseInCanvasPosition.Y;

        // A scale s about centre c shifts by c(1 - s): s = 2 about (100, 50) gives (-100, -50).
        // Mapped through the current group (fit 0.5) that becomes (-50, -25) view pixels, and
        // subtracting it moves the scroll offsets 50 right and 25 down.
        var naturalTransformMatrix = this.NaturalSizeTransform.Value;

        var offsetFromNatural =
            naturalTransformMatrix.Transform(new Vector(
                    delta.Value.OffsetX,
                    delta.Value.OffsetY));
        // Index 0 makes the new factor act on the content's own coordinates before the fit and
        // earlier zooms; the offset above was computed from the group as it was before this
        // insert.
        this.NaturalSizeTransform.Children.Insert(0, delta);

        this.ScrollViewer.ScrollToHorizontalOffset(this.ScrollViewer.HorizontalOffset - offsetFromNatural.X);
        this.ScrollViewer.ScrollToVerticalOffset(this.ScrollViewer.VerticalOffset - offsetFromNatural.Y);

        // Recompute the total as the product of every ScaleX; the group gains one transform per
        // zoom until ReloadLayout or ScrollToRectangle clears it, and the foreach cast requires
        // every child to be a ScaleTransform.
        newScale = 1.0;

        foreach (ScaleTransform item in this.NaturalSizeTransform.Children)
        {
            newScale *= item.ScaleX;
        }

        this.Scale = newScale;

        this.mouseCenter = mouseInCanvasPosition;
    }

    private void InitializeEvents()
    {
        this.PreviewMouseWheel += this.OnPreviewMouseWheel;

        this.IsZoomPanFrozen = false;
        this.mouseDown = new Point();
        this.scrollOffset = new Point();
        this.mouseMoveHandler = new MouseEventHandler(this.OnMouseMove);

        this.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
        this.MouseLeftButtonUp += this.OnMouseLeftButtonUp;

        this.MouseRightButtonDown += this.OnMouseRightButtonDown;
        this.MouseRightButtonUp += this.OnMouseRightButtonUp;

        this.MouseLeave += this.OnMouseLeave;
    }

    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // With the right button held, the wheel steps items instead of zooming; the event stays
        // unhandled and IsZoomPanFrozen is ignored.
        if (this.isRightButtonDown)
        {
            if (e.Delta > 0)
            {
                this.PrevItemChanged?.Invoke(sender, e);
                return;
            }

            this.NextItemChanged?.Invoke(sender, e);
            return;
        }

        if (this.IsZoomPanFrozen)
        {
            return;
        }

        // Marked handled so the ScrollViewer does not also scroll on this wheel turn.
        e.Handled = true;

        // The exponential mapping makes opposite turns cancel: Delta 120 gives about 1.127, and
        // -120 gives about 0.887, its reciprocal.
        var scale = Math.Exp(e.Delta / 1000d);
        var position = e.GetPosition(this.ZoomPanCanvas);
        this.ScaleAndCenterAt(scale, position);
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        // Subscribed only between a left press and release; capturing keeps the drag going when
        // the pointer leaves the control.
        if (!this.IsMouseCaptured)
        {
            this.CaptureMouse();
        }

        // The cursor shows which axes can still scroll, with Cursors.No when the content fits in
        // both directions.
        if (this.ScrollViewer.ScrollableWidth == 0 && this.ScrollViewer.ScrollableHeight == 0)
        {
            this.Cursor = Cursors.No;
        }
        else if (this.ScrollViewer.ScrollableWidth == 0)
        {
            this.Cursor = Cursors.ScrollNS;
        }
        else if (this.ScrollViewer.ScrollableHeight == 0)
        {
            this.Cursor = Cursors.ScrollWE;
        }
        else
        {
            this.Cursor = Cursors.ScrollAll;
        }

        // Content follows the pointer: dragging 30 px right from a horizontal offset of 100
        // scrolls to 70.
        var offset = this.mouseDown - e.GetPosition(this.ScrollViewer);
        offset += (Vector)this.scrollOffset;

        this.ScrollViewer.ScrollToHorizontalOffset(offset.X);
        this.ScrollViewer.ScrollToVerticalOffset(offset.Y);
    }

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (this.IsZoomPanFrozen)
        {
            return;
        }

        this.Focus();

        // Do not start a pan while any element already holds mouse capture.
        if (Mouse.Captured is not null)
        {
            return;
        }

        if (this.ZoomPanCanvas.Children.Count == 0)
        {
            return;
        }

        this.mouseDown = e.GetPosition(this.ScrollViewer);
        this.scrollOffset = new Point(this.ScrollViewer.HorizontalOffset, this.ScrollViewer.VerticalOffset);
        // Each accepted press adds the move handler; OnMouseLeftButtonUp removes it and releases
        // capture.
        this.MouseMove += this.mouseMoveHandler;
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        this.MouseMove -= this.mouseMoveHandler;
        this.ReleaseMouseCapture();
        this.Cursor = Cursors.Arrow;
    }

    private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        this.isRightButtonDown = true;
    }

    private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
        this.isRightButtonDown = false;
    }

    private void OnMouseLeave(object sender, MouseEventArgs e)
    {
        this.isRightButtonDown = false;
    }

    public void ReloadLayout()
    {
        // Resets to the fit-to-view state described above: ZoomPanCanvas takes the content size
        // and ContentCanvas returns to the origin. The uniform scale fits the ScrollViewer
        // viewport; e.g. 1600 x 900 content in 800 x 600 gives min(0.5, 0.667) = 0.5.
        var transformGroup = this.NaturalSizeTransform.Children;
        transformGroup.Clear();

        var size = this.RectangeSize;

        this.ZoomPanCanvas.Width = size.Width;
        this.ZoomPanCanvas.Height = size.Height;

        Canvas.SetLeft(this.ContentCanvas, 0);
        Canvas.SetTop(this.ContentCanvas, 0);

        var scaleX = Math.Min(this.ScrollViewer.ActualWidth / size.Width, this.ScrollViewer.ActualHeight / size.Height);
        this.NaturalSizeTransform.Children.Add(new ScaleTransform
        {
            ScaleX = scaleX,
            ScaleY = scaleX,
        });

        this.Scale = scaleX;

        this.mouseCenter = null;
    }

    private Size RectangeSize
    {
        get
        {
            // Computes the largest width and largest height over all ContentCanvas children, which
            // may come from different children. Explicit sizes are used where set, and actual
            // sizes where they are NaN. Starting at 1.0 makes an empty canvas 1 x 1, so fit
            // divisions never divide by zero; e.g. a 200 x 100 child plus an auto child laid out
            // at 150 x 300 gives 200 x 300.
            double maxWidth = 1.0;
            double maxHeight = 1.0;

            foreach (FrameworkElement item in this.ContentCanvas.Children)
            {
                if (double.IsNaN(item.Width))
                {
                    if (maxWidth < item.ActualWidth)
                    {
                        maxWidth = item.ActualWidth;
                    }
                }
                else
                {
                    if (maxWidth < item.Width)
                    {
                        maxWidth = item.Width;
                    }
                }

                if (double.IsNaN(item.Height))
                {
                    if (maxHeight < item.ActualHeight)
                    {
                        maxHeight = item.ActualHeight;
                    }
                }
                else
                {
                    if (maxHeight < item.Height)
                    {
                        maxHeight = item.Height;
                    }
                }
            }

            return new Size(maxWidth, maxHeight);
        }
    }
}
