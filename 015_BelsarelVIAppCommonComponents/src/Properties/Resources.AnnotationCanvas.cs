namespace Belsarel.VI.App.Common.Components.Properties
{
    /// <summary>
    /// Fixed texts of the components. This part holds the ones AnnotationCanvas reads.
    /// </summary>
    internal static partial class Resources
    {
        /// <summary>
        /// Separator between a label and its value in the segmentation prediction tooltip.
        /// </summary>
        internal static string SegmentationPredictionDetailToolTipDisplayUnit => ": ";
    }
}
