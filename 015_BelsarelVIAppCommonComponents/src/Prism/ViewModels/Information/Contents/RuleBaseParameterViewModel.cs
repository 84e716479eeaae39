/*
 * Picks which settings view to show in the RuleBaseParameterContent region for the currently
 * selected rule-base block, and passes that view the block's parameter object. Prism navigation
 * delivers a RuleBaseBlockList through OnNavigatedTo. The view model stores the list, shows the
 * view for its current selection, and then subscribes to the list's selection-changed event so
 * that every later selection takes the same path. OnSelectedRuleBaseChanged branches first on the
 * parameter's RuleBaseType. A per-kind method then branches on the block's method enum, matches
 * the parameter to its concrete class, and calls RequestNavigate with the parameter stored under a
 * key equal to that class's name. OnNavigatedFrom removes the event handler, so calls to
 * OnNavigatedTo and OnNavigatedFrom must come in pairs against the same list.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.App.Common.Components.Model.RuleBase;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents
{
    /// <summary>
    /// Prism calls the three INavigationAware members, and those are the only way into the private
    /// routing methods besides the list's selection event. The four bindable properties hold state
    /// for the bound view; only Name and ParentTaskType are written during routing.
    /// </summary>
    public class RuleBaseParameterViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Copied from every selected block before its parameter is inspected. The displayed name
        /// therefore changes even when no settings view is navigated to, for example when the
        /// parameter has the wrong class for its method.
        /// </summary>
        private string _name;
        /// <summary>
        /// The list whose selection drives navigation and whose SelectionRuleBaseBlockChanged event
        /// this instance subscribes to. A later navigation that carries no list leaves the earlier
        /// list in place.
        /// </summary>
        private RuleBaseBlockList _ruleBaseBlockList;
        /// <summary>
        /// Written only from the navigation parameters in OnNavigatedTo. No routing method reads
        /// it, so its effect lies entirely with whatever binds to IsEditable.
        /// </summary>
        private bool _isEditable;
        /// <summary>
        /// Set once in the constructor and never null afterwards. Every RequestNavigate in this
        /// class goes through it to the same region, RegionNames.RuleBaseParameterContent.
        /// </summary>
        private IRegionManager _regionManager;
        /// <summary>
        /// Copied from the incoming list during navigation. Of all the settings views, only the
        /// InputContour shape-extraction view receives it.
        /// </summary>
        private TaskType _parentTaskType;

        /// <summary>
        /// Because of nameof, the value is the text "IsEditableParameter". Callers must use this
        /// constant as the navigation-parameter key, or OnNavigatedTo will not find the flag they
        /// sent.
        /// </summary>
        public const string IsEditableParameter = nameof(IsEditableParameter);
        
        /// <summary>
        /// SetProperty raises PropertyChanged only when the new value differs from the stored one.
        /// Selecting another block with the same name therefore raises no notification.
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// The setter only swaps the reference and notifies. It does not move the event
        /// subscription, so assigning a different list here leaves the handler attached to
        /// whichever list OnNavigatedTo subscribed to.
        /// </summary>
        public RuleBaseBlockList RuleBaseBlockList
        {
            get => _ruleBaseBlockList;
            set => SetProperty(ref _ruleBaseBlockList, value);
        }
        
        /// <summary>
        /// Read when the InputContour parameters are built, so that view receives this property's
        /// value at the moment of selection, not a value taken from the block.
        /// </summary>
        public TaskType ParentTaskType
        {
            get => _parentTaskType;
            set => SetProperty(ref _parentTaskType, value);
        }

        /// <summary>
        /// Bindable flag with no logic of its own. OnNavigatedTo sets it on every navigation that
        /// arrives with a context.
        /// </summary>
        public bool IsEditable
        {
            get => _isEditable;
            set => SetProperty(ref _isEditable, value);
        }
        
        /// <summary>
        /// Prism supplies the region manager when it creates the view model. A null argument throws
        /// ArgumentNullException here instead of surfacing later as a failure inside the first
        /// navigation.
        /// </summary>
        public RuleBaseParameterViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
        }
        
        /// <summary>
        /// First level of the dispatch. The block must not be null, because its Name is read before
        /// any check. For example, a block whose parameter reports RuleBaseType.ImageProcessing and
        /// which is an ImageProcessingBlock goes on to OnRuleBaseImageProcessing. If the reported
        /// type and the block's class disagree, no branch runs: Name is updated but the region
        /// keeps its previous view.
        /// </summary>
        private void OnSelectedRuleBaseChanged(IRuleBaseBlock ruleBaseBlock)
        {
            Name = ruleBaseBlock.Name;

            // Checked before the switch because the switch reads RuleBaseType from the parameter
            // itself. A block without a parameter shows the same non-settings view as
            // RuleBaseType.None.
            if (ruleBaseBlock.RuleBaseParameter is null)
            {
                _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, nameof(ViewNames.RuleBaseNonSettingsView));
                return;
            }
            
            // The kind comes from the parameter, not from the block. Each case below also requires
            // the block to be the matching class before it goes deeper.
            switch (ruleBaseBlock.RuleBaseParameter.RuleBaseType)
            {
                // An explicit no-settings kind, routed to the same view as a missing parameter.
                case RuleBaseType.None:
                    _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, nameof(ViewNames.RuleBaseNonSettingsView));
                    break;
                
                case RuleBaseType.ImageProcessing:
                    // The pattern test both checks the class and gives the typed variable. When it
                    // fails, nothing is navigated and no exception is raised.
                    if (ruleBaseBlock is ImageProcessingBlock imageProcessingBlock)
                    {
                        OnRuleBaseImageProcessing(imageProcessingBlock);
                    }
                    break;
                
                case RuleBaseType.ScoreMapProcessing:
                    if (ruleBaseBlock is ScoreMapProcessingBlock scoreMapProcessingBlock)
                    {
                        OnRuleBaseScoreMapProcessing(scoreMapProcessingBlock);
                    }
                    break;
                
                case RuleBaseType.ShapeExtraction:
                    if (ruleBaseBlock is ShapeExtractionBlock shapeExtractionBlock)
                    {
                        OnRuleBaseShapeExtraction(shapeExtractionBlock);
                    }
                    break;
                
                // No navigation happens for this kind. Whatever view the region showed before
                // stays visible, although Name has already changed to the new block's name.
                case RuleBaseType.ColorTransformation:
                    break;
                
                case RuleBaseType.LuminanceClassification:
                    if (ruleBaseBlock is LuminanceClassificationBlock luminanceClassificationBlock)
                    {
                        OnRuleBaseLuminanceClassification(luminanceClassificationBlock);
                    }
                    break;

                // Any RuleBaseType value without its own case ends up here. Its text is passed as
                // the exception's paramName, so a new enum member throws until a case is added
                // above.
                default:
                    throw new ArgumentOutOfRangeException(ruleBaseBlock.RuleBaseParameter.RuleBaseType.ToString());
            }
        }

        /// <summary>
        /// Second level for image-processing blocks. The method enum selects the case, and the
        /// parameter must then be that method's own class. Each case builds one
        /// NavigationParameters entry keyed by the parameter class name and navigates to the view
        /// whose ViewNames member is named in nameof. When the class does not match, the case
        /// silently does nothing.
        /// </summary>
        private void OnRuleBaseImageProcessing(ImageProcessingBlock model)
        {
            switch (model.ImageProcessingMethod)
            {
                // Unlike RuleBaseType.None, which shows the non-settings view, this case navigates
                // nowhere, so the region keeps its previous content.
                case ImageProcessingMethod.None:
                    break;
                
                case ImageProcessingMethod.Gaussian:
                    // Worked case: a block with method Gaussian whose parameter is a
                    // GaussianImageProcessingParameter produces the key
                    // "GaussianImageProcessingParameter" and the target
                    // "GaussianSmoothingRuleBaseSettingsView". The receiving view model has to
                    // read the parameter back under that exact key.
                    if (model.RuleBaseParameter is GaussianImageProcessingParameter gaussianImageProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(GaussianImageProcessingParameter), gaussianImageProcessingModel }
                        };
                        // The target is the text produced by nameof on a ViewNames member. The
                        // view must be registered for navigation under that same name, or the
                        // request finds nothing to show.
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.GaussianSmoothingRuleBaseSettingsView), 
                            navigationParameters);
                    }
                    break;
                case ImageProcessingMethod.Median:
                    if (model.RuleBaseParameter is MedianImageProcessingParameter medianImageProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(MedianImageProcessingParameter), medianImageProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.MedianSmoothingRuleBaseSettingsView), 
                            navigationParameters);
                    }
                    break;
                case ImageProcessingMethod.Mean:
                    if (model.RuleBaseParameter is MeanImageProcessingParameter meanImageProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(MeanImageProcessingParameter), meanImageProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.MeanSmoothingRuleBaseSettingsView), 
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.Bilateral:
                    if (model.RuleBaseParameter is BilateralImageProcessingParameter bilateralImageProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(BilateralImageProcessingParameter), bilateralImageProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.BilateralSmoothingRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                // View names cannot be derived from method names. Sharpness goes to
                // SharpnessSmoothingRuleBaseSettingsView, while Gamma below goes to
                // GammaRuleBaseSettingsView, so each new method needs its target looked up, not
                // guessed.
                case ImageProcessingMethod.Sharpness:
                    if (model.RuleBaseParameter is SharpnessImageProcessingParameter sharpnessImageProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(SharpnessImageProcessingParameter), sharpnessImageProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.SharpnessSmoothingRuleBaseSettingsView), 
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.ContrastSmoothing:
                    if (model.RuleBaseParameter is ContrastSmoothingImageProcessingParameter contrastSmoothingImageProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(ContrastSmoothingImageProcessingParameter), contrastSmoothingImageProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.ContrastSmoothingRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                // Binarization and BinarizationAdaptive are separate methods, each with its own
                // parameter class, key and view. A parameter of one class never matches the
                // other's case.
                case ImageProcessingMethod.Binarization:
                    if (model.RuleBaseParameter is BinarizationImageProcessingParameter binarizationImageProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(BinarizationImageProcessingParameter), binarizationImageProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.BinarizationRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.BinarizationAdaptive:
                    if (model.RuleBaseParameter is BinarizationAdaptiveImageProcessingParameter binarizationAdaptiveImageProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(BinarizationAdaptiveImageProcessingParameter), binarizationAdaptiveImageProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.BinarizationAdaptiveRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.Resize:
                    if (model.RuleBaseParameter is ResizeImageProcessingParameter resizeImageProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(ResizeImageProcessingParameter), resizeImageProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.ResizeRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                // The method and the parameter class are named Grayscale, but the target view is
                // the GrayscaleSmoothing one.
                case ImageProcessingMethod.Grayscale:
                    if (model.RuleBaseParameter is GrayscaleImageProcessingParameter grayscaleImageProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(GrayscaleImageProcessingParameter), grayscaleImageProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.GrayscaleSmoothingRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.Gamma:
                    if (model.RuleBaseParameter is GammaImageProcessingParameter gammaImageProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(GammaImageProcessingParameter), gammaImageProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.GammaRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.Sobel:
                    if (model.RuleBaseParameter is SobelImageProcessingParameter sobelImageProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(SobelImageProcessingParameter), sobelImageProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.SobelRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.Laplacian:
                    if (model.RuleBaseParameter is LaplacianImageProcessingParameter laplacianImageProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(LaplacianImageProcessingParameter), laplacianImageProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.LaplacianRuleBaseSettingsView), 
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.Prewitt:
                    if (model.RuleBaseParameter is PrewittImageProcessingParameter prewittImageProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(PrewittImageProcessingParameter), prewittImageProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.PrewittRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                // The morphology methods Dilate, Erode, Opening and Closing each have their own
                // parameter class and view, even though the four cases have the same shape.
                case ImageProcessingMethod.Dilate:
                    if (model.RuleBaseParameter is DilateImageProcessingParameter dilateImageProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(DilateImageProcessingParameter), dilateImageProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.DilateRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.Erode:
                    if (model.RuleBaseParameter is ErodeImageProcessingParameter erodeImageProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(ErodeImageProcessingParameter), erodeImageProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.ErodeRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.Opening:
                    if (model.RuleBaseParameter is OpeningImageProcessingParameter openingImageProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(OpeningImageProcessingParameter), openingImageProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.OpeningRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.Closing:
                    if (model.RuleBaseParameter is ClosingImageProcessingParameter closingImageProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(ClosingImageProcessingParameter), closingImageProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.ClosingRuleBaseSettingsView), 
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.Blob:
                    if (model.RuleBaseParameter is BlobImageProcessingParameter blobImageProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(BlobImageProcessingParameter), blobImageProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.BlobRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                case ImageProcessingMethod.Fill:
                    if (model.RuleBaseParameter is FillImageProcessingParameter fillImageProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(FillImageProcessingParameter), fillImageProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.FillRuleBaseSettingsView),
                            navigationParameters);
                    }                    break;
                // The last listed method. Any ImageProcessingMethod value added to the enum
                // without a case here falls to the default below and throws.
                case ImageProcessingMethod.BrightnessAndContrast:
                    if (model.RuleBaseParameter is BrightnessAndContrastImageProcessingParameter brightnessAndContrastImageProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(BrightnessAndContrastImageProcessingParameter), brightnessAndContrastImageProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.BrightnessAndContrastRuleBaseSettingsView), 
                            navigationParameters);
                    }                    break;
                
                default:
                    // The method's text becomes the exception's paramName, so the failing value is
                    // visible in the exception.
                    throw new ArgumentOutOfRangeException(model.ImageProcessingMethod.ToString());
            }
        }

        /// <summary>
        /// Same two-step routing for score-map blocks, using the ScoreMap parameter classes and the
        /// ScoreMapProcessing views. This switch has no case that deliberately does nothing, so
        /// every method value without its own case throws instead of leaving the region unchanged.
        /// </summary>
        private void OnRuleBaseScoreMapProcessing(ScoreMapProcessingBlock model)
        {
            switch (model.ScoreMapProcessingMethod)
            {
                // Worked case: method Gaussian with a GaussianScoreMapProcessingParameter yields
                // the key "GaussianScoreMapProcessingParameter" and the target
                // "GaussianSmoothingScoreMapProcessingRuleBaseSettingsView". This is distinct from
                // the image-processing Gaussian key, so the two views never read each other's
                // parameter.
                case ScoreMapProcessingMethod.Gaussian:
                    if (model.RuleBaseParameter is GaussianScoreMapProcessingParameter gaussianScoreMapProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(GaussianScoreMapProcessingParameter), gaussianScoreMapProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.GaussianSmoothingScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }
                    break;
                case ScoreMapProcessingMethod.Median:
                    if (model.RuleBaseParameter is MedianScoreMapProcessingParameter medianScoreMapProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(MedianScoreMapProcessingParameter), medianScoreMapProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.MedianSmoothingScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }
                    break;
                case ScoreMapProcessingMethod.Mean:
                    if (model.RuleBaseParameter is MeanScoreMapProcessingParameter meanScoreMapProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(MeanScoreMapProcessingParameter), meanScoreMapProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.MeanSmoothingScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }
                    break;
                case ScoreMapProcessingMethod.Bilateral:
                    if (model.RuleBaseParameter is BilateralScoreMapProcessingParameter bilateralScoreMapProcessingModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(BilateralScoreMapProcessingParameter), bilateralScoreMapProcessingModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.BilateralSmoothingScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }
                    break;
                
                // The edge filters Sobel, Laplacian and Prewitt follow the same pattern, each
                // keyed by its own ScoreMap parameter class name.
                case ScoreMapProcessingMethod.Sobel:
                    if (model.RuleBaseParameter is SobelScoreMapProcessingParameter sobelScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(SobelScoreMapProcessingParameter), sobelScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.SobelScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                case ScoreMapProcessingMethod.Laplacian:
                    if (model.RuleBaseParameter is LaplacianScoreMapProcessingParameter laplacianScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(LaplacianScoreMapProcessingParameter), laplacianScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.LaplacianScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                case ScoreMapProcessingMethod.Prewitt:
                    if (model.RuleBaseParameter is PrewittScoreMapProcessingParameter prewittScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(PrewittScoreMapProcessingParameter), prewittScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.PrewittScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                case ScoreMapProcessingMethod.Dilate:
                    if (model.RuleBaseParameter is DilateScoreMapProcessingParameter dilateScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(DilateScoreMapProcessingParameter), dilateScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.DilateScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                case ScoreMapProcessingMethod.Erode:
                    if (model.RuleBaseParameter is ErodeScoreMapProcessingParameter erodeScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(ErodeScoreMapProcessingParameter), erodeScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.ErodeScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                case ScoreMapProcessingMethod.Opening:
                    if (model.RuleBaseParameter is OpeningScoreMapProcessingParameter openingScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(OpeningScoreMapProcessingParameter), openingScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.OpeningScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                case ScoreMapProcessingMethod.Closing:
                    if (model.RuleBaseParameter is ClosingScoreMapProcessingParameter closingScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(ClosingScoreMapProcessingParameter), closingScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.ClosingScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                // Binarization and BinarizationAdaptive again get separate parameter classes and
                // views, as they do for image processing.
                case ScoreMapProcessingMethod.Binarization:
                    if (model.RuleBaseParameter is BinarizationScoreMapProcessingParameter binarizationScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(BinarizationScoreMapProcessingParameter), binarizationScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.BinarizationScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                case ScoreMapProcessingMethod.BinarizationAdaptive:
                    if (model.RuleBaseParameter is BinarizationAdaptiveScoreMapProcessingParameter binarizationAdaptiveScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(BinarizationAdaptiveScoreMapProcessingParameter), binarizationAdaptiveScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.BinarizationAdaptiveScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                // The enum member and the parameter class spell WaterShed with a capital S, while
                // the ViewNames member is Watershed. The nameof argument must match the ViewNames
                // spelling exactly.
                case ScoreMapProcessingMethod.WaterShed:
                    if (model.RuleBaseParameter is WaterShedScoreMapProcessingParameter waterShedScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(WaterShedScoreMapProcessingParameter), waterShedScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.WatershedScoreMapProcessingRuleBaseSettingsView),
                            navigationParameters);   
                    }                    break;
                case ScoreMapProcessingMethod.Blob:
                    if (model.RuleBaseParameter is BlobScoreMapProcessingParameter blobScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(BlobScoreMapProcessingParameter), blobScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.BlobScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                case ScoreMapProcessingMethod.Fill:
                    if (model.RuleBaseParameter is FillScoreMapProcessingParameter fillScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(FillScoreMapProcessingParameter), fillScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.FillScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                // Resize is the last score-map method handled. Any other value reaches the default
                // and throws.
                case ScoreMapProcessingMethod.Resize:
                    if (model.RuleBaseParameter is ResizeScoreMapProcessingParameter resizeScoreMapProcessingParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(ResizeScoreMapProcessingParameter), resizeScoreMapProcessingParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.ResizeScoreMapProcessingRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                
                default:
                    // Reports the unmatched score-map method as the exception's paramName.
                    throw new ArgumentOutOfRangeException(model.ScoreMapProcessingMethod.ToString());
            }
        }

        /// <summary>
        /// Third-level routing for shape-extraction blocks. It works like the other routers, except
        /// that InputContour also sends ParentTaskType. Like the score-map switch, it has no case
        /// that deliberately does nothing.
        /// </summary>
        private void OnRuleBaseShapeExtraction(ShapeExtractionBlock model)
        {
            switch (model.ShapeExtractionMethod)
            {
                case ShapeExtractionMethod.InputContour:
                    if (model.RuleBaseParameter is InputContourShapeExtractionParameter inputContourShapeExtractionParameterModel)
                    {
                        // This is the only navigation in the class that carries two entries.
                        // nameof(ShapeExtractionBlock.ParentTaskType) yields only the member name,
                        // so the second key is "ParentTaskType". Its value is this view model's
                        // own ParentTaskType, copied from the list in OnNavigatedTo.
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(InputContourShapeExtractionParameter), inputContourShapeExtractionParameterModel },
                            { nameof(ShapeExtractionBlock.ParentTaskType), ParentTaskType }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.InputContourRuleBaseSettingsView), 
                            navigationParameters);   
                    }                    break;
                // From here on, every shape-extraction case sends only its parameter, keyed by the
                // parameter class name.
                case ShapeExtractionMethod.Area:
                    if (model.RuleBaseParameter is AreaShapeExtractionParameter areaShapeExtractionParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(AreaShapeExtractionParameter), areaShapeExtractionParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.AreaRuleBaseSettingsView), 
                            navigationParameters);
                    }
                    break;
                
                case ShapeExtractionMethod.ContourLength:
                    if(model.RuleBaseParameter is ContourLengthShapeExtractionParameter contourLengthShapeExtractionParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(ContourLengthShapeExtractionParameter), contourLengthShapeExtractionParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent,
                            nameof(ViewNames.ContourLengthRuleBaseSettingsView),
                            navigationParameters);
                    }
                    break;
                
                // Holes is routed like the other single-entry shape cases. A parameter of any
                // other class is skipped without navigating.
                case ShapeExtractionMethod.Holes:
                    if(model.RuleBaseParameter is HolesShapeExtractionParameter holesShapeExtractionParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(HolesShapeExtractionParameter), holesShapeExtractionParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent,
                            nameof(ViewNames.HolesRuleBaseSettingsView),
                            navigationParameters);                    }
                    break;
                
                case ShapeExtractionMethod.Roundness:
                    if(model.RuleBaseParameter is RoundnessShapeExtractionParameter roundnessShapeExtractionParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(RoundnessShapeExtractionParameter), roundnessShapeExtractionParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent,
                            nameof(ViewNames.RoundnessRuleBaseSettingsView),
                            navigationParameters);
                    }
                    break;
                
                case ShapeExtractionMethod.Circularity:
                    if(model.RuleBaseParameter is CircularityShapeExtractionParameter circularityShapeExtractionParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(CircularityShapeExtractionParameter), circularityShapeExtractionParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent,
                            nameof(ViewNames.CircularityRuleBaseSettingsView),
                            navigationParameters);                    }
                    break;
                
                case ShapeExtractionMethod.Linearity:
                    if(model.RuleBaseParameter is LinearityShapeExtractionParameter linearityShapeExtractionParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(LinearityShapeExtractionParameter), linearityShapeExtractionParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent,
                            nameof(ViewNames.LinearityRuleBaseSettingsView),
                            navigationParameters);
                    }
                    break;
                
                case ShapeExtractionMethod.ConvexHull:
                    if(model.RuleBaseParameter is ConvexHullShapeExtractionParameter convexHullShapeExtractionParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(ConvexHullShapeExtractionParameter), convexHullShapeExtractionParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent,
                            nameof(ViewNames.ConvexHullRuleBaseSettingsView),
                            navigationParameters);
                    }
                    break;
                
                case ShapeExtractionMethod.LineLength:
                    if(model.RuleBaseParameter is LineLengthShapeExtractionParameter lineLengthShapeExtractionParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(LineLengthShapeExtractionParameter), lineLengthShapeExtractionParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent,
                            nameof(ViewNames.LineLengthRuleBaseSettingsView),
                            navigationParameters);
                    }
                    break;
                
                // PolygonApproximation follows the same single-entry pattern, keyed by its
                // parameter class name.
                case ShapeExtractionMethod.PolygonApproximation:
                    if(model.RuleBaseParameter is PolygonApproximationShapeExtractionParameter polygonApproximationShapeExtractionParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(PolygonApproximationShapeExtractionParameter), polygonApproximationShapeExtractionParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent,
                            nameof(ViewNames.PolygonApproximationRuleBaseSettingsView),
                            navigationParameters);
                    }
                    break;
                
                case ShapeExtractionMethod.FarthestDistance:
                    if(model.RuleBaseParameter is FarthestDistanceShapeExtractionParameter farthestDistanceShapeExtractionParameterModel)
                    {
                        // The trailing comma after the only entry is allowed in a collection
                        // initializer and adds nothing.
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(FarthestDistanceShapeExtractionParameter), farthestDistanceShapeExtractionParameterModel },
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent,
                            nameof(ViewNames.FarthestDistanceRuleBaseSettingsView),
                            navigationParameters);
                    }
                    break;
                
                case ShapeExtractionMethod.LineSlope:
                    if(model.RuleBaseParameter is LineSlopeShapeExtractionParameter lineSlopeShapeExtractionParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(LineSlopeShapeExtractionParameter), lineSlopeShapeExtractionParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent,
                            nameof(ViewNames.LineSlopeRuleBaseSettingsView),
                            navigationParameters);
                    }
                    break;
                
                default:
                    // Reports the unmatched shape-extraction method as the exception's paramName.
                    throw new ArgumentOutOfRangeException(model.ShapeExtractionMethod.ToString());
            }
        }
        
        /// <summary>
        /// Routing for luminance-classification blocks. None navigates nowhere; Grayscale, RGB and
        /// HSV each pass their own parameter class to their own view; any other value throws.
        /// </summary>
        private void OnRuleBaseLuminanceClassification(LuminanceClassificationBlock model)
        {
            switch (model.LuminanceClassificationMethod)
            {
                case LuminanceClassificationMethod.None:
                    break;
                
                case LuminanceClassificationMethod.Grayscale:
                    if (model.RuleBaseParameter is GrayscaleLuminanceClassificationParameter grayscaleLuminanceClassificationParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(GrayscaleLuminanceClassificationParameter), grayscaleLuminanceClassificationParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent, 
                            nameof(ViewNames.GrayscaleLuminanceClassificationRuleBaseSettingsView), 
                            navigationParameters);
                    }
                    break;
                
                // The RGB parameter travels under the key "RGBLuminanceClassificationParameter",
                // the class name unchanged by the local variable's lower-case spelling.
                case LuminanceClassificationMethod.RGB:
                    if(model.RuleBaseParameter is RGBLuminanceClassificationParameter rgbLuminanceClassificationParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(RGBLuminanceClassificationParameter), rgbLuminanceClassificationParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent,
                            nameof(ViewNames.RGBLuminanceClassificationRuleBaseSettingsView),
                            navigationParameters);
                    }
                    break;
                
                case LuminanceClassificationMethod.HSV:
                    if(model.RuleBaseParameter is HSVLuminanceClassificationParameter hsvLuminanceClassificationParameterModel)
                    {
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(HSVLuminanceClassificationParameter), hsvLuminanceClassificationParameterModel }
                        };
                        _regionManager.RequestNavigate(RegionNames.RuleBaseParameterContent,
                            nameof(ViewNames.HSVLuminanceClassificationRuleBaseSettingsView),
                            navigationParameters);
                    }
                    break;
                
                default:
                    // Reports the unmatched luminance-classification method as the exception's
                    // paramName.
                    throw new ArgumentOutOfRangeException(model.LuminanceClassificationMethod.ToString());
            }
        }
        
        /// <summary>
        /// Handler for the list's selection event. It reads the selection from the sender, not from
        /// the stored property, so routing follows whichever list raised the event. A sender of any
        /// other type is ignored.
        /// </summary>
        private void OnRuleBaseBlocksSelectionChanged(object sender, EventArgs e)
        {
            if (sender is RuleBaseBlockList ruleBaseBlockList)
            {
                OnSelectedRuleBaseChanged(ruleBaseBlockList.SelectedRuleBaseBlock);
            }
        }
        
        /// <summary>
        /// Order matters here. Parameters are read first, then the view for the current selection
        /// is shown, and only then is the handler attached. Showing the selection directly covers
        /// the block that was already selected, for which no selection event fires.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // With a null context the parameter reads are skipped. The method then relies on a
            // list stored by an earlier navigation.
            if(!(navigationContext is null))
            {
                // The key is the text "RuleBaseBlockList", so senders must add the list under
                // exactly that name.
                var ruleBase = navigationContext.Parameters.GetValue<RuleBaseBlockList>(nameof(RuleBaseBlockList));
                // A navigation without a list keeps the previous one. Because IsNavigationTarget
                // returns true, Prism reuses this same instance, so that previous value is still
                // present.
                if (!(ruleBase is null))
                {
                    RuleBaseBlockList = ruleBase;
                    // Copied once per navigation. A later change to the list's ParentTaskType is
                    // not seen here until the next navigation.
                    ParentTaskType = ruleBase.ParentTaskType;
                }
                // Runs on every navigation that has a context, so the flag is rewritten each time
                // instead of keeping its earlier value.
                IsEditable = navigationContext?.Parameters.GetValue<bool>(IsEditableParameter) ?? true;
            }
            // RuleBaseBlockList must be set by now, from this navigation or an earlier one, and
            // its SelectedRuleBaseBlock must be non-null, because OnSelectedRuleBaseChanged reads
            // Name first.
            OnSelectedRuleBaseChanged(RuleBaseBlockList.SelectedRuleBaseBlock);
            // Each call adds one handler. OnNavigatedFrom must run before the next OnNavigatedTo
            // so that each selection change triggers routing only once.
            RuleBaseBlockList.SelectionRuleBaseBlockChanged += OnRuleBaseBlocksSelectionChanged;
        }
        
        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation to the view,
        /// whatever its parameters. Fields such as RuleBaseBlockList therefore carry over between
        /// navigations.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Detaches from the list currently stored, which must be the one OnNavigatedTo
            // subscribed to. While the view is inactive, selection changes no longer trigger
            // navigation.
            RuleBaseBlockList.SelectionRuleBaseBlockChanged -= OnRuleBaseBlocksSelectionChanged;
        }
    }
}
