/*
 * Turns one classification region result into a displayable prediction region. The base class gets
 * the region's bounding box and class name. This constructor then stores the region result, copies
 * the task's inspection value and builds a multi-line description from the class name, the result
 * and the box coordinates.
 */
using System;
using System.Drawing;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using System.Windows.Media;
using static System.Environment;
using Color = System.Windows.Media.Color;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    public class ClassificationPredictionResultRegion : PredictionResultRegion
    {
        #region constructors

        internal ClassificationPredictionResultRegion(
            IClassificationTaskResult classificationTaskResult,
            IClassificationRegionResult classificationRegionResult,
            IImage originalImage,
            Size? regionCropSize,
            Color color) : base(
                classificationTaskResult,
                classificationRegionResult?.BoundingBox,
                classificationRegionResult?.ClassName,
                originalImage,
                regionCropSize,
                color)
        {
            RegionResult = classificationRegionResult ?? throw new ArgumentNullException(nameof(classificationRegionResult));
            // The inspection value comes from the task result, not the region, so every region
            // built from the same task shows the same value.
            InspectionValue = classificationTaskResult.InspectionValue;
            // A non-empty description replaces the base fallback to Name, e.g. "Scratch", "Result
            // : NG", "X :10", "Y :20", "W :30", "H :40" on separate lines.
            Description =
                classificationRegionResult.ClassName + NewLine +
                "Result : " + InspectionValue + NewLine +
                "X :" + classificationRegionResult.BoundingBox.X + NewLine +
                "Y :" + classificationRegionResult.BoundingBox.Y + NewLine +
                "W :" + classificationRegionResult.BoundingBox.Width + NewLine +
                "H :" + classificationRegionResult.BoundingBox.Height;
        }

        #endregion

        #region properties

        public IClassificationRegionResult RegionResult { get; private set; }

        #endregion
    }
}
