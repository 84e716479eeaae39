namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// タスクの種別。TaskData saves it by number ("type"), so the order of the members is the
    /// saved form: add new members at the end only. None is first because callers pass
    /// default(TaskType) for "no task".
    /// </summary>
    public enum TaskType
    {
        None,
        InputImage,
        Classification,
        Segmentation,
        Detection,
        AnomalyDetection,
        TextDetection,
        ImageProcessing,
        ScoreMapProcessing,
        ShapeExtraction,
        Alignment,
        LuminanceClassification,
        Script,
        FixedScript,
        // Kinds the components (015) name in their task texts and switches.
        ObjectDetection,
        ObjectDetectionV2,
        ObjectDetectionV3,
        SemanticSegmentation,
        ObjectCounting,
        Tracing,
        ReinforcementLearning,
        ImageTransformation,
        Final,
        PointNewPoint,
        PointNewPointWide,
        PointData,
        PointApproximationCalculation,
        PointSpectralCalculation,
        PointColorDifferenceCalculation,
        PointGapCalculation,
        PartialClass,
        SurfaceMatchingClass,
        ImageStatisticsCalculation,
        BinaryImageStatisticsCalculation,
        // Kinds the task graph, editor and training controls of the components (015) name.
        PrintDetection,
        AnnotationTask,
        Unevenness,
        PrintFindSpots,
        AnnotationStart,
        TaskGroup,
        ClassifyMaxOne,
        ContourExtraction,
        SegmentationAndClassifyImages,
        InstanceSegmentation,
        Keypoint,
        Mask,
        Mixed,
        PartsPositioning,
        Rect,
        ClassifyByFeature,
        ClassifyByPixel,
        TransferLearning,
        Unknown,
    }
}
