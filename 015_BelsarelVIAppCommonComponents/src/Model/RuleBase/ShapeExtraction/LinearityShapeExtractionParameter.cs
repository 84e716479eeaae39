/*
 * Holds one double allowable distance and an out-of-range flag for the linearity shape-extraction
 * method, the only parameter here with a single tolerance instead of a min/max pair. Both setters
 * store through SetProperty and then raise UpdateRuleBaseParameterEventArgs with the rule-base
 * type and this object. Constructors assign fields directly, from defaults, explicit values, or a
 * core LinearityShapeExtraction, so no update fires during construction.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;


namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    public class LinearityShapeExtractionParameter : ShapeExtractionParameter
    {
        private double _allowableDistance;
        private bool _isOutRange;

        public double AllowableDistance
        {
            get => _allowableDistance;
            set
            {
                SetProperty(ref _allowableDistance, value);

                // Raised after every set, changed value or not, because the SetProperty result is
                // not checked.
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

        public LinearityShapeExtractionParameter() : base(ShapeExtractionMethod.Linearity)
        {
            _allowableDistance = 10;
            _isOutRange = false;
        }

        /// <summary>
        /// The distance is stored without validation, so zero or negative values are kept.
        /// </summary>
        public LinearityShapeExtractionParameter(double allowableDistance, bool isOutRange) : base(ShapeExtractionMethod.Linearity)
        {
            _allowableDistance = allowableDistance;
            _isOutRange = isOutRange;
        }

        public LinearityShapeExtractionParameter(LinearityShapeExtraction linearityShapeExtraction) : base(ShapeExtractionMethod.Linearity)
        {
            if (linearityShapeExtraction is null)
            {
                // Throws ArgumentNullException for a null source.
                throw new ArgumentNullException(nameof(linearityShapeExtraction));
            }

            _allowableDistance = linearityShapeExtraction.AllowableDistance;
            _isOutRange = linearityShapeExtraction.IsOutRange;
        }
    }
}
