namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 学習用データの状態 (<see cref="TrainingInformation.TrainingDatasetStatus"/>)。
    /// </summary>
    public enum TrainingDatasetStatus
    {
        Trainable,
        NoData,
        ClassificationNotAllClass,
        SegmentationNoDetectDataError,
        AnomalyDetectionNotEnoughError,
        EngineError,
    }
}
