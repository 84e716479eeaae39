/*
 * Holds a double min/max length pair and an out-of-range flag for the farthest-distance
 * shape-extraction method. Each setter stores its value through SetProperty and then raises
 * UpdateRuleBaseParameterEventArgs with the rule-base type and this object, giving subscribers the
 * full current parameter. The constructors assign fields directly, either defaults, explicit
 * values, or values copied from a core FarthestDistanceShapeExtraction, so constructing an
 * instance raises no update.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;


namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    public class FarthestDistanceShapeExtractionParameter : ShapeExtractionParameter
    {
        private double _minLength;
        private double _maxLength;
        private bool _isOutRange;

        public double MinLength
        {
            get => _minLength;
            set
            {
                SetProperty(ref _minLength, value);

                // Fires on every assignment, including one that leaves the value unchanged,
                // because the SetProperty return is not checked.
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

        public bool IsOutRange
        {
            get => _isOutRange;
            set
            {
                SetProperty(ref _isOutRange, value);

                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public FarthestDistanceShapeExtractionParameter() : base(ShapeExtractionMethod.FarthestDistance)
        {
            _minLength = 0;
            // int.MinValue converts implicitly to double, giving a default maximum of
            // -2147483648.0.
            _maxLength = int.MinValue;
            _isOutRange = false;
        }

        /// <summary>
        /// Lengths are stored as given, without checking that minLength is at most maxLength.
        /// </summary>
        public FarthestDistanceShapeExtractionParameter(double minLength, double maxLength, bool isOutRange) : base(ShapeExtractionMethod.FarthestDistance)
        {
            _minLength = minLength;
            _maxLength = maxLength;
            _isOutRange = isOutRange;
        }

        public FarthestDistanceShapeExtractionParameter(FarthestDistanceShapeExtraction farthestDistanceShapeExtraction) : base(ShapeExtractionMethod.FarthestDistance)
        {
            if (farthestDistanceShapeExtraction is null)
            {
                // Null input throws ArgumentNullException and no field is copied.
                throw new ArgumentNullException(nameof(farthestDistanceShapeExtraction));
            }

            _minLength = farthestDistanceShapeExtraction.MinLength;
            _maxLength = farthestDistanceShapeExtraction.MaxLength;
            _isOutRange = farthestDistanceShapeExtraction.IsOutRange;
        }
    }
}
