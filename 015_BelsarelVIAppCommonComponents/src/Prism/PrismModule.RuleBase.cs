/*
 * Binds each rule-base operation's parameter editor to a ViewNames constant. The registrations
 * fall into four groups that use the same namespaces as the rule-base canvases: image processing,
 * score map processing, shape extraction and luminance classification. NoneParameterView is
 * registered first under RuleBaseNonSettingsView. The aliases at the top keep each line to one
 * view and view model pair from the same group. Every rule-base constant in ViewNames is
 * registered here exactly once and under a single name, so these lines call
 * containerRegistry.RegisterForNavigation directly instead of the multi-name helper.
 */
using Prism.Ioc;

using ImageProcessingViews = Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ImageProcessing;
using ImageProcessingViewModels = Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing;
using ScoreMapViews = Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap;
using ScoreMapViewModels = Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing;
using ShapeExtractionViews = Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ShapeExtraction;
using ShapeExtractionViewModels = Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction;
using LuminanceViews = Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.LuminanceClassification;
using LuminanceViewModels = Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.LuminanceClassification;

namespace Belsarel.VI.App.Common.Components.Prism
{
    public partial class PrismModule
    {
        /// <summary>
        /// Registers each rule-base settings view under the ViewNames entry that
        /// RuleBaseParameterViewModel navigates RegionNames.RuleBaseParameterContent to.
        /// </summary>
        static partial void RegisterRuleBaseSettingsViews(IContainerRegistry containerRegistry)
        {
            // The constant spells Non where the view and view model spell None, so search for both
            // when tracing this entry.
            containerRegistry.RegisterForNavigation<Views.RuleBase.NoneParameterView, ViewModels.RuleBase.NoneParameterViewModel>(ViewNames.RuleBaseNonSettingsView);
            // Image processing.
            containerRegistry.RegisterForNavigation<ImageProcessingViews.GaussianImageProcessingParameterView, ImageProcessingViewModels.GaussianImageProcessingParameterViewModel>(ViewNames.GaussianSmoothingRuleBaseSettingsView);
            // Each line pairs a view and a view model with the same stem from the ImageProcessing
            // namespaces. The constant is that stem plus RuleBaseSettingsView, except that the
            // smoothing filters (Gaussian, Median, Mean, Bilateral) add Smoothing to the constant
            // but not to the class names.
            containerRegistry.RegisterForNavigation<ImageProcessingViews.MedianImageProcessingParameterView, ImageProcessingViewModels.MedianImageProcessingParameterViewModel>(ViewNames.MedianSmoothingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ImageProcessingViews.MeanImageProcessingParameterView, ImageProcessingViewModels.MeanImageProcessingParameterViewModel>(ViewNames.MeanSmoothingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ImageProcessingViews.BilateralImageProcessingParameterView, ImageProcessingViewModels.BilateralImageProcessingParameterViewModel>(ViewNames.BilateralSmoothingRuleBaseSettingsView);
            // Sharpness is filed under SharpnessSmoothingRuleBaseSettingsView, following the
            // smoothing naming even though the class is named Sharpness only.
            containerRegistry.RegisterForNavigation<ImageProcessingViews.SharpnessImageProcessingParameterView, ImageProcessingViewModels.SharpnessImageProcessingParameterViewModel>(ViewNames.SharpnessSmoothingRuleBaseSettingsView);
            // ContrastSmoothing keeps the same stem in both the class names and the constant.
            containerRegistry.RegisterForNavigation<ImageProcessingViews.ContrastSmoothingImageProcessingParameterView, ImageProcessingViewModels.ContrastSmoothingImageProcessingParameterViewModel>(ViewNames.ContrastSmoothingRuleBaseSettingsView);
            // Binarization and BinarizationAdaptive are separate editors with separate constants,
            // both here and again in the score map group.
            containerRegistry.RegisterForNavigation<ImageProcessingViews.BinarizationImageProcessingParameterView, ImageProcessingViewModels.BinarizationImageProcessingParameterViewModel>(ViewNames.BinarizationRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ImageProcessingViews.BinarizationAdaptiveImageProcessingParameterView, ImageProcessingViewModels.BinarizationAdaptiveImageProcessingParameterViewModel>(ViewNames.BinarizationAdaptiveRuleBaseSettingsView);
            // Resize here opens the image processing resize editor; the score map resize editor is
            // registered below under ResizeScoreMapProcessingRuleBaseSettingsView.
            containerRegistry.RegisterForNavigation<ImageProcessingViews.ResizeImageProcessingParameterView, ImageProcessingViewModels.ResizeImageProcessingParameterViewModel>(ViewNames.ResizeRuleBaseSettingsView);
            // The Grayscale image processing view goes under
            // GrayscaleSmoothingRuleBaseSettingsView. It is distinct from
            // GrayscaleLuminanceClassificationRuleBaseSettingsView in the luminance group at the
            // end.
            containerRegistry.RegisterForNavigation<ImageProcessingViews.GrayscaleImageProcessingParameterView, ImageProcessingViewModels.GrayscaleImageProcessingParameterViewModel>(ViewNames.GrayscaleSmoothingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ImageProcessingViews.GammaImageProcessingParameterView, ImageProcessingViewModels.GammaImageProcessingParameterViewModel>(ViewNames.GammaRuleBaseSettingsView);
            // Sobel, Laplacian and Prewitt use the bare stem in the constant. Each has a score map
            // twin below, with ScoreMapProcessing inserted before RuleBaseSettingsView.
            containerRegistry.RegisterForNavigation<ImageProcessingViews.SobelImageProcessingParameterView, ImageProcessingViewModels.SobelImageProcessingParameterViewModel>(ViewNames.SobelRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ImageProcessingViews.LaplacianImageProcessingParameterView, ImageProcessingViewModels.LaplacianImageProcessingParameterViewModel>(ViewNames.LaplacianRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ImageProcessingViews.PrewittImageProcessingParameterView, ImageProcessingViewModels.PrewittImageProcessingParameterViewModel>(ViewNames.PrewittRuleBaseSettingsView);
            // Dilate, Erode, Opening and Closing follow the same pattern, and all four reappear in
            // the score map group.
            containerRegistry.RegisterForNavigation<ImageProcessingViews.DilateImageProcessingParameterView, ImageProcessingViewModels.DilateImageProcessingParameterViewModel>(ViewNames.DilateRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ImageProcessingViews.ErodeImageProcessingParameterView, ImageProcessingViewModels.ErodeImageProcessingParameterViewModel>(ViewNames.ErodeRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ImageProcessingViews.OpeningImageProcessingParameterView, ImageProcessingViewModels.OpeningImageProcessingParameterViewModel>(ViewNames.OpeningRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ImageProcessingViews.ClosingImageProcessingParameterView, ImageProcessingViewModels.ClosingImageProcessingParameterViewModel>(ViewNames.ClosingRuleBaseSettingsView);
            // Blob and Fill also have score map twins. BrightnessAndContrast, like Gamma,
            // ContrastSmoothing, Sharpness and Grayscale, appears only in this group.
            containerRegistry.RegisterForNavigation<ImageProcessingViews.BlobImageProcessingParameterView, ImageProcessingViewModels.BlobImageProcessingParameterViewModel>(ViewNames.BlobRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ImageProcessingViews.FillImageProcessingParameterView, ImageProcessingViewModels.FillImageProcessingParameterViewModel>(ViewNames.FillRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ImageProcessingViews.BrightnessAndContrastImageProcessingParameterView, ImageProcessingViewModels.BrightnessAndContrastImageProcessingParameterViewModel>(ViewNames.BrightnessAndContrastRuleBaseSettingsView);
            // Score map processing.
            containerRegistry.RegisterForNavigation<ScoreMapViews.BilateralScoreMapProcessingParameterView, ScoreMapViewModels.BilateralScoreMapProcessingParameterViewModel>(ViewNames.BilateralSmoothingScoreMapProcessingRuleBaseSettingsView);
            // Score map views come from the ScoreMap views namespace and their view models from
            // ScoreMapProcessing. Each constant inserts ScoreMapProcessing before
            // RuleBaseSettingsView, and the smoothing filters again carry Smoothing; for example,
            // Gaussian maps to GaussianSmoothingScoreMapProcessingRuleBaseSettingsView. This group
            // is ordered by class name, so BinarizationAdaptive comes before Binarization.
            containerRegistry.RegisterForNavigation<ScoreMapViews.BinarizationAdaptiveScoreMapProcessingParameterView, ScoreMapViewModels.BinarizationAdaptiveScoreMapProcessingParameterViewModel>(ViewNames.BinarizationAdaptiveScoreMapProcessingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ScoreMapViews.BinarizationScoreMapProcessingParameterView, ScoreMapViewModels.BinarizationScoreMapProcessingParameterViewModel>(ViewNames.BinarizationScoreMapProcessingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ScoreMapViews.BlobScoreMapProcessingParameterView, ScoreMapViewModels.BlobScoreMapProcessingParameterViewModel>(ViewNames.BlobScoreMapProcessingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ScoreMapViews.ClosingScoreMapProcessingParameterView, ScoreMapViewModels.ClosingScoreMapProcessingParameterViewModel>(ViewNames.ClosingScoreMapProcessingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ScoreMapViews.DilateScoreMapProcessingParameterView, ScoreMapViewModels.DilateScoreMapProcessingParameterViewModel>(ViewNames.DilateScoreMapProcessingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ScoreMapViews.ErodeScoreMapProcessingParameterView, ScoreMapViewModels.ErodeScoreMapProcessingParameterViewModel>(ViewNames.ErodeScoreMapProcessingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ScoreMapViews.FillScoreMapProcessingParameterView, ScoreMapViewModels.FillScoreMapProcessingParameterViewModel>(ViewNames.FillScoreMapProcessingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ScoreMapViews.GaussianScoreMapProcessingParameterView, ScoreMapViewModels.GaussianScoreMapProcessingParameterViewModel>(ViewNames.GaussianSmoothingScoreMapProcessingRuleBaseSettingsView);
            // Laplacian uses the bare stem here as in the image processing group; only the
            // smoothing filters gain Smoothing.
            containerRegistry.RegisterForNavigation<ScoreMapViews.LaplacianScoreMapProcessingParameterView, ScoreMapViewModels.LaplacianScoreMapProcessingParameterViewModel>(ViewNames.LaplacianScoreMapProcessingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ScoreMapViews.MeanScoreMapProcessingParameterView, ScoreMapViewModels.MeanScoreMapProcessingParameterViewModel>(ViewNames.MeanSmoothingScoreMapProcessingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ScoreMapViews.MedianScoreMapProcessingParameterView, ScoreMapViewModels.MedianScoreMapProcessingParameterViewModel>(ViewNames.MedianSmoothingScoreMapProcessingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ScoreMapViews.OpeningScoreMapProcessingParameterView, ScoreMapViewModels.OpeningScoreMapProcessingParameterViewModel>(ViewNames.OpeningScoreMapProcessingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ScoreMapViews.PrewittScoreMapProcessingParameterView, ScoreMapViewModels.PrewittScoreMapProcessingParameterViewModel>(ViewNames.PrewittScoreMapProcessingRuleBaseSettingsView);
            // The score map resize editor, twin of ResizeRuleBaseSettingsView above.
            containerRegistry.RegisterForNavigation<ScoreMapViews.ResizeScoreMapProcessingParameterView, ScoreMapViewModels.ResizeScoreMapProcessingParameterViewModel>(ViewNames.ResizeScoreMapProcessingRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ScoreMapViews.SobelScoreMapProcessingParameterView, ScoreMapViewModels.SobelScoreMapProcessingParameterViewModel>(ViewNames.SobelScoreMapProcessingRuleBaseSettingsView);
            // The class names spell WaterShed with a capital S and the constant spells Watershed;
            // this editor exists only in the score map group.
            containerRegistry.RegisterForNavigation<ScoreMapViews.WaterShedScoreMapProcessingParameterView, ScoreMapViewModels.WaterShedScoreMapProcessingParameterViewModel>(ViewNames.WatershedScoreMapProcessingRuleBaseSettingsView);
            // Shape extraction.
            containerRegistry.RegisterForNavigation<ShapeExtractionViews.AreaShapeExtractionParameterView, ShapeExtractionViewModels.AreaShapeExtractionParameterViewModel>(ViewNames.AreaRuleBaseSettingsView);
            // Shape extraction views and view models come from the ShapeExtraction namespaces, and
            // each constant is the bare stem plus RuleBaseSettingsView. None of these twelve names
            // has a ScoreMapProcessing twin.
            containerRegistry.RegisterForNavigation<ShapeExtractionViews.CircularityShapeExtractionParameterView, ShapeExtractionViewModels.CircularityShapeExtractionParameterViewModel>(ViewNames.CircularityRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ShapeExtractionViews.ContourLengthShapeExtractionParameterView, ShapeExtractionViewModels.ContourLengthShapeExtractionParameterViewModel>(ViewNames.ContourLengthRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ShapeExtractionViews.ConvexHullShapeExtractionParameterView, ShapeExtractionViewModels.ConvexHullShapeExtractionParameterViewModel>(ViewNames.ConvexHullRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ShapeExtractionViews.FarthestDistanceShapeExtractionParameterView, ShapeExtractionViewModels.FarthestDistanceShapeExtractionParameterViewModel>(ViewNames.FarthestDistanceRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ShapeExtractionViews.HolesShapeExtractionParameterView, ShapeExtractionViewModels.HolesShapeExtractionParameterViewModel>(ViewNames.HolesRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ShapeExtractionViews.InputContourShapeExtractionParameterView, ShapeExtractionViewModels.InputContourShapeExtractionParameterViewModel>(ViewNames.InputContourRuleBaseSettingsView);
            // LineLength, LineSlope and Linearity are three separate editors with similar stems,
            // each registered under its own constant.
            containerRegistry.RegisterForNavigation<ShapeExtractionViews.LineLengthShapeExtractionParameterView, ShapeExtractionViewModels.LineLengthShapeExtractionParameterViewModel>(ViewNames.LineLengthRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ShapeExtractionViews.LineSlopeShapeExtractionParameterView, ShapeExtractionViewModels.LineSlopeShapeExtractionParameterViewModel>(ViewNames.LineSlopeRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ShapeExtractionViews.LinearityShapeExtractionParameterView, ShapeExtractionViewModels.LinearityShapeExtractionParameterViewModel>(ViewNames.LinearityRuleBaseSettingsView);
            // PolygonApproximation and Roundness end the shape group, again with the class stem
            // plus RuleBaseSettingsView as the constant.
            containerRegistry.RegisterForNavigation<ShapeExtractionViews.PolygonApproximationShapeExtractionParameterView, ShapeExtractionViewModels.PolygonApproximationShapeExtractionParameterViewModel>(ViewNames.PolygonApproximationRuleBaseSettingsView);
            containerRegistry.RegisterForNavigation<ShapeExtractionViews.RoundnessShapeExtractionParameterView, ShapeExtractionViewModels.RoundnessShapeExtractionParameterViewModel>(ViewNames.RoundnessRuleBaseSettingsView);
            // Luminance classification.
            containerRegistry.RegisterForNavigation<LuminanceViews.GrayscaleLuminanceClassificationParameterView, LuminanceViewModels.GrayscaleLuminanceClassificationParameterViewModel>(ViewNames.GrayscaleLuminanceClassificationRuleBaseSettingsView);
            // The luminance constants keep LuminanceClassification in the name. This separates
            // GrayscaleLuminanceClassificationRuleBaseSettingsView, registered just above, from
            // the Grayscale image processing entry.
            containerRegistry.RegisterForNavigation<LuminanceViews.HSVLuminanceClassificationParameterView, LuminanceViewModels.HSVLuminanceClassificationParameterViewModel>(ViewNames.HSVLuminanceClassificationRuleBaseSettingsView);
            // These are the last registrations RegisterTypes makes, because it calls this part
            // after the edit dialogs and navigation views.
            containerRegistry.RegisterForNavigation<LuminanceViews.RGBLuminanceClassificationParameterView, LuminanceViewModels.RGBLuminanceClassificationParameterViewModel>(ViewNames.RGBLuminanceClassificationRuleBaseSettingsView);
        }
    }
}
