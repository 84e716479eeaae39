using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Model.Background;
using Belsarel.VI.Core.Data;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Drawing.Size;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// The pieces of AnnotationCanvas name some members by other names: the renamed fields of
    /// AnnotationCanvas.xaml.cs, .ImageUpdates, .ClassesAndNavigation and .CommandCircle (qe ... sr) and the element names of .PredictionAndPainting and .SubImagesAndROIs. Each
    /// name here refers to the member it stands for, in the order the fields are declared.
    /// </summary>
    public partial class AnnotationCanvas
    {
        IList<string> detectStatusTextList;
        bool selectedSegmentationDrawingHeatmap;
        bool selectedSegmentationDrawingRectangle;

        #region Renamed fields

        ref IImage qe => ref _backgroundImage;
        ref bool qf => ref annotationToolHiddenInAnomalyDetection;
        ref bool qg => ref isDisplayEditCanvas;
        ref bool qh => ref isDisplayPreprocessing;
        ref double qj => ref cacheSubImageOpacity;
        ref double qk => ref subImageOpacity;
        ref bool ql => ref isDisplayPredictResult;
        ref BackgroundPainter qq => ref painter;
        ref BackgroundType qr => ref backgroundType;
        ref IList<string> qu => ref detectStatusTextList;
        ref bool qv => ref selectedSegmentationDrawingHeatmap;
        ref bool qw => ref selectedSegmentationDrawingRectangle;
        ref Grid qx => ref mainGrid;
        ref PaintingCanvas qy => ref paintingCanvas;
        ref ImageCanvas qz => ref annotationImageCanvas;
        ref ImageCanvas ra => ref overlayImageCanvas;
        ref ClassingCanvas rb => ref classingCanvas;
        ref ImageCanvas rc => ref backgroundImageCanvas;
        ref ImageCanvas rd => ref subImageCanvas;
        ref ImageCanvas re => ref finalImageCanvas;
        ref Canvas rf => ref predictionImageCanvas;
        ref ImageCanvas rg => ref predictionResultImageCanvas;
        ref Canvas rh => ref roiCanvas;
        ref ImageCanvas ri => ref roiImageCanvas;
        ref Canvas rj => ref annotationRegionCanvas;
        ref Canvas rk => ref imageOverlayCanvas;
        ref ImageCanvas rl => ref settingImageCanvas;
        ref Canvas rm => ref contourCanvas;
        ref ImageCanvas rn => ref contourMaskImageCanvas;
        ref ResourceDictionaryReader ro => ref resource;
        ref string rp => ref taskContentLanguageCode;
        ref SuperPixelParameter rq => ref superPixelParameter;
        ref CancellationTokenSource rr => ref superPixelTokenSource;
        ref bool rs => ref classPredictRequesting;
        ref ClassData rt => ref selectedPredictDetectClass;
        ref string ru => ref selectedClassTagName;
        ref CancellationTokenSource rv => ref superPixelCancelTokenSource;
        ref CancellationTokenSource rw => ref predictTokenSource;
        ref double rx => ref previousImageZoom;
        ref double ry => ref previousVirtualImageWidth;
        ref double rz => ref previousVirtualImageHeight;
        ref Size sa => ref previousVirtualOriginalImageSize;
        ref string sb => ref imageOverlayRectangleCursorText;
        ref IList<IBlob> sc => ref predictionBlobs;
        ref int sd => ref selectedBlobIndex;
        ref DetectStatus se => ref segmentationDetectStatus;
        ref Dictionary<ClassData, System.Drawing.Color> sf => ref addedClasses;
        ref ClassData sg => ref noneCategoryClass;
        ref bool sj => ref isClassNameEditing;
        ref ClassData sk => ref changingClass;
        ref ClassData sl => ref previousSelectedClass;
        ref bool sm => ref isPreviewMouseDown_Tray;
        ref Point sn => ref mousePoint_Tray;
        ref Dictionary<IBoundingBox, KeyValuePair<Rectangle, Rectangle>> so => ref roiButtonCanvasMap;
        ref bool sr => ref disposed;

        #endregion

        #region Other names of the same fields

        ref Dictionary<ClassData, System.Drawing.Color> _classColorMap => ref addedClasses;
        ref ClassData _unknownClass => ref noneCategoryClass;
        ref IReadOnlyDictionary<ClassData, System.Drawing.Color> _classColors => ref classes;
        ref ClassData _selectedClass => ref selectedClass;
        ref ClassData _pendingClassSelection => ref changingClass;
        ref ClassData _mouseLocateClass => ref selectedPredictDetectClass;
        ref string _noClassText => ref taskContentLanguageCode;
        ref ResourceDictionaryReader _localizer => ref resource;
        ref CancellationTokenSource CancellationTokenSourceForSuperPixel => ref superPixelTokenSource;
        ref CancellationTokenSource CancellationTokenSource => ref superPixelTokenSource;
        ref Dictionary<IBoundingBox, KeyValuePair<Rectangle, Rectangle>> roiNavigationMapping => ref roiButtonCanvasMap;
        ref Dictionary<IBoundingBox, Border> roiImageMapping => ref roiButtonBorderList;

        #endregion

        #region Other names of the canvases

        PaintingCanvas PaintingCanvas => paintingCanvas;
        PaintingCanvas CalculationTarget => paintingCanvas;
        ClassingCanvas ClassificationCanvas => classingCanvas;
        ClassingCanvas ROIClassCanvas => classingCanvas;
        ImageCanvas OriginalImage => backgroundImageCanvas;
        ImageCanvas AnnotationImage => annotationImageCanvas;
        ImageCanvas PredictionImage => overlayImageCanvas;
        ImageCanvas HeatmapImage => predictionResultImageCanvas;
        ImageCanvas ContourMaskImageCanvas => contourMaskImageCanvas;
        ImageCanvas ROIImageCanvas => roiImageCanvas;
        Canvas HighLightingCanvas => roiCanvas;
        Canvas ROIRegionMarginCanvas => annotationRegionCanvas;
        Canvas ImageSwitchingCanvas => contourCanvas;

        #endregion
    }
}
