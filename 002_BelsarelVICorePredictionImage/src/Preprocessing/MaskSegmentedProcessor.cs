/*
 * Masks an image buffer with a per-class score map. The map comes either from a segmentation
 * output or from contours drawn from a rule-based shape extraction. The map is thresholded and
 * passed through a Masker set up with this processor's fill and morphology settings. By default
 * the result is inverted, and the input image is copied with the chosen region filled with
 * MaskColor. The running mask image is blackened over the same region, and a new buffer carrying
 * its own output is returned. After deserialization, settings stored as SegmentedInverse become
 * Segmented with IsInverse set.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
    [Serializable]
    [DataContract]
    public class MaskSegmentedProcessor : MaskProcessor
    {  
        [DataMember(Name = "threshold")]
        public double Threshold { get; set; }

        /// <summary>
        /// When true, the thresholded region is used without inversion before filling, which
        /// reverses which side of it receives MaskColor.
        /// </summary>
        [DataMember(Name = "isInverse")]
        public bool IsInverse { get; set; }

        [DataMember(Name = "isFill")]
        public bool IsFill { get; set; }

        /// <summary>
        /// FillMinArea and FillMaxArea take effect only when IsFill is true; they bound the areas
        /// of the contours that Masker fills.
        /// </summary>
        [DataMember(Name = "fillMinArea")]
        public int FillMinArea { get; set; }

        [DataMember(Name = "fillMaxArea")]
        public int FillMaxArea { get; set; }

        /// <summary>
        /// Positive values run a morphological gradient and negative values a dilation inside
        /// Masker; zero leaves the thresholded mask unchanged.
        /// </summary>
        [DataMember(Name = "morphologySize")]
        public int MorphologySize { get; set; }

        public MaskSegmentedProcessor()
            : base(MaskType.Segmented)
        {
        }

        public override ProcessingImageBuffer Process(ProcessingImageBuffer imageBuffer)
        {
            if (imageBuffer is null) { throw new ArgumentNullException(nameof(imageBuffer)); }
            // A null Output matches no type pattern and reaches NotImplementedException, as does
            // any other output type.
            switch (imageBuffer.Output)
            {
                case IImageSegmenterOutput result:
                    {
                        // The score map for ClassName is read from the original output, while the
                        // returned buffer gets a clone so that it owns its own output.
                        var scoreMap = result?.ScoreMaps[ClassName];
                        var cloneResult = result?.Clone() as IImageSegmenterOutput;
                        return Run(imageBuffer, scoreMap, cloneResult);
                    }
                case ShapeExtractionOutputData rule:
                    {
                        // For rule-based output, the contours are drawn in white on a zeroed
                        // single-channel image of the full image size, and this image stands in
                        // for a score map.
                        using (var scoreMap = OpenCvImage.CreateZeroedImage(new Size(imageBuffer.Image.Width, imageBuffer.Image.Height), 1))
                        {
                            rule.ContourList.DrawContours(scoreMap, Color.White);
                            // The new output keeps a copy cropped to the bounding box, but Run
                            // masks with the full-size drawing, which is disposed when this using
                            // block ends after Run returns.
                            var scoreMaps = new Dictionary<string, IImage>() { [ClassName] = scoreMap.Crop(imageBuffer.BoundingBox.Rect) };
                            var result = new ImageSegmenterOutput()
                            {
                                InputImage = imageBuffer.Image.Clone(),
                                ScoreMaps = scoreMaps,
                            };
                            return Run(imageBuffer, scoreMap, result);
                        }
                    }
                default:
                    throw new NotImplementedException();
            }
        }
        private ProcessingImageBuffer Run(ProcessingImageBuffer imageBuffer, IImage scoreMaps, IImageSegmenterOutput output)
        {
            IImage image = null;
            IImage maskImage = null;
            try
            {
                // The color is resolved first, so an unsupported MaskColor throws before any image
                // is allocated.
                var maskColor = Masker.GetColor(MaskColor);
                var masker = new Masker(MaskColor, IsFill, FillMinArea, FillMaxArea, MorphologySize);
                // The score map is thresholded at Threshold here, and then again at Masker's fixed
                // 0.5 inside CreatePreprocessingMaskImage.
                using (var thresholded = scoreMaps.CreateThresholdedImage(Threshold, false))
                using (var maskImageCandidate = masker.CreatePreprocessingMaskImage(thresholded))
                {
                    if (!IsInverse) { maskImageCandidate.BitwiseNot(); }
                    image = imageBuffer.Image.CreateFillMaskImage(maskImageCandidate, maskColor);
                    // As in the fixed processor, masks accumulate: a new white canvas is used when
                    // none exists, otherwise a blackened copy of the existing mask.
                    if (imageBuffer.MaskImage is null)
                    {
                        maskImage = OpenCvImage.CreateGrayRectangle(imageBuffer.Image.Width, imageBuffer.Image.Height, 255);
                        maskImage.FillMaskImage(maskImageCandidate, Color.Black);
                    }
                    else
                    {
                        maskImage = imageBuffer.MaskImage.CreateFillMaskImage(maskImageCandidate, Color.Black);
                    }
                }
                return new ProcessingImageBuffer(image)
                {
                    BoundingBox = new Data.BoundingBox { Angle = imageBuffer.BoundingBox.Angle, Rect = imageBuffer.BoundingBox.Rect },
                    MaskImage = maskImage,
                    IsMasked = true,
                    Output = output,
                };
            }
            catch (Exception ex)
            {
                // Partially built images are disposed before the error is logged and rethrown, so
                // a failure leaks nothing and returns nothing.
                image?.Dispose();
                maskImage?.Dispose();
                LogManager.Logger.Error("An error occurred while running the mask-segmentation process.", ex);
                throw;
            }
        }

        /// <summary>
        /// PredictionVersion.Version4_7_2以前のマスク画像の意味を逆転させる
        /// </summary>
        [OnDeserialized]
        private void Version4_7_2_OnSerializedAttribute(StreamingContext context)
        {
            // Only legacy SegmentedInverse settings are rewritten; every other MaskType keeps its
            // deserialized values.
            if (MaskType != MaskType.SegmentedInverse) { return; }
            IsInverse = true;
            MaskType = MaskType.Segmented;
        }
    }
}
