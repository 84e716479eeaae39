/*
 * Keeps a double min/max slope pair and an out-of-range flag for the line-slope shape-extraction
 * method. Every setter stores through SetProperty and then raises UpdateRuleBaseParameterEventArgs
 * carrying the rule-base type and this object, so listeners get all current values together.
 * Constructors from defaults, explicit values, or a core LineSlopeShapeExtraction write the
 * backing fields directly and never raise the update event.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;


namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    public class LineSlopeShapeExtractionParameter : ShapeExtractionParameter
    {
        private double _minSlope;
        private double _maxSlope;
        private bool _isOutRange;

        public double MinSlope
        {
            get => _minSlope;
            set
            {
                SetProperty(ref _minSlope, value);

                // Fires on each assignment, even an unchanged one, since the SetProperty return is
                // ignored.
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public double MaxSlope
        {
            get => _maxSlope;
            set
            {
                SetProperty(ref _maxSlope, value);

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

        /// <summary>
        /// Default bounds are 0 and 180 with the flag off.
        /// </summary>
        public LineSlopeShapeExtractionParameter() : base(ShapeExtractionMethod.LineSlope)
        {
            _minSlope = 0;
            _maxSlope = 180;
            _isOutRange = false;
        }

        /// <summary>
        /// Slopes are stored as passed; no range or ordering check is applied.
        /// </summary>
        public LineSlopeShapeExtractionParameter(double minSlope, double maxSlope, bool isOutRange) : base(ShapeExtractionMethod.LineSlope)
        {
            _minSlope = minSlope;
            _maxSlope = maxSlope;
            _isOutRange = isOutRange;
        }

        public LineSlopeShapeExtractionParameter(LineSlopeShapeExtraction lineSlopeShapeExtraction) : base(ShapeExtractionMethod.LineSlope)
        {
            if (lineSlopeShapeExtraction is null)
            {
                // Null input throws ArgumentNullException and no field is set.
                throw new ArgumentNullException(nameof(lineSlopeShapeExtraction));
            }

            _minSlope = lineSlopeShapeExtraction.MinSlope;
            _maxSlope = lineSlopeShapeExtraction.MaxSlope;
            _isOutRange = lineSlopeShapeExtraction.IsOutRange;
        }
    }
}
