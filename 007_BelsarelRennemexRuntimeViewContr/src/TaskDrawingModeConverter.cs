/*
 * Turns a set of on/off drawing flags into the drawing-mode value that each task type expects.
 * Every getter returns None when IsDrawResult is false. The rectangle flag then selects a
 * bounding-box mode, and the name flag selects its named variant. IsDrawHeatmap is read only for
 * segmentation and IsDrawShape only for scripts. With the default flags, segmentation gives
 * PointHeatmapAndBoundingBox and the other four task types give BoundingBox.
 */
namespace Belsarel.Rennemex.Runtime.ViewControls
{
    public class TaskDrawingModeConverter
    {
        /// <summary>
        /// Only matters where a bounding box is drawn, and on its own it selects nothing.
        /// </summary>
        public bool IsDrawBoundingBoxName { get; set; } = false;

        public bool IsDrawResult { get; set; } = true;
        public bool IsDrawRectangle { get; set; } = true;
        public bool IsDrawHeatmap { get; set; } = true;
        public bool IsDrawShape { get; set; } = false;

        /// <summary>
        /// With the heatmap on and the rectangle off, the result is Heatmap whatever the name flag
        /// is. With both off, the result falls through to None. For example, result, heatmap and
        /// rectangle on with name off gives PointHeatmapAndBoundingBox.
        /// </summary>
        public SegmentationDrawingMode GetSegmentationDrawingMode()
        {
            if (IsDrawResult)
            {
                if (IsDrawHeatmap)
                {
                    if (IsDrawRectangle)
                    {
                        return IsDrawBoundingBoxName ?
                            SegmentationDrawingMode.PointHeatmapAndBoundingBoxWithName :
                            SegmentationDrawingMode.PointHeatmapAndBoundingBox;
                    }

                    return SegmentationDrawingMode.Heatmap;
                }
                else if (IsDrawRectangle)
                {
                    return IsDrawBoundingBoxName ?
                            SegmentationDrawingMode.BoundingBoxWithName :
                            SegmentationDrawingMode.BoundingBox;
                    }
            }

            return SegmentationDrawingMode.None;
        }

        public ClassificationDrawingMode GetClassificationDrawingMode()
        {
            if (IsDrawResult)
            {
                if (IsDrawRectangle)
                {
                    return IsDrawBoundingBoxName ?
                        ClassificationDrawingMode.BoundingBoxWithName :
                        ClassificationDrawingMode.BoundingBox;
                }
            }

            return ClassificationDrawingMode.None;
        }

        /// <summary>
        /// Follows the same structure as the classification mapping, except that the named variant
        /// is BoundingBoxWithText.
        /// </summary>
        public TextDetectionDrawingMode GetTextDetectionDrawingMode()
        {
            if (IsDrawResult)
            {
                if (IsDrawRectangle)
                {
                    return IsDrawBoundingBoxName ?
                        TextDetectionDrawingMode.BoundingBoxWithText :
                        TextDetectionDrawingMode.BoundingBox;
                }
            }

            return TextDetectionDrawingMode.None;
        }

        public ShapeExtractionDrawingMode GetShapeExtractionDrawingMode()
        {
            if (IsDrawResult)
            {
                if (IsDrawRectangle)
                {
                    return IsDrawBoundingBoxName ?
                        ShapeExtractionDrawingMode.BoundingBoxWithName :
                        ShapeExtractionDrawingMode.BoundingBox;
                }
            }

            return ShapeExtractionDrawingMode.None;
        }

        /// <summary>
        /// Shape is combined with either bounding-box mode. Without the rectangle, Shape alone is
        /// returned if IsDrawShape is set, and the name flag is ignored. For example, result,
        /// rectangle and shape on with name off gives BoundingBoxAndShape.
        /// </summary>
        public ScriptDrawingMode GetScriptDrawingMode()
        {
            if (IsDrawResult)
            {
                if (IsDrawRectangle)
                {
                    if (IsDrawBoundingBoxName)
                    {
                        return IsDrawShape ?
                            ScriptDrawingMode.BoundingBoxWithNameAndShape :
                            ScriptDrawingMode.BoundingBoxWithName;
                    }
                    else
                    {
                        return IsDrawShape ?
                            ScriptDrawingMode.BoundingBoxAndShape :
                            ScriptDrawingMode.BoundingBox;
                    }
                }
                else if (IsDrawShape)
                {
                    return ScriptDrawingMode.Shape;
                }
            }

            return ScriptDrawingMode.None;
        }
    }
}
