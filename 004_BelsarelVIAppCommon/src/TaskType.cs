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
    }
}
