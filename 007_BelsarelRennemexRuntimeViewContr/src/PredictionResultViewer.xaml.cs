/*
 * Turns a set of prediction task results into bindable drawing state for a WPF view: a merged
 * heatmap bitmap, a script shape overlay, per-class box lists and colors, the classes whose box
 * labels are hidden, and one box for a region picked in a linked PredictionResultRegionsViewer.
 * Change callbacks on results, drawing modes and colors recompute the Draw* flags and then call
 * UpdateCanvas. UpdateCanvas snapshots settings on the UI thread, builds the data on a pool thread
 * through the static Draw*TaskResult helpers, and publishes it through the Dispatcher. A cached
 * collection reference skips repeat passes, and a cancellation source stops an older pass when a
 * new one starts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Color = System.Windows.Media.Color;
using ColorConverter = Belsarel.VI.App.Common.Components.ColorConverter;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    using IBoundingBox = Belsarel.VI.Core.Data.IBoundingBox;
    public partial class PredictionResultViewer : UserControl
    {
        /// <summary>
        /// When the linked regions viewer changes, any previous selection box is dropped. The
        /// PredictionResultRegionSelected handler then moves from the old viewer to the new one, so
        /// only the current viewer can drive SelectedRegionBoxes.
        /// </summary>
        public static readonly DependencyProperty PredictionResultRegionsViewerProperty =
            DependencyProperty.Register("PredictionResultRegionsViewer", typeof(PredictionResultRegionsViewer), typeof(PredictionResultViewer),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) =>
                {
                    if (!(s is PredictionResultViewer control))
                        return;

                    // Cleared before rewiring so a box chosen in the old viewer never stays on
                    // screen after the new viewer is attached.
                    control.SelectedRegionBoxes = null;
                    control.IsViewSelectedRegion = false;

                    // 選べなくする
                    if (e.OldValue is PredictionResultRegionsViewer oldValue)
                    {
                        oldValue.PredictionResultRegionSelected -= control.PredictionResultRegionsViewerOnPredictionResultRegionSelected;
                    }

                    if (e.NewValue is PredictionResultRegionsViewer newValue)
                    {
                        newValue.PredictionResultRegionSelected += control.PredictionResultRegionsViewerOnPredictionResultRegionSelected;
                    }
                }));

        /// <summary>
        /// Output flag changed only by the selection handler. It is true while SelectedRegionBoxes
        /// holds a box for the chosen region.
        /// </summary>
        public static readonly DependencyProperty IsViewSelectedRegionProperty =
            DependencyProperty.Register("IsViewSelectedRegion", typeof(bool), typeof(PredictionResultViewer), new PropertyMetadata(false));

        /// <summary>
        /// The change callback is empty, so a new image does not trigger a redraw. Its pixel size
        /// is read only at the start of the next UpdateCanvas pass, where it becomes ImageSize and
        /// the canvas size for script shapes.
        /// </summary>
        public static readonly DependencyProperty OriginalImageProperty =
            DependencyProperty.Register("OriginalImage", typeof(BitmapSource), typeof(PredictionResultViewer),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) =>
                {
                }));

        /// <summary>
        /// Maps the flag to a factor in ImageHorizontalFlipValue: true gives -1 and false gives 1.
        /// The vertical property below does the same for ImageVerticalFlipValue.
        /// </summary>
        public static readonly DependencyProperty IsImageHorizontalFlipProperty =
            DependencyProperty.Register("IsImageHorizontalFlip", typeof(bool), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                if (!(s is PredictionResultViewer control))
                    return;

                control.ImageHorizontalFlipValue = control.IsImageHorizontalFlip ? -1 : 1;
            }));

        public static readonly DependencyProperty IsImageVerticalFlipProperty =
            DependencyProperty.Register("IsImageVerticalFlip", typeof(bool), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                if (!(s is PredictionResultViewer control))
                    return;

                control.ImageVerticalFlipValue = control.IsImageVerticalFlip ? -1 : 1;
            }));

        /// <summary>
        /// Derived, privately set factors. They start at 1.0 to match the false defaults of the two
        /// flip flags.
        /// </summary>
        public static readonly DependencyProperty ImageHorizontalFlipValueProperty =
            DependencyProperty.Register("ImageHorizontalFlipValue", typeof(double), typeof(PredictionResultViewer), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ImageVerticalFlipValueProperty =
            DependencyProperty.Register("ImageVerticalFlipValue", typeof(double), typeof(PredictionResultViewer), new PropertyMetadata(1.0));

        /// <summary>
        /// Task names to skip while building drawing data. The callback is empty, so a change alone
        /// does not redraw; the next pass reads it. Segmentation, shape extraction and script
        /// results are matched by TaskName, classification regions by their ClassName, and text
        /// detection results are not filtered by it.
        /// </summary>
        public static readonly DependencyProperty HiddenTargetNamesProperty =
            DependencyProperty.Register("HiddenTargetNames", typeof(IReadOnlyCollection<string>), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
            }));

        /// <summary>
        /// Moves the Revaluated subscription from every item of the old collection to every item of
        /// the new one, so a re-evaluated result redraws even though the collection reference is
        /// unchanged. The Draw* flags are recomputed before UpdateCanvas because the background
        /// pass snapshots DrawHeatmap and DrawShape.
        /// </summary>
        public static readonly DependencyProperty PredictionTaskResultsProperty =
            DependencyProperty.Register("PredictionTaskResults", typeof(IReadOnlyCollection<IPredictionTaskResult>), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                if (!(s is PredictionResultViewer control))
                    return;

                // 推論結果に描画情報を更新する処理を付加する
                if (e.OldValue is IReadOnlyCollection<IPredictionTaskResult> oldValue)
                {
                    foreach (var predictionTaskResult in oldValue)
                    {
                        predictionTaskResult.Revaluated -= control.PredictionTaskResult_OnRevaluated;
                    }
                }

                if (e.NewValue is IReadOnlyCollection<IPredictionTaskResult> newValue)
                {
                    foreach (var predictionTaskResult in newValue)
                    {
                        predictionTaskResult.Revaluated += control.PredictionTaskResult_OnRevaluated;
                    }
                }

                control.SetIsExistsSegmentationResultVisibility();
                control.SetIsExistsTaskResultGroupVisibility();
                control.SetIsExistsOtherTaskResultGroupVisibility();
                control.UpdateCanvas();
            }));

        private void PredictionTaskResult_OnRevaluated(object s, EventArgs e)
        {
            // Nulling the cached collection defeats the equality check at the top of UpdateCanvas,
            // so the same PredictionTaskResults is processed again.
            oldPredictionResult = null;
            UpdateCanvas();
        }

        /// <summary>
        /// Every drawing-mode callback follows the same sequence. It forgets the cached results so
        /// UpdateCanvas cannot skip, recomputes DrawHeatmap, DrawShape and DrawBoundingBoxText for
        /// the new mode, and redraws. The default here, PointHeatmapAndBoundingBox, also enables
        /// the masked heatmap through DrawAlphaHeatmap.
        /// </summary>
        public static readonly DependencyProperty SegmentationDrawingModeProperty =
            DependencyProperty.Register("SegmentationDrawingMode", typeof(SegmentationDrawingMode), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(SegmentationDrawingMode.PointHeatmapAndBoundingBox, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                if (!(s is PredictionResultViewer control))
                    return;

                control.oldPredictionResult = null;

                control.SetIsExistsSegmentationResultVisibility();
                control.SetIsExistsOtherTaskResultGroupVisibility();
                control.SetIsExistsTaskResultGroupVisibility();
                control.UpdateCanvas();
            }));

        /// <summary>
        /// For classification, only BoundingBox and BoundingBoxWithName count as box-drawing modes.
        /// Any other value routes classification regions into throwaway collections during the
        /// pass.
        /// </summary>
        public static readonly DependencyProperty ClassificationDrawingModeProperty =
            DependencyProperty.Register("ClassificationDrawingMode", typeof(ClassificationDrawingMode), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(ClassificationDrawingMode.BoundingBoxWithName, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                if (!(s is PredictionResultViewer control))
                    return;

                control.oldPredictionResult = null;

                control.SetIsExistsSegmentationResultVisibility();
                control.SetIsExistsOtherTaskResultGroupVisibility();
                control.SetIsExistsTaskResultGroupVisibility();
                control.UpdateCanvas();
            }));

        /// <summary>
        /// For text detection, any mode other than None draws boxes. Only BoundingBoxWithText also
        /// shows the item text.
        /// </summary>
        public static readonly DependencyProperty TextDetectionDrawingModeProperty =
            DependencyProperty.Register("TextDetectionDrawingMode", typeof(TextDetectionDrawingMode), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(TextDetectionDrawingMode.BoundingBoxWithText, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                if (!(s is PredictionResultViewer control))
                    return;

                control.oldPredictionResult = null;

                control.SetIsExistsSegmentationResultVisibility();
                control.SetIsExistsOtherTaskResultGroupVisibility();
                control.SetIsExistsTaskResultGroupVisibility();
                control.UpdateCanvas();
            }));

        /// <summary>
        /// Shape extraction draws boxes only in BoundingBox or BoundingBoxWithName. In other modes
        /// DrawShapeExtractionTaskResult returns before registering anything.
        /// </summary>
        public static readonly DependencyProperty ShapeExtractionDrawingModeProperty =
            DependencyProperty.Register("ShapeExtractionDrawingMode", typeof(ShapeExtractionDrawingMode), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(ShapeExtractionDrawingMode.BoundingBoxWithName, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                if (!(s is PredictionResultViewer control))
                    return;

                control.oldPredictionResult = null;

                control.SetIsExistsSegmentationResultVisibility();
                control.SetIsExistsOtherTaskResultGroupVisibility();
                control.SetIsExistsTaskResultGroupVisibility();
                control.UpdateCanvas();
            }));

        /// <summary>
        /// Script modes combine boxes and shapes. The three modes containing Shape make DrawShape
        /// true, so a shape overlay is built. The four modes containing BoundingBox register blob
        /// boxes.
        /// </summary>
        public static readonly DependencyProperty ScriptDrawingModeProperty =
            DependencyProperty.Register("ScriptDrawingMode", typeof(ScriptDrawingMode), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(ScriptDrawingMode.BoundingBoxWithName, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                if (!(s is PredictionResultViewer control))
                    return;

                control.oldPredictionResult = null;

                control.SetIsExistsSegmentationResultVisibility();
                control.SetIsExistsOtherTaskResultGroupVisibility();
                control.SetIsExistsTaskResultGroupVisibility();
                control.UpdateCanvas();
            }));

        /// <summary>
        /// Rekeys the name-to-color map by ClassData to match the ClassDataColors shape, and yields
        /// null for a null or empty map. The value is interim: a pass that completes replaces
        /// ClassDataColors with the colors it actually chose. While PredictionTaskResults is null,
        /// UpdateCanvas returns early and the rekeyed map stays.
        /// </summary>
        public static readonly DependencyProperty BoundingBoxColorsProperty =
            DependencyProperty.Register("BoundingBoxColors", typeof(IReadOnlyDictionary<string, Color>), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                if (!(s is PredictionResultViewer control))
                    return;

                Dictionary<ClassData, Color> dictionary = null;

                if (control.BoundingBoxColors?.Any() == true)
                {
                    dictionary = control.BoundingBoxColors.ToDictionary(color => new ClassData(color.Key), color => color.Value);
                }

                control.ClassDataColors = dictionary;
                control.oldPredictionResult = null;
                control.UpdateCanvas();
            }));

        public static readonly DependencyProperty HeatmapOpacityProperty =
            DependencyProperty.Register("HeatmapOpacity", typeof(double), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(0.4, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
            }));

        /// <summary>
        /// Pixel size published by UpdateCanvas. It is the OriginalImage size, replaced by the
        /// merged heatmap size when a heatmap exists, and (0,0) when neither is available.
        /// </summary>
        public static readonly DependencyProperty ImageSizeProperty =
            DependencyProperty.Register("ImageSize", typeof(Size), typeof(PredictionResultViewer), new PropertyMetadata(default(Size)));

        /// <summary>
        /// Color for each ClassData key in ClassBoundingBoxes. It is written by UpdateCanvas,
        /// cleared by ClearDrawingCanvas, and set as an interim value by the BoundingBoxColors
        /// callback.
        /// </summary>
        public static readonly DependencyProperty ClassDataColorsProperty =
            DependencyProperty.Register("ClassDataColors", typeof(IReadOnlyDictionary<ClassData, Color>), typeof(PredictionResultViewer), new PropertyMetadata(null));

        /// <summary>
        /// Boxes per class, already widened by a margin around the detected area. A class can map
        /// to an empty list, which the DrawBoundingBox computation takes into account.
        /// </summary>
        public static readonly DependencyProperty ClassBoundingBoxesProperty =
            DependencyProperty.Register("ClassBoundingBoxes", typeof(IReadOnlyDictionary<ClassData, IList<IBoundingBox>>), typeof(PredictionResultViewer), new PropertyMetadata(null));

        /// <summary>
        /// Classes whose box label must not be shown. The helpers fill it whenever the active mode
        /// for that task omits names.
        /// </summary>
        public static readonly DependencyProperty HiddenBoundingBoxTextTargetClassDataProperty =
            DependencyProperty.Register("HiddenBoundingBoxTextTargetClassData", typeof(IReadOnlyList<ClassData>), typeof(PredictionResultViewer), new PropertyMetadata(null));

        /// <summary>
        /// Wraps the single selection color in a one-entry dictionary keyed by selectedClassData,
        /// the same key SelectedRegionBoxes uses. This lets the selection be drawn like any other
        /// class.
        /// </summary>
        public static readonly DependencyProperty SelectedRegionColorProperty =
            DependencyProperty.Register("SelectedRegionColor", typeof(Color), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                if (!(s is PredictionResultViewer control))
                    return;

                var dictionary = new Dictionary<ClassData, Color>() { { control.selectedClassData, control.SelectedRegionColor } };

                control.SelectedRegionColors = dictionary;
            }));

        public static readonly DependencyProperty SelectedRegionColorsProperty =
            DependencyProperty.Register("SelectedRegionColors", typeof(IReadOnlyDictionary<ClassData, Color>), typeof(PredictionResultViewer), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedRegionBoxesProperty =
            DependencyProperty.Register("SelectedRegionBoxes", typeof(IReadOnlyDictionary<ClassData, IList<IBoundingBox>>), typeof(PredictionResultViewer), new PropertyMetadata(null));

        /// <summary>
        /// Output flags for the view. DrawHeatmap and DrawShape come from the SetIs… methods,
        /// DrawBoundingBox from the end of each UpdateCanvas pass, and DrawBoundingBoxText from
        /// SetIsExistsTaskResultGroupVisibility.
        /// </summary>
        public static readonly DependencyProperty DrawHeatmapProperty =
            DependencyProperty.Register("DrawHeatmap", typeof(bool), typeof(PredictionResultViewer), new PropertyMetadata(false));

        public static readonly DependencyProperty DrawShapeProperty =
            DependencyProperty.Register("DrawShape", typeof(bool), typeof(PredictionResultViewer), new PropertyMetadata(false));

        public static readonly DependencyProperty DrawBoundingBoxProperty =
            DependencyProperty.Register("DrawBoundingBox", typeof(bool), typeof(PredictionResultViewer), new PropertyMetadata(false));

        public static readonly DependencyProperty DrawBoundingBoxTextProperty =
            DependencyProperty.Register("DrawBoundingBoxText", typeof(bool), typeof(PredictionResultViewer), new PropertyMetadata(false));

        /// <summary>
        /// Bitmaps built on a pool thread but assigned only inside Dispatcher calls, because a
        /// DependencyObject may only be changed on its own thread.
        /// </summary>
        public static readonly DependencyProperty HeatmapImageProperty =
            DependencyProperty.Register("HeatmapImage", typeof(BitmapSource), typeof(PredictionResultViewer), new PropertyMetadata(null));

        public static readonly DependencyProperty ShapeImageProperty =
            DependencyProperty.Register("ShapeImage", typeof(BitmapSource), typeof(PredictionResultViewer), new PropertyMetadata(null));

        public PredictionResultRegionsViewer PredictionResultRegionsViewer
        {
            get { return (PredictionResultRegionsViewer)GetValue(PredictionResultRegionsViewerProperty); }
            set { SetValue(PredictionResultRegionsViewerProperty, value); }
        }

        /// <summary>
        /// Private setter: only the region-selection handler changes this flag.
        /// </summary>
        public bool IsViewSelectedRegion
        {
            get { return (bool)GetValue(IsViewSelectedRegionProperty); }
            private set { SetValue(IsViewSelectedRegionProperty, value); }
        }

        public BitmapSource OriginalImage
        {
            get { return (BitmapSource)GetValue(OriginalImageProperty); }
            set { SetValue(OriginalImageProperty, value); }
        }

        public bool IsImageHorizontalFlip
        {
            get { return (bool)GetValue(IsImageHorizontalFlipProperty); }
            set { SetValue(IsImageHorizontalFlipProperty, value); }
        }

        public bool IsImageVerticalFlip
        {
            get { return (bool)GetValue(IsImageVerticalFlipProperty); }
            set { SetValue(IsImageVerticalFlipProperty, value); }
        }

        public double ImageHorizontalFlipValue
        {
            get { return (double)GetValue(ImageHorizontalFlipValueProperty); }
            private set { SetValue(ImageHorizontalFlipValueProperty, value); }
        }

        public double ImageVerticalFlipValue
        {
            get { return (double)GetValue(ImageVerticalFlipValueProperty); }
            private set { SetValue(ImageVerticalFlipValueProperty, value); }
        }

        public IReadOnlyCollection<string> HiddenTargetNames
        {
            get { return (IReadOnlyCollection<string>)GetValue(HiddenTargetNamesProperty); }
            set { SetValue(HiddenTargetNamesProperty, value); }
        }

        public IReadOnlyCollection<IPredictionTaskResult> PredictionTaskResults
        {
            get { return (IReadOnlyCollection<IPredictionTaskResult>)GetValue(PredictionTaskResultsProperty); }
            set { SetValue(PredictionTaskResultsProperty, value); }
        }

        public SegmentationDrawingMode SegmentationDrawingMode
        {
            get { return (SegmentationDrawingMode)GetValue(SegmentationDrawingModeProperty); }
            set { SetValue(SegmentationDrawingModeProperty, value); }
        }

        public ClassificationDrawingMode ClassificationDrawingMode
        {
            get { return (ClassificationDrawingMode)GetValue(ClassificationDrawingModeProperty); }
            set { SetValue(ClassificationDrawingModeProperty, value); }
        }

        public TextDetectionDrawingMode TextDetectionDrawingMode
        {
            get { return (TextDetectionDrawingMode)GetValue(TextDetectionDrawingModeProperty); }
            set { SetValue(TextDetectionDrawingModeProperty, value); }
        }

        public ShapeExtractionDrawingMode ShapeExtractionDrawingMode
        {
            get { return (ShapeExtractionDrawingMode)GetValue(ShapeExtractionDrawingModeProperty); }
            set { SetValue(ShapeExtractionDrawingModeProperty, value); }
        }

        public ScriptDrawingMode ScriptDrawingMode
        {
            get { return (ScriptDrawingMode)GetValue(ScriptDrawingModeProperty); }
            set { SetValue(ScriptDrawingModeProperty, value); }
        }

        public IReadOnlyDictionary<string, Color> BoundingBoxColors
        {
            get { return (IReadOnlyDictionary<string, Color>)GetValue(BoundingBoxColorsProperty); }
            set { SetValue(BoundingBoxColorsProperty, value); }
        }

        public double HeatmapOpacity
        {
            get { return (double)GetValue(HeatmapOpacityProperty); }
            set { SetValue(HeatmapOpacityProperty, value); }
        }

        public Size ImageSize
        {
            get { return (Size)GetValue(ImageSizeProperty); }
            private set { SetValue(ImageSizeProperty, value); }
        }

        public IReadOnlyDictionary<ClassData, Color> ClassDataColors
        {
            get { return (IReadOnlyDictionary<ClassData, Color>)GetValue(ClassDataColorsProperty); }
            private set { SetValue(ClassDataColorsProperty, value); }
        }

        public IReadOnlyDictionary<ClassData, IList<IBoundingBox>> ClassBoundingBoxes
        {
            get { return (IReadOnlyDictionary<ClassData, IList<IBoundingBox>>)GetValue(ClassBoundingBoxesProperty); }
            private set { SetValue(ClassBoundingBoxesProperty, value); }
        }

        public IReadOnlyList<ClassData> HiddenBoundingBoxTextTargetClassData
        {
            get { return (IReadOnlyList<ClassData>)GetValue(HiddenBoundingBoxTextTargetClassDataProperty); }
            private set { SetValue(HiddenBoundingBoxTextTargetClassDataProperty, value); }
        }

        public Color SelectedRegionColor
        {
            get { return (Color)GetValue(SelectedRegionColorProperty); }
            set { SetValue(SelectedRegionColorProperty, value); }
        }

        public IReadOnlyDictionary<ClassData, Color> SelectedRegionColors
        {
            get { return (IReadOnlyDictionary<ClassData, Color>)GetValue(SelectedRegionColorsProperty); }
            private set { SetValue(SelectedRegionColorsProperty, value); }
        }

        public IReadOnlyDictionary<ClassData, IList<IBoundingBox>> SelectedRegionBoxes
        {
            get { return (IReadOnlyDictionary<ClassData, IList<IBoundingBox>>)GetValue(SelectedRegionBoxesProperty); }
            // Internal setter: other code in the same assembly can clear or replace the selection
            // box as well as the handler here.
            internal set { SetValue(SelectedRegionBoxesProperty, value); }
        }

        public bool DrawHeatmap
        {
            get { return (bool)GetValue(DrawHeatmapProperty); }
            private set { SetValue(DrawHeatmapProperty, value); }
        }

        public bool DrawShape
        {
            get { return (bool)GetValue(DrawShapeProperty); }
            private set { SetValue(DrawShapeProperty, value); }
        }

        public bool DrawBoundingBox
        {
            get { return (bool)GetValue(DrawBoundingBoxProperty); }
            private set { SetValue(DrawBoundingBoxProperty, value); }
        }

        public bool DrawBoundingBoxText
        {
            get { return (bool)GetValue(DrawBoundingBoxTextProperty); }
            private set { SetValue(DrawBoundingBoxTextProperty, value); }
        }

        public BitmapSource HeatmapImage
        {
            get { return (BitmapSource)GetValue(HeatmapImageProperty); }
            private set { SetValue(HeatmapImageProperty, value); }
        }

        public BitmapSource ShapeImage
        {
            get { return (BitmapSource)GetValue(ShapeImageProperty); }
            private set { SetValue(ShapeImageProperty, value); }
        }

        /// <summary>
        /// True when at least one classification result is present and the mode draws boxes. A null
        /// PredictionTaskResults makes FirstOrDefault yield null, which gives false.
        /// </summary>
        private bool IsExistsClassificationResult
        {
            get
            {
                // 推論結果に分類結果が存在するかつ
                var predictionTaskResult = PredictionTaskResults?.FirstOrDefault(data => data is IClassificationTaskResult);

                if (predictionTaskResult == null)
                    return false;

                // 矩形描画しない設定の場合は表示しない
                if (ClassificationDrawingMode != ClassificationDrawingMode.BoundingBoxWithName && ClassificationDrawingMode != ClassificationDrawingMode.BoundingBox)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns true for the four heatmap-plus-box modes and for the two box-only modes. Heatmap
        /// alone, or any other mode, gives false, and segmentation boxes are then kept out of the
        /// published collections.
        /// </summary>
        private bool IsExistsSegmentationResult
        {
            get
            {
                // 推論結果にセグメンテーション結果が存在するかつ
                var predictionTaskResult = PredictionTaskResults?.FirstOrDefault(data => data is ISegmentationTaskResult);

                if (predictionTaskResult == null)
                    return false;

                // ヒートマップ、矩形表示を含まない場合は表示しない
                if (SegmentationDrawingMode != SegmentationDrawingMode.HeatmapAndBoundingBox && SegmentationDrawingMode != SegmentationDrawingMode.HeatmapAndBoundingBoxWithName
                                                                                              && SegmentationDrawingMode != SegmentationDrawingMode.PointHeatmapAndBoundingBoxWithName && SegmentationDrawingMode != SegmentationDrawingMode.PointHeatmapAndBoundingBox)
                {
                    // 矩形描画しない設定の場合は表示しない
                    if (SegmentationDrawingMode != SegmentationDrawingMode.BoundingBoxWithName && SegmentationDrawingMode != SegmentationDrawingMode.BoundingBox)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// True for any mode but None, as long as a text detection result exists.
        /// </summary>
        private bool IsExistsTextDetectionResult
        {
            get
            {
                // 推論結果に文字検出結果が存在するかつ
                var predictionTaskResult = PredictionTaskResults?.FirstOrDefault(data => data is ITextDetectionTaskResult);

                if (predictionTaskResult == null)
                    return false;

                // 矩形描画しない設定の場合は表示しない
                if (TextDetectionDrawingMode == TextDetectionDrawingMode.None)
                {
                    return false;
                }

                return true;
            }
        }
        private bool IsExistsShapeExtractionResult
        {
            get
            {
                // 推論結果に形状抽出結果が存在するかつ
                var predictionTaskResult = PredictionTaskResults?.FirstOrDefault(data => data is IShapeExtractionTaskResult);

                if (predictionTaskResult == null)
                    return false;

                // 矩形描画しない設定の場合は表示しない
                if (ShapeExtractionDrawingMode != ShapeExtractionDrawingMode.BoundingBox && ShapeExtractionDrawingMode != ShapeExtractionDrawingMode.BoundingBoxWithName)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// True for the four modes that contain BoundingBox. Shape alone gives false, while
        /// DrawShape can still be true in that mode.
        /// </summary>
        private bool IsExistsScriptResult
        {
            get
            {
                // 推論結果にスクリプト結果が存在するかつ
                var predictionTaskResult = PredictionTaskResults?.FirstOrDefault(data => data is IScriptTaskResult);

                if (predictionTaskResult == null)
                    return false;

                // 矩形描画しない設定の場合は表示しない
                if (ScriptDrawingMode != ScriptDrawingMode.BoundingBox && ScriptDrawingMode != ScriptDrawingMode.BoundingBoxWithName &&
                    ScriptDrawingMode != ScriptDrawingMode.BoundingBoxAndShape && ScriptDrawingMode != ScriptDrawingMode.BoundingBoxWithNameAndShape)
                {
                    return false;
                }

                return true;
            }
        }

        // 矩形描画がクラス名付きかどうか
        private bool IsDrawClassificationBoundingBoxWithNameOnly => ClassificationDrawingMode == ClassificationDrawingMode.BoundingBoxWithName;
        /// <summary>
        /// These properties decide whether names are shown. Each is true only for modes ending in
        /// WithName, WithNameAndShape or WithText, and each feeds both DrawBoundingBoxText and the
        /// hidden-text lists built during a pass.
        /// </summary>
        private bool IsDrawSegmentationBoundingBoxWithNameOnly => SegmentationDrawingMode == SegmentationDrawingMode.BoundingBoxWithName || SegmentationDrawingMode == SegmentationDrawingMode.HeatmapAndBoundingBoxWithName || SegmentationDrawingMode == SegmentationDrawingMode.PointHeatmapAndBoundingBoxWithName;
        private bool IsDrawTextDetectionBoundingBoxText => TextDetectionDrawingMode == TextDetectionDrawingMode.BoundingBoxWithText;
        private bool IsDrawShapeExtractionBoundingBoxWithNameOnly => ShapeExtractionDrawingMode == ShapeExtractionDrawingMode.BoundingBoxWithName;
        private bool IsDrawScriptBoundingBoxWithNameOnly => ScriptDrawingMode == ScriptDrawingMode.BoundingBoxWithName || ScriptDrawingMode == ScriptDrawingMode.BoundingBoxWithNameAndShape;

        /// <summary>
        /// Script entry names to skip in the blob, point and line dictionaries. Like
        /// HiddenTargetNames, its empty callback means a change takes effect only at the next pass.
        /// </summary>
        public IReadOnlyCollection<string> ScriptHiddenNames
        {
            get { return (IReadOnlyCollection<string>)GetValue(ScriptHiddenNamesProperty); }
            set { SetValue(ScriptHiddenNamesProperty, value); }
        }

        public static readonly DependencyProperty ScriptHiddenNamesProperty =
            DependencyProperty.Register("ScriptHiddenNames", typeof(IReadOnlyCollection<string>), typeof(PredictionResultViewer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
            }));

        // 矩形の余白の割合
        private const double lineScale = 0.1;

        // 選択領域に付与するクラスのダミー
        private ClassData selectedClassData = new ClassData("SelectedRegion");

        // 非同期の実行を安全に中断するためのトークン発行元
        private CancellationTokenSource updateCanvasCancellationSource;

        // 最新のビジュアルの更新処理
        private Task updateCanvasTask;

        /// <summary>
        /// Collection processed by the last pass, compared with Equals so repeated calls do
        /// nothing. Callbacks set it to null when modes, colors or the results' contents change, so
        /// the next call proceeds.
        /// </summary>
        private IReadOnlyCollection<IPredictionTaskResult> oldPredictionResult;

        /// <summary>
        /// Assigning Orange, which differs from the White metadata default, fires the
        /// SelectedRegionColor callback so SelectedRegionColors is filled before any selection.
        /// selectedClassData is already set, because field initializers run before the constructor
        /// body.
        /// </summary>
        public PredictionResultViewer()
        {
            InitializeComponent();
            SelectedRegionColor = Colors.Orange;
        }

        #region デフォルト値によるビジュアルの切替

        /// <summary>
        ///     セグメンテーション結果関連の項目の表示/非表示を切り替える
        /// </summary>
        private void SetIsExistsSegmentationResultVisibility()
        {
            // DrawHeatmap needs a segmentation result plus one of the five modes that include a
            // heatmap. The pass reads this flag to decide whether score maps are merged at all.
            var predictionTaskResult = PredictionTaskResults?.FirstOrDefault(data => data is ISegmentationTaskResult);

            // ヒートマップを描画する
            DrawHeatmap = predictionTaskResult != null &&
                          (SegmentationDrawingMode == SegmentationDrawingMode.Heatmap ||
                           SegmentationDrawingMode == SegmentationDrawingMode.HeatmapAndBoundingBox ||
                           SegmentationDrawingMode == SegmentationDrawingMode.HeatmapAndBoundingBoxWithName ||
                           SegmentationDrawingMode == SegmentationDrawingMode.PointHeatmapAndBoundingBoxWithName ||
                           SegmentationDrawingMode == SegmentationDrawingMode.PointHeatmapAndBoundingBox);
        }

        /// <summary>
        ///     セグメンテーション以外のタスクの表示/非表示を切り替える
        /// </summary>
        private void SetIsExistsOtherTaskResultGroupVisibility()
        {
            // DrawShape needs a script result and a mode containing Shape. When it is false, the
            // pass skips the shape overlay and leaves ShapeImage untouched.
            IPredictionTaskResult predictionTaskResult = PredictionTaskResults?.FirstOrDefault(data => data is IScriptTaskResult);

            // 形状を描画する
            DrawShape = predictionTaskResult != null &&
                        (ScriptDrawingMode == ScriptDrawingMode.Shape ||
                         ScriptDrawingMode == ScriptDrawingMode.BoundingBoxAndShape ||
                         ScriptDrawingMode == ScriptDrawingMode.BoundingBoxWithNameAndShape);
        }

        /// <summary>
        ///     選択領域関連の項目の表示/非表示を切り替える
        /// </summary>
        private void SetIsExistsTaskResultGroupVisibility()
        {
            // && binds tighter than ||, so this is true when any task type both exists in a
            // box-drawing mode and shows names. For example, classification in BoundingBox plus
            // text detection in BoundingBoxWithText gives true through the text term.
            DrawBoundingBoxText = IsExistsClassificationResult && IsDrawClassificationBoundingBoxWithNameOnly
                                  || IsExistsSegmentationResult && IsDrawSegmentationBoundingBoxWithNameOnly
                                  || IsExistsTextDetectionResult && IsDrawTextDetectionBoundingBoxText
                                  || IsExistsShapeExtractionResult && IsDrawShapeExtractionBoundingBoxWithNameOnly
                                  || IsExistsScriptResult && IsDrawScriptBoundingBoxWithNameOnly;
        }

        #endregion デフォルト値によるビジュアルの切替

        #region 矩形座標の更新

        /// <summary>
        ///     矩形描画枠の描画情報を更新する
        /// </summary>
        private async void UpdateCanvas()
        {
            // 推論結果が変わっていなければ何もしない
            if (Equals(PredictionTaskResults, oldPredictionResult))
                return;

            // The reference is recorded before any await, so a second call during this pass sees
            // it and returns; nulling it from a callback is how another pass is forced.
            // Equals(null, null) is true, so a forced call with PredictionTaskResults null returns
            // without clearing anything.
            oldPredictionResult = PredictionTaskResults;

            // 前のループの更新処理を中断する
            updateCanvasCancellationSource?.Cancel();

            // 前の処理がまだ中断されていなければ完了まで待つ
            if (updateCanvasTask != null && updateCanvasTask.IsCompleted == false)
            {
                // Awaiting on the captured context keeps the rest of this method on the UI thread,
                // which the property accesses below require. The previous pass is waited for, so
                // it stops at its next token check before this pass sets up its own state.
                await updateCanvasTask.ConfigureAwait(true);
            }

            // 次のループでトークンが必要なので、新しく作る
            using var localUpdateCanvasCancellationSource = new CancellationTokenSource();
            // The using declaration disposes the local source when this method returns, after its
            // pass has completed. The field points at it only while the pass runs.
            var localToken = localUpdateCanvasCancellationSource.Token;

            // Disposes the previous pass's source, already cancelled above, then stores the new
            // one so a later call can cancel this pass.
            updateCanvasCancellationSource?.Dispose();
            updateCanvasCancellationSource = localUpdateCanvasCancellationSource;

            // With a null or empty collection nothing is built. The heatmap, colors and boxes are
            // cleared directly on the UI thread and no background pass starts.
            if (PredictionTaskResults?.Any() != true)
            {
                ClearDrawingCanvas();
                updateCanvasCancellationSource = null;
                return;
            }

            // Captured on the UI thread because the pool thread must not read the dependency
            // property.
            var predictionTaskResults = PredictionTaskResults;

            // The pass runs on a pool thread. Every read or write of control state inside it goes
            // through Dispatcher.BeginInvoke, and awaiting each returned operation orders those UI
            // steps with the pool-side work.
            updateCanvasTask = Task.Run(async () =>
            {
                // Stays (0,0) when OriginalImage is null, and script shape canvases are then
                // created with that size.
                Size imageSize = default;

                // 元画像のサイズを取得する
                await Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (OriginalImage != null)
                    {
                        // The pixel size of the BitmapSource is used here. If OriginalImage is
                        // null the size stays (0,0).
                        imageSize = new Size(OriginalImage.PixelWidth, OriginalImage.PixelHeight);
                    }
                }));

                (IImage heatmap, IImage shapeImage, Dictionary<ClassData, Color> classColorDictionary, Dictionary<ClassData, IList<IBoundingBox>> classBoundingBoxes, List<ClassData> hiddenBoundingBoxTextTargetClassData, List<ClassData> makeMaskClassDatas) result = (null, null, new Dictionary<ClassData, Color>(), new Dictionary<ClassData, IList<IBoundingBox>>(), new List<ClassData>(), new List<ClassData>());

                // The finally publishes sizes, colors, boxes and hidden-text classes even after an
                // exception, unless the token is cancelled, and it disposes the native images in
                // the result tuple. A return on cancellation also passes through it and then
                // publishes nothing.
                try
                {
                    // These locals are filled from one UI-thread snapshot, so the loop works on a
                    // consistent set of settings even if properties change during the pass. A
                    // later change reaches the data only through a new pass.
                    IReadOnlyCollection<string> hiddenTaskNames = null;
                    bool drawHeatmap = false;
                    bool drawShape = false;
                    bool segmentationDrawingModeIsDrawBoundingBox = false;
                    bool segmentationDrawingModeIsDrawBoundingBoxName = false;
                    bool classificationDrawingModeIsDrawBoundingBox = false;
                    bool classificationDrawingModeIsDrawBoundingBoxName = false;
                    bool textDetectionDrawingModeIsDrawBoundingBox = false;
                    bool textDetectionDrawingModeIsDrawBoundingBoxText = false;
                    bool shapeExtractionDrawingModeIsDrawBoundingBox = false;
                    bool shapeExtractionDrawingModeIsDrawBoundingBoxName = false;
                    bool scriptDrawingModeIsDrawBoundingBox = false;
                    bool scriptDrawingModeIsDrawBoundingBoxName = false;
                    IReadOnlyDictionary<string, Color> boundingBoxColors = null;
                    bool drawAlphaHeatmap = false;
                    bool drawBoundingBox;
                    IReadOnlyCollection<string> scriptHiddenNames = null;

                    // If the pass is already cancelled, the snapshot is skipped and the loop below
                    // returns at its first token check.
                    if (localToken.IsCancellationRequested == false)
                    {
                        await Dispatcher.BeginInvoke((Action)(() =>
                        {
                            hiddenTaskNames = HiddenTargetNames;
                            drawHeatmap = DrawHeatmap;
                            drawShape = DrawShape;
                            segmentationDrawingModeIsDrawBoundingBox = IsExistsSegmentationResult;
                            segmentationDrawingModeIsDrawBoundingBoxName = IsDrawSegmentationBoundingBoxWithNameOnly;
                            classificationDrawingModeIsDrawBoundingBox = IsExistsClassificationResult;
                            classificationDrawingModeIsDrawBoundingBoxName = IsDrawClassificationBoundingBoxWithNameOnly;
                            textDetectionDrawingModeIsDrawBoundingBox = IsExistsTextDetectionResult;
                            textDetectionDrawingModeIsDrawBoundingBoxText = IsDrawTextDetectionBoundingBoxText;
                            shapeExtractionDrawingModeIsDrawBoundingBox = IsExistsShapeExtractionResult;
                            shapeExtractionDrawingModeIsDrawBoundingBoxName = IsDrawShapeExtractionBoundingBoxWithNameOnly;
                            scriptDrawingModeIsDrawBoundingBox = IsExistsScriptResult;
                            scriptDrawingModeIsDrawBoundingBoxName = IsDrawScriptBoundingBoxWithNameOnly;
                            boundingBoxColors = BoundingBoxColors;
                            drawAlphaHeatmap = DrawAlphaHeatmap;
                            scriptHiddenNames = ScriptHiddenNames;
                        }));
                    }

                    // Each result type goes to its helper. When a type's mode does not draw boxes,
                    // the helper still runs but receives fresh throwaway collections, so heatmap
                    // merging or shape drawing can still happen while no boxes, colors or
                    // hidden-text entries reach the published result.
                    foreach (IPredictionTaskResult predictionTaskResult in predictionTaskResults)
                    {
                        // Cancellation is checked once per result, so a helper call already in
                        // progress finishes before the pass stops.
                        if (localToken.IsCancellationRequested)
                            return;

                        if (predictionTaskResult is ISegmentationTaskResult segmentationTaskResult)
                        {
                            if (hiddenTaskNames?.Contains(segmentationTaskResult.TaskName) == true)
                                continue;

                            // Only the first visible segmentation result creates the accumulator,
                            // by calling CreateZeroedImage on an image of its score map.
                            // DrawSegmentationTaskResult then ORs every result's score map into
                            // it, including this first one.
                            if (drawHeatmap && result.heatmap == null)
                            {
                                using var image = new OpenCvImage(segmentationTaskResult.ScoreMapImage.ToArray());
                                result.heatmap = image.CreateZeroedImage();
                            }

                            // 矩形を描画しない設定の場合は描画対象外の一時コレクションに登録する
                            if (segmentationDrawingModeIsDrawBoundingBox)
                            {
                                DrawSegmentationTaskResult(segmentationTaskResult, result.heatmap, result.classBoundingBoxes, result.classColorDictionary, result.hiddenBoundingBoxTextTargetClassData, result.makeMaskClassDatas, drawHeatmap, boundingBoxColors, segmentationDrawingModeIsDrawBoundingBox, segmentationDrawingModeIsDrawBoundingBoxName);
                            }
                            else
                            {
                                // In this branch the box flag is false, so the helper returns
                                // right after merging the heatmap.
                                DrawSegmentationTaskResult(segmentationTaskResult, result.heatmap, new Dictionary<ClassData, IList<IBoundingBox>>(), new Dictionary<ClassData, Color>(), new List<ClassData>(), result.makeMaskClassDatas, drawHeatmap, boundingBoxColors, segmentationDrawingModeIsDrawBoundingBox, segmentationDrawingModeIsDrawBoundingBoxName);
                            }
                        }
                        else if (predictionTaskResult is IClassificationTaskResult classificationTaskResult)
                        {
                            // 矩形を描画しない設定の場合は描画対象外の一時コレクションに登録する
                            if (classificationDrawingModeIsDrawBoundingBox)
                            {
                                DrawClassificationTaskResult(classificationTaskResult, result.classBoundingBoxes, result.classColorDictionary, result.hiddenBoundingBoxTextTargetClassData, boundingBoxColors, classificationDrawingModeIsDrawBoundingBoxName, hiddenTaskNames);
                            }
                            else
                            {
                                // Throwaway collections keep classification boxes out of the
                                // published result, although the helper still runs its region loop
                                // over them.
                                DrawClassificationTaskResult(classificationTaskResult, new Dictionary<ClassData, IList<IBoundingBox>>(), new Dictionary<ClassData, Color>(), new List<ClassData>(), boundingBoxColors, classificationDrawingModeIsDrawBoundingBoxName, hiddenTaskNames);
                            }
                        }
                        else if (predictionTaskResult is ITextDetectionTaskResult textDetectionTaskResult)
                        {
                            // Text detection results are skipped entirely when the mode is None,
                            // and no HiddenTargetNames check applies to them.
                            if (!textDetectionDrawingModeIsDrawBoundingBox)
                                continue;

                            DrawTextDetectionTaskResult(textDetectionTaskResult, result.classBoundingBoxes, result.classColorDictionary, result.hiddenBoundingBoxTextTargetClassData, boundingBoxColors, textDetectionDrawingModeIsDrawBoundingBoxText);
                        }
                        else if (predictionTaskResult is IShapeExtractionTaskResult shapeExtractionTaskResult)
                        {
                            if (hiddenTaskNames?.Contains(shapeExtractionTaskResult.TaskName) == true)
                                continue;

                            // 矩形を描画しない設定の場合は描画対象外の一時コレクションに登録する
                            if (shapeExtractionDrawingModeIsDrawBoundingBox)
                            {
                                DrawShapeExtractionTaskResult(shapeExtractionTaskResult, result.classBoundingBoxes, result.classColorDictionary, result.hiddenBoundingBoxTextTargetClassData, result.makeMaskClassDatas, boundingBoxColors, shapeExtractionDrawingModeIsDrawBoundingBox, shapeExtractionDrawingModeIsDrawBoundingBoxName);
                            }
                            else
                            {
                                // With boxes off the helper returns before touching any
                                // collection, so this call adds nothing.
                                DrawShapeExtractionTaskResult(shapeExtractionTaskResult, new Dictionary<ClassData, IList<IBoundingBox>>(), new Dictionary<ClassData, Color>(), new List<ClassData>(), result.makeMaskClassDatas, boundingBoxColors, shapeExtractionDrawingModeIsDrawBoundingBox, shapeExtractionDrawingModeIsDrawBoundingBoxName);
                            }
                        }
                        else if (predictionTaskResult is IScriptTaskResult scriptTaskResult)
                        {
                            // Script results pass the pool-local shapeImage by ref.
                            // DrawScriptTaskResult replaces it when DrawShape is on, and
                            // ScriptHiddenNames filters individual entries inside the result.
                            if (hiddenTaskNames?.Contains(scriptTaskResult.TaskName) != true)
                            {
                                // 矩形を描画しない設定の場合は描画対象外の一時コレクションに登録する
                                if (scriptDrawingModeIsDrawBoundingBox)
                                {
                                    DrawScriptTaskResult(scriptTaskResult, result.classBoundingBoxes, result.classColorDictionary, result.hiddenBoundingBoxTextTargetClassData, result.makeMaskClassDatas, boundingBoxColors, scriptDrawingModeIsDrawBoundingBox, scriptDrawingModeIsDrawBoundingBoxName, drawShape, ref result.shapeImage, imageSize, scriptHiddenNames);
                                }
                                else
                                {
                                    // Boxes are off here, so only the shape section can run. Its
                                    // classes still go into the shared makeMaskClassDatas list.
                                    DrawScriptTaskResult(scriptTaskResult, new Dictionary<ClassData, IList<IBoundingBox>>(), new Dictionary<ClassData, Color>(), new List<ClassData>(), result.makeMaskClassDatas, boundingBoxColors, scriptDrawingModeIsDrawBoundingBox, scriptDrawingModeIsDrawBoundingBoxName, drawShape, ref result.shapeImage, imageSize, scriptHiddenNames);
                                }
                            }
                        }
                    }

                    if (result.heatmap != null)
                    {
                        // When a heatmap exists, its size takes the place of the OriginalImage
                        // size for ImageSize.
                        imageSize = new Size(result.heatmap.Width, result.heatmap.Height);

                        // CreateHeatmapImage converts the merged score map. The using disposes the
                        // result only after the awaited Dispatcher call below has converted it to
                        // a BitmapSource.
                        using var heatmap = result.heatmap.CreateHeatmapImage();

                        // アルファヒートマップを描画する場合にのみ処理する
                        if (drawAlphaHeatmap && result.classBoundingBoxes?.Any() == true)
                        {
                            // Alpha mode, meaning a point heatmap segmentation mode with at least
                            // one box class, limits the heatmap to box areas. The mask starts from
                            // CreateZeroedImage on the merged heatmap, and each box is pasted into
                            // it as a gray rectangle of value 255.
                            using var mask = result.heatmap.CreateZeroedImage();

                            // At most two classes are rasterized at once. Each class works on its
                            // own image, and only the final OR into the shared mask is serialized
                            // by the lock, because every worker writes that same image.
                            var parallel = new ParallelOptions { MaxDegreeOfParallelism = 2 };
                            var maskWidth = mask.Width;
                            var maskHeight = mask.Height;

                            Parallel.ForEach(result.classBoundingBoxes, parallel, bbList =>
                            {
                                // Classes missing from makeMaskClassDatas, which includes every
                                // classification and text detection class, add nothing to the
                                // mask, so their boxes do not reveal heatmap areas.
                                if (result.makeMaskClassDatas.Contains(bbList.Key) == false)
                                    return;

                                // The constructor is called with the height before the width,
                                // matching the mask dimensions read above.
                                using var dummy = new OpenCvImage(maskHeight, maskWidth, 1);
                                foreach (var bb in bbList.Value)
                                {
                                    using var white = OpenCvImage.CreateGrayRectangle(bb.Width, bb.Height, 255);
                                    dummy.PasteRotatedImage(white, bb.X, bb.Y, bb.Angle);
                                }

                                lock (mask)
                                {
                                    mask.BitwiseOR(dummy);
                                }
                            });

                            // CreateAlphaImage combines the colored heatmap with the mask. The
                            // result is converted inside the awaited Dispatcher call before its
                            // using disposes it.
                            using var alphaHeatmap = heatmap.CreateAlphaImage(mask);

                            // Checked just before publishing, so a pass cancelled during the mask
                            // work does not publish its heatmap.
                            if (localToken.IsCancellationRequested)
                                return;

                            await Dispatcher.BeginInvoke((Action)(() =>
                            {
                                HeatmapImage = alphaHeatmap?.ToBitmapSource();
                            }));
                        }
                        else
                        {
                            if (localToken.IsCancellationRequested)
                                return;

                            await Dispatcher.BeginInvoke((Action)(() =>
                            {
                                HeatmapImage = heatmap?.ToBitmapSource();
                            }));
                        }
                    }
                    else
                    {
                        // With no segmentation heatmap in this pass, the previous image is
                        // cleared.
                        await Dispatcher.BeginInvoke((Action)(() =>
                            {
                                HeatmapImage = null;
                            }));
                    }

                    // DrawBoundingBox is true only if some class has at least one box. For
                    // example, classification classes whose regions were all hidden leave only
                    // empty lists and keep it false.
                    drawBoundingBox = false;
                    if (result.classBoundingBoxes?.Any() == true)
                    {
                        if (result.classBoundingBoxes.Any(bbs => bbs.Value?.Any() == true))
                        {
                            drawBoundingBox = true;
                        }
                    }

                    await Dispatcher.BeginInvoke((Action)(() =>
                    {
                        DrawBoundingBox = drawBoundingBox;
                    }));

                    // シェイプ画像を設定する
                    if (drawShape)
                    {
                        // ShapeImage is replaced only when DrawShape is on; otherwise it keeps
                        // whatever an earlier pass set. The conversion runs inside the awaited
                        // call, before the finally disposes result.shapeImage.
                        await Dispatcher.BeginInvoke((Action)(() =>
                        {
                            ShapeImage = result.shapeImage?.ToBitmapSource();
                        }));
                    }
                }
                finally
                {
                    await Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // The token is read again inside the UI callback, so a pass cancelled at
                        // any point before this leaves the published state to the newer pass.
                        if (localToken.IsCancellationRequested)
                            return;

                        // The pass's dictionaries and list are handed to the properties as they
                        // are, so nothing in this pass may change them after this point.
                        ImageSize = imageSize;
                        HiddenBoundingBoxTextTargetClassData = result.hiddenBoundingBoxTextTargetClassData;
                        ClassDataColors = result.classColorDictionary;
                        ClassBoundingBoxes = result.classBoundingBoxes;
                    }));

                    // The native images are disposed only after the awaited Dispatcher call, so
                    // every BitmapSource conversion that used them has already finished.
                    result.heatmap?.Dispose();
                    result.shapeImage?.Dispose();
                }
            });

            await updateCanvasTask.ConfigureAwait(true);

            // Cleared because the using declaration disposes the local source as this method
            // returns, so a later call finds no source to cancel.
            updateCanvasCancellationSource = null;
        }

        /// <summary>
        /// Resets only the heatmap, colors and boxes. ShapeImage, ImageSize, DrawBoundingBox and
        /// the hidden-text list keep their last values.
        /// </summary>
        private void ClearDrawingCanvas()
        {
            HeatmapImage = null;
            ClassDataColors = null;
            ClassBoundingBoxes = null;
        }

        /// <summary>
        /// Merges one segmentation result into the pass. It ORs the score map into the shared
        /// heatmap when requested. Then, if boxes are on, it registers a class named after the task
        /// with its color, a widened box per blob, mask membership and, when names are off, a
        /// hidden-text entry. Keys are added with Add, so an equal key already present in one pass
        /// throws.
        /// </summary>
        private static void DrawSegmentationTaskResult(ISegmentationTaskResult segmentationTaskResult, IImage heatmap, Dictionary<ClassData, IList<IBoundingBox>> classBoundingBoxes, Dictionary<ClassData, Color> classColorDictionary, List<ClassData> hiddenBoundingBoxTextTargetClassData, List<ClassData> makeMaskClassDatas, bool drawHeatmap, IReadOnlyDictionary<string, Color> boundingBoxColors, bool isDrawBoundingBox, bool isDrawBoundingBoxWithNameOnly)
        {
            // The heatmap is required only when merging, because the caller leaves it null while
            // DrawHeatmap is false.
            if (drawHeatmap && heatmap == null) throw new ArgumentNullException(nameof(heatmap));
            if (classBoundingBoxes == null) throw new ArgumentNullException(nameof(classBoundingBoxes));
            if (classColorDictionary == null) throw new ArgumentNullException(nameof(classColorDictionary));
            if (hiddenBoundingBoxTextTargetClassData == null) throw new ArgumentNullException(nameof(hiddenBoundingBoxTextTargetClassData));
            if (makeMaskClassDatas == null) throw new ArgumentNullException(nameof(makeMaskClassDatas));

            // ヒートマップを合成する
            if (drawHeatmap)
            {
                using var image = new OpenCvImage(segmentationTaskResult.ScoreMapImage.ToArray());
                heatmap.BitwiseOR(image);
            }

            var className = segmentationTaskResult.TaskName;
            var classData = new ClassData(className);

            if (!isDrawBoundingBox)
                return;

            // Color choice: a null color map goes straight to the DefaultColors pick. A missing
            // name makes FirstOrDefault return a default pair whose Value equals default(Color),
            // and the check below replaces it. A configured color equal to default(Color) is
            // replaced the same way.
            var boundingBoxColorList = boundingBoxColors?.Values.ToList() ?? new List<Color>();
            var color = boundingBoxColors?.FirstOrDefault(data => data.Key == classData.ClassName).Value ?? DefaultColors.GetDefaultColor(boundingBoxColorList);
            if (color == default(Color))
                color = DefaultColors.GetDefaultColor(boundingBoxColorList);
            classColorDictionary.Add(classData, color);

            // BoundingBoxのリストを作成する
            classBoundingBoxes.Add(classData, new List<IBoundingBox>());
            makeMaskClassDatas.Add(classData);

            // BoundingBoxを設定する
            foreach (var blob in segmentationTaskResult.Blobs)
            {
                // Each blob grows by a tenth of its size on every side, truncated to int. Blob
                // X=50, Y=20, W=100, H=45 gives offsets 10 and 4, so Rect is (40, 16, 120, 54).
                // The doubled amount is truncated separately, so margins can differ by a pixel:
                // here 4 above and 5 below.
                classBoundingBoxes[classData].Add(new BoundingBox()
                {
                    Angle = 0,
                    Rect = new Rectangle(blob.X - (int)(blob.Width * 0.1), blob.Y - (int)(blob.Height * 0.1), blob.Width + (int)(blob.Width * 0.1 * 2), blob.Height + (int)(blob.Height * 0.1 * 2))
                });
            }

            // 症状名を描画しない設定の場合にのみ追加する
            if (isDrawBoundingBoxWithNameOnly == false)
            {
                // Name display is off for this mode, so this class's box label is listed as
                // hidden.
                hiddenBoundingBoxTextTargetClassData.Add(classData);
            }
        }

        /// <summary>
        /// Groups the result's regions by ClassName. Each distinct name gets a color, an empty box
        /// list and, when names are off, a hidden-text entry. Each region not named in
        /// hiddenTaskNames then adds a widened box to its class. These classes never join
        /// makeMaskClassDatas, so they do not shape the alpha heatmap.
        /// </summary>
        private static void DrawClassificationTaskResult(IClassificationTaskResult classificationTaskResult, Dictionary<ClassData, IList<IBoundingBox>> classBoundingBoxes, Dictionary<ClassData, Color> classColorDictionary, List<ClassData> hiddenBoundingBoxTextTargetClassData, IReadOnlyDictionary<string, Color> boundingBoxColors, bool isDrawBoundingBoxWithNameOnly, IReadOnlyCollection<string> hiddenTaskNames)
        {
            if (classBoundingBoxes == null) throw new ArgumentNullException(nameof(classBoundingBoxes));
            if (classColorDictionary == null) throw new ArgumentNullException(nameof(classColorDictionary));
            if (hiddenBoundingBoxTextTargetClassData == null) throw new ArgumentNullException(nameof(hiddenBoundingBoxTextTargetClassData));

            // 領域情報がなければ領域リストを追加する必要はないため終了
            if (classificationTaskResult.Regions?.Any() != true)
                return;

            // クラス名一覧作成
            var classNames = new List<string>();
            // Names keep the order in which they first appear, and that order decides which class
            // receives which default color.
            foreach (var region in classificationTaskResult.Regions)
            {
                // クラス名一覧に含まれないなら追加する
                if (classNames.Contains(region.ClassName) == false)
                    classNames.Add(region.ClassName);
            }

            // 色一覧作成
            var classColors = boundingBoxColors?.Values.ToList() ?? new List<Color>();

            foreach (var className in classNames)
            {
                var classData = new ClassData(className);
                // See the segmentation helper for the fallback rules. Here each chosen color is
                // also appended to classColors, so the next unconfigured class gets its default
                // from a list that already includes it.
                var color = boundingBoxColors?.FirstOrDefault(data => data.Key == classData.ClassName).Value ?? DefaultColors.GetDefaultColor(classColors);
                if (color == default(Color))
                    color = DefaultColors.GetDefaultColor(classColors);

                // 領域リストを作成する
                classBoundingBoxes.Add(classData, new List<IBoundingBox>());

                // 色情報をキー付きで追加する
                classColorDictionary.Add(classData, color);

                // 色情報を一覧に追加する(デフォルト色取得用)
                classColors.Add(color);

                // 症状名を描画しない設定の場合はリストに含める
                if (isDrawBoundingBoxWithNameOnly == false)
                {
                    hiddenBoundingBoxTextTargetClassData.Add(classData);
                }
            }

            // 領域を分類してキーと紐づく領域リストに追加していく
            foreach (var region in classificationTaskResult.Regions)
            {
                // A region is skipped when its ClassName appears in the hidden task names. Its
                // class still keeps its color and its box list, which may end up empty.
                if (hiddenTaskNames?.Contains(region.ClassName) == true)
                    continue;

                // リスト内に保持している領域が存在する場合は領域リストに追加する
                var key = classBoundingBoxes.Keys.FirstOrDefault(data => data.ClassName == region.ClassName);
                // The Keys search matches by ClassName. Every region name was registered by the
                // first loop, so a key is found for each region reaching this point.
                if (key != null)
                {
                    // The margin is a tenth of the shorter side, truncated. W=80, H=35 gives 35,
                    // then 3, so CreateBoundingBox grows the box by 3 on every side to (X-3, Y-3,
                    // 86, 41).
                    var lineWidth = region.BoundingBox.Width < region.BoundingBox.Height
                        ? region.BoundingBox.Width
                        : region.BoundingBox.Height;
                    lineWidth = (int)(lineWidth * 0.1);

                    classBoundingBoxes[key].Add(CreateBoundingBox(region.BoundingBox, lineWidth));
                }
            }
        }

        /// <summary>
        /// Registers every text item of every region as its own class keyed by the item text. All
        /// items share one color looked up by the task name, and each gets a box widened like a
        /// classification box. Keys are added with Add, so equal item texts in one pass throw. Text
        /// classes never join makeMaskClassDatas.
        /// </summary>
        private static void DrawTextDetectionTaskResult(ITextDetectionTaskResult textDetectionTaskResult, Dictionary<ClassData, IList<IBoundingBox>> classBoundingBoxes, Dictionary<ClassData, Color> classColorDictionary, List<ClassData> hiddenBoundingBoxTextTargetClassData, IReadOnlyDictionary<string, Color> boundingBoxColors, bool isDrawBoundingBoxWithNameOnly)
        {
            if (textDetectionTaskResult == null) throw new ArgumentNullException(nameof(textDetectionTaskResult));

            if (classBoundingBoxes == null) throw new ArgumentNullException(nameof(classBoundingBoxes));
            if (classColorDictionary == null) throw new ArgumentNullException(nameof(classColorDictionary));

            if (hiddenBoundingBoxTextTargetClassData == null) throw new ArgumentNullException(nameof(hiddenBoundingBoxTextTargetClassData));

            // 領域情報がなければ領域リストを追加する必要はないため終了
            if (textDetectionTaskResult.Regions.Any() == false)
                return;

            var boundingBoxColorList = boundingBoxColors?.Values.ToList() ?? new List<Color>();
            // The color lookup uses the task name, not the item text, so every item of this result
            // is drawn in the same color.
            var color = boundingBoxColors?.FirstOrDefault(data => data.Key == textDetectionTaskResult.TaskName).Value ?? DefaultColors.GetDefaultColor(boundingBoxColorList);
            if (color == default(Color))
                color = DefaultColors.GetDefaultColor(boundingBoxColorList);

            foreach (var region in textDetectionTaskResult.Regions)
            {
                foreach (var regionItem in region.Items)
                {
                    var classData = new ClassData(regionItem.Text);
                    classColorDictionary.Add(classData, color);
                    classBoundingBoxes.Add(classData, new List<IBoundingBox>());

                    if (isDrawBoundingBoxWithNameOnly == false)
                    {
                        hiddenBoundingBoxTextTargetClassData.Add(classData);
                    }

                    var lineWidth = regionItem.BoundingBox.Width < regionItem.BoundingBox.Height
                        ? regionItem.BoundingBox.Width
                        : regionItem.BoundingBox.Height;
                    lineWidth = (int)(lineWidth * 0.1);

                    classBoundingBoxes[classData].Add(CreateBoundingBox(regionItem.BoundingBox, lineWidth));
                }
            }
        }

        /// <summary>
        /// Follows the segmentation box path without a heatmap. When boxes are on, a class named
        /// after the task gets a color, widened blob boxes, mask membership and, optionally, a
        /// hidden-text entry. When boxes are off, nothing is recorded.
        /// </summary>
        private static void DrawShapeExtractionTaskResult(IShapeExtractionTaskResult shapeExtractionTaskResult, Dictionary<ClassData, IList<IBoundingBox>> classBoundingBoxes, Dictionary<ClassData, Color> classColorDictionary, List<ClassData> hiddenBoundingBoxTextTargetClassData, List<ClassData> makeMaskClassDatas, IReadOnlyDictionary<string, Color> boundingBoxColors, bool isDrawBoundingBox, bool isDrawBoundingBoxWithNameOnly)
        {
            if (classBoundingBoxes == null) throw new ArgumentNullException(nameof(classBoundingBoxes));
            if (classColorDictionary == null) throw new ArgumentNullException(nameof(classColorDictionary));

            if (hiddenBoundingBoxTextTargetClassData == null) throw new ArgumentNullException(nameof(hiddenBoundingBoxTextTargetClassData));
            if (makeMaskClassDatas == null) throw new ArgumentNullException(nameof(makeMaskClassDatas));

            var className = shapeExtractionTaskResult.TaskName;
            var classData = new ClassData(className);
            if (!isDrawBoundingBox)
                return;

            var boundingBoxColorList = boundingBoxColors?.Values.ToList() ?? new List<Color>();
            var color = boundingBoxColors?.FirstOrDefault(data => data.Key == classData.ClassName).Value ?? DefaultColors.GetDefaultColor(boundingBoxColorList);
            if (color == default(Color))
                color = DefaultColors.GetDefaultColor(boundingBoxColorList);
            classColorDictionary.Add(classData, color);

            // BoundingBoxのリストを作成する
            classBoundingBoxes.Add(classData, new List<IBoundingBox>());
            makeMaskClassDatas.Add(classData);

            // BoundingBoxを設定する
            foreach (var blob in shapeExtractionTaskResult.Blobs)
            {
                classBoundingBoxes[classData].Add(new BoundingBox()
                {
                    Angle = 0,
                    Rect = new Rectangle(blob.X - (int)(blob.Width * 0.1), blob.Y - (int)(blob.Height * 0.1), blob.Width + (int)(blob.Width * 0.1 * 2), blob.Height + (int)(blob.Height * 0.1 * 2))
                });
            }

            // 症状名を描画しない設定の場合にのみ追加する
            if (isDrawBoundingBoxWithNameOnly == false)
            {
                hiddenBoundingBoxTextTargetClassData.Add(classData);
            }
        }

        /// <summary>
        /// Builds two things from one script result. With boxes on, each BlobsDictionary entry not
        /// in hiddenScriptNames becomes a class with its own color and widened blob boxes. With
        /// shapes on, each visible point-pair and line-pair entry gets a color and an empty box
        /// list, and its segments are drawn into a gray mask and a color image, which are then
        /// combined into shapeImage.
        /// </summary>
        private static void DrawScriptTaskResult(IScriptTaskResult scriptTaskResult, Dictionary<ClassData, IList<IBoundingBox>> classBoundingBoxes, Dictionary<ClassData, Color> classColorDictionary, List<ClassData> hiddenBoundingBoxTextTargetClassData, List<ClassData> makeMaskClassDatas, IReadOnlyDictionary<string, Color> boundingBoxColors, bool isDrawBoundingBox, bool isDrawBoundingBoxWithNameOnly, bool isDrawShape, ref IImage shapeImage, Size imageSize, IReadOnlyCollection<string> hiddenScriptNames)
        {
            if (classBoundingBoxes == null) throw new ArgumentNullException(nameof(classBoundingBoxes));
            if (classColorDictionary == null) throw new ArgumentNullException(nameof(classColorDictionary));

            if (hiddenBoundingBoxTextTargetClassData == null) throw new ArgumentNullException(nameof(hiddenBoundingBoxTextTargetClassData));
            if (makeMaskClassDatas == null) throw new ArgumentNullException(nameof(makeMaskClassDatas));

            var boundingBoxColorList = boundingBoxColors?.Values.ToList() ?? new List<Color>();

            // ブロブ座標
            if (isDrawBoundingBox)
            {
                foreach (var blobsItem in scriptTaskResult.BlobsDictionary)
                {
                    var name = blobsItem.Key;

                    if (hiddenScriptNames?.Contains(name) == true)
                        continue;

                    var color = boundingBoxColors?.FirstOrDefault(data => data.Key == name).Value ?? DefaultColors.GetDefaultColor(boundingBoxColorList);
                    if (color == default(Color))
                        color = DefaultColors.GetDefaultColor(boundingBoxColorList);
                    // Appending each chosen color makes the next default pick see it, so
                    // unconfigured names within this result can receive different colors.
                    boundingBoxColorList.Add(color);

                    // Names must be unique across the blob, point and line dictionaries when both
                    // sections run, and unique across tasks, because Add throws on an equal key.
                    // Only blob classes can be listed for hidden text.
                    var classData = new ClassData(name);
                    classColorDictionary.Add(classData, color);
                    classBoundingBoxes.Add(classData, new List<IBoundingBox>());
                    makeMaskClassDatas.Add(classData);

                    if (isDrawBoundingBoxWithNameOnly == false)
                    {
                        hiddenBoundingBoxTextTargetClassData.Add(classData);
                    }

                    foreach (var blob in blobsItem.Value)
                    {
                        classBoundingBoxes[classData].Add(new BoundingBox()
                        {
                            Angle = 0,
                            Rect = new Rectangle(blob.X - (int)(blob.Width * 0.1), blob.Y - (int)(blob.Height * 0.1), blob.Width + (int)(blob.Width * 0.1 * 2), blob.Height + (int)(blob.Height * 0.1 * 2))
                        });
                    }
                }
            }

            // シェイプ座標
            if (isDrawShape)
            {
                // `nothing` holds White. It is drawn into the gray mask wherever a segment is
                // drawn, while the color image receives the class color at the same spots.
                var nothing = System.Drawing.Color.White;

                // Both canvases use imageSize, the OriginalImage pixel size read at the start of
                // the pass, which is (0,0) when there is no OriginalImage.
                using var grayImage = OpenCvImage.CreateGrayRectangle(imageSize, 0);
                using var colorImage = OpenCvImage.CreateZeroedImage(imageSize, 3);
                foreach (var pointsItem in scriptTaskResult.PointPairsDictionary)
                {
                    var name = pointsItem.Key;

                    if (hiddenScriptNames?.Contains(name) == true)
                        continue;

                    var color = boundingBoxColors?.FirstOrDefault(data => data.Key == name).Value ?? DefaultColors.GetDefaultColor(boundingBoxColorList);
                    if (color == default(Color))
                        color = DefaultColors.GetDefaultColor(boundingBoxColorList);
                    boundingBoxColorList.Add(color);

                    var classData = new ClassData(name);
                    classColorDictionary.Add(classData, color);
                    classBoundingBoxes.Add(classData, new List<IBoundingBox>());
                    makeMaskClassDatas.Add(classData);

                    foreach (var point in pointsItem.Value)
                    {
                        // The int casts truncate toward zero, so (12.7, 3.2) becomes (12, 3).
                        var point0 = new Point((int)point.Point0.X, (int)point.Point0.Y);
                        var point1 = new Point((int)point.Point1.X, (int)point.Point1.Y);

                        grayImage.DrawLine(point0, point1, nothing, 3);
                        colorImage.DrawLine(point0, point1, ColorConverter.ToDrawingColor(color), 3);
                    }
                }

                foreach (var linesItem in scriptTaskResult.LinePairsDictionary)
                {
                    var name = linesItem.Key;

                    if (hiddenScriptNames?.Contains(name) == true)
                        continue;

                    var color = boundingBoxColors?.FirstOrDefault(data => data.Key == name).Value ?? DefaultColors.GetDefaultColor(boundingBoxColorList);
                    if (color == default(Color))
                        color = DefaultColors.GetDefaultColor(boundingBoxColorList);
                    boundingBoxColorList.Add(color);

                    var classData = new ClassData(name);
                    classColorDictionary.Add(classData, color);
                    classBoundingBoxes.Add(classData, new List<IBoundingBox>());
                    makeMaskClassDatas.Add(classData);

                    foreach (var line in linesItem.Value)
                    {
                        // Each line item carries two point pairs, and each pair becomes one
                        // segment, so every item draws two segments on both images.
                        var chinPoint0 = new Point((int)line.PointPair0.Point0.X, (int)line.PointPair0.Point0.Y);
                        var chinPoint1 = new Point((int)line.PointPair0.Point1.X, (int)line.PointPair0.Point1.Y);
                        var upperLipPoint0 = new Point((int)line.PointPair1.Point0.X, (int)line.PointPair1.Point0.Y);
                        var upperLipPoint1 = new Point((int)line.PointPair1.Point1.X, (int)line.PointPair1.Point1.Y);

                        grayImage.DrawLine(chinPoint0, chinPoint1, nothing, 3);
                        grayImage.DrawLine(upperLipPoint0, upperLipPoint1, nothing, 3);

                        colorImage.DrawLine(chinPoint0, chinPoint1, ColorConverter.ToDrawingColor(color), 3);
                        colorImage.DrawLine(upperLipPoint0, upperLipPoint1, ColorConverter.ToDrawingColor(color), 3);
                    }
                }

                // CreateAlphaImage combines the color drawing with the gray mask. When several
                // script results draw shapes in one pass, each call replaces the ref argument.
                shapeImage = colorImage.CreateAlphaImage(grayImage);
            }
        }

        /// <summary>
        /// Converts a Runtime.IBoundingBox result box into a core BoundingBox widened by lineWidth
        /// on every side, so width and height grow by twice that amount. Angle is not set here.
        /// With the default lineWidth of 0, the rectangle keeps the same position and size.
        /// </summary>
        private static IBoundingBox CreateBoundingBox(Runtime.IBoundingBox boundingBox, int lineWidth = 0)
        {
            return new BoundingBox()
            {
                Rect = new Rectangle(
                    boundingBox.X - lineWidth,
                    boundingBox.Y - lineWidth,
                    boundingBox.Width + (lineWidth * 2),
                    boundingBox.Height + (lineWidth * 2))
            };
        }

        /// <summary>
        ///     選択された領域の矩形描画枠の描画情報を更新する
        /// </summary>
        private void PredictionResultRegionsViewerOnPredictionResultRegionSelected(object s, EventArgs e)
        {
            // The previous selection is cleared first, so a null selection, or one that is not a
            // PredictionResultRegion, leaves no box shown.
            SelectedRegionBoxes = null;
            IsViewSelectedRegion = false;

            if (!(PredictionResultRegionsViewer?.SelectedRegion is PredictionResultRegion region))
                return;

            // Builds one box centered on the region. For X=10, Y=20, W=50, H=30 the center is (35,
            // 35); lineScale 0.1 makes the size 60 by 36, giving Rect (5, 17, 60, 36). Integer
            // division rounds odd halves down, so W=51 still gives a center X of 10+25.
            var p = new Point(region.X + (region.Width / 2), region.Y + (region.Height / 2));

            var width = region.Width + (int)(region.Width * lineScale * 2);
            var height = region.Height + (int)(region.Height * lineScale * 2);

            // A RegionCropSize from the regions viewer replaces the computed size but keeps the
            // same center.
            if (PredictionResultRegionsViewer.RegionCropSize is Size cropSize)
            {
                width = cropSize.Width;
                height = cropSize.Height;
            }

            // Keyed by selectedClassData, so it pairs with the single entry in
            // SelectedRegionColors.
            var bbs = new Dictionary<ClassData, IList<IBoundingBox>>() { { selectedClassData, new List<IBoundingBox>() { new BoundingBox() { Angle = 0, Rect = new Rectangle(p.X - (width / 2), p.Y - (height / 2), width, height) } } } };

            IsViewSelectedRegion = true;

            SelectedRegionBoxes = bbs;
        }

        #endregion 矩形座標の更新

        /// <summary>
        /// True only when a segmentation result exists and the mode is one of the two Point heatmap
        /// modes. The pass then limits the heatmap to the box areas of mask classes.
        /// </summary>
        private bool DrawAlphaHeatmap
        {
            get
            {
                if (PredictionTaskResults?.FirstOrDefault(data => data is ISegmentationTaskResult) is ISegmentationTaskResult segmentationResult)
                {
                    if (this.SegmentationDrawingMode == SegmentationDrawingMode.PointHeatmapAndBoundingBoxWithName || this.SegmentationDrawingMode == SegmentationDrawingMode.PointHeatmapAndBoundingBox)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
