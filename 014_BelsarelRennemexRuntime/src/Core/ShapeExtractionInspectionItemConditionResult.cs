/*
 * Wraps a shape extraction condition output: Id and Result read straight through, while the blobs
 * are wrapped once at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class ShapeExtractionInspectionItemConditionResult : IShapeExtractionInspectionItemConditionResult
    {
        public int Id => InnerShapeExtractionInspectionItemConditionResult.Id;

        public bool Result => InnerShapeExtractionInspectionItemConditionResult.Result;

        public int Count
        {
            get
            {
                // Returns 0 when the output carried no blobs, so callers need no null check.
                if (Blobs?.Any() != true)
                {
                    return 0;
                }

                return Blobs.Count;
            }
        }

        public IReadOnlyCollection<IBlob> Blobs { get; private set; }

        private ShapeExtractionInspectionItemConditionOutput InnerShapeExtractionInspectionItemConditionResult { get; set; }

        public ShapeExtractionInspectionItemConditionResult(ShapeExtractionInspectionItemConditionOutput shapeExtractionInspectionItemConditionOutput)
        {
            InnerShapeExtractionInspectionItemConditionResult = shapeExtractionInspectionItemConditionOutput ?? throw new ArgumentNullException(nameof(shapeExtractionInspectionItemConditionOutput));

            // Each core blob is wrapped in a runtime Blob, and the result is copied into a list at
            // construction; the property stays null when the output's blob list is null.
            Blobs = shapeExtractionInspectionItemConditionOutput.Blobs?.Select(blob => new Blob(blob)).ToList();
        }
    }
}
