/*
 * Wraps one image-processing step of a rule-based pipeline as a bindable block that a view can
 * show, edit, delete and extend. A block is built either empty from a method value (Create) or
 * from saved ImageProcessingData (Load). Either way it turns the method into a matching editable
 * parameter object and builds one selector per processing method. The block never changes the
 * pipeline itself: it raises Added when one of its selectors fires, Deleted when its delete
 * command runs, and Updated when its parameter reports a new value. ToRuleBaseData converts the
 * current parameter back into ImageProcessingData, so a loaded block can be saved again.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Prism.Commands;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// Bindable block for one processing step; the two constructors are private, so instances come
    /// only from Create or Load, and both paths end with the same fields set.
    /// </summary>
    public class ImageProcessingBlock : BindableBase, IRuleBaseBlock
    {
        /// <summary>
        /// Display name looked up once from the method at construction; nothing in this class
        /// changes it afterwards, even when the parameter is replaced.
        /// </summary>
        private readonly string _name;
        /// <summary>
        /// Starts true in both constructors; this class only stores it and exposes it through
        /// IsViewConnectedLine.
        /// </summary>
        private bool _isViewConnectedLine;
        /// <summary>
        /// Set in the constructors to whether the method is anything other than None; decides
        /// whether DeleteCommand is created.
        /// </summary>
        private bool _isDeletable;

        /// <summary>
        /// Used only by the constructors, to turn the method value into the block name.
        /// </summary>
        private readonly ImageProcessingMethodText _text;
        
        /// <summary>
        /// Editable settings for this step: a concrete parameter type per method, or null for None.
        /// It also stays null after Load when the stored processing object is not of the expected
        /// type.
        /// </summary>
        private IRuleBaseParameter _ruleBaseParameter;
        /// <summary>
        /// Method chosen at construction; it is never reassigned, so a block always keeps its
        /// original step type.
        /// </summary>
        private ImageProcessingMethod _imageProcessingMethod;
        /// <summary>
        /// Position value copied into every ImageProcessingData that ToRuleBaseData produces,
        /// except the None case, which always writes 0.
        /// </summary>
        private int _number;

        /// <summary>
        /// Fresh list per block, one selector for each method except None, each wired to raise this
        /// block's Added event.
        /// </summary>
        private List<IRuleBaseMethodSelector> _ruleBaseMethodSelectors;

        /// <summary>
        /// Declared as settable delegate properties rather than C# events, so assigning with =
        /// replaces every earlier handler; += and -= still work through the property. When nothing
        /// is assigned, the invoke sites skip the call because they use ?.Invoke.
        /// </summary>
        public EventHandler<AddRuleBaseBlockEventArgs> Added { get; set; }

        /// <summary>
        /// Raised only by DeleteCommand, with this block as payload; removing the block from any
        /// collection is up to the handler.
        /// </summary>
        public EventHandler<DeleteRuleBaseBlockEventArgs> Deleted { get; set; }

        /// <summary>
        /// Raised after the parameter reports a new value and that value is an
        /// ImageProcessingParameter.
        /// </summary>
        public EventHandler<UpdateRuleBaseBlockEventArgs> Updated { get; set; }

        /// <summary>
        /// Read-only; comes from _text at construction.
        /// </summary>
        public string Name => _name;

        public bool IsViewConnectedLine
        {
            get => _isViewConnectedLine;
            // Prism's SetProperty writes the field and raises PropertyChanged only when the new
            // value differs, so setting the same value twice notifies once.
            set => SetProperty(ref _isViewConnectedLine, value);
        }

        /// <summary>
        /// Setting this later only changes the flag and notifies; it neither creates nor clears
        /// DeleteCommand, which the constructors fix once.
        /// </summary>
        public bool IsDeletable
        {
            get => _isDeletable;
            set => SetProperty(ref _isDeletable, value);
        }
        
        /// <summary>
        /// The private setter would notify bindings, but the constructors and the update handler
        /// write _ruleBaseParameter directly. Those writes therefore raise no PropertyChanged for
        /// RuleBaseParameter.
        /// </summary>
        public IRuleBaseParameter RuleBaseParameter
        {
            get => _ruleBaseParameter;
            private set => SetProperty(ref _ruleBaseParameter, value);
        }

        /// <summary>
        /// Public and notifying; a new value here is what the next ToRuleBaseData call writes as
        /// the step number.
        /// </summary>
        public int Number
        {
            get => _number;
            set => SetProperty(ref _number, value);
        }

        /// <summary>
        /// Exposes the method fixed at construction. ToRuleBaseData reads the method from the
        /// parameter object instead, except in the None case.
        /// </summary>
        public ImageProcessingMethod ImageProcessingMethod => _imageProcessingMethod;
        
        /// <summary>
        /// The same list instance built in the constructor; callers that change it change what this
        /// block offers.
        /// </summary>
        public List<IRuleBaseMethodSelector> RuleBaseMethodSelectors => _ruleBaseMethodSelectors;
        
        /// <summary>
        /// Null for a None block, so a binding to it gets no command; for any other method it
        /// raises Deleted.
        /// </summary>
        public DelegateCommand DeleteCommand { get; set; }

        /// <summary>
        /// Load path: takes its method and number from stored data and rebuilds the parameter from
        /// the stored processing object instead of from defaults.
        /// </summary>
        private ImageProcessingBlock(ImageProcessingData imageProcessingData)
        {
            // Must exist before the name lookup on the next lines.
            _text = new ImageProcessingMethodText();
            
            // Unlike the Create path, the name here comes from the data's method, which is also
            // the method the block keeps.
            _name = _text.GetTaskTypeName(imageProcessingData.ImageProcessingMethod);
            _isViewConnectedLine = true;
            _imageProcessingMethod = imageProcessingData.ImageProcessingMethod;
            _number = imageProcessingData.Number;

            // Runs before the deletable check and the subscription below, because both read fields
            // that this call fills. A type mismatch leaves the parameter null, so no update
            // handler gets attached.
            SetDataToRuleBaseParameter(imageProcessingData);
            
            // Only None blocks are protected from deletion; every other method gets a command.
            _isDeletable = _imageProcessingMethod != ImageProcessingMethod.None;
            if (_isDeletable)
            {
                DeleteCommand = new DelegateCommand(DeleteImageProcessingBlock);
            }
            
            // Selectors are built after the parameter, but they do not depend on it; every block
            // gets the same 21 choices.
            _ruleBaseMethodSelectors = GetRuleBaseMethodSelectors();

            // None blocks and blocks whose stored data did not match their method have a null
            // parameter, so nothing is subscribed for them. Such a block never raises Updated.
            if (_ruleBaseParameter != null)
            {
                _ruleBaseParameter.UpdateRuleBaseParameterEventArgs += UpdateRuleBaseParameterEventArgs;
            }
        }

        /// <summary>
        /// Create path: the parameter starts from the default settings of its concrete type, not
        /// from any stored data.
        /// </summary>
        private ImageProcessingBlock(ImageProcessingMethod imageProcessingMethod, int number)
        {
            _text = new ImageProcessingMethodText();
            
            _name = _text.GetTaskTypeName(imageProcessingMethod);
            // Throws ArgumentOutOfRangeException before any other field beyond the name is set if
            // the method is outside the known values; None yields null.
            _ruleBaseParameter = CreateRuleBaseParameter(imageProcessingMethod);
            _isViewConnectedLine = true;
            _imageProcessingMethod = imageProcessingMethod;
            _number = number;

            _isDeletable = _imageProcessingMethod != ImageProcessingMethod.None;
            if (_isDeletable)
            {
                DeleteCommand = new DelegateCommand(DeleteImageProcessingBlock);
            }

            _ruleBaseMethodSelectors = GetRuleBaseMethodSelectors();

            if (_ruleBaseParameter != null)
            {
                _ruleBaseParameter.UpdateRuleBaseParameterEventArgs += UpdateRuleBaseParameterEventArgs;
            }
        }

        /// <summary>
        /// The position argument becomes the block Number as is; no range check is made here.
        /// </summary>
        public static ImageProcessingBlock Create(ImageProcessingMethod imageProcessingMethod, int position)
        {
            return new ImageProcessingBlock(imageProcessingMethod, position);
        }

        /// <summary>
        /// Rejects null up front. A non-null data object whose method is unknown still throws
        /// ArgumentOutOfRangeException from SetDataToRuleBaseParameter.
        /// </summary>
        public static ImageProcessingBlock Load(ImageProcessingData imageProcessingData)
        {
            if (imageProcessingData == null)
            {
                throw new ArgumentNullException(nameof(imageProcessingData));
            }

            return new ImageProcessingBlock(imageProcessingData);
        }
        
        /// <summary>
        /// Builds the menu of methods a user can pick from this block, in the same order as the
        /// parameter switches. None is left out, so it is never offered.
        /// </summary>
        private List<IRuleBaseMethodSelector> GetRuleBaseMethodSelectors()
        {
            var imageProcessingMethodSelectors = new List<IRuleBaseMethodSelector>()
            {
                new ImageProcessingMethodSelector(ImageProcessingMethod.GaussianImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.MedianImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.MeanImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.BilateralImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.SharpnessImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.ContrastSmoothing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.BinarizationImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.BinarizationAdaptiveImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.ResizeImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.GrayscaleImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.GammaImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.SobelImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.LaplacianImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.PrewittImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.DilateImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.ErodeImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.OpeningImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.ClosingImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.BlobImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.FillImageProcessing),
                new ImageProcessingMethodSelector(ImageProcessingMethod.BrightnessAndContrastImageProcessing)
            };
            
            // Every selector is wired to this block's handler, so a pick on any of them reports
            // this block as the origin in Added.
            foreach (var imageProcessingMethodSelector in imageProcessingMethodSelectors)
            {
                imageProcessingMethodSelector.Selected += ImageProcessingMethodSelected;
            }
            
            return imageProcessingMethodSelectors;
        }
        
        /// <summary>
        /// Turns a selector pick into an Added request carrying both this block and the chosen
        /// selector; the sender argument is not used.
        /// </summary>
        private void ImageProcessingMethodSelected(object sender, SelectedRuleBaseMethodEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            
            // The selector comes from the event data, not from sender, so the handler relies on
            // that field being filled in.
            var imageProcessingMethodSelector = e.RuleBaseMethodSelector;
            
            // No block is created here; whoever handles Added decides what to build from the
            // selector.
            Added?.Invoke(this, new AddRuleBaseBlockEventArgs(this, imageProcessingMethodSelector));
        }
        
        /// <summary>
        /// Handles a parameter that reports a new value: it stores the reported object as the
        /// block's parameter, then tells listeners.
        /// </summary>
        private void UpdateRuleBaseParameterEventArgs(object sender, UpdateRuleBaseParameterEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            
            // Replaces the whole parameter reference, even with a non-image object or null. The
            // subscription made in the constructor stays on the old object, and the new one is not
            // subscribed here.
            _ruleBaseParameter = e.RuleBaseParameter;

            // Updated fires only for image parameters; otherwise the field is still replaced, and
            // a later ToRuleBaseData on a non-None block throws InvalidCastException.
            if (_ruleBaseParameter is ImageProcessingParameter)
            {
                Updated?.Invoke(this, new UpdateRuleBaseBlockEventArgs(this));
            }
        }
        
        /// <summary>
        /// Maps a method to a parameter object with default settings; one case per method, with
        /// None giving null. The switch must grow alongside GetRuleBaseMethodSelectors,
        /// SetDataToRuleBaseParameter and ToRuleBaseData when a method is added.
        /// </summary>
        private static ImageProcessingParameter CreateRuleBaseParameter(ImageProcessingMethod imageProcessingMethod)
        {
            switch (imageProcessingMethod)
            {
                // None has no settings; a null parameter is what ToRuleBaseData later checks for
                // this case.
                case ImageProcessingMethod.None:
                {
                    return null;
                }
                case ImageProcessingMethod.GaussianImageProcessing:
                {
                    return new GaussianImageProcessingParameter();
                }
                case ImageProcessingMethod.MedianImageProcessing:
                {
                    return new MedianImageProcessingParameter();
                }
                case ImageProcessingMethod.MeanImageProcessing:
                {
                    return new MeanImageProcessingParameter();
                }
                case ImageProcessingMethod.BilateralImageProcessing:
                {
                    return new BilateralImageProcessingParameter();
                }
                case ImageProcessingMethod.SharpnessImageProcessing:
                {
                    return new SharpnessImageProcessingParameter();
                }
                case ImageProcessingMethod.ContrastSmoothing:
                {
                    return new ContrastSmoothingImageProcessingParameter();
                }
                case ImageProcessingMethod.BinarizationImageProcessing:
                {
                    return new BinarizationImageProcessingParameter();
                }
                case ImageProcessingMethod.BinarizationAdaptiveImageProcessing:
                {
                    return new BinarizationAdaptiveImageProcessingParameter();
                }
                case ImageProcessingMethod.ResizeImageProcessing:
                {
                    return new ResizeImageProcessingParameter();
                }
                case ImageProcessingMethod.GrayscaleImageProcessing:
                {
                    return new GrayscaleImageProcessingParameter();
                }
                case ImageProcessingMethod.GammaImageProcessing:
                {
                    return new GammaImageProcessingParameter();
                }
                case ImageProcessingMethod.SobelImageProcessing:
                {
                    return new SobelImageProcessingParameter();
                }
                case ImageProcessingMethod.LaplacianImageProcessing:
                {
                    return new LaplacianImageProcessingParameter();
                }
                case ImageProcessingMethod.PrewittImageProcessing:
                {
                    return new PrewittImageProcessingParameter();
                }
                case ImageProcessingMethod.DilateImageProcessing:
                {
                    return new DilateImageProcessingParameter();
                }
                case ImageProcessingMethod.ErodeImageProcessing:
                {
                    return new ErodeImageProcessingParameter();
                }
                case ImageProcessingMethod.OpeningImageProcessing:
                {
                    return new OpeningImageProcessingParameter();
                }
                case ImageProcessingMethod.ClosingImageProcessing:
                {
                    return new ClosingImageProcessingParameter();
                }
                case ImageProcessingMethod.BlobImageProcessing:
                {
                    return new BlobImageProcessingParameter();
                }
                case ImageProcessingMethod.FillImageProcessing:
                {
                    return new FillImageProcessingParameter();
                }
                case ImageProcessingMethod.BrightnessAndContrastImageProcessing:
                {
                    return new BrightnessAndContrastImageProcessingParameter();
                }
                // A method value not covered above throws, with the method name passed as the
                // exception's parameter name.
                default:
                {
                    throw new ArgumentOutOfRangeException(imageProcessingMethod.ToString());
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the editable parameter from a stored processing object, choosing the case by
        /// the data's method. Each case checks that the stored object has the matching type before
        /// copying it. On a mismatch the case does nothing, so the field keeps its previous value,
        /// null during Load.
        /// </summary>
        private void SetDataToRuleBaseParameter(ImageProcessingData data)
        {
            switch (data.ImageProcessingMethod)
            {
                // Explicitly null so that a None block matches the first case of ToRuleBaseData
                // and can be saved.
                case ImageProcessingMethod.None:
                {
                    _ruleBaseParameter = null;
                    break;
                }
                case ImageProcessingMethod.GaussianImageProcessing:
                {
                    // The pattern match also guards against a null ImageProcessing, which fails
                    // the is test and leaves the parameter null.
                    if (data.ImageProcessing is GaussianImageProcessing gaussian)
                    {
                        _ruleBaseParameter = new GaussianImageProcessingParameter(gaussian);
                    }
                    break;
                }
                case ImageProcessingMethod.MedianImageProcessing:
                {
                    if (data.ImageProcessing is MedianImageProcessing median)
                    {
                        _ruleBaseParameter = new MedianImageProcessingParameter(median);
                    }
                    break;
                }
                case ImageProcessingMethod.MeanImageProcessing:
                {
                    if (data.ImageProcessing is MeanImageProcessing mean)
                    {
                        _ruleBaseParameter = new MeanImageProcessingParameter(mean);
                    }
                    break;
                }
                case ImageProcessingMethod.BilateralImageProcessing:
                {
                    if (data.ImageProcessing is BilateralImageProcessing bilateral)
                    {
                        _ruleBaseParameter = new BilateralImageProcessingParameter(bilateral);
                    }
                    break;
                }
                case ImageProcessingMethod.SharpnessImageProcessing:
                {
                    if (data.ImageProcessing is SharpnessImageProcessing sharpness)
                    {
                        _ruleBaseParameter = new SharpnessImageProcessingParameter(sharpness);
                    }
                    break;
                }
                case ImageProcessingMethod.ContrastSmoothing:
                {
                    // Only the type is checked; the parameter is built without arguments, so no
                    // settings are carried over from the stored object.
                    if (data.ImageProcessing is ContrastSmoothingImageProcessing)
                    {
                        _ruleBaseParameter = new ContrastSmoothingImageProcessingParameter();
                    }
                    break;
                }
                case ImageProcessingMethod.BinarizationImageProcessing:
                {
                    if (data.ImageProcessing is BinarizationImageProcessing binarization)
                    {
                        _ruleBaseParameter = new BinarizationImageProcessingParameter(binarization);
                    }
                    break;
                }
                case ImageProcessingMethod.BinarizationAdaptiveImageProcessing:
                {
                    if (data.ImageProcessing is BinarizationAdaptiveImageProcessing binarizationAdaptive)
                    {
                        _ruleBaseParameter = new BinarizationAdaptiveImageProcessingParameter(binarizationAdaptive);
                    }
                    break;
                }
                case ImageProcessingMethod.ResizeImageProcessing:
                {
                    if (data.ImageProcessing is ResizeImageProcessing resize)
                    {
                        _ruleBaseParameter = new ResizeImageProcessingParameter(resize);
                    }
                    break;
                }
                case ImageProcessingMethod.GrayscaleImageProcessing:
                {
                    if (data.ImageProcessing is GrayscaleImageProcessing grayscale)
                    {
                        _ruleBaseParameter = new GrayscaleImageProcessingParameter(grayscale);
                    }
                    break;
                }
                case ImageProcessingMethod.GammaImageProcessing:
                {
                    // Unlike the other cases, only the Gamma value is passed in rather than the
                    // whole processing object.
                    if (data.ImageProcessing is GammaImageProcessing gamma)
                    {
                        _ruleBaseParameter = new GammaImageProcessingParameter(gamma.Gamma);
                    }
                    break;
                }
                case ImageProcessingMethod.SobelImageProcessing:
                {
                    if (data.ImageProcessing is SobelImageProcessing sobel)
                    {
                        _ruleBaseParameter = new SobelImageProcessingParameter(sobel);
                    }
                    break;
                }
                case ImageProcessingMethod.LaplacianImageProcessing:
                {
                    if (data.ImageProcessing is LaplacianImageProcessing laplacian)
                    {
                        _ruleBaseParameter = new LaplacianImageProcessingParameter(laplacian);
                    }
                    break;
                }
                case ImageProcessingMethod.PrewittImageProcessing:
                {
                    // Like ContrastSmoothing, the stored object is matched by type only and its
                    // parameter is created empty.
                    if (data.ImageProcessing is PrewittImageProcessing)
                    {
                        _ruleBaseParameter = new PrewittImageProcessingParameter();
                    }
                    break;
                }
                case ImageProcessingMethod.DilateImageProcessing:
                {
                    if (data.ImageProcessing is DilateImageProcessing dilate)
                    {
                        _ruleBaseParameter = new DilateImageProcessingParameter(dilate);
                    }
                    break;
                }
                case ImageProcessingMethod.ErodeImageProcessing:
                {
                    if (data.ImageProcessing is ErodeImageProcessing erode)
                    {
                        _ruleBaseParameter = new ErodeImageProcessingParameter(erode);
                    }
                    break;
                }
                case ImageProcessingMethod.OpeningImageProcessing:
                {
                    if (data.ImageProcessing is OpeningImageProcessing opening)
                    {
                        _ruleBaseParameter = new OpeningImageProcessingParameter(opening);
                    }
                    break;
                }
                case ImageProcessingMethod.ClosingImageProcessing:
                {
                    if (data.ImageProcessing is ClosingImageProcessing closing)
                    {
                        _ruleBaseParameter = new ClosingImageProcessingParameter(closing);
                    }
                    break;
                }
                case ImageProcessingMethod.BlobImageProcessing:
                {
                    if (data.ImageProcessing is BlobImageProcessing blob)
                    {
                        _ruleBaseParameter = new BlobImageProcessingParameter(blob);
                    }
                    break;
                }
                case ImageProcessingMethod.FillImageProcessing:
                {
                    if (data.ImageProcessing is FillImageProcessing fill)
                    {
                        _ruleBaseParameter = new FillImageProcessingParameter(fill);
                    }
                    break;
                }
                case ImageProcessingMethod.BrightnessAndContrastImageProcessing:
                {
                    {
                        if (data.ImageProcessing is BrightnessAndContrastImageProcessing brightnessAndContrast)
                        {
                            _ruleBaseParameter = new BrightnessAndContrastImageProcessingParameter(brightnessAndContrast);
                        }
                        break;
                    }
                }
                // Data with a method value outside the known set makes Load throw here, before the
                // block is finished.
                default:
                {
                    throw new ArgumentOutOfRangeException(data.ImageProcessingMethod.ToString());
                }
            }
        }
        
        /// <summary>
        /// Converts the block back into ImageProcessingData that Load can read, pairing a new core
        /// processing object built from the parameter's settings with the block Number. A Median
        /// block whose Number is 4 gives ImageProcessingData(MedianImageProcessing, new
        /// MedianImageProcessing(KernelSize), 4).
        /// </summary>
        public IRuleBaseData ToRuleBaseData()
        {
            switch (_imageProcessingMethod)
            {
                // Matches only when the method is None and the parameter is null; a None block
                // whose parameter was replaced by the update handler falls through to the default
                // branch instead.
                case ImageProcessingMethod.None when _ruleBaseParameter == null:
                {
                    return new ImageProcessingData(ImageProcessingMethod.None, null, 0);
                }
                default:
                {
                    // A null parameter also fails this test, so a non-None block loaded from
                    // mismatched data throws here.
                    if (!(_ruleBaseParameter is ImageProcessingParameter imageProcessingParameter))
                    {
                        throw new InvalidCastException();
                    }

                    // The case is chosen by the method the parameter reports, not by
                    // _imageProcessingMethod, and that reported method is what gets written out.
                    switch (imageProcessingParameter.ImageProcessingMethod)
                    {
                        case ImageProcessingMethod.GaussianImageProcessing:
                        {
                            // Each case checks the concrete type again; a parameter that claims
                            // one method but has another type throws InvalidCastException rather
                            // than writing mismatched data.
                            if (_ruleBaseParameter is GaussianImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new GaussianImageProcessing(parameter.KernelSize, parameter.Sigma),
                                    _number);
                            }

                            // Reached only when the parameter's reported method and its runtime
                            // type disagree.
                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.MedianImageProcessing:
                        {
                            if (_ruleBaseParameter is MedianImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new MedianImageProcessing(parameter.KernelSize),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.MeanImageProcessing:
                        {
                            if (_ruleBaseParameter is MeanImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new MeanImageProcessing(parameter.KernelSize),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.BilateralImageProcessing:
                        {
                            if (_ruleBaseParameter is BilateralImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new BilateralImageProcessing(parameter.D, parameter.SigmaSpace, parameter.SigmaColor),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.SharpnessImageProcessing:
                        {
                            if (_ruleBaseParameter is SharpnessImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new SharpnessImageProcessing(parameter.K),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.ContrastSmoothing:
                        {
                            if (_ruleBaseParameter is ContrastSmoothingImageProcessingParameter)
                            {
                                // Built with no settings, matching the empty parameter that Load
                                // creates for this method.
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new ContrastSmoothingImageProcessing(),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.BinarizationImageProcessing:
                        {
                            if (_ruleBaseParameter is BinarizationImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new BinarizationImageProcessing(parameter.Threshold, parameter.Inverse, parameter.IsAutoThreshold),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.BinarizationAdaptiveImageProcessing:
                        {
                            if (_ruleBaseParameter is BinarizationAdaptiveImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new BinarizationAdaptiveImageProcessing(parameter.AdaptiveThresholdType,
                                        parameter.Inverse, parameter.BlockSize, parameter.C),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.ResizeImageProcessing:
                        {
                            if (_ruleBaseParameter is ResizeImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new ResizeImageProcessing(parameter.ResizeSize, parameter.ResizeMode),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.GrayscaleImageProcessing:
                        {
                            if (_ruleBaseParameter is GrayscaleImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new GrayscaleImageProcessing(parameter.GrayscaleType),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.GammaImageProcessing:
                        {
                            if (_ruleBaseParameter is GammaImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new GammaImageProcessing(parameter.Gamma),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.SobelImageProcessing:
                        {
                            if (_ruleBaseParameter is SobelImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new SobelImageProcessing(parameter.XOrder, parameter.YOrder, parameter.KernelSize),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.LaplacianImageProcessing:
                        {
                            if (_ruleBaseParameter is LaplacianImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new LaplacianImageProcessing(parameter.KernelSize),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.PrewittImageProcessing:
                        {
                            if (_ruleBaseParameter is PrewittImageProcessingParameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new PrewittImageProcessing(),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.DilateImageProcessing:
                        {
                            if (_ruleBaseParameter is DilateImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new DilateImageProcessing(parameter.KernelSize, parameter.KernelShape),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.ErodeImageProcessing:
                        {
                            if (_ruleBaseParameter is ErodeImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new ErodeImageProcessing(parameter.KernelSize, parameter.KernelShape),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.OpeningImageProcessing:
                        {
                            if (_ruleBaseParameter is OpeningImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new OpeningImageProcessing(parameter.KernelSize, parameter.KernelShape),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.ClosingImageProcessing:
                        {
                            if (_ruleBaseParameter is ClosingImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new ClosingImageProcessing(parameter.KernelSize, parameter.KernelShape),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.BlobImageProcessing:
                        {
                            if (_ruleBaseParameter is BlobImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new BlobImageProcessing(parameter.MinSize, parameter.MaxSize, parameter.MinArea, parameter.MaxArea),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.FillImageProcessing:
                        {
                            if (_ruleBaseParameter is FillImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new FillImageProcessing(parameter.MinArea, parameter.MaxArea),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        case ImageProcessingMethod.BrightnessAndContrastImageProcessing:
                        {
                            if (_ruleBaseParameter is BrightnessAndContrastImageProcessingParameter parameter)
                            {
                                return new ImageProcessingData(
                                    imageProcessingParameter.ImageProcessingMethod,
                                    new BrightnessAndContrastImageProcessing(parameter.Brightness, parameter.Contrast),
                                    _number);
                            }

                            throw new InvalidCastException();
                        }
                        // A reported method that no case handles throws, with the method name
                        // passed as the parameter name.
                        default:
                        {
                            throw new ArgumentOutOfRangeException(imageProcessingParameter.ImageProcessingMethod.ToString());
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Target of DeleteCommand; only asks listeners to remove the block, and does nothing
        /// itself if no Deleted handler is assigned.
        /// </summary>
        private void DeleteImageProcessingBlock()
        {
            Deleted?.Invoke(this, new DeleteRuleBaseBlockEventArgs(this));
        }
    }
}
