/*
 * Keeps a double min/max line length and an out-of-range flag for the line-length shape-extraction
 * method. Each setter writes through SetProperty and then raises UpdateRuleBaseParameterEventArgs
 * with the rule-base type and this instance, so a handler can read the whole parameter set after
 * any change. The three constructors fill fields directly, from defaults, caller values, or a core
 * LineLengthShapeExtraction, so none of them fires the update event.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;


namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    public class LineLengthShapeExtractionParameter : ShapeExtractionParameter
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

                // Raised unconditionally after the store, even if the length was unchanged, and
                // skipped only when no handler is attached.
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

        public LineLengthShapeExtractionParameter() : base(ShapeExtractionMethod.LineLength)
        {
            _minLength = 0;
            // The int.MinValue literal widens to double, so the default maximum is -2147483648.0.
            _maxLength = int.MinValue;
            _isOutRange = false;
        }

        /// <summary>
        /// Lengths are taken as given, with no check that minLength is at most maxLength.
        /// </summary>
        public LineLengthShapeExtractionParameter(double minLength, double maxLength, bool isOutRange) : base(ShapeExtractionMethod.LineLength)
        {
            _minLength = minLength;
            _maxLength = maxLength;
            _isOutRange = isOutRange;
        }

        public LineLengthShapeExtractionParameter(LineLengthShapeExtraction lineLengthShapeExtraction) : base(ShapeExtractionMethod.LineLength)
        {
            if (lineLengthShapeExtraction is null)
            {
                // A null source throws ArgumentNullException before copying.
                throw new ArgumentNullException(nameof(lineLengthShapeExtraction));
            }

            _minLength = lineLengthShapeExtraction.MinLength;
            _maxLength = lineLengthShapeExtraction.MaxLength;
            _isOutRange = lineLengthShapeExtraction.IsOutRange;
        }
    }
}
