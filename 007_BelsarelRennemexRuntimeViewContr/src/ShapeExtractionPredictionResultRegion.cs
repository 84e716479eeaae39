/*
 * Does for shape extraction results what the segmentation region does: one blob per region, named
 * after the task. Each region has a per-blob inspection value that is cached on its first non-null
 * read. Its Description lists the result, position, size and area.
 */
using System;
using System.Windows.Media;

using Belsarel.VI.Core.Data;

using Size = System.Drawing.Size;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    public class ShapeExtractionPredictionResultRegion : PredictionResultRegion
    {
        private string _cachedInspectionValue = null;

        public IBlob Blob { get; private set; }

        public sealed override string InspectionValue
        {
            get
            {
                if (_cachedInspectionValue is null)
                {
                    // Returns null without caching when the task result is not a shape extraction
                    // result, so later reads try again.
                    if (PredictionTaskResult is IShapeExtractionTaskResult taskResult)
                        _cachedInspectionValue = taskResult.GetBlobInspectionValue(Blob);
                }

                return _cachedInspectionValue;
            }

            protected set
            {
                base.InspectionValue = value;
            }
        }

        internal ShapeExtractionPredictionResultRegion(IShapeExtractionTaskResult shapeExtractionTaskResult, IBlob blob, IImage originalImage, Size? regionCropSize, Color color)
            : base(shapeExtractionTaskResult, blob, shapeExtractionTaskResult?.TaskName, originalImage, regionCropSize, color)
        {
            // A null blob throws, while a null task result only leaves Description as the base
            // constructor left it. Blob is assigned first because the Description text reads
            // InspectionValue, which looks up this blob.
            Blob = blob ?? throw new ArgumentNullException(nameof(blob));

            if (shapeExtractionTaskResult is null)
            {
                return;
            }

            Description = shapeExtractionTaskResult.TaskName + Environment.NewLine
                + "Result : " + InspectionValue + Environment.NewLine
                + "X :" + blob.X + Environment.NewLine
                + "Y :" + blob.Y + Environment.NewLine
                + "W :" + blob.Width + Environment.NewLine
                + "H :" + blob.Height + Environment.NewLine
                + "Area :" + blob.Area;
        }
    }
}
