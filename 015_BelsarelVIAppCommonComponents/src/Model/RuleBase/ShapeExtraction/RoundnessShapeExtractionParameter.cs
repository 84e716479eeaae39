/*
 * Keeps a double min/max rate pair and an out-of-range flag for the roundness shape-extraction
 * method. Each setter stores through SetProperty and then raises UpdateRuleBaseParameterEventArgs
 * with the rule-base type and this instance, so subscribers see the complete parameter after any
 * edit. Construction from defaults, explicit values, or a core RoundnessShapeExtraction assigns
 * fields directly and raises no update event.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    public class RoundnessShapeExtractionParameter : ShapeExtractionParameter
    {
        private double _minRate;
        private double _maxRate;
        private bool _isOutRange;

        public double MinRate
        {
            get => _minRate;
            set
            {
                SetProperty(ref _minRate, value);

                // Raised even when the rate is unchanged, because the SetProperty return value is
                // not checked.
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public double MaxRate
        {
            get => _maxRate;
            set
            {
                SetProperty(ref _maxRate, value);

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

        public RoundnessShapeExtractionParameter() : base(ShapeExtractionMethod.Roundness)
        {
            _minRate = 0;
            _maxRate = 1;
            _isOutRange = false;
        }

        /// <summary>
        /// Rates are kept as passed, with no check that minRate does not exceed maxRate.
        /// </summary>
        public RoundnessShapeExtractionParameter(double minRate, double maxRate, bool isOutRange) : base(ShapeExtractionMethod.Roundness)
        {
            _minRate = minRate;
            _maxRate = maxRate;
            _isOutRange = isOutRange;
        }

        public RoundnessShapeExtractionParameter(RoundnessShapeExtraction roundnessShapeExtraction) : base(ShapeExtractionMethod.Roundness)
        {
            if (roundnessShapeExtraction is null)
            {
                // A null source throws ArgumentNullException before any field is copied.
                throw new ArgumentNullException(nameof(roundnessShapeExtraction));
            }

            _minRate = roundnessShapeExtraction.MinRate;
            _maxRate = roundnessShapeExtraction.MaxRate;
            _isOutRange = roundnessShapeExtraction.IsOutRange;
        }
    }
}
