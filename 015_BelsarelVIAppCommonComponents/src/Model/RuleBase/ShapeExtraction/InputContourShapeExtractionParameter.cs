/*
 * Holds a contour type, a double threshold and an inverse flag that together configure the
 * input-contour shape-extraction method; unlike the range-based parameters here it carries no
 * min/max pair. Each setter stores through SetProperty and then raises
 * UpdateRuleBaseParameterEventArgs with the rule-base type and this object. Constructors assign
 * fields directly, from defaults, explicit values, or a ShapeExtractionDataList, so building an
 * instance raises no update.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;


namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    public class InputContourShapeExtractionParameter : ShapeExtractionParameter
    {
        private InputContourType _inputContourType;
        private double _threshold;
        private bool _inverse;

        public InputContourType InputContourType
        {
            get => _inputContourType;
            set
            {
                SetProperty(ref _inputContourType, value);

                // Fires after every assignment, changed or not, because SetProperty's result is
                // not checked.
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public double Threshold
        {
            get => _threshold;
            set
            {
                SetProperty(ref _threshold, value);

                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public bool Inverse
        {
            get => _inverse;
            set
            {
                SetProperty(ref _inverse, value);

                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public InputContourShapeExtractionParameter() : base(ShapeExtractionMethod.InputContour)
        {
            _inputContourType = InputContourType.External;
            _threshold = 0.5;
            _inverse = false;
        }

        /// <summary>
        /// The threshold is stored without any range check.
        /// </summary>
        public InputContourShapeExtractionParameter(InputContourType inputContourType, double threshold, bool inverse) : base(ShapeExtractionMethod.InputContour)
        {
            _inputContourType = inputContourType;
            _threshold = threshold;
            _inverse = inverse;
        }

        /// <summary>
        /// Unlike the other shape-extraction parameters, this copies from a ShapeExtractionDataList
        /// rather than a per-method extraction object, reading its InputContourType, Threshold and
        /// Inverse; a null list throws ArgumentNullException.
        /// </summary>
        public InputContourShapeExtractionParameter(ShapeExtractionDataList shapeExtractionDataList) : base(ShapeExtractionMethod.InputContour)
        {
            if (shapeExtractionDataList is null)
            {
                throw new ArgumentNullException(nameof(shapeExtractionDataList));
            }

            _inputContourType = shapeExtractionDataList.InputContourType;
            _threshold = shapeExtractionDataList.Threshold;
            _inverse = shapeExtractionDataList.Inverse;
        }
    }
}
