/*
 * Builds a display region for one blob of a segmentation task result. The region is named after
 * the task, and its Description lists the blob's inspection result, position, size and area. The
 * inspection value is asked of the task result for this blob and cached on the first non-null
 * answer.
 */
using System;
using System.Windows.Media;

using Belsarel.VI.Core.Data;

using Size = System.Drawing.Size;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    public class SegmentationPredictionResultRegion : PredictionResultRegion
    {
        private string _cachedInspectionValue = null;

        public IBlob Blob { get; private set; }

        public override string InspectionValue
        {
            get
            {
                if (_cachedInspectionValue is null)
                {
                    // The value depends on Blob, so the task result is asked about this region's
                    // own blob rather than for one shared value.
                    if (PredictionTaskResult is ISegmentationTaskResult taskResult)
                        _cachedInspectionValue = taskResult.GetBlobInspectionValue(Blob);
                }

                return _cachedInspectionValue;
            }
        }

        internal SegmentationPredictionResultRegion(ISegmentationTaskResult segmentationTaskResult, IBlob blob, IImage originalImage, Size? regionCropSize, Color color)
            : base(segmentationTaskResult, blob, segmentationTaskResult?.TaskName, originalImage, regionCropSize, color)
        {
            if (blob is null)
            {
                throw new ArgumentNullException(nameof(blob));
            }

            // Blob must be set before Description is built. Building it reads InspectionValue,
            // which passes Blob to GetBlobInspectionValue, so in reverse order the lookup would
            // see a null blob.
            Blob = blob;
            Description = segmentationTaskResult.TaskName + Environment.NewLine
                + "Result : " + InspectionValue + Environment.NewLine
                + "X :" + blob.X + Environment.NewLine
                + "Y :" + blob.Y + Environment.NewLine
                + "W :" + blob.Width + Environment.NewLine
                + "H :" + blob.Height + Environment.NewLine
                + "Area :" + blob.Area;
        }
    }
}
