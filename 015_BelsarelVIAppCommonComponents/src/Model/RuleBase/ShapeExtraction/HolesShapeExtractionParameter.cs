/*
 * Holds an integer minimum and maximum hole count and an out-of-range flag for the holes
 * shape-extraction method. Every setter stores through SetProperty and then raises
 * UpdateRuleBaseParameterEventArgs with the rule-base type and this whole object, so listeners
 * receive all three values after any edit. Constructors from defaults, from explicit counts, or
 * from a core HolesShapeExtraction write the backing fields directly and fire no update event.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    public class HolesShapeExtractionParameter : ShapeExtractionParameter
    {
        private int _minCount;
        private int _maxCount;
        private bool _isOutRange;

        public int MinCount
        {
            get => _minCount;
            set
            {
                SetProperty(ref _minCount, value);

                // Raised after each set, even for an unchanged count, since the SetProperty result
                // is ignored; nothing happens with no subscriber.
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

        public HolesShapeExtractionParameter() : base(ShapeExtractionMethod.Holes)
        {
            _minCount = 0;
            _maxCount = int.MinValue;
            _isOutRange = false;
        }

        /// <summary>
        /// Counts are kept as passed; no check enforces minCount at most maxCount or non-negative
        /// values.
        /// </summary>
        public HolesShapeExtractionParameter(int minCount, int maxCount, bool isOutRange) : base(ShapeExtractionMethod.Holes)
        {
            _minCount = minCount;
            _maxCount = maxCount;
            _isOutRange = isOutRange;
        }

        public HolesShapeExtractionParameter(HolesShapeExtraction holesShapeExtraction) : base(ShapeExtractionMethod.Holes)
        {
            if (holesShapeExtraction is null)
            {
                // Throws ArgumentNullException for a null source before any copy.
                throw new ArgumentNullException(nameof(holesShapeExtraction));
            }

            _minCount = holesShapeExtraction.MinCount;
            _maxCount = holesShapeExtraction.MaxCount;
            _isOutRange = holesShapeExtraction.IsOutRange;
        }
    }
}
