using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.Core.Data;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// The pieces of AnnotationCanvas name some fields and canvases by other names. Each name
    /// here refers to the member it stands for.
    /// </summary>
    public partial class AnnotationCanvas
    {
        IList<string> detectStatusTextList;
        bool selectedSegmentationDrawingHeatmap;
        bool selectedSegmentationDrawingRectangle;

        #region Other names of the same fields

        ref Dictionary<ClassData, System.Drawing.Color> _classColorMap => ref addedClasses;
        ref ClassData _unknownClass => ref noneCategoryClass;
        ref IReadOnlyDictionary<ClassData, System.Drawing.Color> _classColors => ref classes;
        ref ClassData _selectedClass => ref selectedClass;
        ref ClassData _pendingClassSelection => ref changingClass;
        ref ClassData _mouseLocateClass => ref selectedPredictDetectClass;
        ref string _noClassText => ref notJudgedText;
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
