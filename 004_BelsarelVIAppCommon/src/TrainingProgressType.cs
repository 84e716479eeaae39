namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 学習進捗の種類。The names are the first column of the training progress CSV
    /// (<see cref="TrainingProgressStatus.CreateTrainingProgressStatus"/>).
    /// </summary>
    public enum TrainingProgressType
    {
        Unknown,
        Embedding,
        CalculateRange,
        PredictModel,
    }
}
