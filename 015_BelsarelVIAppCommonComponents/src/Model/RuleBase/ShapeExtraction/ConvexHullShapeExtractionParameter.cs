/*
 * Carries two ranges for the convex-hull shape-extraction method, an integer count range and a
 * double length range, plus a single out-of-range flag. Each of the five setters stores through
 * SetProperty and then raises UpdateRuleBaseParameterEventArgs with the rule-base type and this
 * object, so one edit hands listeners all five values together. Constructors assign the backing
 * fields directly, from defaults, from explicit arguments, or from a core
 * ConvexHullShapeExtraction, so creating an instance never fires the update event.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;


namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{

    public class ConvexHullShapeExtractionParameter : ShapeExtractionParameter
    {
        /// <summary>
        /// Count bounds are ints while the length bounds below are doubles, so the two ranges
        /// convert differently when assigned.
        /// </summary>
        private int _minCount;
        private int _maxCount;
        private bool _isOutRange;
        private double _minLength;
        private double _maxLength;

        public int MinCount
        {
            get => _minCount;
            set
            {
                SetProperty(ref _minCount, value);

                // Raised after every set, whether or not the value changed, since the SetProperty
                // result is ignored; a no-op when nothing is subscribed.
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public int MaxCount
        {
            get => _maxCount;
            set
            {
                SetProperty(ref _maxCount, value);

                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public bool IsOutRange
        {
            get => _isOutRange;
            set
            {
                SetProperty(ref _isOutRange, value);

                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public double MinLength
        {
            get => _minLength;
            set
            {
                SetProperty(ref _minLength, value);

                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public double MaxLength
        {
            get => _maxLength;
            set
            {
                SetProperty(ref _maxLength, value);

                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }
        
        public ConvexHullShapeExtractionParameter() : base(ShapeExtractionMethod.ConvexHull)
        {
            _minCount = 0;
            _maxCount = int.MinValue;
            _isOutRange = false;
            _minLength = 0;
            // int.MinValue is implicitly widened to double here, so the default length maximum is
            // -2147483648.0.
            _maxLength = int.MinValue;
        }

        /// <summary>
        /// Argument order interleaves the two ranges: counts, then the flag, then lengths; callers
        /// passing positionally must keep this order, and no range check is made.
        /// </summary>
        public ConvexHullShapeExtractionParameter(int minCount, int maxCount, bool isOutRange, double minLength, double maxLength) : base(ShapeExtractionMethod.ConvexHull)
        {
            _minCount = minCount;
            _maxCount = maxCount;
            _isOutRange = isOutRange;
            _minLength = minLength;
            _maxLength = maxLength;
        }

        public ConvexHullShapeExtractionParameter(ConvexHullShapeExtraction convexHullShapeExtraction) : base(ShapeExtractionMethod.ConvexHull)
        {
            if (convexHullShapeExtraction is null)
            {
                // A null source throws ArgumentNullException before any of the five fields is
                // copied.
                throw new ArgumentNullException(nameof(convexHullShapeExtraction));
            }

            _minCount = convexHullShapeExtraction.MinCount;
            _maxCount = convexHullShapeExtraction.MaxCount;
            _isOutRange = convexHullShapeExtraction.IsOutRange;
            _minLength = convexHullShapeExtraction.MinLength;
            _maxLength = convexHullShapeExtraction.MaxLength;
        }

    }
}
