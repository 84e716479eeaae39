namespace Belsarel.VI.App.Common.Components.Properties
{
    /// <summary>
    /// Strings of the components' own resource table. Several are read only through nameof, as keys
    /// of the culture dictionary (Resources/culture=en-US.xaml).
    /// </summary>
    internal static class Resources
    {
        internal static string ColorKinpaku => nameof(ColorKinpaku);
        internal static string ColorKron => nameof(ColorKron);
        internal static string TaskEditCanvas_PostProcessing => nameof(TaskEditCanvas_PostProcessing);
        internal static string SimulationTaskPage_ForTrainImagesOrMoreRequired => nameof(SimulationTaskPage_ForTrainImagesOrMoreRequired);
        internal static string TaskTrainingCanvas_Train1 => nameof(TaskTrainingCanvas_Train1);
        internal static string TaskTrainingCanvas_CurrentEpochBasic => nameof(TaskTrainingCanvas_CurrentEpochBasic);
        internal static string TaskTrainingCanvas_CurrentEpochBasicMin => nameof(TaskTrainingCanvas_CurrentEpochBasicMin);
        internal static string Rio_Common_NotApplicable => "N/A";
        internal static string TaskTrainingCanvas_TimeLabel => "{0}:{1:00}:{2:00}";
        internal static string TaskTrainingCanvas_Person => "%";
        internal static string SegmentationPredictionDetailToolTipDisplayUnit => "px";
    }
}
