/*
 * Declares five enumerations of drawing options for script, classification, segmentation, text
 * detection and shape extraction results, each starting with None.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    public enum ScriptDrawingMode
    {
        /// <summary>
        /// None is 0, so an unset field reads as None.
        /// </summary>
        None,
        BoundingBox,
        Shape,
        BoundingBoxWithName,
        /// <summary>
        /// These are plain values, not flags: BoundingBoxAndShape is 4, but BoundingBox | Shape
        /// gives 3, which is BoundingBoxWithName.
        /// </summary>
        BoundingBoxAndShape,
        BoundingBoxWithNameAndShape
    }

    public enum ClassificationDrawingMode
    {
        None,
        BoundingBox,
        BoundingBoxWithName
    }

    public enum SegmentationDrawingMode
    {
        None,
        Heatmap,
        BoundingBox,
        BoundingBoxWithName,
        HeatmapAndBoundingBox,
        HeatmapAndBoundingBoxWithName,
        PointHeatmapAndBoundingBox,
        PointHeatmapAndBoundingBoxWithName
    }

    public enum TextDetectionDrawingMode
    {
        None,
        BoundingBox,
        BoundingBoxWithText
    }

    public enum ShapeExtractionDrawingMode
    {
        None,
        BoundingBox,
        BoundingBoxWithName
    }
}
