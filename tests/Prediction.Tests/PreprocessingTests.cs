/*
 * Runs Preprocessor with one crop processor or one mask processor, over a buffer whose Output
 * holds the parent task's result. It checks crop sizes, boxes and kept pixels. ParentOutput builds
 * that result per crop kind: class scores, shapes extracted from the defect map, or a segmentation
 * score map holding the defect square. The mask theory writes a temporary left-half mask file,
 * which is removed in finally.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using OpenCvSharp;
using Rectangle = System.Drawing.Rectangle;

namespace Belsarel.VI.Core.Prediction.Image.Tests
{
    /// <summary>
    /// Each crop and mask kind through the Preprocessor, on a 100x100 image whose parent output
    /// found a 10x10 defect at (60, 60).
    /// </summary>
    public class PreprocessingTests
    {
        private static readonly Rect Defect = new Rect(60, 60, 10, 10);

        /// <summary>
        /// A 100 by 100 single-channel map, 255 inside Defect and 0 elsewhere. It serves both as a
        /// score map and as shape-extraction input.
        /// </summary>
        private static IImage DefectMap() => TestImages.Make(100, 100, 1, mat => mat.Rectangle(Defect, Scalar.All(255), -1));

        /// <summary>
        /// The buffer's box is the whole image, so expected crop boxes are in image coordinates.
        /// </summary>
        private static ProcessingImageBuffer Buffer(IImage image, IImageProcessingOutput output) => new ProcessingImageBuffer(image, false)
        {
            BoundingBox = new BoundingBox { Rect = new Rectangle(0, 0, image.Width, image.Height) },
            Output = output,
        };

        private static IImageProcessingOutput ParentOutput(CropType cropType, IImage image)
        {
            switch (cropType)
            {
                case CropType.ClassifiedRect:
                    return new ImageClassifierOutput { Scores = new Dictionary<string, double> { { "ok", 0.1 }, { "ng", 0.9 } } };
                case CropType.ContourFixedRect:
                    // The shape list processes the defect map itself, so its output describes the
                    // one square. The result is cast to the output type the crop reads.
                    var shapes = new ShapeExtractionDataList(InputContourType.Image, 0.5, false);
                    using (var map = DefectMap())
                    {
                        return (IImageProcessingOutput)shapes.Process(shapes.CreateInputData(Buffer(map, null)));
                    }
                default:
                    return new ImageSegmenterOutput { ScoreMaps = new Dictionary<string, IImage> { { "defect", DefectMap() } } };
            }
        }

        /// <summary>
        /// Expected crop rectangle per kind. An x of -1 marks the kind whose boxes are checked only
        /// for size and for touching the defect.
        /// </summary>
        [Theory]
        [InlineData(CropType.None, 0, 0, 100, 100)]
        [InlineData(CropType.FixedRect, 10, 10, 30, 20)]
        [InlineData(CropType.ClassifiedRect, 40, 40, 20, 20)]
        [InlineData(CropType.SegmentedRect, 48, 48, 32, 32)]
        [InlineData(CropType.SegmentedAutoRect, 60, 60, 10, 10)]
        [InlineData(CropType.ContourFixedRect, -1, -1, 16, 16)]
        public void Crop_CutsTheRegionItsKindFinds(CropType cropType, int x, int y, int width, int height)
        {
            ICropProcessor crop = cropType switch
            {
                CropType.None => new CropNoneProcessor(),
                CropType.FixedRect => new CropFixedRectProcessor { BoundingBoxes = new List<IBoundingBox> { new BoundingBox { Rect = new Rectangle(10, 10, 30, 20) } } },
                CropType.ClassifiedRect => new CropClassifiedRectProcessor { ClassNames = new[] { "ng" }, SpecifySize = true, Size = new System.Drawing.Size(20, 20) },
                CropType.SegmentedRect => new CropSegmentedRectProcessor { ClassName = "defect", Threshold = 0.5, Size = new System.Drawing.Size(32, 32), Centroid = true },
                CropType.SegmentedAutoRect => new CropSegmentedAutoRectProcessor { ClassName = "defect", Threshold = 0.5 },
                _ => new CropContourFixedRectProcessor { ClassName = "defect", Size = new System.Drawing.Size(16, 16), Steps = 8 },
            };

            using (var image = TestImages.Make(100, 100, 3, background: 90))
            {
                // Only a crop processor is passed, with no mask processor.
                var buffers = new Preprocessor(null, crop).PreprocessImage(image, new[] { Buffer(image, ParentOutput(cropType, image)) });

                Assert.NotEmpty(buffers);
                Assert.All(buffers, buffer => Assert.Equal(new System.Drawing.Size(width, height), new System.Drawing.Size(buffer.Image.Width, buffer.Image.Height)));
                if (x >= 0)
                {
                    var buffer = Assert.Single(buffers);
                    Assert.Equal(new Rectangle(x, y, width, height), buffer.BoundingBox.Rect);
                }
                else
                {
                    Assert.All(buffers, buffer => Assert.True(buffer.BoundingBox.Rect.IntersectsWith(new Rectangle(Defect.X, Defect.Y, Defect.Width, Defect.Height))));
                }
            }
        }

        [Theory]
        [InlineData(MaskType.Fixed, 50 * 100)]
        [InlineData(MaskType.Segmented, 10 * 10)]
        public void Mask_BlackensWhatLiesOutsideTheMask(MaskType maskType, int kept)
        {
            var maskFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            try
            {
                using (var keepLeft = TestImages.Make(100, 100, 1, mat => mat.Rectangle(new Rect(0, 0, 50, 100), Scalar.All(255), -1)))
                {
                    File.WriteAllBytes(maskFile, keepLeft.ToBytes(".png"));
                }
                // The fixed mask reads the saved file, while the segmented mask takes the defect
                // score map from the parent output at threshold 0.5.
                IMaskProcessor mask = maskType == MaskType.Fixed
                    ? new MaskFixedProcessor(maskFile) { MaskColor = MaskColor.Black }
                    : new MaskSegmentedProcessor { ClassName = "defect", Threshold = 0.5, MaskColor = MaskColor.Black };

                using (var image = TestImages.Make(100, 100, 3, background: 200))
                {
                    var output = new ImageSegmenterOutput { ScoreMaps = new Dictionary<string, IImage> { { "defect", DefectMap() } } };
                    var buffer = Assert.Single(new Preprocessor(mask, null).PreprocessImage(image, new[] { Buffer(image, output) }));

                    Assert.True(buffer.IsMasked);
                    // The image is 200 everywhere, so counting non-zero pixels counts what the
                    // mask left. The mask image must show the same count.
                    Assert.Equal(kept, TestImages.CountNonZero(buffer.Image));
                    Assert.Equal(kept, TestImages.CountNonZero(buffer.MaskImage));
                }
            }
            finally
            {
                File.Delete(maskFile);
            }
        }
    }
}
