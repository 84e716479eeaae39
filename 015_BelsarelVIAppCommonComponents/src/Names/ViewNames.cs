/*
 * Holds the string names under which views are registered for navigation and as dialogs, so that a
 * registration and any code that navigates to it or opens it share one constant. The first group
 * holds the rule-base settings names. PrismModule.RegisterRuleBaseSettingsViews registers each of
 * them exactly once, against a parameter view whose class name often differs from the constant.
 * The second group holds dialog names that RegisterTypes passes to RegisterDialog. DialogNames
 * reuses two of them, so renaming a value here changes the registration and every lookup that uses
 * the constant.
 */
namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Names under which PrismModule registers the views of this assembly. Each value equals its
    /// member name, because callers navigate with either the value or nameof(member).
    /// </summary>
    public static class ViewNames
    {
        // Rule-base parameter editors, navigated into RegionNames.RuleBaseParameterContent.
        public const string AreaRuleBaseSettingsView = nameof(AreaRuleBaseSettingsView);
        /// <summary>
        /// Most operations have two entries here, a plain one and one with ScoreMapProcessing in
        /// the name. The two are registered to different view types, one from the image processing
        /// group and one from the score map group, so picking the wrong constant opens the other
        /// editor.
        /// </summary>
        public const string BilateralSmoothingRuleBaseSettingsView = nameof(BilateralSmoothingRuleBaseSettingsView);
        public const string BilateralSmoothingScoreMapProcessingRuleBaseSettingsView = nameof(BilateralSmoothingScoreMapProcessingRuleBaseSettingsView);
        public const string BinarizationAdaptiveRuleBaseSettingsView = nameof(BinarizationAdaptiveRuleBaseSettingsView);
        public const string BinarizationAdaptiveScoreMapProcessingRuleBaseSettingsView = nameof(BinarizationAdaptiveScoreMapProcessingRuleBaseSettingsView);
        public const string BinarizationRuleBaseSettingsView = nameof(BinarizationRuleBaseSettingsView);
        public const string BinarizationScoreMapProcessingRuleBaseSettingsView = nameof(BinarizationScoreMapProcessingRuleBaseSettingsView);
        public const string BlobRuleBaseSettingsView = nameof(BlobRuleBaseSettingsView);
        public const string BlobScoreMapProcessingRuleBaseSettingsView = nameof(BlobScoreMapProcessingRuleBaseSettingsView);
        public const string BrightnessAndContrastRuleBaseSettingsView = nameof(BrightnessAndContrastRuleBaseSettingsView);
        public const string CircularityRuleBaseSettingsView = nameof(CircularityRuleBaseSettingsView);
        public const string ClosingRuleBaseSettingsView = nameof(ClosingRuleBaseSettingsView);
        public const string ClosingScoreMapProcessingRuleBaseSettingsView = nameof(ClosingScoreMapProcessingRuleBaseSettingsView);
        public const string ContourLengthRuleBaseSettingsView = nameof(ContourLengthRuleBaseSettingsView);
        public const string ContrastSmoothingRuleBaseSettingsView = nameof(ContrastSmoothingRuleBaseSettingsView);
        public const string ConvexHullRuleBaseSettingsView = nameof(ConvexHullRuleBaseSettingsView);
        public const string DilateRuleBaseSettingsView = nameof(DilateRuleBaseSettingsView);
        public const string DilateScoreMapProcessingRuleBaseSettingsView = nameof(DilateScoreMapProcessingRuleBaseSettingsView);
        public const string ErodeRuleBaseSettingsView = nameof(ErodeRuleBaseSettingsView);
        public const string ErodeScoreMapProcessingRuleBaseSettingsView = nameof(ErodeScoreMapProcessingRuleBaseSettingsView);
        public const string FarthestDistanceRuleBaseSettingsView = nameof(FarthestDistanceRuleBaseSettingsView);
        public const string FillRuleBaseSettingsView = nameof(FillRuleBaseSettingsView);
        public const string FillScoreMapProcessingRuleBaseSettingsView = nameof(FillScoreMapProcessingRuleBaseSettingsView);
        public const string GammaRuleBaseSettingsView = nameof(GammaRuleBaseSettingsView);
        public const string GaussianSmoothingRuleBaseSettingsView = nameof(GaussianSmoothingRuleBaseSettingsView);
        public const string GaussianSmoothingScoreMapProcessingRuleBaseSettingsView = nameof(GaussianSmoothingScoreMapProcessingRuleBaseSettingsView);
        /// <summary>
        /// The Grayscale, HSV and RGB luminance classification names map to the three views of the
        /// luminance classification group. They are separate from
        /// GrayscaleSmoothingRuleBaseSettingsView just below, which opens the Grayscale image
        /// processing view.
        /// </summary>
        public const string GrayscaleLuminanceClassificationRuleBaseSettingsView = nameof(GrayscaleLuminanceClassificationRuleBaseSettingsView);
        public const string GrayscaleSmoothingRuleBaseSettingsView = nameof(GrayscaleSmoothingRuleBaseSettingsView);
        public const string HSVLuminanceClassificationRuleBaseSettingsView = nameof(HSVLuminanceClassificationRuleBaseSettingsView);
        public const string HolesRuleBaseSettingsView = nameof(HolesRuleBaseSettingsView);
        public const string InputContourRuleBaseSettingsView = nameof(InputContourRuleBaseSettingsView);
        public const string LaplacianRuleBaseSettingsView = nameof(LaplacianRuleBaseSettingsView);
        public const string LaplacianScoreMapProcessingRuleBaseSettingsView = nameof(LaplacianScoreMapProcessingRuleBaseSettingsView);
        public const string LineLengthRuleBaseSettingsView = nameof(LineLengthRuleBaseSettingsView);
        public const string LineSlopeRuleBaseSettingsView = nameof(LineSlopeRuleBaseSettingsView);
        public const string LinearityRuleBaseSettingsView = nameof(LinearityRuleBaseSettingsView);
        public const string MeanSmoothingRuleBaseSettingsView = nameof(MeanSmoothingRuleBaseSettingsView);
        public const string MeanSmoothingScoreMapProcessingRuleBaseSettingsView = nameof(MeanSmoothingScoreMapProcessingRuleBaseSettingsView);
        public const string MedianSmoothingRuleBaseSettingsView = nameof(MedianSmoothingRuleBaseSettingsView);
        public const string MedianSmoothingScoreMapProcessingRuleBaseSettingsView = nameof(MedianSmoothingScoreMapProcessingRuleBaseSettingsView);
        public const string OpeningRuleBaseSettingsView = nameof(OpeningRuleBaseSettingsView);
        public const string OpeningScoreMapProcessingRuleBaseSettingsView = nameof(OpeningScoreMapProcessingRuleBaseSettingsView);
        public const string PolygonApproximationRuleBaseSettingsView = nameof(PolygonApproximationRuleBaseSettingsView);
        public const string PrewittRuleBaseSettingsView = nameof(PrewittRuleBaseSettingsView);
        public const string PrewittScoreMapProcessingRuleBaseSettingsView = nameof(PrewittScoreMapProcessingRuleBaseSettingsView);
        public const string RGBLuminanceClassificationRuleBaseSettingsView = nameof(RGBLuminanceClassificationRuleBaseSettingsView);
        public const string ResizeRuleBaseSettingsView = nameof(ResizeRuleBaseSettingsView);
        public const string ResizeScoreMapProcessingRuleBaseSettingsView = nameof(ResizeScoreMapProcessingRuleBaseSettingsView);
        public const string RoundnessRuleBaseSettingsView = nameof(RoundnessRuleBaseSettingsView);
        /// <summary>
        /// Registered to NoneParameterView and NoneParameterViewModel rather than to any
        /// operation's parameter view.
        /// </summary>
        public const string RuleBaseNonSettingsView = nameof(RuleBaseNonSettingsView);
        /// <summary>
        /// Registered to the Sharpness view of the image processing group; the word Smoothing in
        /// this name has no counterpart in that view's class name.
        /// </summary>
        public const string SharpnessSmoothingRuleBaseSettingsView = nameof(SharpnessSmoothingRuleBaseSettingsView);
        public const string SobelRuleBaseSettingsView = nameof(SobelRuleBaseSettingsView);
        public const string SobelScoreMapProcessingRuleBaseSettingsView = nameof(SobelScoreMapProcessingRuleBaseSettingsView);
        /// <summary>
        /// Spelled Watershed here but registered to the WaterShed score map view; this entry has no
        /// plain image processing counterpart.
        /// </summary>
        public const string WatershedScoreMapProcessingRuleBaseSettingsView = nameof(WatershedScoreMapProcessingRuleBaseSettingsView);

        // Dialogs.
        public const string PaintColorChangeDialog = nameof(PaintColorChangeDialog);
        /// <summary>
        /// DialogNames.MessageView is defined as this same constant, so both names reach the one
        /// MessageView dialog that RegisterTypes registers under it.
        /// </summary>
        public const string MessageView = nameof(MessageView);
        /// <summary>
        /// Shared with DialogNames.ProgressMessageView in the same way as MessageView above.
        /// </summary>
        public const string ProgressMessageView = nameof(ProgressMessageView);
        /// <summary>
        /// The licence wizard dialog is also registered under DialogNames.LicenseWizardViewModel.
        /// Its pages are registered for navigation under view model class names, not under names
        /// kept here.
        /// </summary>
        public const string LicenseWizardView = nameof(LicenseWizardView);
        /// <summary>
        /// RegisterTypes registers AppVersionView under this name and also under
        /// nameof(AppVersionView), two different strings for one dialog.
        /// </summary>
        public const string AppVersionDialogView = nameof(AppVersionDialogView);
    }
}
