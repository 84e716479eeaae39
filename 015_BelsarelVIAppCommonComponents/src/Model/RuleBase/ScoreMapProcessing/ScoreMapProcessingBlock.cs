/*
 * Models one score map processing step as a bindable block in a rule-based editor. The block holds
 * the chosen processing method, an editable parameter object and a number. Create pairs a method
 * with a fresh default parameter, and Load rebuilds the parameter from a saved
 * ScoreMapProcessingData payload; ToRuleBaseData turns the current parameter back into such a
 * payload. Each block owns its own list of method selectors and re-raises their Selected events as
 * Added, re-raises parameter updates as Updated, and raises Deleted through DeleteCommand. A block
 * whose method is None has no parameter, cannot be deleted and serialises with number 0.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using Prism.Commands;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    public class ScoreMapProcessingBlock : BindableBase, IRuleBaseBlock
    {
        private string _name;
        private bool _isViewConnectedLine;
        private bool _isDeletable;
        /// <summary>
        /// Used only in the constructors to turn the method into the display text stored in _name,
        /// so the name is set once and never refreshed afterwards.
        /// </summary>
        private ScoreMapProcessingMethodText _scoreMapProcessingMethodText;
        /// <summary>
        /// Null for a None block, or when Load finds a payload whose type does not match its
        /// method; otherwise one of the method-specific parameter types that ToRuleBaseData reads
        /// back.
        /// </summary>
        private IRuleBaseParameter _parameter;
        private int _number;
        private ScoreMapProcessingMethod _scoreMapProcessingMethod;
        /// <summary>
        /// Built once per block by CreateMethods, with each selector already wired to raise Added
        /// on this block.
        /// </summary>
        private List<IRuleBaseMethodSelector> _methods;


        /// <inheritdoc />
        public EventHandler<AddRuleBaseBlockEventArgs> Added { get; set; }


        /// <inheritdoc />
        public EventHandler<DeleteRuleBaseBlockEventArgs> Deleted { get; set; }


        /// <inheritdoc />
        public EventHandler<UpdateRuleBaseBlockEventArgs> Updated { get; set; }


        /// <inheritdoc />
        public string Name => _name;


        /// <inheritdoc />
        public bool IsViewConnectedLine
        {
            get => _isViewConnectedLine;
            set => SetProperty(ref _isViewConnectedLine, value);
        }


        /// <inheritdoc />
        public bool IsDeletable
        {
            get => _isDeletable;
            // The flag can be changed after construction, but DeleteCommand is created only in the
            // constructors, so changing it later neither creates nor removes the command.
            set => SetProperty(ref _isDeletable, value);
        }


        /// <inheritdoc />
        public IRuleBaseParameter RuleBaseParameter
        {
            get => _parameter;
            // The constructors and OnUpdateRuleBaseParameterEventArgs assign _parameter directly
            // and bypass this setter, so bindings get no change notification for those
            // assignments.
            private set => SetProperty(ref _parameter, value);
        }


        /// <inheritdoc />
        public int Number
        {
            get => _number;
            // Comes from the position argument or the loaded data's Number, and is copied into
            // every non-None payload that ToRuleBaseData produces.
            set => SetProperty(ref _number, value);
        }


        /// <summary>
        /// Set once in each constructor before _isDeletable is computed, because that computation
        /// reads this property.
        /// </summary>
        public ScoreMapProcessingMethod ScoreMapProcessingMethod
        {
            get => _scoreMapProcessingMethod;
            private set => SetProperty(ref _scoreMapProcessingMethod, value);
        }


        /// <summary>
        /// Returns the live list, not a copy, so callers see the same selector instances whose
        /// events are wired to this block.
        /// </summary>
        public List<IRuleBaseMethodSelector> RuleBaseMethodSelectors => _methods;


        public DelegateCommand<IRuleBaseMethodSelector> AddCommand { get; set; }


        /// <summary>
        /// Null when the block is not deletable (method None), so anything that invokes it directly
        /// must handle null.
        /// </summary>
        public DelegateCommand DeleteCommand { get; set; }



        /// <summary>
        /// Rebuilds a block from saved data and is reached only through Load, which rejects null
        /// data before this runs.
        /// </summary>
        private ScoreMapProcessingBlock(ScoreMapProcessingData data)
        {
            _scoreMapProcessingMethodText = new ScoreMapProcessingMethodText();
            _name = _scoreMapProcessingMethodText.GetTaskTypeName(data.ScoreMapProcessingMethod);
            _isViewConnectedLine = true;
            // Assigned before SetParameters and the deletable check; SetParameters switches on
            // data.ScoreMapProcessingMethod itself, while the deletable flag reads this property.
            ScoreMapProcessingMethod = data.ScoreMapProcessingMethod;
            _number = data.Number;
            // Leaves _parameter null if the payload's runtime type does not match the method, for
            // example Median data carrying a Gaussian payload. The block then gets no parameter
            // subscription, and ToRuleBaseData throws InvalidCastException for it.
            SetParameters(data);
            // Only None blocks are protected from deletion; every other method yields a deletable
            // block with a DeleteCommand.
            _isDeletable = !(ScoreMapProcessingMethod == ScoreMapProcessingMethod.None);


            if (_isDeletable)
            {
                DeleteCommand = new DelegateCommand(OnDeletedRuleBaseBlockEventArgs);
            }


            // Each block gets its own freshly built selector set, created the same way in both
            // constructors.
            _methods = CreateMethods();


            // Skipped for None blocks and for unmatched payloads, because there is no parameter to
            // listen to.
            if (_parameter != null)
            {
                _parameter.UpdateRuleBaseParameterEventArgs += OnUpdateRuleBaseParameterEventArgs;
            }
        }


        /// <summary>
        /// Builds a new block with default parameter values for the given method and is reached
        /// through Create. Unlike the Load path, the parameter is generated before
        /// ScoreMapProcessingMethod is set, since GenerateDefaultParameter works only from the
        /// argument.
        /// </summary>
        private ScoreMapProcessingBlock(ScoreMapProcessingMethod scoreMapProcessingMethod, int position)
        {
            _scoreMapProcessingMethodText = new ScoreMapProcessingMethodText();
            _name = _scoreMapProcessingMethodText.GetTaskTypeName(scoreMapProcessingMethod);
            // None returns null here, so the update subscription below is skipped for such a
            // block.
            _parameter = GenerateDefaultParameter(scoreMapProcessingMethod);
            _isViewConnectedLine = true;
            ScoreMapProcessingMethod = scoreMapProcessingMethod;
            _number = position;
            _isDeletable = !(ScoreMapProcessingMethod == ScoreMapProcessingMethod.None);


            if (_isDeletable)
            {
                DeleteCommand = new DelegateCommand(OnDeletedRuleBaseBlockEventArgs);
            }


            _methods = CreateMethods();


            if (_parameter != null)
            {
                _parameter.UpdateRuleBaseParameterEventArgs += OnUpdateRuleBaseParameterEventArgs;
            }
        }
        

        /// <summary>
        /// Does no validation of its own: an unknown enum value makes GenerateDefaultParameter
        /// throw ArgumentOutOfRangeException, while None yields a non-deletable block with no
        /// parameter.
        /// </summary>
        public static ScoreMapProcessingBlock Create(ScoreMapProcessingMethod scoreMapProcessingMethod, int position)
        {
            return new ScoreMapProcessingBlock(scoreMapProcessingMethod, position);
        }


        /// <summary>
        /// Rejects null up front, before the constructor dereferences the data.
        /// </summary>
        public static ScoreMapProcessingBlock Load(ScoreMapProcessingData scoreMapProcessingData)
        {
            if (scoreMapProcessingData == null)
            {
                throw new ArgumentNullException(nameof(scoreMapProcessingData));
            }


            return new ScoreMapProcessingBlock(scoreMapProcessingData);
        }


        /// <summary>
        /// Creates one selector for each method except None, seventeen in all, in the order listed.
        /// A new method has to appear here, in GenerateDefaultParameter, in SetParameters and in
        /// ToRuleBaseData; otherwise Create or Load throws for it, or it cannot be offered.
        /// </summary>
        private List<IRuleBaseMethodSelector> CreateMethods()
        {
            var tasks = new List<IRuleBaseMethodSelector>
            {
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Gaussian),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Median),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Mean),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Bilateral),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Sobel),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Laplacian),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Prewitt),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Dilate),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Erode),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Opening),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Closing),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Binarization), 
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.BinarizationAdaptive),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.WaterShed),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Blob),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Fill),
                new ScoreMapProcessingMethodSelector(ScoreMapProcessingMethod.Resize),
                
            };


            foreach (var task in tasks)
            {
                // Every selector gets the same handler, so whichever one is chosen, Added reports
                // this block as the source together with that selector.
                task.Selected += OnSelectedRuleBaseMethodEventArgs;
            }


            return tasks;
        }


        /// <summary>
        /// Turns a selector choice into Added, carrying both this block and the chosen selector; a
        /// null event argument throws ArgumentNullException before anything is raised.
        /// </summary>
        private void OnSelectedRuleBaseMethodEventArgs(object sender, SelectedRuleBaseMethodEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }


            var selector = e.RuleBaseMethodSelector;


            // Uses a null-conditional invoke, so with no subscriber the choice is silently
            // dropped.
            Added?.Invoke(this, new AddRuleBaseBlockEventArgs(this, selector));
        }


        /// <summary>
        /// Receives edits from the parameter object and adopts the parameter carried by the event
        /// as the block's parameter.
        /// </summary>
        private void OnUpdateRuleBaseParameterEventArgs(object sender, UpdateRuleBaseParameterEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }


            // The field is replaced before the type check. A parameter that is not a
            // ScoreMapProcessingParameter is therefore still kept, raises no Updated, and makes a
            // later ToRuleBaseData throw InvalidCastException.
            _parameter = e.RuleBaseParameter;


            if (_parameter is ScoreMapProcessingParameter)
            {
                // Listeners receive the block itself and can read the new values through
                // RuleBaseParameter or ToRuleBaseData.
                Updated?.Invoke(this, new UpdateRuleBaseBlockEventArgs(this));
            }
        }


        /// <summary>
        /// Maps each method to a parameter object built with its parameterless constructor. None
        /// gives null, and any value outside the listed cases throws ArgumentOutOfRangeException
        /// with the enum's text as the parameter name.
        /// </summary>
        private static ScoreMapProcessingParameter GenerateDefaultParameter(ScoreMapProcessingMethod scoreMapProcessingMethod)
        {
            switch (scoreMapProcessingMethod)
            {
                case ScoreMapProcessingMethod.None:
                    return null;
                case ScoreMapProcessingMethod.Gaussian:
                    return new GaussianScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Median:
                    return new MedianScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Mean:
                    return new MeanScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Bilateral:
                    return new BilateralScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Sobel:
                    return new SobelScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Laplacian:
                    return new LaplacianScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Prewitt:
                    return new PrewittScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Dilate:
                    return new DilateScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Erode:
                    return new ErodeScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Opening:
                    return new OpeningScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Closing:
                    return new ClosingScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Binarization:
                    return new BinarizationScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.BinarizationAdaptive:
                    return new BinarizationAdaptiveScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.WaterShed:
                    return new WaterShedScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Blob:
                    return new BlobScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Fill:
                    return new FillScoreMapProcessingParameter();
                case ScoreMapProcessingMethod.Resize:
                    return new ResizeScoreMapProcessingParameter();
                default:
                    throw new ArgumentOutOfRangeException(scoreMapProcessingMethod.ToString());
            }
        }


        /// <summary>
        /// Copies values from a saved payload into a matching parameter object. Each case returns
        /// once the payload type matches; a mismatch breaks out of the switch and leaves _parameter
        /// unassigned, so it keeps its initial null.
        /// </summary>
        private void SetParameters(ScoreMapProcessingData data)
        {
            switch (data.ScoreMapProcessingMethod)
            {
                case ScoreMapProcessingMethod.None:
                    _parameter = null;
                    return;


                case ScoreMapProcessingMethod.Gaussian:
                    if (data.ScoreMapProcessing is GaussianScoreMapProcessing gaussian)
                    {
                        _parameter = new GaussianScoreMapProcessingParameter(gaussian);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Median:
                    if (data.ScoreMapProcessing is MedianScoreMapProcessing median)
                    {
                        _parameter = new MedianScoreMapProcessingParameter(median);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Mean:
                    if (data.ScoreMapProcessing is MeanScoreMapProcessing mean)
                    {
                        _parameter = new MeanScoreMapProcessingParameter(mean);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Bilateral:
                    if (data.ScoreMapProcessing is BilateralScoreMapProcessing bilateral)
                    {
                        _parameter = new BilateralScoreMapProcessingParameter(bilateral);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Sobel:
                    if (data.ScoreMapProcessing is SobelScoreMapProcessing sobel)
                    {
                        _parameter = new SobelScoreMapProcessingParameter(sobel);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Laplacian:
                    if (data.ScoreMapProcessing is LaplacianScoreMapProcessing laplacian)
                    {
                        _parameter = new LaplacianScoreMapProcessingParameter(laplacian);
                        return;
                    }
                    break;


                // Prewitt carries no settings, so only the payload type is checked and a parameter
                // is created with its parameterless constructor.
                case ScoreMapProcessingMethod.Prewitt:
                    if (data.ScoreMapProcessing is PrewittScoreMapProcessing)
                    {
                        _parameter = new PrewittScoreMapProcessingParameter();
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Dilate:
                    if (data.ScoreMapProcessing is DilateScoreMapProcessing dilate)
                    {
                        _parameter = new DilateScoreMapProcessingParameter(dilate);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Erode:
                    if (data.ScoreMapProcessing is ErodeScoreMapProcessing erode)
                    {
                        _parameter = new ErodeScoreMapProcessingParameter(erode);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Opening:
                    if (data.ScoreMapProcessing is OpeningScoreMapProcessing opening)
                    {
                        _parameter = new OpeningScoreMapProcessingParameter(opening);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Closing:
                    if (data.ScoreMapProcessing is ClosingScoreMapProcessing closing)
                    {
                        _parameter = new ClosingScoreMapProcessingParameter(closing);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Binarization:
                    if (data.ScoreMapProcessing is BinarizationScoreMapProcessing binarization)
                    {
                        _parameter = new BinarizationScoreMapProcessingParameter(binarization);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.BinarizationAdaptive:
                    if (data.ScoreMapProcessing is BinarizationAdaptiveScoreMapProcessing binarizationAdaptive)
                    {
                        _parameter = new BinarizationAdaptiveScoreMapProcessingParameter(binarizationAdaptive);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.WaterShed:
                    if (data.ScoreMapProcessing is WaterShedScoreMapProcessing waterShed)
                    {
                        _parameter = new WaterShedScoreMapProcessingParameter(waterShed);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Blob:
                    if (data.ScoreMapProcessing is BlobScoreMapProcessing blob)
                    {
                        _parameter = new BlobScoreMapProcessingParameter(blob);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Fill:
                    if (data.ScoreMapProcessing is FillScoreMapProcessing fill)
                    {
                        _parameter = new FillScoreMapProcessingParameter(fill);
                        return;
                    }
                    break;


                case ScoreMapProcessingMethod.Resize:
                    if (data.ScoreMapProcessing is ResizeScoreMapProcessing resize)
                    {
                        _parameter = new ResizeScoreMapProcessingParameter(resize);
                        return;
                    }
                    break;


                // An enum value outside the listed cases throws, with its text as the parameter
                // name.
                default:
                    throw new ArgumentOutOfRangeException(data.ScoreMapProcessingMethod.ToString());
            }
        }


        /// <inheritdoc />
        public IRuleBaseData ToRuleBaseData()
        {
            // A None block with no parameter serialises with number 0 rather than Number; for
            // example, a None block whose Number is 4 still produces number 0.
            if (_scoreMapProcessingMethod == ScoreMapProcessingMethod.None && _parameter == null)
            {
                return new ScoreMapProcessingData(ScoreMapProcessingMethod.None, null, 0);
            }


            // Any other state needs a ScoreMapProcessingParameter, so a null parameter on a
            // non-None block or a parameter of another type throws InvalidCastException here.
            if (!(_parameter is ScoreMapProcessingParameter parameter))
            {
                throw new InvalidCastException();
            }


            // Switches on the parameter's own method, not the block's ScoreMapProcessingMethod, so
            // the output method follows the parameter object. The nested type check in each case
            // throws InvalidCastException when the parameter's reported method and its concrete
            // type disagree.
            switch (parameter.ScoreMapProcessingMethod)
            {
                case ScoreMapProcessingMethod.Gaussian:
                    if (_parameter is GaussianScoreMapProcessingParameter gaussian)
                    {
                        // Builds the processing object from the parameter's current values; the
                        // resulting data carries the block's current Number.
                        var scoreMapProcessing = new GaussianScoreMapProcessing(gaussian.KernelSize, gaussian.Sigma);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Gaussian, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Median:
                    if (_parameter is MedianScoreMapProcessingParameter median)
                    {
                        var scoreMapProcessing = new MedianScoreMapProcessing(median.KernelSize);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Median, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Mean:
                    if (_parameter is MeanScoreMapProcessingParameter mean)
                    {
                        var scoreMapProcessing = new MeanScoreMapProcessing(mean.KernelSize);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Mean, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Bilateral:
                    if (_parameter is BilateralScoreMapProcessingParameter bilateral)
                    {
                        // Values are passed by position as D, then SigmaSpace, then SigmaColor;
                        // reordering them here changes which setting each value feeds.
                        var scoreMapProcessing = new BilateralScoreMapProcessing(bilateral.D, bilateral.SigmaSpace, bilateral.SigmaColor);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Bilateral, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Sobel:
                    if (_parameter is SobelScoreMapProcessingParameter sobel)
                    {
                        // Passes the x order, y order and kernel size in that order from the
                        // parameter.
                        var scoreMapProcessing = new SobelScoreMapProcessing(sobel.XOrder, sobel.YOrder, sobel.KernelSize);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Sobel, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Laplacian:
                    if (_parameter is LaplacianScoreMapProcessingParameter laplacian)
                    {
                        var scoreMapProcessing = new LaplacianScoreMapProcessing(laplacian.KernelSize);
                        

                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Laplacian, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Prewitt:
                    if (_parameter is PrewittScoreMapProcessingParameter)
                    {
                        // Prewitt has no settings, so the payload is created empty, matching
                        // SetParameters, which ignores its contents.
                        var scoreMapProcessing = new PrewittScoreMapProcessing();


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Prewitt, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Dilate:
                    if (_parameter is DilateScoreMapProcessingParameter dilate)
                    {
                        var scoreMapProcessing = new DilateScoreMapProcessing(dilate.KernelSize, dilate.KernelShape);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Dilate, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Erode:
                    if (_parameter is ErodeScoreMapProcessingParameter erode)
                    {
                        var scoreMapProcessing = new ErodeScoreMapProcessing(erode.KernelSize, erode.KernelShape);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Erode, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Opening:
                    if (_parameter is OpeningScoreMapProcessingParameter opening)
                    {
                        var scoreMapProcessing = new OpeningScoreMapProcessing(opening.KernelSize, opening.KernelShape);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Opening, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Closing:
                    if (_parameter is ClosingScoreMapProcessingParameter closing)
                    {
                        var scoreMapProcessing = new ClosingScoreMapProcessing(closing.KernelSize, closing.KernelShape);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Closing, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Binarization:
                    if (_parameter is BinarizationScoreMapProcessingParameter binarization)
                    {
                        // Threshold, the inverse flag and the auto-threshold flag are passed by
                        // position in that order.
                        var scoreMapProcessing = new BinarizationScoreMapProcessing(binarization.Threshold, binarization.Inverse, binarization.IsAutoThreshold);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Binarization, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();

                case ScoreMapProcessingMethod.BinarizationAdaptive:
                    if (_parameter is BinarizationAdaptiveScoreMapProcessingParameter binarizationAdaptive)
                    {
                        // Four values are passed by position: threshold type, inverse flag, block
                        // size and C.
                        var scoreMapProcessing = new BinarizationAdaptiveScoreMapProcessing(binarizationAdaptive.AdaptiveThresholdType, binarizationAdaptive.Inverse, binarizationAdaptive.BlockSize, binarizationAdaptive.C);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.BinarizationAdaptive, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.WaterShed:
                    if (_parameter is WaterShedScoreMapProcessingParameter waterShed)
                    {
                        // The upper threshold is passed before the lower one; reordering them here
                        // swaps them in the saved payload.
                        var scoreMapProcessing = new WaterShedScoreMapProcessing(waterShed.UpperThreshold, waterShed.LowerThreshold);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.WaterShed, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Blob:
                    if (_parameter is BlobScoreMapProcessingParameter blob)
                    {
                        // Size limits come before area limits, each given as minimum then maximum.
                        var scoreMapProcessing = new BlobScoreMapProcessing(blob.MinSize, blob.MaxSize, blob.MinArea, blob.MaxArea);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Blob, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Fill:
                    if (_parameter is FillScoreMapProcessingParameter fill)
                    {
                        var scoreMapProcessing = new FillScoreMapProcessing(fill.MinArea, fill.MaxArea);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Fill, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                case ScoreMapProcessingMethod.Resize:
                    if (_parameter is ResizeScoreMapProcessingParameter resize)
                    {
                        // Passes the target size and the resize mode taken from the parameter.
                        var scoreMapProcessing = new ResizeScoreMapProcessing(resize.ResizeSize, resize.ResizeMode);


                        return new ScoreMapProcessingData(ScoreMapProcessingMethod.Resize, scoreMapProcessing, Number);
                    }


                    throw new InvalidCastException();


                default:
                    // Reached only for a parameter whose method is outside the listed cases, None
                    // included; the exception uses the enum's text as the parameter name.
                    throw new ArgumentOutOfRangeException(parameter.ScoreMapProcessingMethod.ToString());
            }
        }


        /// <summary>
        /// Raises Added for a given selector with this block as the source, the same event that
        /// OnSelectedRuleBaseMethodEventArgs raises from a selector's Selected event.
        /// </summary>
        private void OnAddedRuleBaseMethodEventArgs(IRuleBaseMethodSelector selector)
        {
            Added?.Invoke(this, new AddRuleBaseBlockEventArgs(this, selector));
        }


        /// <summary>
        /// Bound to DeleteCommand only for deletable blocks; it raises Deleted with this block as
        /// the argument and does nothing if no one has subscribed.
        /// </summary>
        private void OnDeletedRuleBaseBlockEventArgs()
        {
            Deleted?.Invoke(this, new DeleteRuleBaseBlockEventArgs(this));
        }
    }
}
