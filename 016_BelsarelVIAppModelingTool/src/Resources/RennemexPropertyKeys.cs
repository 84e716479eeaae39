namespace Belsarel.VI.App.ModelingTool.Resources.Rennemex
{
    /// <summary>
    /// Keys of the string resources the project editor's prediction and training messages read.
    /// </summary>
    public static class RennemexPropertyKeys
    {
        public const string CantStartPredictionMessage = nameof(CantStartPredictionMessage);
        public const string PreparePredictMessage = nameof(PreparePredictMessage);
        public const string ProcessingScoreMapMessage = nameof(ProcessingScoreMapMessage);
        public const string TrainingMessage = nameof(TrainingMessage);
    }
}
