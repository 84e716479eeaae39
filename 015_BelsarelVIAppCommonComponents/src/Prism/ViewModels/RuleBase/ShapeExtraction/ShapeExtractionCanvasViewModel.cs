/*
 * Drives a canvas that previews a shape-extraction rule chain: it merges the contours made from
 * each processing image buffer into one input list, runs the blocks before the selected one to get
 * that block's input, then runs the selected block alone and renders its result. The result is
 * shown in two ways: a full-image overlay built by CreateBackgroundPainter, and one cropped
 * thumbnail per input contour, keyed by contour Id, whose overlay, value and order
 * UpdateContourViewModels refreshes. Initialize must build the input list, the thumbnails and the
 * previous-block result in that order, because each later step reads what the earlier one stored.
 * IsNeedUpdateContourViewModels is raised only around ProcessSelectedBlock calls to tell it
 * whether to refresh thumbnails. Each color property has a matching dialog command that stores the
 * chosen color and reprocesses the selected block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Imaging;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Belsarel.VI.App.Common.Components.ViewModels;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    public class ShapeExtractionCanvasViewModel : RuleBaseCanvasViewModel
    {
        #region Property

        /// <summary>
        /// 入力輪郭群
        /// </summary>
        public ContourList InputContourList
        {
            get => _InputContourList;
            // Disposes the list being replaced before storing the new one, so this view model owns
            // whichever list it holds; Release later disposes the last one through the backing
            // field.
            private set
            {
                _InputContourList?.Dispose();
                SetProperty(ref _InputContourList, value);
            }
        }
        private ContourList _InputContourList;

        /// <summary>
        /// 1つ前のブロックの輪郭群
        /// </summary>
        public ContourList PreviousContourList
        {
            get => _PreviousContourList;
            // Same ownership rule as InputContourList: the old previous-block result is disposed
            // on replacement. ProcessSelectedBlock reads the backing field directly as its input.
            private set
            {
                _PreviousContourList?.Dispose();
                SetProperty(ref _PreviousContourList, value);
            }
        }
        private ContourList _PreviousContourList;

        /// <summary>
        /// 画像表示用の輪郭群
        /// </summary>
        public List<ContourViewModel> ContourViewModels
        {
            get => _ContourViewModels;
            // Only replacing the list reference raises change notification; edits made in place,
            // such as sorting, do not, which is why UpdateContourViewModels reassigns the list at
            // its end.
            private set => SetProperty(ref _ContourViewModels, value);
        }
        private List<ContourViewModel> _ContourViewModels;

        /// <summary>
        /// 輪郭IDごとの表示用輪郭
        /// </summary>
        private Dictionary<int, ContourViewModel> _ContourViewModelDictionary;

        /// <summary>
        /// 入力された輪郭群を作成する処理時間
        /// </summary>
        public int InputContourProcessTime
        {
            get => _InputContourProcessTime;
            // Holds only the time spent building the input contour list; ProcessPreviousBlock adds
            // it into PreviousProcessTime so the shown totals include it.
            set => SetProperty(ref _InputContourProcessTime, value);
        }
        private int _InputContourProcessTime;

        /// <summary>
        /// 穴を扱っているか
        /// </summary>
        private bool _HaveHoles;

        /// <summary>
        /// 描画する線の太さ
        /// </summary>
        public int Thickness
        {
            get => _Thickness;
            // A new thickness rebuilds every contour thumbnail and reruns the selected block, so
            // both the thumbnails and the full-image overlay are redrawn; this relies on
            // InputContourList already existing, since CreateContourViewModels walks its contours.
            set
            {
                SetProperty(ref _Thickness, value);
                CreateContourViewModels();
                ProcessSelectedBlock();
            }
        }
        /// <summary>
        /// The configured width is not drawn as is: each draw call uses Thickness / 2 + 1 with
        /// integer division, so the default 3 draws with 2 and the largest list entry, 51, draws
        /// with 26.
        /// </summary>
        private int _Thickness = 3;

        /// <summary>
        /// 描画する線の太さリスト
        /// </summary>
        public static List<int> ThicknessList => new List<int>() { 1, 3, 5, 7, 9, 11, 13, 15, 17, 19, 21, 31, 41, 51 };

        /// <summary>
        /// 輪郭の色
        /// </summary>
        public Color ContourColor
        {
            get => _ContourColor;
            // Also raises a change for ContourBrush, because that brush is built from the color on
            // every read and has no setter of its own to notify bindings; every color property
            // below follows the same pattern.
            set
            {
                SetProperty(ref _ContourColor, value);
                RaisePropertyChanged(nameof(ContourBrush));
            }
        }
        /// <summary>
        /// Contour outlines default to red; both the full-image overlay and each thumbnail draw the
        /// outline in this color.
        /// </summary>
        private Color _ContourColor = Color.Red;

        /// <summary>
        /// 輪郭のブラシ
        /// </summary>
        public System.Windows.Media.Brush ContourBrush => new System.Windows.Media.SolidColorBrush(_ContourColor.ToMediaColor());

        /// <summary>
        /// フィットラインの色
        /// </summary>
        public Color FitLineColor
        {
            get => _FitLineColor;
            set
            {
                SetProperty(ref _FitLineColor, value);
                RaisePropertyChanged(nameof(FitLineBrush));
            }
        }
        /// <summary>
        /// Colors the fitted line of a Linearity overlay, while BorderLineColor colors the upper
        /// and lower lines drawn beside it.
        /// </summary>
        private Color _FitLineColor = Color.Green;

        /// <summary>
        /// フィットラインのブラシ
        /// </summary>
        public System.Windows.Media.Brush FitLineBrush => new System.Windows.Media.SolidColorBrush(_FitLineColor.ToMediaColor());

        /// <summary>
        /// 境界線の色
        /// </summary>
        public Color BorderLineColor
        {
            get => _BorderLineColor;
            set
            {
                SetProperty(ref _BorderLineColor, value);
                RaisePropertyChanged(nameof(BorderLineBrush));
            }
        }
        /// <summary>
        /// Used for both the upper and the lower line of a Linearity overlay, in the full image and
        /// in thumbnails.
        /// </summary>
        private Color _BorderLineColor = Color.Blue;

        /// <summary>
        /// 境界線のブラシ
        /// </summary>
        public System.Windows.Media.Brush BorderLineBrush => new System.Windows.Media.SolidColorBrush(_BorderLineColor.ToMediaColor());

        /// <summary>
        /// 内接円の色
        /// </summary>
        public Color InscribedCircleColor
        {
            get => _InscribedCircleColor;
            set
            {
                SetProperty(ref _InscribedCircleColor, value);
                RaisePropertyChanged(nameof(InscribedCircleBrush));
            }
        }
        /// <summary>
        /// Inscribed and circumscribed circles of a Roundness overlay get separate colors,
        /// defaulting to green and blue, so the two stay distinguishable.
        /// </summary>
        private Color _InscribedCircleColor = Color.Green;

        /// <summary>
        /// 内接円のブラシ
        /// </summary>
        public System.Windows.Media.Brush InscribedCircleBrush => new System.Windows.Media.SolidColorBrush(_InscribedCircleColor.ToMediaColor());

        /// <summary>
        /// 外接円の色
        /// </summary>
        public Color CircumscribedCircleColor
        {
            get => _CircumscribedCircleColor;
            set
            {
                SetProperty(ref _CircumscribedCircleColor, value);
                RaisePropertyChanged(nameof(CircumscribedCircleBrush));
            }
        }
        private Color _CircumscribedCircleColor = Color.Blue;

        /// <summary>
        /// 外接円のブラシ
        /// </summary>
        public System.Windows.Media.Brush CircumscribedCircleBrush => new System.Windows.Media.SolidColorBrush(_CircumscribedCircleColor.ToMediaColor());

        /// <summary>
        /// 穴の色
        /// </summary>
        public Color HolesColor
        {
            get => _HolesColor;
            set
            {
                SetProperty(ref _HolesColor, value);
                RaisePropertyChanged(nameof(HolesBrush));
            }
        }
        private Color _HolesColor = Color.Green;

        /// <summary>
        /// 穴のブラシ
        /// </summary>
        public System.Windows.Media.Brush HolesBrush => new System.Windows.Media.SolidColorBrush(_HolesColor.ToMediaColor());

        /// <summary>
        /// ConvexHullの色
        /// </summary>
        public Color ConvexHullColor
        {
            get => _ConvexHullColor;
            set
            {
                SetProperty(ref _ConvexHullColor, value);
                RaisePropertyChanged(nameof(ConvexHullBrush));
            }
        }
        private Color _ConvexHullColor = Color.Blue;

        /// <summary>
        /// ConvexHullのブラシ
        /// </summary>
        public System.Windows.Media.Brush ConvexHullBrush => new System.Windows.Media.SolidColorBrush(_ConvexHullColor.ToMediaColor());

        /// <summary>
        /// 線長の色
        /// </summary>
        public Color LineLengthColor
        {
            get => _LineLengthColor;
            set
            {
                SetProperty(ref _LineLengthColor, value);
                RaisePropertyChanged(nameof(LineLengthBrush));
            }
        }
        private Color _LineLengthColor = Color.Green;

        /// <summary>
        /// 線長のブラシ
        /// </summary>
        public System.Windows.Media.Brush LineLengthBrush => new System.Windows.Media.SolidColorBrush(_LineLengthColor.ToMediaColor());

        /// <summary>
        /// ポリゴン近似値の色
        /// </summary>
        public Color PolygonApproximationColor
        {
            get => _PolygonApproximationColor;
            set
            {
                SetProperty(ref _PolygonApproximationColor, value);
                RaisePropertyChanged(nameof(PolygonApproximationBrush));
            }
        }
        private Color _PolygonApproximationColor = Color.Green;

        /// <summary>
        /// ポリゴン近似値のブラシ
        /// </summary>
        public System.Windows.Media.Brush PolygonApproximationBrush => new System.Windows.Media.SolidColorBrush(_PolygonApproximationColor.ToMediaColor());

        /// <summary>
        /// 最遠値の色
        /// </summary>
        public Color FarthestDistanceColor
        {
            get => _FarthestDistanceColor;
            set
            {
                SetProperty(ref _FarthestDistanceColor, value);
                RaisePropertyChanged(nameof(FarthestDistanceBrush));
            }
        }
        private Color _FarthestDistanceColor = Color.Green;

        /// <summary>
        /// 最遠値のブラシ
        /// </summary>
        public System.Windows.Media.Brush FarthestDistanceBrush => new System.Windows.Media.SolidColorBrush(_FarthestDistanceColor.ToMediaColor());

        /// <summary>
        /// 線の斜め角度の色
        /// </summary>
        public Color LineSlopeColor
        {
            get => _LineSlopeColor;
            set
            {
                SetProperty(ref _LineSlopeColor, value);
                RaisePropertyChanged(nameof(LineSlopeBrush));
            }
        }
        private Color _LineSlopeColor = Color.Green;

        /// <summary>
        /// 線の斜め角度のブラシ
        /// </summary>
        public System.Windows.Media.Brush LineSlopeBrush => new System.Windows.Media.SolidColorBrush(_LineSlopeColor.ToMediaColor());

        /// <summary>
        /// 現在選択されている形状抽出の種類
        /// </summary>
        public ShapeExtractionMethod ShapeExtractionMethod
        {
            get => _ShapeExtractionMethod;
            // Copied from the selected block at the end of each successful ProcessSelectedBlock
            // run, so it reflects the block last shown rather than being an input this view model
            // reads.
            set => SetProperty(ref _ShapeExtractionMethod, value);
        }
        private ShapeExtractionMethod _ShapeExtractionMethod;

        /// <summary>
        /// 更新する必要があるか
        /// </summary>
        public bool IsNeedUpdateContourViewModels
        {
            get => _IsNeedUpdateContourViewModels;
            // Read only inside ProcessSelectedBlock, where true also refreshes thumbnails through
            // UpdateContourViewModels. Initialize, ChangeBlock and UpdateParameter set it just
            // before that call and clear it right after.
            set => SetProperty(ref _IsNeedUpdateContourViewModels, value);
        }
        private bool _IsNeedUpdateContourViewModels;

        /// <summary>
        /// 有効内包領域数
        /// </summary>
        public int IsEnabledRegionCount
        {
            get => _IsEnabledRegionCount;
            // Set twice per full refresh: CreateContourViewModels stores the thumbnail count, then
            // ProcessSelectedBlock overwrites it with the enabled-contour count of the selected
            // block's output.
            set => SetProperty(ref _IsEnabledRegionCount, value);
        }
        private int _IsEnabledRegionCount;

        #endregion

        #region Region meta data

        /// <summary>
        /// 領域名
        /// </summary>
        protected override string RegionName => _RegionName;
        /// <summary>
        /// Fixed region name for this canvas, handed to the base class through the RegionName
        /// override.
        /// </summary>
        private readonly string _RegionName = RegionNames.ShapeExtractionConnectionContent;

        #endregion

        #region Command

        /// <summary>
        /// 色選択のコマンド
        /// </summary>
        public DelegateCommand SelectContourColorCommand { get; }

        /// <summary>
        /// フィットラインの色選択のコマンド
        /// </summary>
        public DelegateCommand SelectFitLineColorCommand { get; }

        /// <summary>
        /// 境界線の色選択のコマンド
        /// </summary>
        public DelegateCommand SelectBorderLineColorCommand { get; }

        /// <summary>
        /// 内接円の色選択のコマンド
        /// </summary>
        public DelegateCommand SelectInscribedCircleColorCommand { get; }

        /// <summary>
        /// 外接円の色選択のコマンド
        /// </summary>
        public DelegateCommand SelectCircumscribedCircleColorCommand { get; }

        /// <summary>
        /// 穴の色選択のコマンド
        /// </summary>
        public DelegateCommand SelectHolesColorCommand { get; }

        /// <summary>
        /// 凸包の色選択コマンド
        /// </summary>
        public DelegateCommand SelectConvexHullColorCommand { get; }

        /// <summary>
        /// 線長の色選択コマンド
        /// </summary>
        public DelegateCommand SelectLineLengthColorCommand { get; }

        /// <summary>
        /// ポリゴンの色選択コマンド
        /// </summary>
        public DelegateCommand SelectPolygonApproximationColorCommand { get; }

        /// <summary>
        /// 最遠値の色選択コマンド
        /// </summary>
        public DelegateCommand SelectFarthestDistanceColorCommand { get; }

        /// <summary>
        /// 線の斜め角度色選択コマンド
        /// </summary>
        public DelegateCommand SelectLineSlopeColorCommand { get; }

        #endregion

        /// <summary>
        /// Passes the region manager and resource reader to the base class and wires each color
        /// command to its dialog method.
        /// </summary>
        public ShapeExtractionCanvasViewModel(IRegionManager regionManager, IResourceReader resourceReader)
            : base(regionManager, resourceReader)
        {
            // Starts with an empty list so bindings and UpdateContourViewModels see a list rather
            // than null before Initialize runs.
            ContourViewModels = new List<ContourViewModel>();

            // Each command opens the color dialog for one color property; none has a can-execute
            // condition, so they are always enabled.
            SelectContourColorCommand = new DelegateCommand(SelectContourColor);
            SelectFitLineColorCommand = new DelegateCommand(SelectFitLineColor);
            SelectBorderLineColorCommand = new DelegateCommand(SelectBorderLineColor);
            SelectInscribedCircleColorCommand = new DelegateCommand(SelectInscribedCircleColor);
            SelectCircumscribedCircleColorCommand = new DelegateCommand(SelectCircumscribedCircleColor);
            SelectHolesColorCommand = new DelegateCommand(SelectHolesColor);
            SelectConvexHullColorCommand = new DelegateCommand(SelectConvexHullColor);
            SelectLineLengthColorCommand = new DelegateCommand(SelectLineLengthColor);
            SelectPolygonApproximationColorCommand = new DelegateCommand(SelectPolygonApproximationColor);
            SelectFarthestDistanceColorCommand = new DelegateCommand(SelectFarthestDistanceColor);
            SelectLineSlopeColorCommand = new DelegateCommand(SelectLineSlopeColor);
        }

        /// <summary>
        /// 入力輪郭群を作成する
        /// </summary>
        private void CreateInputContourList()
        {
            try
            {
                // The data list is rebuilt from the current block settings on every call rather
                // than cached.
                var ruleBaseDataList = RuleBaseBlockList.CreateRuleBaseDataList();

                // Timing covers creating input data for every buffer and merging their contours,
                // and the result ends up in InputContourProcessTime.
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                // Each processing image buffer yields one input data object, in buffer order.
                var ruleBaseInputDataList = ProcessingImageBuffers
                    .Select(processingImageBuffer => ruleBaseDataList.CreateInputData(processingImageBuffer))
                    .ToList();

                // Contours from all buffers are merged into one list; with no buffers or no
                // matching inputs the list stays empty and later steps produce no thumbnails.
                var contourList = new ContourList();

                foreach (var ruleBaseInputData in ruleBaseInputDataList)
                {
                    // The type pattern skips input data that is not shape extraction, so other
                    // kinds of input never throw here and simply add no contours.
                    if (!(ruleBaseInputData is ShapeExtractionInputData inputData)) continue;

                    foreach (var contour in inputData.ContourList.Contours)
                    {
                        contourList.Add(contour);
                    }
                }
                stopwatch.Stop();
                InputContourProcessTime = (int)stopwatch.ElapsedMilliseconds;

                // Assigning through the property disposes the list built by the previous call.
                InputContourList = contourList;
            }
            catch (Exception e)
            {
                // Failures are logged and rethrown, so the caller's handling decides what the user
                // sees.
                LogManager.Logger.Error(
                    "ShapeExtractionCanvasViewModel.CreateContourList(): Shape extraction canvas view model failed create input contour list.",
                    e);
                throw;
            }
        }

        /// <summary>
        /// 背景パネルを作成する
        /// </summary>
        private void CreateBackgroundPainter(ContourList contourList)
        {
            // Nothing is drawn if the selected block's parameter is not a shape-extraction
            // parameter, and the previous ProcessingImageSource stays in place.
            if (!(RuleBaseBlockList.SelectedRuleBaseBlock.RuleBaseParameter is ShapeExtractionParameter parameter)) return;

            try
            {
                // Halves the user thickness: Thickness 5 gives 5 / 2 + 1 = 3 pixels, and Thickness
                // 1 gives 1.
                var thickness = Thickness / 2 + 1;

                // Two full-size zeroed images are drawn in step: the single-channel mask marks
                // every drawn pixel with MaskEnableColor, and the color image carries the user
                // colors at the same pixels, so the alpha image built from them shows only the
                // drawn shapes.
                using var mask = OriginalImage.CreateZeroedImage(GrayChannels);
                using var bgr = OriginalImage.CreateZeroedImage(ColorChannels);
                // Contour outlines are drawn for every method; the switch only adds the method's
                // own overlay on top of them.
                contourList.DrawContours(mask, MaskEnableColor, thickness);
                contourList.DrawContours(bgr, ContourColor, thickness);

                // Methods with no case here, such as Original, InputContour, Area, ContourLength
                // and Circularity, get outlines only.
                switch (parameter.ShapeExtractionMethod)
                {
                    case ShapeExtractionMethod.Holes:
                        contourList.DrawHoles(mask, MaskEnableColor, thickness);
                        contourList.DrawHoles(bgr, HolesColor, thickness);
                        break;
                    case ShapeExtractionMethod.Roundness:
                        // Both circle colors in the mask are MaskEnableColor because the mask only
                        // records coverage, not hue.
                        contourList.DrawRoundness(mask, MaskEnableColor, MaskEnableColor, thickness);
                        contourList.DrawRoundness(bgr, InscribedCircleColor, CircumscribedCircleColor, thickness);
                        break;
                    case ShapeExtractionMethod.Linearity:
                        contourList.DrawLinearity(mask, MaskEnableColor, MaskEnableColor, thickness);
                        contourList.DrawLinearity(bgr, FitLineColor, BorderLineColor, thickness);
                        break;
                    case ShapeExtractionMethod.ConvexHull:
                        contourList.DrawConvexHull(mask, MaskEnableColor, thickness);
                        contourList.DrawConvexHull(bgr, ConvexHullColor, thickness);
                        break;
                    case ShapeExtractionMethod.LineLength:
                        contourList.DrawLineLength(mask, MaskEnableColor, thickness);
                        contourList.DrawLineLength(bgr, LineLengthColor, thickness);
                        break;
                    case ShapeExtractionMethod.Polygon:
                        contourList.DrawPolygonApproximation(mask, MaskEnableColor, thickness);
                        contourList.DrawPolygonApproximation(bgr, PolygonApproximationColor, thickness);
                        break;
                    case ShapeExtractionMethod.FarthestDistance:
                        contourList.DrawFarthestDistance(mask, MaskEnableColor, thickness);
                        contourList.DrawFarthestDistance(bgr, FarthestDistanceColor, thickness);
                        break;
                    case ShapeExtractionMethod.LineSlope:
                        contourList.DrawLineSlope(mask, MaskEnableColor, thickness);
                        contourList.DrawLineSlope(bgr, LineSlopeColor, thickness);
                        break;
                }

                // The temporary images are disposed when the block ends, so only the BitmapSource
                // conversion survives as ProcessingImageSource.
                using var alpha = bgr.CreateAlphaImage(mask);
                ProcessingImageSource = alpha.ToBitmapSource();
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(
                    "ShapeExtractionCanvasViewModel.CreateBackgroundPainter(): Shape extraction canvas view model failed create background painter.",
                    e);
                throw;
            }
        }

        /// <summary>
        /// 輪郭を中心に切り抜いた画像を作成する
        /// </summary>
        private void CreateContourViewModels()
        {
            // The dictionary is replaced before the try block, so a failure leaves it partly
            // filled while ContourViewModels still holds the previous list.
            var contourViewModels = new List<ContourViewModel>();
            _ContourViewModelDictionary = new Dictionary<int, ContourViewModel>();

            try
            {
                // Uses the same halved thickness as the full-image overlay so outline widths
                // match.
                var thickness = Thickness / 2 + 1;
                foreach (var contour in InputContourList.Contours)
                {
                    // The negated bounding-box origin shifts contour coordinates into the cropped
                    // image: with the box at (120, 45), a point at (130, 50) is drawn at (10, 5).
                    var offsetX = -contour.PointsBoundingBox.X;
                    var offsetY = -contour.PointsBoundingBox.Y;

                    // The thumbnail background is the original image cut to the contour's origin
                    // bounding box, and the mask and color layers are created at the crop's size.
                    using var original = OriginalImage.Crop(contour.GetOriginBoundingBox().Rect);
                    using var mask = original.CreateZeroedImage(GrayChannels);
                    using var bgr = original.CreateZeroedImage(ColorChannels);
                    contour.Draw(mask, MaskEnableColor, thickness, offsetX, offsetY);
                    contour.Draw(bgr, ContourColor, thickness, offsetX, offsetY);
                    using var alpha = bgr.CreateAlphaImage(mask);

                    // Each thumbnail keeps the plain crop and the outline overlay as separate
                    // bitmaps together with the contour Id.
                    var contourViewModel = new ContourViewModel(original.ToBitmapSource(), alpha.ToBitmapSource(), contour.Id);
                    contourViewModels.Add(contourViewModel);
                    // Keyed by Id so UpdateContourViewModels can find a thumbnail from an output
                    // contour; two input contours sharing an Id would make Dictionary.Add throw.
                    _ContourViewModelDictionary.Add(contour.Id, contourViewModel);
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(
                    "ShapeExtractionCanvasViewModel.CreateContourViewModels(): Shape extraction canvas view model failed create contour view models.",
                    e);
                throw;
            }

            // Assigned only after every contour succeeds, so an exception keeps the earlier list
            // visible.
            ContourViewModels = contourViewModels;
            // A provisional count equal to the number of input contours, kept until the selected
            // block's enabled count replaces it.
            IsEnabledRegionCount = ContourViewModels.Count;
        }

        /// <summary>
        /// 値を返す形状抽出かどうか
        /// </summary>
        /// <param name="method">形状抽出の種類</param>
        /// <returns>値を返す形状抽出ならばtrue</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        private static bool IsValueReturnedShapeExtraction(ShapeExtractionMethod method)
        {
            // Decides whether the per-contour value is used for ranking: when true,
            // UpdateContourViewModels sorts thumbnails by it. Linearity returns false here even
            // though GetInformationValue computes its rate, and any enum value not listed throws.
            switch (method)
            {
                case ShapeExtractionMethod.Original:
                case ShapeExtractionMethod.InputContour:
                case ShapeExtractionMethod.Linearity:
                    return false;
                case ShapeExtractionMethod.Area:
                case ShapeExtractionMethod.ContourLength:
                case ShapeExtractionMethod.Holes:
                case ShapeExtractionMethod.Roundness:
                case ShapeExtractionMethod.Circularity:
                case ShapeExtractionMethod.ConvexHull:
                case ShapeExtractionMethod.LineLength:
                case ShapeExtractionMethod.Polygon:
                case ShapeExtractionMethod.FarthestDistance:
                case ShapeExtractionMethod.LineSlope:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException(method.ToString());
            }
        }

        /// <summary>
        /// informationの値
        /// </summary>
        /// <param name="method">形状抽出の種類</param>
        /// <param name="contour">contour</param>
        /// <returns>informationの値</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        private static double GetInformationValue(ShapeExtractionMethod method, IContour contour)
        {
            // Starts at zero so a missing result, such as a null Holes or a null Area, reports 0
            // instead of failing.
            var value = (double)0;

            switch (method)
            {
                case ShapeExtractionMethod.Original:
                case ShapeExtractionMethod.InputContour:
                    value = 0;
                    break;
                case ShapeExtractionMethod.Area:
                    // Nullable numeric results are read with a type pattern, so only a present
                    // value replaces the zero.
                    if (contour.Area is double valueOfArea)
                    {
                        value = valueOfArea;
                    }
                    break;
                case ShapeExtractionMethod.ContourLength:
                    if (contour.ContourLength is double valueOfLength)
                    {
                        value = valueOfLength;
                    }
                    break;
                case ShapeExtractionMethod.Holes:
                    if (contour.Holes != null)
                    {
                        // Count-based results become doubles: a contour with 3 holes yields 3.0,
                        // and a convex hull with 12 entries yields 12.0.
                        value = contour.Holes.Count;
                    }
                    break;
                case ShapeExtractionMethod.Roundness:
                    if (contour.Roundness != null)
                    {
                        value = contour.Roundness.Rate;
                    }
                    break;
                case ShapeExtractionMethod.Circularity:
                    if(contour.Circularity is double valueOfCircularity)
                    {
                        value = valueOfCircularity;
                    }
                    break;
                case ShapeExtractionMethod.Linearity:
                    if (contour.Linearity != null)
                    {
                        value = contour.Linearity.Rate;
                    }
                    break;
                case ShapeExtractionMethod.ConvexHull:
                    if (contour.ConvexHull != null)
                    {
                        value = contour.ConvexHull.Count;
                    }
                    break;
                case ShapeExtractionMethod.LineLength:
                    if (contour.LineLength != null)
                    {
                        value = contour.LineLength.Length;
                    }
                    break;
                case ShapeExtractionMethod.Polygon:
                    if (contour.Polygon != null)
                    {
                        value = contour.Polygon.LineCount;
                    }
                    break;
                case ShapeExtractionMethod.FarthestDistance:
                    if (contour.FarthestDistancePointPair != null)
                    {
                        value = contour.FarthestDistancePointPair.Distance;
                    }
                    break;
                case ShapeExtractionMethod.LineSlope:
                    if (contour.LineSlope != null)
                    {
                        value = contour.LineSlope.Slope;
                    }
                    break;
                // Unknown methods throw rather than return zero, matching
                // IsValueReturnedShapeExtraction.
                default:
                    throw new ArgumentOutOfRangeException(method.ToString());
            }

            return value;
        }

        /// <summary>
        /// 中心画像を更新する
        /// </summary>
        /// <param name="contourList">contourList</param>
        private void UpdateContourViewModels(ContourList contourList)
        {
            // Returns without touching thumbnails when the selected block is not shape extraction.
            if (!(RuleBaseBlockList.SelectedRuleBaseBlock.RuleBaseParameter is ShapeExtractionParameter parameter)) return;

            // Block name, method and ranking flag are fixed for the whole loop and passed to every
            // thumbnail.
            var name = RuleBaseBlockList.SelectedRuleBaseBlock.Name;
            var method = parameter.ShapeExtractionMethod;
            var returnedValue = IsValueReturnedShapeExtraction(method);

            try
            {
                var thickness = Thickness / 2 + 1;

                foreach (var contour in contourList.Contours)
                {
                    // The value is computed before the Id lookup, so even skipped contours go
                    // through GetInformationValue, and an unknown method throws here.
                    var informationValue = GetInformationValue(method, contour);

                    // Output contours whose Id has no thumbnail are skipped; thumbnails whose
                    // contour is absent from the output keep their last information.
                    if (!_ContourViewModelDictionary.ContainsKey(contour.Id)) continue;
                    var contourViewModel = _ContourViewModelDictionary[contour.Id];

                    // Stays null when the method has no per-contour overlay or the contour lacks
                    // that result, and the thumbnail is then updated with a null overlay.
                    BitmapSource alphaImageBitmapSource = null;
                    // Overlays are drawn on fresh zeroed images sized to the contour's origin
                    // bounding box, matching the crop made in CreateContourViewModels, and shifted
                    // by the same negated offsets.
                    var contourSize = contour.GetOriginBoundingBox().Rect.Size;

                    var offsetX = -contour.PointsBoundingBox.X;
                    var offsetY = -contour.PointsBoundingBox.Y;

                    switch (method)
                    {
                        case ShapeExtractionMethod.Holes:
                            if (contour.Holes != null)
                            {
                                using var mask = OpenCvImage.CreateZeroedImage(contourSize, GrayChannels);
                                using var bgr = mask.CreateZeroedImage(ColorChannels);
                                contour.Holes.Draw(mask, MaskEnableColor, thickness, offsetX, offsetY);
                                contour.Holes.Draw(bgr, HolesColor, thickness, offsetX, offsetY);
                                using var alpha = bgr.CreateAlphaImage(mask);
                                alphaImageBitmapSource = alpha.ToBitmapSource();
                            }

                            break;
                        case ShapeExtractionMethod.Roundness:
                            if (contour.Roundness != null)
                            {
                                using var mask = OpenCvImage.CreateZeroedImage(contourSize, GrayChannels);
                                using var bgr = mask.CreateZeroedImage(ColorChannels);
                                // Both circles go into one mask and one color image, so the alpha
                                // image keeps both visible in their separate colors.
                                contour.Roundness.DrawInscribedCircle(mask, MaskEnableColor, thickness, offsetX, offsetY);
                                contour.Roundness.DrawCircumscribedCircle(mask, MaskEnableColor, thickness, offsetX, offsetY);
                                contour.Roundness.DrawInscribedCircle(bgr, InscribedCircleColor, thickness, offsetX, offsetY);
                                contour.Roundness.DrawCircumscribedCircle(bgr, CircumscribedCircleColor, thickness, offsetX, offsetY);
                                using var alpha = bgr.CreateAlphaImage(mask);
                                alphaImageBitmapSource = alpha.ToBitmapSource();
                            }

                            break;
                        case ShapeExtractionMethod.Linearity:
                            if (contour.Linearity != null)
                            {
                                using var mask = OpenCvImage.CreateZeroedImage(contourSize, GrayChannels);
                                using var bgr = mask.CreateZeroedImage(ColorChannels);
                                // The fit line and both border lines share the same pair of
                                // layers; the two border lines share BorderLineColor.
                                contour.Linearity.DrawFitLine(mask, MaskEnableColor, thickness, offsetX, offsetY);
                                contour.Linearity.DrawUpperLine(mask, MaskEnableColor, thickness, offsetX, offsetY);
                                contour.Linearity.DrawLowerLine(mask, MaskEnableColor, thickness, offsetX, offsetY);
                                contour.Linearity.DrawFitLine(bgr, FitLineColor, thickness, offsetX, offsetY);
                                contour.Linearity.DrawUpperLine(bgr, BorderLineColor, thickness, offsetX, offsetY);
                                contour.Linearity.DrawLowerLine(bgr, BorderLineColor, thickness, offsetX, offsetY);
                                using var alpha = bgr.CreateAlphaImage(mask);
                                alphaImageBitmapSource = alpha.ToBitmapSource();
                            }

                            break;
                        case ShapeExtractionMethod.ConvexHull:
                            if (contour.ConvexHull != null)
                            {
                                using var mask = OpenCvImage.CreateZeroedImage(contourSize, GrayChannels);
                                using var bgr = mask.CreateZeroedImage(ColorChannels);
                                contour.ConvexHull.Draw(mask, MaskEnableColor, thickness, offsetX, offsetY);
                                contour.ConvexHull.Draw(bgr, ConvexHullColor, thickness, offsetX, offsetY);
                                using var alpha = bgr.CreateAlphaImage(mask);
                                alphaImageBitmapSource = alpha.ToBitmapSource();
                            }

                            break;
                        case ShapeExtractionMethod.LineLength:
                            if (contour.LineLength != null)
                            {
                                using var mask = OpenCvImage.CreateZeroedImage(contourSize, GrayChannels);
                                using var bgr = mask.CreateZeroedImage(ColorChannels);
                                contour.LineLength.Draw(mask, MaskEnableColor, thickness, offsetX, offsetY);
                                contour.LineLength.Draw(bgr, LineLengthColor, thickness, offsetX, offsetY);
                                using var alpha = bgr.CreateAlphaImage(mask);
                                alphaImageBitmapSource = alpha.ToBitmapSource();
                            }

                            break;
                        case ShapeExtractionMethod.Polygon:
                            if (contour.Polygon != null)
                            {
                                using var mask = OpenCvImage.CreateZeroedImage(contourSize, GrayChannels);
                                using var bgr = mask.CreateZeroedImage(ColorChannels);
                                contour.Polygon.Draw(mask, MaskEnableColor, thickness, offsetX, offsetY);
                                contour.Polygon.Draw(bgr, PolygonApproximationColor, thickness, offsetX, offsetY);
                                using var alpha = bgr.CreateAlphaImage(mask);
                                alphaImageBitmapSource = alpha.ToBitmapSource();
                            }

                            break;
                        case ShapeExtractionMethod.FarthestDistance:
                            if (contour.FarthestDistancePointPair != null)
                            {
                                using var mask = OpenCvImage.CreateZeroedImage(contourSize, GrayChannels);
                                using var bgr = mask.CreateZeroedImage(ColorChannels);
                                contour.FarthestDistancePointPair.DrawLine(mask, MaskEnableColor, thickness, offsetX, offsetY);
                                contour.FarthestDistancePointPair.DrawLine(bgr, FarthestDistanceColor, thickness, offsetX, offsetY);
                                using var alpha = bgr.CreateAlphaImage(mask);
                                alphaImageBitmapSource = alpha.ToBitmapSource();
                            }

                            break;
                        case ShapeExtractionMethod.LineSlope:
                            if (contour.LineSlope != null)
                            {
                                using var mask = OpenCvImage.CreateZeroedImage(contourSize, GrayChannels);
                                using var bgr = mask.CreateZeroedImage(ColorChannels);
                                contour.LineSlope.Draw(mask, MaskEnableColor, thickness, offsetX, offsetY);
                                contour.LineSlope.Draw(bgr, LineSlopeColor, thickness, offsetX, offsetY);
                                using var alpha = bgr.CreateAlphaImage(mask);
                                alphaImageBitmapSource = alpha.ToBitmapSource();
                            }

                            break;
                    }

                    // Passes the ranking flag along with the value; this updates the thumbnail's
                    // InformationValue, which the sort below reads.
                    contourViewModel.UpdateInformation(name, informationValue, returnedValue, alphaImageBitmapSource);
                }

                if (returnedValue)
                {
                    // Sorts by value from high to low: for a = 2 and b = 5 the comparer returns
                    // Math.Sign(3) = 1, so b comes first. Math.Sign keeps fractional differences
                    // such as 0.4 from being truncated to 0, and equal values may change order
                    // because List.Sort is unstable.
                    ContourViewModels.Sort((a, b) => Math.Sign(b.InformationValue - a.InformationValue));
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(
                    "ShapeExtractionCanvasViewModel.UpdateContourViewModels(): Shape extraction canvas view model failed update contour view model.", e);
                throw;
            }

            // Sorting and per-item updates keep the same list reference, which SetProperty would
            // ignore; setting null and then the list again forces two change notifications so the
            // view rebinds. This runs only when the loop did not throw.
            var contourViewModels = ContourViewModels;
            ContourViewModels = null;
            ContourViewModels = contourViewModels;
        }

        /// <summary>
        /// 穴を扱っているかどうか
        /// </summary>
        /// <returns>穴を扱っているならtrue</returns>
        private bool IsHolesShapeExtraction()
        {
            // True if any block in the chain, not only the selected one, uses a holes parameter;
            // ChangeBlock compares this with the stored value.
            return RuleBaseBlockList.RuleBaseBlocks.Any(ruleBaseBlock => ruleBaseBlock.RuleBaseParameter is HolesShapeExtractionParameter);
        }

        /// <summary>
        /// 中心画像を更新する必要があるかどうか
        /// </summary>
        /// <returns>中心画像を更新する必要があるならばtrue</returns>
        private bool IsNeedUpdateContourViewModel()
        {
            // Returns false without throwing when the selected block has no shape-extraction
            // parameter. Unknown methods throw.
            if (!(RuleBaseBlockList.SelectedRuleBaseBlock.RuleBaseParameter is ShapeExtractionParameter parameter)) return false;

            // Only Linearity and Polygon ask for a thumbnail refresh after a parameter edit; for
            // the others UpdateParameter reruns the block without calling UpdateContourViewModels.
            switch (parameter.ShapeExtractionMethod)
            {
                case ShapeExtractionMethod.Original:
                case ShapeExtractionMethod.InputContour:
                case ShapeExtractionMethod.Area:
                case ShapeExtractionMethod.ContourLength:
                case ShapeExtractionMethod.Holes:
                case ShapeExtractionMethod.Roundness:
                case ShapeExtractionMethod.Circularity:
                case ShapeExtractionMethod.ConvexHull:
                case ShapeExtractionMethod.LineLength:
                case ShapeExtractionMethod.FarthestDistance:
                case ShapeExtractionMethod.LineSlope:
                    return false;
                case ShapeExtractionMethod.Linearity:
                case ShapeExtractionMethod.Polygon:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException(parameter.ShapeExtractionMethod.ToString());
            }
        }

        /// <summary>
        /// 色を選択する
        /// </summary>
        private void SelectContourColor()
        {
            // The dialog opens with the current color converted to a WPF color and returns the
            // choice under the same key.
            var dialogParameters = new DialogParameters();
            dialogParameters.Add(DialogParameter.Color, ContourColor.ToMediaColor());

            var dialogResult = DialogServices.ShowDialog(DialogNames.SelectColor, dialogParameters);
            // Closing the dialog with anything other than OK leaves the color unchanged and skips
            // reprocessing.
            if (dialogResult.Result != ButtonResult.OK) return;
            var color = dialogResult.Parameters.GetValue<System.Windows.Media.Color>(DialogParameter.Color);
            ContourColor = color.ToDrawingColor();
            // The contour color is drawn into each thumbnail's base outline, so thumbnails are
            // rebuilt before reprocessing; the other color commands skip this step.
            CreateContourViewModels();

            // IsNeedUpdateContourViewModels is normally false at this point, so
            // ProcessSelectedBlock redraws the full-image overlay without calling
            // UpdateContourViewModels.
            ProcessSelectedBlock();
        }

        /// <summary>
        /// フィットラインの色を選択する
        /// </summary>
        private void SelectFitLineColor()
        {
            var dialogParameters = new DialogParameters();
            dialogParameters.Add(DialogParameter.Color, FitLineColor.ToMediaColor());

            var dialogResult = DialogServices.ShowDialog(DialogNames.SelectColor, dialogParameters);
            if (dialogResult.Result != ButtonResult.OK) return;
            var color = dialogResult.Parameters.GetValue<System.Windows.Media.Color>(DialogParameter.Color);
            // Reprocessing runs without the thumbnail-refresh flag, so the new color reaches the
            // full-image overlay here; the remaining color commands below work the same way.
            FitLineColor = color.ToDrawingColor();

            ProcessSelectedBlock();
        }

        /// <summary>
        /// 境界線の色を選択する
        /// </summary>
        private void SelectBorderLineColor()
        {
            var dialogParameters = new DialogParameters();
            dialogParameters.Add(DialogParameter.Color, BorderLineColor.ToMediaColor());

            var dialogResult = DialogServices.ShowDialog(DialogNames.SelectColor, dialogParameters);
            if (dialogResult.Result != ButtonResult.OK) return;
            var color = dialogResult.Parameters.GetValue<System.Windows.Media.Color>(DialogParameter.Color);
            BorderLineColor = color.ToDrawingColor();

            ProcessSelectedBlock();
        }

        /// <summary>
        /// 内接円の色を選択する
        /// </summary>
        private void SelectInscribedCircleColor()
        {
            var dialogParameters = new DialogParameters();
            dialogParameters.Add(DialogParameter.Color, InscribedCircleColor.ToMediaColor());

            var dialogResult = DialogServices.ShowDialog(DialogNames.SelectColor, dialogParameters);
            if (dialogResult.Result != ButtonResult.OK) return;
            var color = dialogResult.Parameters.GetValue<System.Windows.Media.Color>(DialogParameter.Color);
            InscribedCircleColor = color.ToDrawingColor();

            ProcessSelectedBlock();
        }

        /// <summary>
        /// 外接円の色を選択する
        /// </summary>
        private void SelectCircumscribedCircleColor()
        {
            var dialogParameters = new DialogParameters();
            dialogParameters.Add(DialogParameter.Color, CircumscribedCircleColor.ToMediaColor());

            var dialogResult = DialogServices.ShowDialog(DialogNames.SelectColor, dialogParameters);
            if (dialogResult.Result != ButtonResult.OK) return;
            var color = dialogResult.Parameters.GetValue<System.Windows.Media.Color>(DialogParameter.Color);
            CircumscribedCircleColor = color.ToDrawingColor();

            ProcessSelectedBlock();
        }

        /// <summary>
        /// 穴の色を選択する
        /// </summary>
        private void SelectHolesColor()
        {
            var dialogParameters = new DialogParameters();
            dialogParameters.Add(DialogParameter.Color, HolesColor.ToMediaColor());

            var dialogResult = DialogServices.ShowDialog(DialogNames.SelectColor, dialogParameters);
            if (dialogResult.Result != ButtonResult.OK) return;
            var color = dialogResult.Parameters.GetValue<System.Windows.Media.Color>(DialogParameter.Color);
            HolesColor = color.ToDrawingColor();

            ProcessSelectedBlock();
        }

        /// <summary>
        /// ConvexHullの色を選択する
        /// </summary>
        private void SelectConvexHullColor()
        {
            var dialogParameters = new DialogParameters();
            dialogParameters.Add(DialogParameter.Color, ConvexHullColor.ToMediaColor());

            var dialogResult = DialogServices.ShowDialog(DialogNames.SelectColor, dialogParameters);
            if (dialogResult.Result != ButtonResult.OK) return;
            var color = dialogResult.Parameters.GetValue<System.Windows.Media.Color>(DialogParameter.Color);
            ConvexHullColor = color.ToDrawingColor();

            ProcessSelectedBlock();
        }

        /// <summary>
        /// 線長の色を選択する
        /// </summary>
        private void SelectLineLengthColor()
        {
            var dialogParameters = new DialogParameters();
            dialogParameters.Add(DialogParameter.Color, LineLengthColor.ToMediaColor());

            var dialogResult = DialogServices.ShowDialog(DialogNames.SelectColor, dialogParameters);
            if (dialogResult.Result != ButtonResult.OK) return;
            var color = dialogResult.Parameters.GetValue<System.Windows.Media.Color>(DialogParameter.Color);
            LineLengthColor = color.ToDrawingColor();

            ProcessSelectedBlock();
        }

        /// <summary>
        /// ポリゴン近似値の色を選択する
        /// </summary>
        private void SelectPolygonApproximationColor()
        {
            var dialogParameters = new DialogParameters();
            dialogParameters.Add(DialogParameter.Color, PolygonApproximationColor.ToMediaColor());

            var dialogResult = DialogServices.ShowDialog(DialogNames.SelectColor, dialogParameters);
            if (dialogResult.Result != ButtonResult.OK) return;
            var color = dialogResult.Parameters.GetValue<System.Windows.Media.Color>(DialogParameter.Color);
            PolygonApproximationColor = color.ToDrawingColor();

            ProcessSelectedBlock();
        }

        /// <summary>
        /// 最遠値の色を選択する
        /// </summary>
        private void SelectFarthestDistanceColor()
        {
            var dialogParameters = new DialogParameters();
            dialogParameters.Add(DialogParameter.Color, FarthestDistanceColor.ToMediaColor());

            var dialogResult = DialogServices.ShowDialog(DialogNames.SelectColor, dialogParameters);
            if (dialogResult.Result != ButtonResult.OK) return;
            var color = dialogResult.Parameters.GetValue<System.Windows.Media.Color>(DialogParameter.Color);
            FarthestDistanceColor = color.ToDrawingColor();

            ProcessSelectedBlock();
        }

        /// <summary>
        /// 線の斜め角度の色を選択する
        /// </summary>
        private void SelectLineSlopeColor()
        {
            var dialogParameters = new DialogParameters();
            dialogParameters.Add(DialogParameter.Color, LineSlopeColor.ToMediaColor());

            var dialogResult = DialogServices.ShowDialog(DialogNames.SelectColor, dialogParameters);
            if (dialogResult.Result != ButtonResult.OK) return;
            var color = dialogResult.Parameters.GetValue<System.Windows.Media.Color>(DialogParameter.Color);
            LineSlopeColor = color.ToDrawingColor();

            ProcessSelectedBlock();
        }

        protected override void Initialize()
        {
            // Without a selected block there is nothing to preview, so no images or contours are
            // built.
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;

            // Image preparation comes first because CreateInputContourList reads
            // ProcessingImageBuffers and CreateContourViewModels crops OriginalImage.
            CreateROIMaskImage();
            CreateMaskImage();
            CreateProcessingImages();

            // Mask coloring runs only when HasMask is set, and only after the processing images
            // exist, since FillMaskColor walks ProcessingImageBuffers.
            if (HasMask)
            {
                FillMaskColor();
            }

            // Order matters: thumbnails need InputContourList and fill the Id dictionary,
            // ProcessPreviousBlock runs InputContourList through the earlier blocks, and
            // ProcessSelectedBlock reads that previous result and the dictionary.
            CreateInputContourList();

            CreateContourViewModels();
            ProcessPreviousBlock();

            // The flag is raised only for this call so the first run also fills thumbnail values
            // and overlays.
            IsNeedUpdateContourViewModels = true;
            ProcessSelectedBlock();
            IsNeedUpdateContourViewModels = false;

            // Remembered so ChangeBlock can tell when the chain's use of a holes parameter has
            // changed.
            _HaveHoles = IsHolesShapeExtraction();
        }

        protected override void ChangeBlock()
        {
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;

            // Input contours and thumbnails are rebuilt only when holes use differs between the
            // stored and current chain or a reset is in progress; otherwise the existing input
            // list is reused and only the blocks are rerun.
            var prevHaveHoles = _HaveHoles;
            var nextHaveHoles = IsHolesShapeExtraction();
            if (prevHaveHoles != nextHaveHoles || IsResetting)
            {
                CreateInputContourList();
                CreateContourViewModels();
                _HaveHoles = nextHaveHoles;
            }

            // The earlier blocks are always rerun because the newly selected block may sit at a
            // different position in the chain.
            ProcessPreviousBlock();
            IsNeedUpdateContourViewModels = true;
            ProcessSelectedBlock();
            IsNeedUpdateContourViewModels = false;
        }

        protected override void UpdateParameter()
        {
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;

            // When the selected parameter is an InputContourShapeExtractionParameter, the input
            // list, thumbnails and previous-block result are all rebuilt before the selected block
            // runs; edits to other parameters only rerun the selected block.
            if (RuleBaseBlockList.SelectedRuleBaseBlock?.RuleBaseParameter is InputContourShapeExtractionParameter)
            {
                CreateInputContourList();
                CreateContourViewModels();
                ProcessPreviousBlock();
            }

            // Thumbnails are refreshed only for the methods IsNeedUpdateContourViewModel picks,
            // and the flag is cleared right after.
            IsNeedUpdateContourViewModels = IsNeedUpdateContourViewModel();
            ProcessSelectedBlock();
            IsNeedUpdateContourViewModels = false;
        }

        protected override void ProcessPreviousBlock()
        {
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;

            // Runs the blocks before the selected one: with the selected Number 3 this passes 0
            // and 2 as bounds, while ProcessSelectedBlock passes 3 as both.
            var numberNum = RuleBaseBlockList.SelectedRuleBaseBlock.Number - 1;

            var sw = new Stopwatch();
            ShapeExtractionInputData inputData = null;
            try
            {
                var ruleBaseDataList = RuleBaseBlockList.CreateRuleBaseDataList();
                // Feeds the merged input contours to the chain; the second argument is null.
                inputData = new ShapeExtractionInputData(InputContourList, null);

                sw.Start();
                // outputData is disposed when the try block ends, so anything kept from it has to
                // be copied.
                using var outputData = ruleBaseDataList.Process(inputData, 0, numberNum);
                // An output of another type returns early and keeps the earlier
                // PreviousContourList and PreviousProcessTime.
                if (!(outputData is ShapeExtractionOutputData shapeExtractionOutputData)) return;
                sw.Stop();

                // Cloned because the output is disposed on exit; the property setter disposes the
                // previous clone.
                PreviousContourList = shapeExtractionOutputData.ContourList.Clone();

                // A running total: 40 ms of input building plus 15 ms for the earlier blocks gives
                // 55.
                PreviousProcessTime = InputContourProcessTime + (int)sw.ElapsedMilliseconds;
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(
                    "ShapeExtractionCanvasViewModel.ProcessPreviousBlock(): Shape extraction canvas view model failed process previous blocks.", e);
                // Errors here are logged and shown as a message, not rethrown, and the previous
                // result stays in place.
                DialogServices.ShowMessageDialog(ResourceReader.GetValue<string>(ResourceKey.SelectedProcessFailed));
            }
        }

        protected override void ProcessSelectedBlock()
        {
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;

            // The data list is rebuilt on each run so the current parameters are used.
            var ruleBaseDataList = RuleBaseBlockList.CreateRuleBaseDataList();
            var numberNum = RuleBaseBlockList.SelectedRuleBaseBlock.Number;
            var sw = new Stopwatch();
            try
            {
                // Reads the backing field, which holds the clone from ProcessPreviousBlock, so the
                // selected block always starts from that result, not from InputContourList.
                var inputData = new ShapeExtractionInputData(_PreviousContourList, null);

                sw.Start();
                // Passing the same number as both bounds runs only the selected block.
                using var outputData = ruleBaseDataList.Process(inputData, numberNum, numberNum);
                if (!(outputData is ShapeExtractionOutputData shapeExtractionOutputData)) return;
                sw.Stop();

                SelectedBlockProcessTime = (int)sw.ElapsedMilliseconds;
                // The shown total adds the selected block's time to the previous total: 55 + 8 =
                // 63 ms.
                ProcessTime = PreviousProcessTime + SelectedBlockProcessTime;

                // Replaces the thumbnail count with the number of contours the block left enabled.
                IsEnabledRegionCount = shapeExtractionOutputData.ContourList.GetEnableCount();

                if (IsNeedUpdateContourViewModels)
                {
                    // The output list is passed directly; it is used only before outputData is
                    // disposed at the end of the try block.
                    UpdateContourViewModels(shapeExtractionOutputData.ContourList);
                }

                // The full-image overlay is redrawn on every run, whether or not the flag is set.
                CreateBackgroundPainter(shapeExtractionOutputData.ContourList);

                // Mirrors the block's method into the bindable property only when the block is a
                // ShapeExtractionBlock.
                if(RuleBaseBlockList.SelectedRuleBaseBlock is ShapeExtractionBlock shapeExtractionBlock)
                {
                    ShapeExtractionMethod = shapeExtractionBlock.ShapeExtractionMethod;
                }
            }
            catch (Exception e)
            {
                // Exceptions rethrown by UpdateContourViewModels or CreateBackgroundPainter end
                // here: they are logged and reported with a message instead of propagating.
                LogManager.Logger.Error(
                    "ShapeExtractionCanvasViewModel.ProcessedSelectedBlock(): Shape extraction canvas view model failed process selected blocks.", e);
                DialogServices.ShowMessageDialog(ResourceReader.GetValue<string>(ResourceKey.OutputImageFailed));
            }
        }

        protected override void FillMaskColor()
        {
            try
            {
                // One mask image from DatasetImage is shared by all buffers; each buffer fills
                // only its own cropped part of it.
                using var mask = DatasetImage.CreateMaskImage();

                foreach (var processingImageBuffer in ProcessingImageBuffers)
                {
                    var boundingBox = processingImageBuffer.BoundingBox;
                    // Buffers without ImageSegmenterOutput are skipped; for the rest only the
                    // first score map is used, and First throws if that collection is empty.
                    if (!(processingImageBuffer.Output is ImageSegmenterOutput output)) continue;
                    var scoreMap = output.ScoreMaps.Values.First();

                    // Cropped to the buffer's bounding box so the fill lands on that buffer's
                    // region of the mask.
                    using var maskPart = mask.Crop(boundingBox.Rect);
                    maskPart.BitwiseNot(); // 2値画像を反転させる 255: 白色, 0: 黒色
                    // The fill color comes from Masker's red entry rather than from any of the
                    // color properties above.
                    scoreMap.FillMaskImage(maskPart, Masker.GetColor(MaskColor.Red));
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(
                    "ShapeExtractionCanvasViewModel.FillMaskColor(): Shape extraction canvas view model failed fill mask color.", e);
                throw;
            }
        }

        protected override void Release()
        {
            // Releases what this view model holds; each field is nulled after disposal so a second
            // Release does not dispose the same object twice.
            OriginalImage?.Dispose();
            OriginalImage = null;

            ROIMaskImage?.Dispose();
            ROIMaskImage = null;

            BackgroundPainter?.Dispose();
            BackgroundPainter = null;

            // Backing fields are used instead of the setters, which would dispose the old value
            // again and raise change notifications during teardown.
            _InputContourList?.Dispose();
            _InputContourList = null;

            _PreviousContourList?.Dispose();
            _PreviousContourList = null;

            // A null buffer collection is treated as empty, and null entries are skipped.
            foreach (var processingImageBuffer in ProcessingImageBuffers ?? new List<ProcessingImageBuffer>())
            {
                processingImageBuffer?.Dispose();
            }
        }
    }
}
