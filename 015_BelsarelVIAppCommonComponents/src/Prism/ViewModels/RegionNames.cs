/*
 * Holds Prism region names as shared strings, each equal to its own field name, so code can refer
 * to a region without repeating the literal.
 */
namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public static class RegionNames
    {
        /// <summary>
        /// These are static readonly rather than const, so other assemblies read the values at run
        /// time instead of copying them in at compile time. The cost is that they cannot serve as
        /// switch case labels or attribute arguments.
        /// </summary>
        public static readonly string EditTaskInspectionItems;
        public static readonly string EditTaskInspections;
        public static readonly string SelectedInformationControlContent;
        public static readonly string ImageProcessingConnectionContent;
        public static readonly string ScoreMapProcessingConnectionContent;
        public static readonly string ShapeExtractionConnectionContent;
        public static readonly string AlignmentConnectionContent;
        public static readonly string LuminanceClassificationConnectionContent;
        public static readonly string RuleBaseParameterContent;
        public static readonly string LicenseWizardContent;

        /// <summary>
        /// The static constructor runs once, before any field is first read, so no caller sees a
        /// null name.
        /// </summary>
        static RegionNames()
        {
            EditTaskInspectionItems = "EditTaskInspectionItems";
            EditTaskInspections = "EditTaskInspections";
            SelectedInformationControlContent = "SelectedInformationControlContent";
            ImageProcessingConnectionContent = "ImageProcessingConnectionContent";
            ScoreMapProcessingConnectionContent = "ScoreMapProcessingConnectionContent";
            ShapeExtractionConnectionContent = "ShapeExtractionConnectionContent";
            AlignmentConnectionContent = "AlignmentConnectionContent";
            LuminanceClassificationConnectionContent = "LuminanceClassificationConnectionContent";
            RuleBaseParameterContent = "RuleBaseParameterContent";
            LicenseWizardContent = "LicenseWizardContent";
        }
    }
}
