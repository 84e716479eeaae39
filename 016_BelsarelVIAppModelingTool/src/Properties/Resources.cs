/*
 * Gives the program's texts as static string properties. Each getter passes its own property name
 * to Get, which looks that key up in the running application's resources on every read. No value
 * is cached, so a culture dictionary swapped into the application is seen on the next read. When
 * there is no current application, no resource under the key, or the resource is not a string, the
 * getter returns the key itself.
 */
using System.Windows;

namespace Belsarel.VI.App.ModelingTool.Properties
{
    /// <summary>
    /// The program's strings by name, read from the application's culture dictionaries (App.xaml)
    /// under the same keys.
    /// </summary>
    public static class Resources
    {
        public static string ApplySegmentationMessage => Get(nameof(ApplySegmentationMessage));

        public static string AuxiliaryTaskEditPerProjectName => Get(nameof(AuxiliaryTaskEditPerProjectName));

        public static string ClassClassificationNone => Get(nameof(ClassClassificationNone));

        public static string ClassDetectionCorrect => Get(nameof(ClassDetectionCorrect));

        public static string ClassDetectionMisdetection => Get(nameof(ClassDetectionMisdetection));

        public static string ClassDetectionOverlook => Get(nameof(ClassDetectionOverlook));

        public static string ClassSegmentationUnDetected => Get(nameof(ClassSegmentationUnDetected));

        public static string LogModeingAgent_ApplyModel_Start => Get(nameof(LogModeingAgent_ApplyModel_Start));

        public static string LogModeingAgent_ApplyModel_Stop => Get(nameof(LogModeingAgent_ApplyModel_Stop));

        public static string MessageConvertLabelFailedDetail => Get(nameof(MessageConvertLabelFailedDetail));

        public static string MessageConvertLabelSuccess => Get(nameof(MessageConvertLabelSuccess));

        public static string MessageEditNoneError => Get(nameof(MessageEditNoneError));

        public static string MessageMergeLabel => Get(nameof(MessageMergeLabel));

        public static string MessageMergeLabelStart => Get(nameof(MessageMergeLabelStart));

        public static string MidwayImageBeingDownloadedMessage => Get(nameof(MidwayImageBeingDownloadedMessage));

        public static string ProjectUpdatedMessage => Get(nameof(ProjectUpdatedMessage));

        public static string ScriptTaskEditPerProjectName => Get(nameof(ScriptTaskEditPerProjectName));

        public static string VALUE_IS_EVAL => Get(nameof(VALUE_IS_EVAL));

        public static string VALUE_IS_TRAIN => Get(nameof(VALUE_IS_TRAIN));

        private static string Get(string key)
        {
            // TryFindResource yields null for a missing key, and the as cast yields null for a
            // non-string value; both fall through to the key, so with no Application.Current,
            // ApplySegmentationMessage reads as "ApplySegmentationMessage".
            return Application.Current?.TryFindResource(key) as string ?? key;
        }
    }
}
