/*
 * Turns ink strokes drawn on a WPF InkCanvas into a single-channel binary mask, exposed as
 * BinaryPaintedImage. When a stroke is collected it is rebuilt as a CustomStroke, and ApplyPaint
 * runs RedrawBinaryImage, after a delay on very wide canvases. RedrawBinaryImage renders the
 * strokes to a bitmap with CreateStrokeImage, thresholds it, then ORs it into the mask (paint) or
 * subtracts it (erase) on a worker thread. Some modes instead raise StrokeApplyRequest for outside
 * handlers. Outside Dispose, mask updates go through the BinaryPaintedImage setter, which disposes
 * the old mask, records a clone in a 15-entry history used by Undo and Redo, and raises
 * PaintedImageChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Ink canvas whose committed strokes are folded into BinaryPaintedImage, with a PaintingMode
    /// that selects how strokes are applied.
    /// </summary>
    public class CustomInkCanvas : InkCanvas, IDisposable
    {
        /// <summary>
        /// Defaults to Paint. Each change runs OnPaintingModeChanged, which flushes pending strokes
        /// and switches the editing mode and cursor.
        /// </summary>
        public static readonly DependencyProperty PaintingModeProperty =
            DependencyProperty.Register(nameof(PaintingMode), typeof(PaintingModes), typeof(CustomInkCanvas),
                new PropertyMetadata(PaintingModes.Paint, OnPaintingModeChanged));

        /// <summary>
        /// Typed as object, but OnStrokeCollected and OnMouseMove cast it to DrawingAttributes, so
        /// a value of any other type throws there. The default DrawingAttributes instance in the
        /// metadata is shared by every canvas that does not set its own value.
        /// </summary>
        public static readonly DependencyProperty StrokeDrawingAttributesProperty = DependencyProperty.Register(
            nameof(StrokeDrawingAttributes), typeof(object), typeof(CustomInkCanvas),
            new UIPropertyMetadata(new DrawingAttributes()));

        /// <summary>
        /// Set only by Undo. While it is true, the setter stores the restored mask without adding
        /// another history entry.
        /// </summary>
        private bool fillOperating;

        /// <summary>
        /// Backing mask for BinaryPaintedImage. Images that are not single-channel are grayscaled
        /// by SetBinaryPaintedImage before they are stored here.
        /// </summary>
        private IImage m_binaryPaintedImage;

        /// <summary>
        /// Guards swapping the mask in the setter against worker tasks in RedrawBinaryImage and
        /// FillHole that read the mask at the same time.
        /// </summary>
        private readonly object m_imgLock = new();
        /// <summary>
        /// Newest entry sits at index 0 and matches the current mask. Each entry is a clone owned
        /// by this list.
        /// </summary>
        private readonly List<IImage> m_operationHistory = new();

        /// <summary>
        /// Holds the entries that Undo moves off the front of the history, so Redo can restore
        /// them.
        /// </summary>
        private readonly Stack<IImage> m_redoQueue = new();

        /// <summary>
        /// While false, every mask assignment empties the redo stack. Undo and Redo set it to true
        /// only around their own assignments, so any other edit afterwards discards what could be
        /// redone.
        /// </summary>
        private bool m_undoable = true;
        /// <summary>
        /// Kept as a typed field so OnMouseMove can change the live preview's pen thickness and
        /// line mode.
        /// </summary>
        private CustomDynamicRenderer renderer;
        /// <summary>
        /// True while Shift is held in Paint or Erase mode. Strokes collected in that state become
        /// straight lines.
        /// </summary>
        private bool requsetedModeToIdle;
        /// <summary>
        /// Last mode other than None. Strokes drawn before a switch to None or to another mode are
        /// applied with this mode.
        /// </summary>
        private PaintingModes oldPaintingMode = PaintingModes.Paint;
        /// <summary>
        /// Lets a new mouse press or an immediate ApplyPaint stop a delayed apply that is still
        /// waiting.
        /// </summary>
        private CancellationTokenSource tokenSource;
        private bool isDisposed;

        public CustomInkCanvas()
        {
            // Keeping the same instance as DynamicRenderer means the stroke preview during drawing
            // uses the settings set on renderer.
            renderer = new CustomDynamicRenderer();
            DynamicRenderer = renderer;
        }

        public PaintingModes PaintingMode
        {
            get => (PaintingModes) GetValue(PaintingModeProperty);
            set => SetValue(PaintingModeProperty, value);
        }

        public object StrokeDrawingAttributes
        {
            get => GetValue(StrokeDrawingAttributesProperty);
            set => SetValue(StrokeDrawingAttributesProperty, value);
        }

        public IImage BinaryPaintedImage
        {
            get => m_binaryPaintedImage;
            // The previous mask is disposed, so an image passed in becomes owned by the canvas.
            // Null clears the mask and records no history, but still raises the event.
            private set
            {
                lock (m_imgLock)
                {
                    m_binaryPaintedImage?.Dispose();
                    m_binaryPaintedImage = value;
                    if (m_binaryPaintedImage != null && !fillOperating)
                    {
                        // A clone is stored so history entries outlive the disposal of the live
                        // mask on the next assignment.
                        m_operationHistory.Insert(0, (IImage) m_binaryPaintedImage.Clone());
                        // The oldest entry is at the end. Example: the 16th recorded edit raises
                        // the count to 16, so the last entry is disposed and removed, leaving 15.
                        if (m_operationHistory.Count > 15)
                        {
                            m_operationHistory.Last().Dispose();
                            m_operationHistory.Remove(m_operationHistory.Last());
                        }
                    }

                    if (!m_undoable)
                    {
                        foreach (var image in m_redoQueue) image?.Dispose();
                        m_redoQueue.Clear();
                    }

                    // Raised inside the lock on the calling thread. Within this class, callers
                    // reach the setter on the UI thread, through Dispatcher.Invoke where work
                    // began on a worker.
                    PaintedImageChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler? PaintedImageChanged;
        public event EventHandler<ApplyStrokeEventArgs>? StrokeApplyRequest;

        /// <summary>
        /// Returns a default pair with a null image when the canvas has no width or no strokes.
        /// Otherwise it returns a thresholded grayscale image of the strokes on black, with the
        /// rectangle in canvas coordinates where that image belongs.
        /// </summary>
        private KeyValuePair<IImage, Rect> CreateStrokeImage()
        {
            if (Width < 1 || !Strokes.Any()) return new KeyValuePair<IImage, Rect>();

            var strokes = Strokes;
            var viewPort = new Rect(0, 0, Width, Height);
            Rect actualRect = viewPort;

            var mode = PaintingMode;

            //描画用のVisualを作成
            var drawingVisual = new DrawingVisual();
            var dc = drawingVisual.RenderOpen();

            // These modes render only the stroke bounds. The fill modes and None render the whole
            // canvas so filled shapes keep their canvas positions.
            if (mode == PaintingModes.Paint || mode == PaintingModes.Erase || mode == PaintingModes.FillAuto ||
                mode == PaintingModes.EraserBlob || mode == PaintingModes.SuperPixel)
            {
                // The bounds are padded by one pixel on each side and snapped outward. Example:
                // X=10.4 and Width=5.2 become X=9 and Width=ceil(7.2)=8. Width is capped at the
                // canvas width rather than at the space left, so the rectangle can run past the
                // right or bottom edge; that overflow is trimmed below.
                var actualStrokeRect = strokes.GetBounds();
                actualStrokeRect.X = Math.Max(Math.Floor(actualStrokeRect.X - 1), viewPort.X);
                actualStrokeRect.Y = Math.Max(Math.Floor(actualStrokeRect.Y - 1), viewPort.Y);
                actualStrokeRect.Width = Math.Min(Math.Ceiling(actualStrokeRect.Width + 2),
                    viewPort.X + viewPort.Width);
                actualStrokeRect.Height = Math.Min(Math.Ceiling(actualStrokeRect.Height + 2),
                    viewPort.Y + viewPort.Height);
                actualRect = actualStrokeRect;
                dc.DrawRectangle(new SolidColorBrush(Colors.Black), null, actualStrokeRect);

                var cloneStrokes = new StrokeCollection();
                foreach (var stroke in strokes)
                {
                    // The factor is passed as the pressure of every translated point: 0.62 for
                    // 1-pixel-high pens, 0.5 for any other height.
                    var fc = stroke.DrawingAttributes.Height == 1 ? 0.62f : 0.5f;
                    // Points are shifted so the rectangle's top-left lands at bitmap pixel (0,0).
                    // The stroke mode is copied so Fill and Line strokes render as they did on the
                    // canvas.
                    var clonestroke = new CustomStroke(
                        new StylusPointCollection(
                            stroke.StylusPoints.Select(data => new StylusPoint(data.X - actualStrokeRect.X,
                                data.Y - actualStrokeRect.Y, fc))), stroke.DrawingAttributes);
                    if (stroke is CustomStroke customStroke)
                        clonestroke.CurrentStrokeMode = customStroke.CurrentStrokeMode;

                    cloneStrokes.Add(clonestroke);
                }

                cloneStrokes.Draw(dc);
            }
            else
            {
                dc.DrawRectangle(new SolidColorBrush(Colors.Black), null, viewPort);
                strokes.Draw(dc);
            }

            dc.Close();

            // At 96 DPI one device-independent unit is one pixel. The sizes are truncated to int,
            // and the buffer assumes 4 bytes per pixel, with stride width*4.
            var rtb = new RenderTargetBitmap((int) actualRect.Width, (int) actualRect.Height, 96, 96,
                PixelFormats.Default);
            rtb.Render(drawingVisual);
            //保存したVisualのPixcelを取得する
            var bits = new byte[(int) actualRect.Width * (int) actualRect.Height * 4];
            rtb.CopyPixels(bits, (int) actualRect.Width * 4, 0);

            using var gray = new OpenCvImage((int) actualRect.Height, (int) actualRect.Width, 4, bits);

            // Trims the part that lies beyond the canvas. Example: on a 100-wide canvas, X=95 and
            // Width=8 give Right=103, so Width becomes 5 before cropping from the image's origin.
            if (actualRect.Right > Width || actualRect.Bottom > Height)
            {
                if (actualRect.Right > Width) actualRect.Width -= actualRect.Right - Width;
                if (actualRect.Bottom > Height) actualRect.Height -= actualRect.Bottom - Height;
                using var cropped = gray.Crop(0, 0, (int) actualRect.Width, (int) actualRect.Height);
                using var gray1 = cropped.CreateGrayscaledImage();
                return new KeyValuePair<IImage, Rect>(
                    gray1.CreateThresholdedImage(1.0 / 255 / 2, false),
                    actualRect);
            }

            using var gray2 = gray.CreateGrayscaledImage();
            return new KeyValuePair<IImage, Rect>(
                gray2.CreateThresholdedImage(1.0 / 255 / 2, false),
                actualRect);
        }

        /// <summary>
        ///     2値化画像を塗り絵に反映します。
        /// </summary>
        /// <param name="binaryImage"></param>
        /// <remarks>
        ///     binaryImageの型によって動作が変わります。
        ///     この関数は作成した画像が後で解放されないため、メモリリークが発生する可能性があります。
        ///     <list type="table">
        ///         <listheader>
        ///             <term>String</term><description>Description</description>
        ///         </listheader>
        ///         <item>
        ///             <term>IImage(GrayImage)</term>
        ///             <description>
        ///                 渡された画像を直接使います。
        ///                 この関数ではレンダリング後に画像が解放されません。呼び出し元で適切に解放してください。
        ///             </description>
        ///         </item>
        ///         <item>
        ///             <term>IImage(RGBAImage)</term>
        ///             <description>
        ///                 新しくこの関数で生成した2値化画像を代入したIImageインスタンスを使います。
        ///                 新しく作成したインスタンス分のメモリを解放する処理は記述されていません。
        ///             </description>
        ///         </item>
        ///     </list>
        /// </remarks>
        public void SetBinaryPaintedImage(IImage binaryImage)
        {
            // A one-channel image is stored as is. Any other non-null image is replaced by a new
            // grayscale copy, and the original is left to the caller. Null clears the mask.
            switch (binaryImage)
            {
                case { ChannelNum: 1 }:
                    BinaryPaintedImage = binaryImage;
                    break;
                case not null:
                    BinaryPaintedImage = binaryImage.CreateGrayscaledImage();
                    break;
                default:
                    BinaryPaintedImage = null;
                    break;
            }
        }

        /// <summary>
        /// Builds the stroke image synchronously on the UI thread, then merges it into the mask on
        /// a worker. As async void, it returns to callers at the first await.
        /// </summary>
        private async void RedrawBinaryImage()
        {
            var originalRect = new Rect(0, 0, Width, Height);
            var canvasRectImage = CreateStrokeImage();
            if (canvasRectImage.Key == null) return;

            // Rounds each offset to the nearest integer, with .5 rounding down. Example: 9.7
            // becomes 10, and 9.5 stays 9.
            var rectX = (int) canvasRectImage.Value.X;
            if (canvasRectImage.Value.X - rectX > 0.5) rectX++;
            var rectY = (int) canvasRectImage.Value.Y;
            if (canvasRectImage.Value.Y - rectY > 0.5) rectY++;

            // PaintingMode is a dependency property and must be read on the UI thread, so it is
            // captured before Task.Run. During a mode change the kept strokes belong to the
            // previous mode, so oldPaintingMode is used for them.
            var paintingMode = PaintingMode != PaintingModes.None && PaintingMode != oldPaintingMode
                ? oldPaintingMode
                : PaintingMode;

            await Task.Run(() =>
            {
                try
                {
                    // Paint crops the matching mask region, ORs the strokes into it, and pastes
                    // the result into a clone of the whole mask. The clone is made inside the lock
                    // so the setter cannot dispose the mask while it is being read.
                    if (paintingMode == PaintingModes.Paint ||
                        paintingMode == PaintingModes.None && oldPaintingMode == PaintingModes.Paint ||
                        paintingMode == PaintingModes.PaintFill ||
                        paintingMode == PaintingModes.None && oldPaintingMode == PaintingModes.PaintFill)
                    {
                        if (BinaryPaintedImage != null)
                        {
                            IImage orImage;
                            lock (m_imgLock)
                            {
                                using var cropped = BinaryPaintedImage.Crop(rectX, rectY, canvasRectImage.Key.Width,
                                    canvasRectImage.Key.Height);
                                using var orCropped = cropped.CreateBitwiseORImage(canvasRectImage.Key);
                                orImage = BinaryPaintedImage.Clone();
                                orImage.PasteImage(orCropped, rectX, rectY, null);
                            }
                            // Invoke blocks until the UI thread has stored the new mask, so
                            // history updates and the event run on the UI thread.
                            Dispatcher.Invoke(() => SetBinaryPaintedImage(orImage));
                            return;
                        }

                        // With no mask yet, starts from an all-zero canvas-sized image and pastes
                        // the strokes at the rectangle's truncated position.
                        var newImage = OpenCvImage.CreateGrayRectangle((int) originalRect.Width,
                            (int) originalRect.Height, 0);
                        newImage.PasteImage(canvasRectImage.Key, (int) canvasRectImage.Value.X,
                            (int) canvasRectImage.Value.Y, null);
                        Dispatcher.Invoke(() => SetBinaryPaintedImage(newImage));
                        return;
                    }

                    // Erase subtracts the strokes from the mask region. When there is no mask,
                    // nothing happens.
                    if (paintingMode == PaintingModes.Erase || paintingMode == PaintingModes.EraseFill ||
                        paintingMode == PaintingModes.None && (oldPaintingMode == PaintingModes.Erase ||
                                                               oldPaintingMode == PaintingModes.EraseFill))
                    {
                        if (BinaryPaintedImage != null)
                        {
                            IImage subImage;
                            lock (m_imgLock)
                            {
                                using var cropped = BinaryPaintedImage.Crop(rectX, rectY, canvasRectImage.Key.Width,
                                    canvasRectImage.Key.Height);
                                using var subCropped = cropped.CreateSubtractImage(canvasRectImage.Key);
                                subImage = BinaryPaintedImage.Clone();
                                subImage.PasteImage(subCropped, rectX, rectY, null);
                            }
                            Dispatcher.Invoke(() => SetBinaryPaintedImage(subImage));
                        }
                    }
                    else if (paintingMode == PaintingModes.FillAuto || paintingMode == PaintingModes.EraserBlob ||
                             paintingMode == PaintingModes.SuperPixel)
                    {
                        // Raised on a thread-pool thread. The image in the arguments is disposed
                        // in the finally block as soon as handlers return, so a handler must copy
                        // it if it needs it later.
                        StrokeApplyRequest?.Invoke(this, new ApplyStrokeEventArgs(canvasRectImage, paintingMode));
                    }
                }
                finally
                {
                    // Runs on every path, including the early returns, so the temporary stroke
                    // image is always released.
                    canvasRectImage.Key?.Dispose();
                }
            }).ConfigureAwait(true);
        }

        public void ClearStrokes()
        {
            Strokes.Clear();
        }

        /// <summary>
        ///     描画状態を全て削除します。
        /// </summary>
        /// <param name="clearHistory">undo/redoの情報を削除するかを示します。</param>
        /// <param name="setNewZeroImage">新しく0で塗りつぶされたBinaryPaintedImageを作成するかを示します。</param>
        public void ClearPainting(bool clearHistory, bool setNewZeroImage = true)
        {
            // Without clearHistory, the new zero mask becomes a history entry and can be undone
            // like any edit.
            if (clearHistory)
            {
                foreach (var image in m_operationHistory) image?.Dispose();
                m_operationHistory.Clear();
                foreach (var image in m_redoQueue) image?.Dispose();
                m_redoQueue.Clear();
            }

            Strokes?.Clear();
            if (setNewZeroImage)
                SetBinaryPaintedImage(
                    OpenCvImage.CreateZeroedImage(new Size((int) Width, (int) Height), 1));
        }

        /// <summary>
        ///     描画内容を表白反転させます。
        /// </summary>
        public void InversePainting()
        {
            // Threshold with the inverse flag turns foreground into background and back again.
            // With no mask, the zero image becomes entirely foreground.
            var clone = BinaryPaintedImage?.Clone();
            var resultImage = (IImage?) clone ??
                              OpenCvImage.CreateZeroedImage(new Size((int) Width, (int) Height), 1);
            resultImage.Threshold(0.5, true);

            BinaryPaintedImage = resultImage;
        }

        /// <summary>
        ///     与えられた画像を現在の描画内容に加えます。
        /// </summary>
        /// <param name="image"></param>
        public void AddPainting(IImage? image)
        {
            // Null input is ignored. The input is grayscaled, resized to the mask with
            // nearest-neighbour sampling, thresholded at 0.5, and ORed into a clone of the mask.
            if (image == null) return;
            var clone1 = BinaryPaintedImage?.Clone();
            var grayImage = (IImage?) clone1;
            var clone2 = image.Clone();


            try
            {
                grayImage ??= OpenCvImage.CreateZeroedImage(new Size((int) Width, (int) Height), 1);
                using var image2 = clone2.CreateGrayscaledImage();

                if (image2.Width != grayImage.Width || image2.Height != grayImage.Height)
                    image2.Resize(grayImage.Width, grayImage.Height, Belsarel.VI.Core.Data.ResizeMode.Nearest);

                image2.Threshold(0.5, false);
                var orImage = grayImage.CreateBitwiseORImage(image2);

                BinaryPaintedImage = orImage;
            }
            finally
            {
                // Only the working copies are disposed here. The OR result has already been handed
                // to the setter, which now owns it.
                grayImage?.Dispose();
                clone2?.Dispose();
            }
        }

        /// <summary>
        ///     与えられた座標を起点に現在の描画内容を用いて穴埋めを行います。
        /// </summary>
        /// <param name="seedPoint"></param>
        public void FillHole(Point seedPoint)
        {
            // The size is read on the UI thread before the worker starts. The flood fill runs on
            // the mask under the lock, or on an empty image when there is no mask. The task is not
            // awaited; its result reaches the mask through Dispatcher.Invoke.
            var emptySize = new Size((int) ActualWidth, (int) ActualHeight);
            Task.Run(() =>
            {
                IImage fillImage = null;
                lock (m_imgLock)
                {
                    if (BinaryPaintedImage != null)
                        fillImage = BinaryPaintedImage.CreateGrayFloodFill(seedPoint);
                }

                if (fillImage == null)
                {
                    using var empty =
                        OpenCvImage.CreateZeroedImage(emptySize, 1);
                    fillImage = empty.CreateGrayFloodFill(seedPoint);
                }

                Dispatcher.Invoke(() => SetBinaryPaintedImage(fillImage));
            });
        }

        /// <summary>
        /// The Shift check returns before the undo keys are tested. Undo and redo need Ctrl alone,
        /// so Ctrl+Shift+Z does not undo.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));

            //特定モードの場合のShiftで動けるように
            if ((PaintingMode == PaintingModes.Paint || PaintingMode == PaintingModes.Erase) &&
                (e.Key == Key.LeftShift || e.Key == Key.RightShift))
            {
                requsetedModeToIdle = true;
                return;
            }

            if (e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Undo();
                return;
            }

            if (e.Key == Key.Y && Keyboard.Modifiers == ModifierKeys.Control)
                Redo();
        }

        /// <summary>
        ///     Undoを実行します。
        /// </summary>
        public void Undo()
        {
            // At least two entries are needed, because index 0 is the current mask. Example:
            // history [C,B,A] becomes history [B,A], redo [C], and the mask becomes a clone of B.
            // The pending strokes are cleared so they are not merged again onto the restored mask.
            if (m_operationHistory.Count <= 1) return;
            fillOperating = true;
            m_undoable = true;
            var last = m_operationHistory.FirstOrDefault();
            if (last != null)
            {
                m_redoQueue.Push(last);
                m_operationHistory.Remove(last);

                var image = m_operationHistory.FirstOrDefault()?.Clone();
                if (image != null)
                    SetBinaryPaintedImage(image);
                Strokes.Clear();
            }

            fillOperating = false;
            m_undoable = false;
        }

        /// <summary>
        ///     Redoを実行します。
        /// </summary>
        public void Redo()
        {
            // The popped image itself becomes the mask, and because fillOperating is false a clone
            // is added to history. Example: after the Undo above, Redo gives history [C',B,A] and
            // an empty redo stack.
            if (!m_redoQueue.Any()) return;
            m_undoable = true;
            var image = m_redoQueue.Pop();
            if (image != null)
                SetBinaryPaintedImage(image);
            m_undoable = false;
        }

        /// <summary>
        ///     描画ストロークが確定された時に通知され、それに応じた処理を実行します。
        /// </summary>
        protected override void OnStrokeCollected(InkCanvasStrokeCollectedEventArgs e)
        {
            // Replaces the stroke that InkCanvas added with a CustomStroke that uses the current
            // StrokeDrawingAttributes rather than the stroke's own. The base call receives the
            // replacement, so StrokeCollected listeners see the new stroke.
            if (e == null) throw new ArgumentNullException(nameof(e));

            //既に追加されている Canvasのストロークを削除する
            Strokes.Remove(e.Stroke);

            var stroke = new CustomStroke(
                e.Stroke.StylusPoints, (DrawingAttributes) StrokeDrawingAttributes);

            //現在のモードがFillの場合は色塗りを行うように
            switch (PaintingMode)
            {
                // Strokes in Fill modes are drawn as filled shapes. In other modes, holding Shift
                // turns the stroke into a straight line.
                case PaintingModes.EraseFill or PaintingModes.PaintFill:
                    stroke.CurrentStrokeMode = CustomStroke.StrokeMode.Fill;
                    break;
                default:
                    if (requsetedModeToIdle)
                        stroke.CurrentStrokeMode = CustomStroke.StrokeMode.Line;
                    break;
            }

            Strokes.Add(stroke);
            base.OnStrokeCollected(new InkCanvasStrokeCollectedEventArgs(stroke));
            // Asks for the delayed apply, so on wide canvases several strokes drawn in quick
            // succession are merged together.
            ApplyPaint(cool: true);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Any key release clears the line flag, not only a Shift release.
            requsetedModeToIdle = false;
            base.OnKeyUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            var drawingAttributes = (DrawingAttributes) StrokeDrawingAttributes;
            // Keeps the live preview's thickness in step with the pen height that will be used
            // when the stroke is committed.
            renderer.PenThickness = drawingAttributes.Height;

            if (e.LeftButton == MouseButtonState.Pressed && requsetedModeToIdle)
                renderer.CurrentRendererMode = CustomDynamicRenderer.RendererMode.Line;
            else
                renderer.CurrentRendererMode = CustomDynamicRenderer.RendererMode.Normal;

            base.OnMouseMove(e);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Starting a new stroke cancels a waiting delayed apply. The earlier strokes stay on
            // the canvas and are included in the next apply.
            if (PaintingMode != PaintingModes.None) tokenSource?.Cancel();
        }

        private int delayTime
        {
            get
            {
                // Canvases narrower than 4500 apply strokes at once; wider ones wait 1000 ms.
                return Width < 4500 ? 0 : 1000;
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            //H-fillモード時に塗りつぶしを行う
            if (PaintingMode == PaintingModes.Fill)
            {
                var position = e.GetPosition(this);
                FillHole(new Point((int) position.X, (int) position.Y));
            }
        }

        /// <summary>
        /// Cancels any waiting delayed apply and merges the current strokes at once.
        /// </summary>
        public void ApplyPaint()
        {
            tokenSource?.Cancel();
            ApplyPaint(false);
        }

        /// <summary>
        /// Strokes are not cleared after an apply, so each apply renders every stroke still on the
        /// canvas. Repeated OR or subtraction of the same pixels leaves the mask unchanged.
        /// </summary>
        private void ApplyPaint(bool cool = true)
        {
            if (Strokes.Count == 0) return;

            tokenSource = new CancellationTokenSource();
            //ディレイタイム(ms)
            int delayTime = this.delayTime;

            //すぐ確定処理に入る場合はディレイタイムを0に
            if (!cool)
                delayTime = 0;

            if (delayTime == 0)
            {
                RedrawBinaryImage();
                return;
            }

            //指定したディレイタイム後に描画確定処理を入れる
            Task.Run(() =>
            {
                var sw = new Stopwatch();
                sw.Start();

                while (true)
                {
                    if (sw.ElapsedMilliseconds > delayTime || tokenSource.IsCancellationRequested) break;
                    Thread.Sleep(50);
                }

                if (!tokenSource.IsCancellationRequested) Dispatcher.Invoke(() => RedrawBinaryImage());
            }, tokenSource.Token);
        }

        /// <summary>
        ///     Paintingモードの値が変更された時に通知を受け取り対応した処理を実行します。
        /// </summary>
        private static void OnPaintingModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when d is a CustomInkCanvas. ApplyPaint runs before oldPaintingMode is
            // updated, so RedrawBinaryImage sees a mismatch and applies the old mode.
            // CreateStrokeImage captures the strokes synchronously, so clearing them afterwards
            // does not lose the pending merge.
            CustomInkCanvas? canv = d as CustomInkCanvas;
            switch (canv?.PaintingMode)
            {
                case not null:
                    switch (canv.PaintingMode)
                    {
                        // Processing and Idling block ink input and show a wait cursor.
                        case PaintingModes.Processing:
                            canv.EditingMode = InkCanvasEditingMode.None;
                            canv.Cursor = Cursors.Wait;
                            break;
                        case PaintingModes.Paint:
                            canv.ApplyPaint();
                            canv.EditingMode = InkCanvasEditingMode.Ink;
                            canv.Cursor = null;
                            break;
                        case PaintingModes.Erase:
                            canv.ApplyPaint();
                            canv.EditingMode = InkCanvasEditingMode.Ink;
                            canv.Cursor = null;
                            break;
                        // PaintFill does not change the cursor, so the previous cursor stays in
                        // place.
                        case PaintingModes.PaintFill:
                            canv.ApplyPaint();
                            canv.EditingMode = InkCanvasEditingMode.Ink;
                            break;
                        case PaintingModes.EraseFill:
                            canv.ApplyPaint();
                            canv.EditingMode = InkCanvasEditingMode.Ink;
                            canv.Cursor = CreateNewCursor(PaintingModes.EraseFill);
                            break;
                        case PaintingModes.Fill:
                            canv.ApplyPaint();
                            // Ink is turned off so a click reaches the flood fill in
                            // OnPreviewMouseLeftButtonUp instead of drawing a stroke.
                            canv.EditingMode = InkCanvasEditingMode.None;
                            canv.Cursor = CreateNewCursor(PaintingModes.Fill);
                            break;
                        case PaintingModes.FillAuto:
                            canv.ApplyPaint();
                            canv.EditingMode = InkCanvasEditingMode.Ink;
                            canv.Cursor = null;
                            break;
                        case PaintingModes.EraserBlob:
                            canv.ApplyPaint();
                            canv.EditingMode = InkCanvasEditingMode.Ink;
                            canv.Cursor = CreateNewCursor(PaintingModes.EraserBlob);
                            break;
                        case PaintingModes.SuperPixel:
                            canv.ApplyPaint();
                            canv.EditingMode = InkCanvasEditingMode.Ink;
                            canv.Cursor = CreateNewCursor(PaintingModes.SuperPixel);
                            break;
                        case PaintingModes.Idling:
                            canv.EditingMode = InkCanvasEditingMode.None;
                            canv.Cursor = Cursors.Wait;
                            break;
                        case PaintingModes.None:
                            canv.EditingMode = InkCanvasEditingMode.None;
                            canv.Cursor = null;
                            break;
                    }

                    // Switching to None keeps both the strokes and oldPaintingMode, so leftover
                    // strokes are still applied with the last drawing mode.
                    if (canv.PaintingMode != canv.oldPaintingMode && canv.PaintingMode != PaintingModes.None)
                    {
                        canv.oldPaintingMode = canv.PaintingMode;
                        canv.Strokes?.Clear();
                    }

                    break;
            }
        }

        public void SetCursor()
        {
            // Sets the cursor for the current mode. Modes without their own cursor get null, which
            // is the default cursor.
            Cursor = CreateNewCursor(PaintingMode);
        }

        /// <summary>
        ///     モードに合わせたカーソルを作成して返します。
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        private static Cursor? CreateNewCursor(PaintingModes mode)
        {
            // Resource names are built from the executing assembly's name plus an ".Images." path.
            // Fill and EraserBlob load the same cursor file, and every other mode returns null.
            var assembly = Assembly.GetExecutingAssembly();
            switch (mode)
            {
                case PaintingModes.EraseFill:
                {
                    var path = Assembly.GetExecutingAssembly().GetName().Name + ".Images.cursor_erase_32x32.cur";
                    return new Cursor(assembly.GetManifestResourceStream(path));
                }
                case PaintingModes.Fill:
                {
                    var path = Assembly.GetExecutingAssembly().GetName().Name + ".Images.cursor_fill.cur";
                    return new Cursor(assembly.GetManifestResourceStream(path));
                }
                case PaintingModes.EraserBlob:
                {
                    var path = Assembly.GetExecutingAssembly().GetName().Name + ".Images.cursor_fill.cur";
                    return new Cursor(assembly.GetManifestResourceStream(path));
                }
                default:
                    return null;
            }
        }

        #region IDisposable Implementation

        /// <summary>
        /// Only the mask and the token source are released here. Calls after the first do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed) return;

            if (disposing)
            {
                // Release disposables.
                m_binaryPaintedImage?.Dispose();
                m_binaryPaintedImage = null;

                tokenSource?.Dispose();
                tokenSource = null;
            }

            isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
