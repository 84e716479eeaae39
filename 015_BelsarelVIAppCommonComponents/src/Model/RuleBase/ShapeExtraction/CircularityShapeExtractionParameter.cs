/*
 * Keeps a double min/max rate pair and an out-of-range flag for the circularity shape-extraction
 * method. Every setter stores through SetProperty and then raises UpdateRuleBaseParameterEventArgs
 * carrying the rule-base type and this instance, so subscribers can read all three values at once.
 * Construction with defaults, with explicit values, or by copying a core
 * CircularityShapeExtraction assigns fields directly and so fires no update event.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;


namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    public class CircularityShapeExtractionParameter : ShapeExtractionParameter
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

                // Fires even if the rate did not change, since the SetProperty result is ignored;
                // nothing happens when no handler is subscribed.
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

        public CircularityShapeExtractionParameter() : base(ShapeExtractionMethod.Circularity)
        {
            _minRate = 0;
            _maxRate = 1;
            _isOutRange = false;
        }

        /// <summary>
        /// Rates are stored as passed, with no ordering or range check between minRate and maxRate.
        /// </summary>
        public CircularityShapeExtractionParameter(double minRate, double maxRate, bool isOutRange) : base(ShapeExtractionMethod.Circularity)
        {
            _minRate = minRate;
            _maxRate = maxRate;
            _isOutRange = isOutRange;
        }

        public CircularityShapeExtractionParameter(CircularityShapeExtraction circularityShapeExtraction) : base(ShapeExtractionMethod.Circularity)
        {
            if (circularityShapeExtraction is null)
            {
                // A null source is rejected with ArgumentNullException, so no partial copy can
                // occur.
                throw new ArgumentNullException(nameof(circularityShapeExtraction));
            }

            _minRate = circularityShapeExtraction.MinRate;
            _maxRate = circularityShapeExtraction.MaxRate;
            _isOutRange = circularityShapeExtraction.IsOutRange;
        }
    }
}
