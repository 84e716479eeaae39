/*
 * Holds an integer line count, a double min/max length pair and an out-of-range flag for the
 * polygon-approximation shape-extraction method. Each of the four setters stores through
 * SetProperty and then raises UpdateRuleBaseParameterEventArgs with the rule-base type and this
 * whole object, so any single edit gives listeners every current value. Constructors write the
 * backing fields directly, from defaults, explicit arguments, or a core
 * PolygonApproximationShapeExtraction, so constructing an instance never raises the update event.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    public class PolygonApproximationShapeExtractionParameter : ShapeExtractionParameter
    {
        private int _lineCount;
        private double _minLength;
        private double _maxLength;
        private bool _isOutRange;

        public int LineCount
        {
            get => _lineCount;
            set
            {
                SetProperty(ref _lineCount, value);

                // Fires after every assignment, even when the count is unchanged, since
                // SetProperty's result is ignored; a no-op without subscribers.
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

        public bool IsOutRange
        {
            get => _isOutRange;
            set
            {
                SetProperty(ref _isOutRange, value);

                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public PolygonApproximationShapeExtractionParameter() : base(ShapeExtractionMethod.PolygonApproximation)
        {
            // The default line count is 3 while the length range starts at 0.
            _lineCount = 3;
            _minLength = 0;
            // int.MinValue widens implicitly to double, so the default maximum length is
            // -2147483648.0.
            _maxLength = int.MinValue;
            _isOutRange = false;
        }

        /// <summary>
        /// Positional order is line count, minimum length, maximum length, then the flag; values
        /// are stored without range or ordering checks.
        /// </summary>
        public PolygonApproximationShapeExtractionParameter(int lineCount, double minLength, double maxLength, bool isOutRange) : base(ShapeExtractionMethod.PolygonApproximation)
        {
            _lineCount = lineCount;
            _minLength = minLength;
            _maxLength = maxLength;
            _isOutRange = isOutRange;
        }

        public PolygonApproximationShapeExtractionParameter(PolygonApproximationShapeExtraction polygonApproximationShapeExtraction) : base(ShapeExtractionMethod.PolygonApproximation)
        {
            if (polygonApproximationShapeExtraction is null)
            {
                // A null source throws ArgumentNullException before any of the four fields is
                // copied.
                throw new ArgumentNullException(nameof(polygonApproximationShapeExtraction));
            }

            _lineCount = polygonApproximationShapeExtraction.LineCount;
            _minLength = polygonApproximationShapeExtraction.MinLength;
            _maxLength = polygonApproximationShapeExtraction.MaxLength;
            _isOutRange = polygonApproximationShapeExtraction.IsOutRange;
        }
    }
}
