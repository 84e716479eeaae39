/*
 * Adapts the core shape extraction condition to the runtime condition interface by forwarding its
 * members to the wrapped instance, which the constructor requires to be non-null.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.Inspection;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class ShapeExtractionInspectionItemCondition : TaskInspectionItemCondition, IShapeExtractionInspectionItemCondition
    {
        public int Count
        {
            get => InnerShapeExtractionInspectionItemCondition.Count;
            // Writes go straight to the wrapped core condition, so any other holder of that
            // instance sees the change.
            set => InnerShapeExtractionInspectionItemCondition.Count = value;
        }

        /// <summary>
        /// Converted from the inner operator on every read; there is no setter, so it can't be
        /// changed through this wrapper.
        /// </summary>
        public ComparisonOperator CountOperator => InnerShapeExtractionInspectionItemCondition.CountOperator.ConvertComparisonOperator();

        private Belsarel.VI.Core.Prediction.Image.Inspection.ShapeExtractionInspectionItemCondition InnerShapeExtractionInspectionItemCondition { get; set; }

        public ShapeExtractionInspectionItemCondition(Belsarel.VI.Core.Prediction.Image.Inspection.ShapeExtractionInspectionItemCondition shapeExtractionInspectionItemCondition)
        {
            InnerShapeExtractionInspectionItemCondition = shapeExtractionInspectionItemCondition ?? throw new ArgumentNullException(nameof(shapeExtractionInspectionItemCondition));
        }
    }
}
