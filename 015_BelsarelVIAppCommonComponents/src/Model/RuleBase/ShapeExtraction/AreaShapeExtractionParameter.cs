/*
 * Holds the editable area bounds and out-of-range flag for the area shape-extraction method. Each
 * property setter stores its value through SetProperty and then raises
 * UpdateRuleBaseParameterEventArgs with the rule-base type and this whole object, so a listener
 * gets the full parameter set rather than only the changed field. Constructors write the backing
 * fields directly, so building an instance from defaults, explicit values or a core
 * AreaShapeExtraction raises no update.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    public class AreaShapeExtractionParameter : ShapeExtractionParameter
    {
        private int _minArea;
        private int _maxArea;
        private bool _isOutRange;

        public int MinArea
        {
            get => _minArea;
            set
            {
                SetProperty(ref _minArea, value);

                // Raised after every assignment, even when SetProperty finds the value unchanged,
                // because its return value is not checked; the null-conditional call does nothing
                // when no handler is attached.
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public int MaxArea
        {
            get => _maxArea;
            set
            {
                SetProperty(ref _maxArea, value);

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

        public AreaShapeExtractionParameter() : base(ShapeExtractionMethod.Area)
        {
            _minArea = 0;
            _maxArea = int.MinValue;
            _isOutRange = false;
        }

        /// <summary>
        /// Values are stored exactly as given, with no check that minArea is at most maxArea.
        /// </summary>
        public AreaShapeExtractionParameter(int minArea, int maxArea, bool isOutRange) : base(ShapeExtractionMethod.Area)
        {
            _minArea = minArea;
            _maxArea = maxArea;
            _isOutRange = isOutRange;
        }

        public AreaShapeExtractionParameter(AreaShapeExtraction areaShapeExtraction) : base(ShapeExtractionMethod.Area)
        {
            // A null source throws ArgumentNullException before any field is copied.
            if (areaShapeExtraction is null)
            {
                throw new ArgumentNullException(nameof(areaShapeExtraction));
            }

            _minArea = areaShapeExtraction.MinArea;
            _maxArea = areaShapeExtraction.MaxArea;
            _isOutRange = areaShapeExtraction.IsOutRange;
        }
    }
}
