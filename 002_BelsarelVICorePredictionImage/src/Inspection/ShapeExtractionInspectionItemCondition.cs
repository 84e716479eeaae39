/*
 * Turns a shape extraction result into one pass/fail verdict. Evaluate requires a
 * ShapeExtractionTaskOutput, concatenates the blobs and contour outputs of all its regions in
 * region order, and compares the output's count with Count using CountOperator. Unlike the
 * segmentation condition, it applies no score thresholds or area filter, so blobs pass through
 * exactly as the task produced them.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Output;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Inspection
{
    [DataContract]
    public class ShapeExtractionInspectionItemCondition : TaskInspectionItemCondition
    {
        [DataMember(Name = "className")]
        public string ClassName { get; set; }

        [DataMember(Name = "count")]
        int _Count = 1;

        [DataMember(Name = "countOperator")]
        public ComparisonOperator CountOperator { get; set; } = ComparisonOperator.GreaterThanOrEqual;

        public int Count
        {
            get
            {
                return _Count;
            }
            set
            {
                // Negative counts are ignored and the old value stays. With the defaults, the
                // check passes when the output's count is at least 1.
                if (value < 0)
                {
                    return;
                }

                _Count = value;
            }
        }

        public override ITaskInspectionItemConditionOutput Evaluate(ITaskOutput taskOutput)
        {
            if (taskOutput == null)
            {
                throw new ArgumentNullException(nameof(taskOutput));
            }

            // A task output of any other type is rejected with InvalidOperationException.
            if (!(taskOutput is ShapeExtractionTaskOutput))
            {
                throw new InvalidOperationException(nameof(taskOutput));
            }
            var to = (ShapeExtractionTaskOutput)taskOutput;
            var blobs = new List<IBlob>();
            var contourOutputs = new List<ContourOutput>();
            foreach (var stitched in to.Regions)
            {
                blobs.AddRange(stitched.Blobs);
                contourOutputs.AddRange(stitched.ContourOutputs);
            }
            var icOutput = new ShapeExtractionInspectionItemConditionOutput()
            {
                Id = Id,
                Blobs = blobs,
                ContourOutputs = contourOutputs
            };

            icOutput.Result = CountOperator.Evaluate(icOutput.Count, this.Count);

            return icOutput;
        }
    }
}
