/*
 * Hosts a custom ink canvas where the user paints a binary mask over an image, and keeps that
 * canvas's pen attributes, cursor and painting mode in step with this control's properties. Plain
 * Paint and Erase strokes are handled inside InkCanvas. In FillAuto, EraserBlob and SuperPixel
 * modes, InkCanvas raises StrokeApplyRequest; this control turns the stroke into a new binary
 * image using TargetImage or SuperPixel and writes it back with SetBinaryPaintedImage. That raises
 * PaintedImageChanged, and the handler recolours the mask with PenColor into PaintedImageCanvas.
 * _historyPaintingMode holds the last real mode so it can be restored after hiding, the Ctrl key
 * or editing changes. ImageSize must be set before any painted image can be read.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Ink;

using Belsarel.VI.Core;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using ResizeMode = Belsarel.VI.Core.Data.ResizeMode;

namespace Belsarel.VI.App.Common.Components
{
    public partial class PaintingCanvas : UserControl
    {
        /// <summary>
        /// Backing field for IsInkCanvasDisplayed. SetIsDisplayInkCanvas writes it, and OnKeyUp
        /// reads it to decide whether to restore the remembered mode.
        /// </summary>
        private bool _isInternallyModeChange = false;
        /// <summary>
        /// Defaults to true. Only OnKeyUp reads it: while false, releasing a key never restores the
        /// painting mode.
        /// </summary>
        public static readonly DependencyProperty IsPaintableProperty = DependencyProperty.Register(nameof(IsPaintable), typeof(bool), typeof(PaintingCanvas), new PropertyMetadata(true));


        /// <summary>
        /// Raised after ImageSize or Shift+wheel changes PenSize. The sender is PenSize boxed as an
        /// int, not this control.
        /// </summary>
        public event EventHandler InternallyPenSizeChanged;
        public event EventHandler PaintedImageChanged;
        public event EventHandler PaintedModeChanged;

        /// <summary>
        /// True after SetIsDisplayInkCanvas(true) and false after SetIsDisplayInkCanvas(false).
        /// </summary>
        private bool IsInkCanvasDisplayed
        {
            get => _isInternallyModeChange;
            set => _isInternallyModeChange = value;
        }

        public bool IsPaintable
        {
            get => (bool)GetValue(IsPaintableProperty);
            set => SetValue(IsPaintableProperty, value);
        }
        /// <summary>
        /// Reads and writes InkCanvas.PaintingMode directly, so InkCanvas and this control always
        /// agree on the mode.
        /// </summary>
        public PaintingModes PaintingMode
        {
            get => InkCanvas.PaintingMode;
            set
            {
                var prevPaintingMode = InkCanvas.PaintingMode;

                // Assigning the current mode again does nothing: no attribute rebuild and no
                // PaintedModeChanged event.
                if (prevPaintingMode != value)
                {
                    InkCanvas.PaintingMode = value;
                    // None is never stored as the history, so SetIsDisplayInkCanvas and OnKeyUp
                    // can return to the last real mode after a temporary None.
                    if (value != PaintingModes.None)
                    {
                        _historyPaintingMode = value;
                    }
                    
                    // false rebuilds both the stroke attributes and the default attributes for the
                    // new mode.
                    UpdateInkingAttribute(false);

                    PaintedModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// The metadata default is 0. WPF does not run OnPenSizeChanged for a default value, so
        /// PenSize stays 0 until it is assigned, for example by the first ImageSize.
        /// </summary>
        public static readonly DependencyProperty PenSizeProperty = DependencyProperty.Register(nameof(PenSize), typeof(int), typeof(PaintingCanvas), new PropertyMetadata(0, new PropertyChangedCallback(OnPenSizeChanged)));
        public int PenSize
        {
            get => (int)GetValue(PenSizeProperty);
            set => SetValue(PenSizeProperty, value);
        }
        /// <summary>
        /// Pen size in on-screen units. For example, PenSize 20 at CanvasScale 0.5 gives 10.
        /// UpdateInkingAttribute compares this value with 200 to choose between the ink cursor and
        /// CursorImage.
        /// </summary>
        private double InternallyPenSize
        {
            get
            {
                return NonZeroCanvasScale * PenSize;
            }
        }

        /// <summary>
        /// CanvasScale, with a zero scale replaced by 0.0001.
        /// </summary>
        private double NonZeroCanvasScale => CanvasScale == 0 ? 0.0001 : CanvasScale;

        /// <summary>
        /// Starts at 1, so InternallyPenSize equals PenSize until a scale is assigned.
        /// </summary>
        private double _canvasScale = 1;
        public double CanvasScale
        {
            get { return _canvasScale; }
            set
            {
                _canvasScale = value;
                // true rebuilds only the default attributes and the cursor, because only
                // InternallyPenSize depends on the scale. The stroke attributes are sized by
                // PenSize.
                UpdateInkingAttribute(true);
            }
        }
        /// <summary>
        /// Starts at 0×0. The ImageSize setter acts only while the width is still 0.
        /// </summary>
        private System.Drawing.Size _imageSize = new System.Drawing.Size(0, 0);

        public System.Windows.Media.Color PenColor
        {
            get => (System.Windows.Media.Color)GetValue(PenColorProperty);
            set => SetValue(PenColorProperty, value);
        }
        public static readonly DependencyProperty PenColorProperty = DependencyProperty.Register(nameof(PenColor), typeof(System.Windows.Media.Color), typeof(PaintingCanvas), new PropertyMetadata(System.Windows.Media.Colors.Red, new PropertyChangedCallback(OnColorChanged)));
        public System.Windows.Media.Color ErasePenColor
        {
            get => (System.Windows.Media.Color)GetValue(ErasePenColorProperty);
            set => SetValue(ErasePenColorProperty, value);
        }
        /// <summary>
        /// Changing ErasePenColor runs the PenSize callback, which clamps PenSize to at least 1 and
        /// then refreshes the inking attributes.
        /// </summary>
        public static readonly DependencyProperty ErasePenColorProperty = DependencyProperty.Register(nameof(ErasePenColor), typeof(System.Windows.Media.Color), typeof(PaintingCanvas), new PropertyMetadata(System.Windows.Media.Colors.GhostWhite, new PropertyChangedCallback(OnPenSizeChanged)));

        /// <summary>
        /// The caller owns the returned image. Every read creates a new image, and callers in this
        /// file dispose it.
        /// </summary>
        public IImage BinaryPaintedImage
        {
            get
            {
                var currentImageSize = ImageSize;
                // Before ImageSize has a height of at least 1 there is nothing to size an image
                // by, so null is returned.
                if (currentImageSize.Height < 1)
                {
                    return null;
                }
                // With no painting yet, an all-zero mask of ImageSize is returned, so callers can
                // OR or AND into it without a null check.
                if (InkCanvas.BinaryPaintedImage == null)
                {
                    return OpenCvImage.CreateZeroedImage(ImageSize);
                }

                // Returns a Clone(), so later InkCanvas updates do not reach an image the caller
                // is still working on.
                return InkCanvas.BinaryPaintedImage.Clone();
            }
        }
        /// <summary>
        /// If BinaryPaintedImage is null, `null &gt; 0` evaluates to false, so an unsized canvas
        /// reports no region. Otherwise the property is true when any mask pixel is nonzero.
        /// </summary>
        public bool HasAnnotationRegion
        {
            get
            {
                return BinaryPaintedImage?.Max() > 0;
            }
        }
        /// <summary>
        /// Only the first non-zero width is applied. After that, assignments are ignored, including
        /// ones with a different size.
        /// </summary>
        public System.Drawing.Size ImageSize
        {
            get => _imageSize;
            set
            {
                //When the first image is set, we will auto adjust PenSize
                if (_imageSize.Width == 0 && value.Width != 0)
                {
                    // old is always 0×0 here, because the branch is taken only while
                    // _imageSize.Width is 0.
                    var old = _imageSize;
                    var newScale = 0.5;
                    _imageSize = value;
                    Width = ImageSize.Width;
                    Height = ImageSize.Height;

                    InkCanvas.Width = Width;
                    InkCanvas.Height = Height;

                    // With old at 0×0 and a positive width, this test passes. For example, with
                    // 1400×700, 1400 > 700, so PenSize becomes min(1400,700)/70 = 10 and listeners
                    // are told.
                    if (Math.Abs((value.Width - old.Width)) > value.Width * newScale || Math.Abs(value.Height - old.Height) > value.Height * newScale)
                    {
                        PenSize = (int)GetOptimalPenSize();
                        InternallyPenSizeChanged?.Invoke(PenSize, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The source image that FillAuto segments. While it is null, StrokeApplyRequest changes
        /// nothing but the temporary Processing mode.
        /// </summary>
        private IImage _targetImage;
        public IImage TargetImage
        {
            get
            {
                return _targetImage;
            }
            set
            {
                _targetImage = null;
                _targetImage = value;
            }
        }

        /// <summary>
        /// The control owns the assigned SuperPixel. Assigning a new one disposes the instance held
        /// before, so callers must not keep using a replaced instance.
        /// </summary>
        private ISuperPixel _superPixel;
        public ISuperPixel SuperPixel
        {
            get
            {
                return _superPixel;
            }
            set
            {
                _superPixel?.Dispose();
                _superPixel = value;
            }
        }

        private bool _isEditable = true;
        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                // Disabling clears both the remembered mode and the current mode. A later
                // SetIsDisplayInkCanvas(true) or OnKeyUp restores None instead of a paint mode.
                if (!_isEditable)
                {
                    _historyPaintingMode = PaintingModes.None;
                    PaintingMode = PaintingModes.None;
                    return;
                }
                // Re-enabling switches back to Paint only when nothing else is remembered or
                // active. A mode already in place is kept.
                if (_historyPaintingMode == PaintingModes.None && PaintingMode == PaintingModes.None)
                {
                    _historyPaintingMode = PaintingModes.Paint;
                    PaintingMode = PaintingModes.Paint;
                }
            }
        }
        /// <summary>
        /// The last mode other than None. It is restored when the canvas is shown again, after Ctrl
        /// is released, or when editing is re-enabled.
        /// </summary>
        private PaintingModes _historyPaintingMode = PaintingModes.Paint;


        public PaintingCanvas()
        {
            InitializeComponent();

            // Set on InkCanvas directly rather than through PaintingMode, so no PaintedModeChanged
            // fires and no attributes are built during construction.
            InkCanvas.PaintingMode = PaintingModes.Paint;
            InkCanvas.PaintedImageChanged += PaintedImageCanvas_ImageChanged;
            InkCanvas.StrokeApplyRequest += InkCanvas_StrokeApplyRequest;

            // Records Paint as the mode to restore later.
            _historyPaintingMode = PaintingMode;
        }
        /// <summary>
        /// Handles the stroke modes that need image processing. e.StrokeRectImage pairs the
        /// stroke's own image (Key) with the rectangle where it sits in the full image (Value).
        /// </summary>
        private void InkCanvas_StrokeApplyRequest(object sender, ApplyStrokeEventArgs e)
        {
            // Dispatcher.Invoke runs the assignment on the control's dispatcher thread and waits
            // for it. The Processing mode collapses the custom cursor through the default branch
            // of UpdateInkingAttribute.
            Dispatcher.Invoke(()=> PaintingMode = PaintingModes.Processing);

            try
            {
                // Returning here still runs the finally block, so the mode always goes back to the
                // stroke's mode.
                if (TargetImage == null)
                {
                    return;
                }

                // Modes other than FillAuto, EraserBlob and SuperPixel fall through untouched and
                // only toggle through Processing.
                if (e.PaintingMode == PaintingModes.FillAuto)
                {
                    ApplyAddingPainting(e.StrokeRectImage.Key, e.StrokeRectImage.Value);

                    return;
                }

                if (e.PaintingMode == PaintingModes.EraserBlob)
                {
                    ApplyRemovingPainting(e.StrokeRectImage.Key, e.StrokeRectImage.Value);
                    return;
                }

                if (e.PaintingMode == PaintingModes.SuperPixel)
                {
                    ApplySuperPixelPainting(e.StrokeRectImage.Key, e.StrokeRectImage.Value);
                    return;
                }
            }
            finally
            {
                // Restores the mode the stroke was drawn in, which raises PaintedModeChanged a
                // second time and rebuilds the attributes.
                Dispatcher.Invoke(() => PaintingMode = e.PaintingMode);
            }
        }
        /// <summary>
        /// Grows the mask into the foreground that CreateForegroundImage finds around the stroke.
        /// The full image is processed when it is smaller than 600×600. Strokes narrower than 600
        /// work on a window of up to 600×600 around the stroke. Larger strokes work on a copy
        /// downscaled by 2, 4 or 8.
        /// </summary>
        private void ApplyAddingPainting(IImage strokeImage, Rect strokeRect)
        {
            int limit_size = 600;
            using IImage fillImage = OpenCvImage.CreateZeroedImage(ImageSize);
            // fillImage is a full-size, otherwise empty mask that holds only the new stroke at its
            // place in the image.
            fillImage.PasteImage(strokeImage, (int)strokeRect.X, (int)strokeRect.Y);

            using IImage paintedImage = BinaryPaintedImage;
            // foregroundImage combines the existing painting with the new stroke. Later steps pass
            // it as the known foreground.
            using var foregroundImage = paintedImage.CreateBitwiseORImage(fillImage);

            limit_size = 600;
            // 600×600 = 360000 pixels. A 500×500 target (250000) is processed whole; a 1000×800
            // target (800000) takes the windowed or downscaled path.
            if (limit_size * limit_size > TargetImage.Width * TargetImage.Height)
            {
                // The result is ORed with the old painting, so FillAuto can only add pixels and
                // never clears existing ones.
                using var intersection = TargetImage.CreateForegroundImage(foregroundImage, fillImage);
                //前景取得　作画領域
                var foregroundOrImage = paintedImage.CreateBitwiseORImage(intersection);
                Dispatcher.Invoke(()=> InkCanvas.SetBinaryPaintedImage(foregroundOrImage));
                return;
            }

            // The longer side of the stroke's bounding box chooses between the window and the
            // downscale path.
            var strokeSize = (int)Math.Max(strokeRect.Width, strokeRect.Height);

            // 脱出画像処理
            var center = new Point(strokeRect.X + strokeRect.Width / 2, strokeRect.Y + strokeRect.Height / 2);

            // For example, a stroke 200×120 wide gives strokeSize 200 < 600, so a 600×600 window
            // centred on the stroke is used.
            if (limit_size > strokeSize)
            {
                var rectHalf = limit_size / 2;
                // Centred on the stroke. With center (100,1000) the window starts at (-200,700)
                // before clamping.
                var rect = new System.Drawing.Rectangle((int)(center.X - rectHalf), (int)(center.Y - rectHalf), limit_size, limit_size);

                // A negative start is moved to 0 without shrinking the window, so (-200,700)
                // becomes (0,700). Only the right and bottom overruns reduce the width or height.
                if (rect.X < 0) rect.X = 0;
                if (rect.Y < 0) rect.Y = 0;
                if (rect.X + rect.Width > TargetImage.Width) rect.Width = TargetImage.Width - rect.X;
                if (rect.Y + rect.Height > TargetImage.Height) rect.Height = TargetImage.Height - rect.Y;

                // The target, stroke and combined mask are cropped to the same rectangle, so their
                // pixels line up for CreateForegroundImage.
                using var croppedTargetImage = TargetImage.Crop(rect.X, rect.Y, rect.Width, rect.Height);
                using var croppedStrokeImage = fillImage.Crop(rect.X, rect.Y, rect.Width, rect.Height);
                using var croppedPaintedImage = foregroundImage.Crop(rect.X, rect.Y, rect.Width, rect.Height);
                using var r = croppedTargetImage.CreateForegroundImage(croppedPaintedImage, croppedStrokeImage);
                // The window result is pasted into an empty full-size mask at the window's origin,
                // which maps it back to full-image coordinates.
                using var tempFillImage = paintedImage.CreateZeroedImage();
                tempFillImage.PasteImage(r, rect.X, rect.Y);
                var foregroundOrImageSmall = paintedImage.CreateBitwiseORImage(tempFillImage);

                //小さい画像を分離してみて画像の端にぶつかっている場合、前景画像の一部を紛れ込んでいる可能性がある。
                //絞った時の最終のLabelをFloodFillする必要もない。
                var limitsBlob = r.GetConnectedComponetBlobs().FirstOrDefault(q => q.Left == 0 || q.Right == limit_size || q.Top == 0 || q.Bottom == limit_size);
                // A component touching the window's left or top edge, or reaching 600 on the right
                // or bottom, may go on past the window. When none does, the window result is
                // final.
                if (limitsBlob == null)
                {
                    Dispatcher.Invoke(() => InkCanvas.SetBinaryPaintedImage(foregroundOrImageSmall));
                    return;
                }

                var innerRectSize = 1500;
                // 1500×1500 = 2250000 pixels. Below that, the whole target is processed again with
                // the window result as foreground and tempFillImage as the stroke.
                if (innerRectSize * innerRectSize > TargetImage.Width * TargetImage.Height)
                {
                    using var newForegroundImage = TargetImage.CreateForegroundImage(foregroundOrImageSmall, tempFillImage);
                    Dispatcher.Invoke(() => InkCanvas.SetBinaryPaintedImage(newForegroundImage.CreateBitwiseORImage(foregroundOrImageSmall)));
                    return;
                }

                // Blob coordinates are relative to the window, so rect.X and rect.Y are added back
                // to centre a 1500×1500 window on the touching blob in full-image coordinates.
                rect = new System.Drawing.Rectangle((int)(rect.X + limitsBlob.Center.X - innerRectSize * 0.5), (int)(rect.Y + limitsBlob.Center.Y - innerRectSize * 0.5),
                                                            innerRectSize, innerRectSize);

                // Same clamping as for the first window. A negative start moves to 0 and overruns
                // shrink the width and height.
                if (rect.X < 0) rect.X = 0;
                if (rect.Y < 0) rect.Y = 0;
                if (rect.X + rect.Width > TargetImage.Width) rect.Width = TargetImage.Width - rect.X;
                if (rect.Y + rect.Height > TargetImage.Height) rect.Height = TargetImage.Height - rect.Y;

                using var _targetImage = TargetImage.Crop(rect);
                using var _paintedImage = foregroundOrImageSmall.Crop(rect);
                // The cropped mask serves as both foreground and stroke input in this second pass.
                using var reprocessingImage = _targetImage.CreateForegroundImage(_paintedImage, _paintedImage);
                // The second-pass result overwrites that region of foregroundOrImageSmall in
                // place, replacing rather than ORing those pixels.
                foregroundOrImageSmall.PasteImage(reprocessingImage, rect.X, rect.Y);
                Dispatcher.Invoke(() => InkCanvas.SetBinaryPaintedImage(foregroundOrImageSmall));
                return;
            }
            else
            {
                // The downscale factor uses strict comparisons. A strokeSize of 1000 or 2400 gives
                // 2, 2401 to 4800 gives 4, and anything above 4800 gives 8.
                var mag = 2;
                if (strokeSize > limit_size * 8)
                {
                    mag = 8;
                }
                else if (strokeSize > limit_size * 4)
                {
                    mag = 4;
                }

                // The window side is 1.2 times the stroke. For strokeSize 1000 that is 1200, and
                // it is used as a length in the downscaled image.
                var mouse_radius = (int)(strokeSize * 1.2);

                // The centre is moved into downscaled coordinates. With mag 2, a centre of
                // (3000,2000) becomes (1500,1000).
                center.X = center.X / mag;
                center.Y = center.Y / mag;

                // mouse_radius / 2 / mag is integer division. With 1200 and mag 2 the offset is
                // 300, so the window starts at (1200,700) and is 1200×1200.
                var rect = new System.Drawing.Rectangle((int)(center.X - mouse_radius / 2 / mag), (int)(center.Y - mouse_radius / 2 / mag), mouse_radius, mouse_radius);


                // All three inputs are resized to the same downscaled size, so the crops below
                // line up pixel for pixel.
                using var _targetImage = TargetImage.CreateResizedImage(TargetImage.Width / mag, TargetImage.Height / mag, ResizeMode.FixedPixelSize);
                using var _fillImage = fillImage.CreateResizedImage(_targetImage.Width, _targetImage.Height, ResizeMode.FixedPixelSize);
                using var _paintedImage = foregroundImage.CreateResizedImage(_targetImage.Width, _targetImage.Height, ResizeMode.FixedPixelSize);

                // Clamped against the downscaled size, because the rectangle is in downscaled
                // coordinates.
                if (rect.X < 0) rect.X = 0;
                if (rect.Y < 0) rect.Y = 0;
                if (rect.X + rect.Width > _targetImage.Width) rect.Width = _targetImage.Width - rect.X;
                if (rect.Y + rect.Height > _targetImage.Height) rect.Height = _targetImage.Height - rect.Y;

                using var croppedTargetImage = _targetImage.Crop(rect.X, rect.Y, rect.Width, rect.Height);
                using var croppedStrokeImage = _fillImage.Crop(rect.X, rect.Y, rect.Width, rect.Height);
                using var croppedPaintedImage = _paintedImage.Crop(rect.X, rect.Y, rect.Width, rect.Height);
                // Segmentation runs at low resolution, which keeps the cost bounded for large
                // strokes.
                using var reProcessingImage = croppedTargetImage.CreateForegroundImage(croppedPaintedImage, croppedStrokeImage);

                // The low-resolution result is placed on an empty mask of the downscaled size
                // before being scaled back up.
                using var zoomedImage = OpenCvImage.CreateZeroedImage(new System.Drawing.Size(_targetImage.Width, _targetImage.Height));

                zoomedImage.PasteImage(reProcessingImage, rect.X, rect.Y);
                // Scaling back to the painted image's size lets it be ORed pixel for pixel with
                // the full-resolution mask.
                zoomedImage.Resize(paintedImage.Width, paintedImage.Height);

                // As in the other branches, the old painting is ORed in, so nothing already
                // painted is removed.
                var returnImage = paintedImage.CreateBitwiseORImage(zoomedImage);
                Dispatcher.Invoke(()=> InkCanvas.SetBinaryPaintedImage(returnImage));

            }
        }


        /// <summary>
        /// Removes every whole connected blob of the mask that the eraser stroke touches, rather
        /// than only the pixels under the stroke.
        /// </summary>
        private void ApplyRemovingPainting(IImage removeImage, Rect removeRect)
        {
            // Quick test first: if the stroke does not overlap the mask inside its own rectangle,
            // nothing is changed and no blobs are computed.
            using (var currentImage = BinaryPaintedImage)
            using (var removeSubImage = currentImage.Crop((int)removeRect.X, (int)removeRect.Y, (int)removeRect.Width, (int)removeRect.Height))
            {
                if (!FindIntersection(removeImage, removeSubImage))
                {
                    return;
                }
            }

            // The full-size stroke mask is disposed in the finally block on every path, including
            // the early return below.
            var fillImage = OpenCvImage.CreateZeroedImage(ImageSize);
            try
            {
                fillImage.PasteImage(removeImage, (int)removeRect.X, (int)removeRect.Y);
                // A stroke image with no connected component cannot touch any blob, so the method
                // stops.
                if (fillImage.GetConnectedComponetBlobs().FirstOrDefault() == null)
                    return;

                // paintedImage is edited and then handed to InkCanvas, so it is not disposed here.
                // Blob images are taken from sourceImage, a second read of the mask that this loop
                // never writes to.
                var paintedImage = BinaryPaintedImage;
                using var sourceImage = BinaryPaintedImage;
                foreach (var blob in paintedImage.GetConnectedComponetBlobs())
                {
                    // Each blob image is compared with the full-size stroke mask, so only blobs
                    // sharing at least one pixel with the stroke are removed.
                    using var blobImage = blob.GetBlobImage(sourceImage);
                    if (!FindIntersection(blobImage, fillImage))
                        continue;

                    // Inverting the blob and ANDing it clears exactly that blob's pixels from the
                    // mask and keeps all the rest.
                    blobImage.BitwiseNot();
                    paintedImage.BitwiseAnd(blobImage);
                }

                Dispatcher.Invoke(()=> InkCanvas.SetBinaryPaintedImage(paintedImage));
            }
            finally
            {
                fillImage?.Dispose();
            }
        }
        /// <summary>
        /// Adds whole superpixel regions hit by the stroke. Without a SuperPixel set, the stroke
        /// has no effect.
        /// </summary>
        private void ApplySuperPixelPainting(IImage strokeImage, Rect strokeRect)
        {
            if (SuperPixel == null)
            {
                return;
            }
            // The labels image is cropped to the stroke rectangle, so it lines up with
            // strokeImage, which has the stroke's own size.
            using var _labelsImage = SuperPixel.LabelsImage.Crop((int)strokeRect.X, (int)strokeRect.Y, (int)strokeRect.Width, (int)strokeRect.Height);
            // Collects the labels that strokeImage selects within that crop.
            var labels = _labelsImage.GetLabels(strokeImage);

            // The label mask is ORed into the painting, so SuperPixel mode only adds.
            using var masked = SuperPixel.CreateLabelMaskImage(labels);
            var paintedImage = BinaryPaintedImage;
            paintedImage.BitwiseOR(masked);
            Dispatcher.Invoke(()=>InkCanvas.SetBinaryPaintedImage(paintedImage));
        }
        /// <summary>
        /// True when at least one pixel is nonzero in both images. The images must match in size,
        /// as they do at each call site here.
        /// </summary>
        private static bool FindIntersection(IImage updateImage, IImage targetImage)
        {
            using var test = updateImage.Clone();
            test.BitwiseAnd(targetImage);

            return test.Max() != 0;
        }

        /// <summary>
        /// Hiding also stops painting. It records the active mode first, so showing the canvas
        /// again restores that mode.
        /// </summary>
        public void SetIsDisplayInkCanvas(bool isDisplay)
        {
            IsInkCanvasDisplayed = isDisplay;
            if (isDisplay)
            {
                // While shown, the segmentation overlay stays half transparent so the ink and
                // painted layers remain readable above it.
                InkCanvas.Opacity = 1;
                PaintedImageCanvas.Opacity = 1;
                MultiSegmentationCanvas.Opacity = 0.5;
                PaintingMode = _historyPaintingMode;
            }
            else
            {
                InkCanvas.Opacity = 0;
                PaintedImageCanvas.Opacity = 0;
                MultiSegmentationCanvas.Opacity = 0;
                // Saving only a non-None mode keeps an earlier real mode if the canvas is hidden
                // twice in a row.
                if(PaintingMode != PaintingModes.None)
                {
                    _historyPaintingMode = PaintingMode;
                }
                PaintingMode = PaintingModes.None;
            }
        }

        public void UndoPainting()
        {
            InkCanvas.Undo();
        }
        public void RedoPainting()
        {
            InkCanvas.Redo();
        }
        /// <summary>
        /// Clears the painting and, by default, the undo history too.
        /// </summary>
        public void ClearPainting(bool clearHistory = true)
        {
            InkCanvas.ClearPainting(clearHistory, true);
        }

        public void InversePainting()
        {
            InkCanvas.InversePainting();
        }

        public void AddPainting(IImage image)
        {
            InkCanvas.AddPainting(image);
        }
        public void AddPainting(string filePath)
        {
            // A missing file is ignored without an error. The loaded image is disposed once
            // AddPainting returns.
            if (File.Exists(filePath))
            {
                using var paintedImage = new OpenCvImage(filePath);
                AddPainting(paintedImage);
            }
        }
        /// <summary>
        /// A null image clears the painting and history. Otherwise the canvas is cleared and the
        /// new mask replaces it.
        /// </summary>
        public void SetBinaryPaintedImage(IImage binaryImage)
        {
            InkCanvas.ClearPainting(true, binaryImage == null);
            if (binaryImage == null)
            {
                return;
            }
            InkCanvas.SetBinaryPaintedImage(binaryImage);
        }

        /// <summary>
        /// Raises the public event first, then recolours the displayed image.
        /// </summary>
        private void PaintedImageCanvas_ImageChanged(object sender, EventArgs e)
        {
            PaintedImageChanged?.Invoke(this, EventArgs.Empty);
            OverwriteColorImage();
        }
        /// <summary>
        /// Shows the current mask, coloured with PenColor, in PaintedImageCanvas. Without a mask,
        /// null is passed so the displayed image is cleared.
        /// </summary>
        private void OverwriteColorImage()
        {
            var color = PenColor;
            var r = color.R;
            var g = PenColor.G;
            var b = PenColor.B;
            var inkedImage = InkCanvas.BinaryPaintedImage;
            // InkCanvas.BinaryPaintedImage is read directly, not through the cloning property, and
            // only the coloured copy is disposed.
            using var paintedImage = inkedImage == null ? null : inkedImage.CreateColorImage(r, g, b);
            PaintedImageCanvas.SetImage(paintedImage);
            // The ink strokes are cleared once their result is shown as an image, so the same
            // pixels are not drawn twice.
            InkCanvas.ClearStrokes();
        }

        public void SetMultiSegmentationImage(IImage image)
        {
            MultiSegmentationCanvas.SetImage(image);
        }

        /// <summary>
        /// Builds two attribute sets. StrokeDrawingAttributes are sized by PenSize and
        /// DefaultDrawingAttributes by the scaled InternallyPenSize. When onlyUpdateDefault is
        /// true, the Paint, Erase and FillAuto cases skip the stroke set; EraseFill, EraserBlob and
        /// SuperPixel always rebuild both.
        /// </summary>
        private void UpdateInkingAttribute(bool onlyUpdateDefault = false)
        {
            switch (PaintingMode)
            {
                // None, Processing and any other mode hide the custom cursor image but leave the
                // UseCustomCursor flag unchanged.
                default:
                    CursorImage.Visibility = Visibility.Collapsed;
                    return;

                // Erase uses ErasePenColor and Paint uses PenColor. Everything else is shared.
                case PaintingModes.Erase:
                case PaintingModes.Paint:
                    var color = PaintingMode == PaintingModes.Erase ? ErasePenColor : PenColor;

                    if (!onlyUpdateDefault)
                    {
                        var attributes = new DrawingAttributes
                        {
                            Width = PenSize,
                            Height = PenSize,
                            StylusTip = StylusTip.Ellipse,
                            Color = color,
                            FitToCurve = false,
                            IsHighlighter = true
                        };
                        InkCanvas.StrokeDrawingAttributes = attributes;
                    }

                    // Below 200 on-screen units the ink canvas's own cursor is used. For example,
                    // PenSize 300 at scale 0.5 gives 150 and the native cursor; at scale 1 it
                    // gives 300 and CursorImage is used instead.
                    if (InternallyPenSize < 200)
                    {
                        UseCustomCursor = false;
                        DrawingAttributes newAttributes = new DrawingAttributes
                        {
                            Width = InternallyPenSize,
                            Height = InternallyPenSize,
                            StylusTip = StylusTip.Ellipse,
                            Color = color,
                            FitToCurve = false,
                            IsHighlighter = true
                        };
                        InkCanvas.DefaultDrawingAttributes = newAttributes;
                    }
                    else
                    {
                        // The cursor ellipse is sized by PenSize, not InternallyPenSize. Only the
                        // colour of the existing default attributes is changed.
                        UseCustomCursor = true;
                        CursorImageEllipse.Width = PenSize;
                        CursorImageEllipse.Height = PenSize;
                        CursorImageEllipse.Fill = new SolidColorBrush(color);

                        // The existing DefaultDrawingAttributes instance is recoloured in place,
                        // keeping its previous size.
                        InkCanvas.DefaultDrawingAttributes.Color = color;
                    }

                    return;

                // EraseFill ignores PenSize and uses a gray square pen sized from the image.
                case PaintingModes.EraseFill:

                    UseCustomCursor = false;
                    var newPenSize = GetOptimalPenSize();
                    // For a 1400×700 image at scale 0.5, the stroke pen is 10 and the on-screen
                    // pen is 5.
                    var newDefaultPenSize = newPenSize * NonZeroCanvasScale;

                    var strokeDrawingAttributes = new DrawingAttributes
                    {
                        Width = newPenSize,
                        Height = newPenSize,
                        StylusTip = StylusTip.Rectangle,
                        Color = Colors.Gray,
                        FitToCurve = false,
                        IsHighlighter = true
                    };

                    InkCanvas.StrokeDrawingAttributes = strokeDrawingAttributes;

                    var defaultDrawingAttributes = new DrawingAttributes
                    {
                        Width = newDefaultPenSize,
                        Height = newDefaultPenSize,
                        StylusTip = StylusTip.Rectangle,
                        Color = Colors.Gray,
                        FitToCurve = false,
                        IsHighlighter = true
                    };
                    InkCanvas.DefaultDrawingAttributes = defaultDrawingAttributes;
                    return;

                // FillAuto draws in a fixed purple so the stroke stands apart from the painted
                // colour. Unlike Paint, the custom-cursor branch leaves the default attributes
                // unchanged.
                case PaintingModes.FillAuto:
                    var fillModeColor = Colors.Purple;
                    if (!onlyUpdateDefault)
                    {
                        var attributes = new DrawingAttributes
                        {
                            Width = PenSize,
                            Height = PenSize,
                            StylusTip = StylusTip.Ellipse,
                            Color = fillModeColor,
                            FitToCurve = false,
                            IsHighlighter = true
                        };
                        InkCanvas.StrokeDrawingAttributes = attributes;
                    }

                    if (InternallyPenSize < 200)
                    {
                        UseCustomCursor = false;
                        var newAttributes = new DrawingAttributes
                        {
                            Width = InternallyPenSize,
                            Height = InternallyPenSize,
                            StylusTip = StylusTip.Ellipse,
                            Color = fillModeColor,
                            FitToCurve = false,
                            IsHighlighter = true
                        };
                        InkCanvas.DefaultDrawingAttributes = newAttributes;
                    }
                    else
                    {
                        UseCustomCursor = true;
                        CursorImageEllipse.Width = PenSize;
                        CursorImageEllipse.Height = PenSize;
                        CursorImageEllipse.Fill = new SolidColorBrush(fillModeColor);
                    }
                    return;

                case PaintingModes.EraserBlob:
                    UseCustomCursor = false;
                    // Both the stroke pen and the on-screen pen use this scaled, image-based size,
                    // unlike EraseFill, which keeps the stroke pen unscaled.
                    var blobSize = GetOptimalPenSize() * NonZeroCanvasScale;
                    var blobStrokeDrawingAttributes = new DrawingAttributes
                    {
                        Width = blobSize,
                        Height = blobSize,
                        StylusTip = StylusTip.Ellipse,
                        Color = Colors.White,
                        FitToCurve = false,
                        IsHighlighter = true
                    };
                    InkCanvas.StrokeDrawingAttributes = blobStrokeDrawingAttributes;

                    var blobDefaultDrawingAttributes = new DrawingAttributes
                    {
                        Width = blobSize,
                        Height = blobSize,
                        StylusTip = StylusTip.Ellipse,
                        Color = Colors.White,
                        FitToCurve = false,
                        IsHighlighter = true
                    };
                    InkCanvas.DefaultDrawingAttributes = blobDefaultDrawingAttributes;
                    return;
                // SuperPixel never uses the custom cursor, whatever the pen size.
                case PaintingModes.SuperPixel:
                    Color pencolor = PenColor;
                    UseCustomCursor = false;
                    var strokeAttributes = new DrawingAttributes
                    {
                        Width = PenSize,
                        Height = PenSize,
                        StylusTip = StylusTip.Ellipse,
                        Color = pencolor,
                        FitToCurve = false,
                        IsHighlighter = true
                    };
                    InkCanvas.StrokeDrawingAttributes = strokeAttributes;

                    var defaultAttributes = new DrawingAttributes
                    {
                        Width = InternallyPenSize,
                        Height = InternallyPenSize,
                        StylusTip = StylusTip.Ellipse,
                        Color = pencolor,
                        FitToCurve = false,
                        IsHighlighter = true
                    };
                    InkCanvas.DefaultDrawingAttributes = defaultAttributes;
                    return;

            }
        }

        /// <summary>
        /// Returns one seventieth of the shorter side, but never less than 1.
        /// </summary>
        public double GetOptimalPenSize()
        {
            var imageSize = ImageSize;
            // The division is on integers. A 700-pixel side gives 10, and a side under 70 gives 0,
            // which becomes 1.
            var size = imageSize.Width > imageSize.Height ? imageSize.Height / 70 : imageSize.Width / 70;

            return size < 1 ? 1 : size;
        }

        /// <summary>
        /// Switches between the system ink cursor and the CursorImage ellipse that follows the
        /// mouse.
        /// </summary>
        private bool UseCustomCursor
        {
            get => _isCustomCursor;
            set
            {
                _isCustomCursor = value;

                // Cursors.None hides the system cursor over InkCanvas, so only the ellipse shows.
                if (UseCustomCursor)
                {
                    InkCanvas.UseCustomCursor = true;
                    InkCanvas.Cursor = Cursors.None;
                    CursorImage.Visibility = Visibility.Visible;
                }
                else
                {
                    InkCanvas.UseCustomCursor = false;
                    InkCanvas.SetCursor();
                    CursorImage.Visibility = Visibility.Collapsed;
                }
            }
        }

        private bool _isCustomCursor;

        public void ForceFocus()
        {
            InkCanvas.Focus();
        }

        /// <summary>
        /// Centres the ellipse on the pointer. With PenSize 250 at (400,300), it is placed at left
        /// 275, top 175.
        /// </summary>
        private void SetCursorPosition(double pixelX, double pixelY)
        {
            if (UseCustomCursor)
            {
                Canvas.SetLeft(CursorImage, pixelX - PenSize / 2d);
            }

            if (UseCustomCursor)
            {
                Canvas.SetTop(CursorImage, pixelY - PenSize / 2d);
            }
        }

        /// <summary>
        /// Keeps the custom cursor ellipse under the pointer. The position is taken relative to
        /// InkCanvas.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            var location = e.GetPosition(InkCanvas);
            SetCursorPosition(location.X, location.Y);
        }

        /// <summary>
        /// The ellipse is hidden when the pointer leaves. OnMouseEnter shows it again through
        /// UpdateInkingAttribute when the custom cursor applies.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            CursorImage.Visibility = Visibility.Collapsed;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            ForceFocus();
            // true refreshes only the default attributes and the cursor state, which depend on the
            // current scale.
            UpdateInkingAttribute(true);
        }

        /// <summary>
        /// Shift plus the wheel resizes the pen by about 10%. Without Shift the wheel is left
        /// alone, and in both cases e.Handled is not set.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down
                || (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
            {
                var incrementPercentage = 0.1;
                var dir = 1D;
                // Wheel up (positive Delta) shrinks the pen and wheel down grows it.
                if (e.Delta > 0)
                {
                    dir = -1;
                }
                // The step is rounded up, so it is at least 1. PenSize 25 gives a step of
                // ceil(2.5) = 3, so 22 or 28; PenSize 1 gives 0 or 2.
                var newPenSize = PenSize + (Math.Ceiling(PenSize * incrementPercentage) * dir);
                // Upper bound is 1.5 times the longer image side, for example 3000 for a 2000×1000
                // image.
                var _limit = Math.Max(ImageSize.Height, ImageSize.Width) * 1.5;
                if (newPenSize < 1)
                {
                    newPenSize = 1;
                }
                else if (newPenSize > _limit)
                    newPenSize = _limit;

                // Setting PenSize runs OnPenSizeChanged, which rebuilds the attributes before the
                // cursor is moved.
                PenSize = (int)newPenSize;

                var mouseLocation = e.GetPosition(InkCanvas);
                SetCursorPosition(mouseLocation.X, mouseLocation.Y);

                // As in ImageSize, the new pen size is passed as the sender.
                InternallyPenSizeChanged?.Invoke(PenSize, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shared by PenSize and ErasePenColor changes. Values below 1 are raised to 1, which runs
        /// this callback again with the new value before the outer call rebuilds the attributes.
        /// </summary>
        private static void OnPenSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PaintingCanvas panel)
            {
                if (panel.PenSize < 1)
                {
                    panel.PenSize = 1;
                }

                panel.UpdateInkingAttribute();
            }
        }

        /// <summary>
        /// Rebuilds the pen for the new colour and recolours the mask already shown.
        /// </summary>
        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PaintingCanvas panel)
            {
                panel.UpdateInkingAttribute();
                panel.OverwriteColorImage();
            }
        }

        /// <summary>
        /// Every key press records the current real mode. Ctrl switches to None so the user can
        /// interact without painting.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if(e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            var paintingMode = PaintingMode;
            if (paintingMode != PaintingModes.None)
            {
                _historyPaintingMode = PaintingMode;
            }
            if(e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                PaintingMode = PaintingModes.None;
            }
        }
        /// <summary>
        /// Releasing any key, not only Ctrl, restores the remembered mode, but only while painting
        /// is allowed and the ink canvas is shown.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            if (IsPaintable)
            {
                if (IsInkCanvasDisplayed)
                {
                    PaintingMode = _historyPaintingMode;
                }
            }
        }
    }
}
