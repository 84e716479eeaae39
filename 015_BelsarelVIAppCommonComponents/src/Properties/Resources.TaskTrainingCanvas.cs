namespace Belsarel.VI.App.Common.Components.Properties
{
    /// <summary>
    /// Fixed texts of the components. This part holds the ones TaskTrainingCanvas reads; the members
    /// it only names (nameof) are the keys of the resources it looks up.
    /// </summary>
    internal static partial class Resources
    {
        internal static string Rio_Common_NotApplicable => "-";
        internal static string TaskTrainingCanvas_TimeLabel => "{0}:{1:00}:{2:00}";
        internal static string TaskTrainingCanvas_Person => "%";
        internal static string SimulationTaskPage_ForTrainImagesOrMoreRequired => nameof(SimulationTaskPage_ForTrainImagesOrMoreRequired);
        internal static string TaskTrainingCanvas_Train1 => nameof(TaskTrainingCanvas_Train1);
        internal static string TaskTrainingCanvas_CurrentEpochBasic => nameof(TaskTrainingCanvas_CurrentEpochBasic);
        internal static string TaskTrainingCanvas_CurrentEpochBasicMin => nameof(TaskTrainingCanvas_CurrentEpochBasicMin);
        internal static string ColorKron => nameof(ColorKron);
        internal static string ColorKinpaku => nameof(ColorKinpaku);
        internal static string TaskEditCanvas_PostProcessing => nameof(TaskEditCanvas_PostProcessing);
    }
}
