/*
 * Judges one segmentation class against pixel-score thresholds. For each region of a
 * SegmentationTaskOutput, it picks that class's score map, builds a lower and an upper threshold
 * mask, ANDs the two masks and splits the result into connected-component blobs. Blobs are shifted
 * from region coordinates to image coordinates. Every blob goes to AllBlobs, and only those
 * passing the optional area comparison go to Blobs. The pass/fail result compares the output's
 * count with Count using CountOperator. Thresholds, operators, area and count are serialized
 * through their backing fields, while the public setters add range and direction checks.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Inspection
{
    [DataContract]
    public class SegmentationInspectionItemCondition : TaskInspectionItemCondition
    {
        /// <summary>
        /// Score cutoffs are fractions of the score map's full range, from 0 to 1. By default,
        /// pixels must score at least 0.5, and because the upper operator starts as null there is
        /// no ceiling.
        /// </summary>
        [DataMember(Name = "lowerThreshold")]
        double _LowerThreshold = 0.5;

        [DataMember(Name = "lowerThresholdOperator")]
        ComparisonSizeLimitedOperator? _LowerThresholdOperator = ComparisonSizeLimitedOperator.GreaterThanOrEqual;

        [DataMember(Name = "upperThreshold")]
        double _UpperThreshold = 1;

        [DataMember(Name = "upperThresholdOperator")]
        ComparisonSizeLimitedOperator? _UpperThresholdOperator;

        [DataMember(Name = "className")]
        public string ClassName { get; set; }

        public double LowerThreshold
        {
            get
            {
                return _LowerThreshold;
            }
            set
            {
                // Values outside 0..1 are silently ignored and the previous threshold stays.
                // Deserialization writes the field directly, so this check does not apply to
                // loaded values.
                if (value < 0 || value > 1)
                {
                    return;
                }

                _LowerThreshold = value;
            }
        }

        public ComparisonSizeLimitedOperator? LowerThresholdOperator
        {
            get
            {
                return _LowerThresholdOperator;
            }
            set
            {
                // The lower bound accepts only greater-than operators or null. Null leaves that
                // side of the mask unrestricted, and if both sides are null Evaluate returns
                // without looking for blobs.
                switch (value)
                {
                    case ComparisonSizeLimitedOperator.LessThan:
                    case ComparisonSizeLimitedOperator.LessThanOrEqual:
                        throw new NotSupportedException();
                }
                _LowerThresholdOperator = value;
            }
        }

        public double UpperThreshold
        {
            get
            {
                return _UpperThreshold;
            }
            set
            {
                if (value < 0 || value > 1)
                {
                    return;
                }

                _UpperThreshold = value;
            }
        }

        public ComparisonSizeLimitedOperator? UpperThresholdOperator
        {
            get
            {
                return _UpperThresholdOperator;
            }
            set
            {
                // This mirrors the lower bound: only less-than operators or null are accepted
                // here.
                switch (value)
                {
                    case ComparisonSizeLimitedOperator.GreaterThan:
                    case ComparisonSizeLimitedOperator.GreaterThanOrEqual:
                        throw new NotSupportedException();
                }
                _UpperThresholdOperator = value;
            }
        }

        [DataMember(Name = "area")]
        int _Area;

        public int Area
        {
            get
            {
                return _Area;
            }
            set
            {
                // Negative areas are ignored and the old value stays. The area test runs only when
                // AreaOperator is set.
                if (value < 0)
                {
                    return;
                }

                _Area = value;
            }
        }

        [DataMember(Name = "areaOperator")]
        public ComparisonSizeLimitedOperator? AreaOperator { get; set; }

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
                // Negative counts are ignored and the old value stays.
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

            if (!(taskOutput is SegmentationTaskOutput))
            {
                throw new InvalidOperationException(nameof(taskOutput));
            }
            var to = (SegmentationTaskOutput)taskOutput;
            var icOutput = new SegmentationInspectionItemConditionOutput();
            icOutput.Id = Id;

            // With no threshold on either side there is nothing to segment. The output then
            // carries only Id, and Result keeps its default value.
            if ((LowerThresholdOperator == null && UpperThresholdOperator == null))
            {
                return icOutput;
            }

            var blobs = new List<IBlob>();
            var totalBlobs = new List<IBlob>();
            foreach (var region in to.Regions)
            {
                ISegmentationClassOutput classOutput = null;

                // A named class must be present in every region. Without a name, the first class
                // is used, and a region with no classes also ends in the exception below.
                if (ClassName != null)
                {
                    foreach (var co in region.Classes)
                    {
                        if (co.ClassName == ClassName)
                        {
                            classOutput = co;
                            break;
                        }
                    }
                }
                else
                {
                    classOutput = region.Classes.FirstOrDefault();
                }

                if (classOutput == null)
                {
                    throw new InvalidOperationException("Invalid ClassName");
                }

                LogManager.Logger.Debug("Step 1 " + Id.ToString());

                // Both masks come from the same score map. BitwiseAnd writes into lowerImage in
                // place, so lowerImage ends up holding only the pixels inside both bounds. All
                // three images are disposed once each region is done.
                using (var scoreMapImage = new OpenCvImage(classOutput.ScoreMap.ImageBytes.ToArray()))
                using (var lowerImage = CreateThresholdedImage(scoreMapImage, LowerThreshold, LowerThresholdOperator))
                using (var upperImage = CreateThresholdedImage(scoreMapImage, UpperThreshold, UpperThresholdOperator))
                {
                    lowerImage.BitwiseAnd(upperImage, null);

                    var imgBlobs = lowerImage.GetConnectedComponetBlobs();

                    foreach (var blob in imgBlobs)
                    {
                        var cvtblob = ConvertBlob(blob, region.ROI);
                        totalBlobs.Add(cvtblob);

                        // The area test uses the blob's own pixel area, which the conversion
                        // copies unchanged. Blobs that fail the test still appear in AllBlobs.
                        if (this.AreaOperator != null)
                        {
                            if (!this.AreaOperator.Value.Evaluate(blob.Area, this.Area)) continue;
                        }

                        blobs.Add(cvtblob);
                    }
                }
            }
            icOutput.Blobs = blobs;
            icOutput.AllBlobs = totalBlobs;

            // The verdict compares the output's count against Count, e.g. with the defaults it
            // passes when the count is 1 or more.
            icOutput.Result = CountOperator.Evaluate(icOutput.Count, this.Count);

            return icOutput;
        }

        /// <summary>
        /// Moves a blob from region-local to image coordinates by adding the region's ROI origin to
        /// its rectangle and centroid. Size, area, label and threshold carry over unchanged. For
        /// example, a blob at (5, 7) inside an ROI at (100, 200) becomes (105, 207).
        /// </summary>
        IBlob ConvertBlob(IBlob blob, IBoundingBox bounds)
        {
            var rect = new System.Drawing.Rectangle(blob.Left + bounds.X, blob.Top + bounds.Y, blob.Width, blob.Height);

            return new Blob()
            {
                Area = blob.Area,
                Centroid = new PointD(blob.Centroid.X + bounds.X, blob.Centroid.Y + bounds.Y),
                Label = blob.Label,
                Threshold = blob.Threshold,
                Rect = rect
            };
        }

        /// <summary>
        /// Turns a normalized threshold and an operator into a binary mask. The flag passed is true
        /// for less-than comparisons and false for greater-than ones.
        /// </summary>
        IImage CreateThresholdedImage(IImage img, double threshold, ComparisonSizeLimitedOperator? thresholdOperator)
        {
            switch (thresholdOperator)
            {
                case null:
                    // 1.1 lies above the 0..1 threshold range, so with the less-than flag this
                    // side passes the whole score map.
                    return img.CreateThresholdedImage(1.1, true);
                case ComparisonSizeLimitedOperator.LessThan:
                    return img.CreateThresholdedImage(threshold, true);
                case ComparisonSizeLimitedOperator.GreaterThan:
                    return img.CreateThresholdedImage(threshold, false);

                default:
                    // Inclusive operators are emulated by moving the cutoff one gray level
                    // outward. For an 8-bit map, ElemSize1 is 1 and maxLevel is 255, so a 0.5
                    // threshold with GreaterThanOrEqual becomes (127.5 - 1) / 255 ≈ 0.496.
                    var bitSize = img.ElemSize1 * 8;
                    var maxLevel = (int)Math.Pow(2, bitSize) - 1;

                    var scaled = threshold * maxLevel;

                    if (thresholdOperator == ComparisonSizeLimitedOperator.LessThanOrEqual)
                    {
                        threshold = (scaled + 1) / maxLevel;
                        return img.CreateThresholdedImage(threshold, true);
                    }
                    else if (thresholdOperator == ComparisonSizeLimitedOperator.GreaterThanOrEqual)
                    {
                        threshold = (scaled - 1) / maxLevel;
                        return img.CreateThresholdedImage(threshold, false);
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
            }
        }
    }
}
