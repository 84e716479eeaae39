/*
 * Keeps integer minimum and maximum contour lengths plus an out-of-range flag for the
 * contour-length shape-extraction method. Each setter writes through SetProperty and then always
 * raises UpdateRuleBaseParameterEventArgs with the rule-base type and this object, so a handler
 * sees the whole current parameter set. The three constructors fill the backing fields directly,
 * from defaults, from caller values, or from a core ContourLengthShapeExtraction, and none of them
 * raises the update event.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;



namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    public class ContourLengthShapeExtractionParameter : ShapeExtractionParameter
    {
        private int _minLength;
        private int _maxLength;
        private bool _isOutRange;

        public int MinLength
        {
            get => _minLength;
            set
            {
                SetProperty(ref _minLength, value);

                // Raised unconditionally after the store, even for an unchanged value, because the
                // SetProperty return is not checked.
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public int MaxLength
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

        public ContourLengthShapeExtractionParameter() : base(ShapeExtractionMethod.ContourLength)
        {
            _minLength = 0;
            _maxLength = int.MinValue;
            _isOutRange = false;
        }

        /// <summary>
        /// Lengths are taken as given; nothing checks that minLength does not exceed maxLength.
        /// </summary>
        public ContourLengthShapeExtractionParameter(int minLength, int maxLength, bool isOutRange) : base(ShapeExtractionMethod.ContourLength)
        {
            _minLength = minLength;
            _maxLength = maxLength;
            _isOutRange = isOutRange;
        }

        public ContourLengthShapeExtractionParameter(ContourLengthShapeExtraction contourLengthShapeExtraction) : base(ShapeExtractionMethod.ContourLength)
        {
            if (contourLengthShapeExtraction is null)
            {
                // Throws ArgumentNullException for a null source before copying anything.
                throw new ArgumentNullException(nameof(contourLengthShapeExtraction));
            }

            _minLength = contourLengthShapeExtraction.MinLength;
            _maxLength = contourLengthShapeExtraction.MaxLength;
            _isOutRange = contourLengthShapeExtraction.IsOutRange;
        }
    }
}
