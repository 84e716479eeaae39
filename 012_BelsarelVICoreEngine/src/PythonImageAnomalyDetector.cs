/*
 * Runs anomaly segmentation through a Python service. Images whose size differs from the training
 * size are either letterboxed to that size or cut into overlapping tiles of that size before they
 * are sent. The returned byte buffers are decoded back into one single-class score map per
 * original image. PrepareImages and ParseOutputs are the hooks the base Predict calls around each
 * service round trip, and both read IsTrainingImageSplit and TrainingImageSize. GetSplitHats
 * supplies the tile rectangles to both hooks, so the order in which tiles are cut is the order in
 * which they are merged. GetSplitSize and GetTrainableImageSize are static helpers for choosing a
 * tile size from a pixel budget.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Diagnosis;
using Belsarel.VI.Core.Engine.Python;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;
using Belsarel.VI.Core.Data.OpenCv;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// Serialized members use the DataMember names below. After deserialization, the base class's
    /// OnDeserialized rebuilds the Python paths.
    /// </summary>
    [DataContract]
    public class PythonImageAnomalyDetector : PythonImagePredictor, IImageSegmenter
    {
        /// <summary>
        /// Default file names for the training artifacts. The constructor itself takes explicit
        /// paths for all three.
        /// </summary>
        public static readonly string DefaultFeatureIndexesFileName = "feature_indexes.pkl";

        public static readonly string DefaultTrainingFeaturesFileName = "training_features.pkl";

        public static readonly string DefaultTrainingScoresFileName = "training_scores.npy";

        /// <summary>
        /// GetSplitSize rounds tile sides down to a multiple of this value, and the static
        /// constructor sets it to 32.
        /// </summary>
        public static readonly int PredictabImageSizeCoefficient;

        private const int MaxSplitLength = 1024;

        /// <summary>
        /// ParseOutputs requires exactly one entry here, and that entry becomes the key of the
        /// single score map.
        /// </summary>
        [DataMember(Name = "outputClassNames")]
        private List<string> _OutputClassNames;

        public IReadOnlyList<string> OutputClassNames
        {
            get
            {
                return _OutputClassNames;
            }
            set
            {
                // Stores a copy of the given sequence, or null when null is given.
                _OutputClassNames = value?.ToList<string>();
            }
        }

        /// <summary>
        /// Forwarded to the Python side through InitialParameters.
        /// </summary>
        public const int DefaultAnalyzingMode = 0x0003;

        /// <summary>
        /// Images that match this size are sent unchanged. Any other image is letterboxed to it or,
        /// when IsTrainingImageSplit is set, cut into tiles of this size.
        /// </summary>
        [DataMember(Name = "trainingImageSize")]
        public Size TrainingImageSize { get; private set; }

        [DataMember(Name = "isTrainingImageSplit")]
        public bool IsTrainingImageSplit { get; private set; }

        [DataMember(Name = "trainingImageChannel")]
        public int TrainingImageChannel { get; private set; }

        /// <summary>
        /// Relative to the runtime location passed to Load, and PrepareInitializeParameters joins
        /// the two.
        /// </summary>
        [DataMember(Name = "featureIndexesFilePath")]
        public string FeatureIndexesFilePath { get; private set; }

        [DataMember(Name = "trainingFeaturesFilePath")]
        public string TrainingFeaturesFilePath { get; private set; }

        [DataMember(Name = "trainingScoresFilePath")]
        public string TrainingScoresFilePath { get; private set; }

        [DataMember(Name = "analyzingMode")]
        public int AnalyzingMode { get; private set; } = DefaultAnalyzingMode;

        /// <summary>
        /// Plugin script used under pythonPath when the constructor receives no plugin path.
        /// </summary>
        public static readonly string DefalutPluginScriptPath = Path.Combine("shared", "pyenv_service_plugin.py");

        /// <summary>
        /// The three artifact paths are required and throw ArgumentNullException when null. The
        /// predictor type is always Segmentation.
        /// </summary>
        public PythonImageAnomalyDetector(string pythonPath, Size trainingImageSize, int trainingImageChannel, bool isTrainingImageSplit, string featureIndexesFilePath, string trainingFeaturesFilePath, string trainingScoresFilePath, int analyzingMode = DefaultAnalyzingMode, string servicePluginScriptPath = null, string serviceScriptPath = null) : base(ImagePredictorType.Segmentation, pythonPath, servicePluginScriptPath ?? Path.Combine(pythonPath, DefalutPluginScriptPath), serviceScriptPath)
        {
            this.TrainingImageSize = trainingImageSize;
            this.TrainingImageChannel = trainingImageChannel;
            this.IsTrainingImageSplit = isTrainingImageSplit;
            this.FeatureIndexesFilePath = featureIndexesFilePath ?? throw new ArgumentNullException(nameof(featureIndexesFilePath));
            this.TrainingFeaturesFilePath = trainingFeaturesFilePath ?? throw new ArgumentNullException(nameof(trainingFeaturesFilePath));
            this.TrainingScoresFilePath = trainingScoresFilePath ?? throw new ArgumentNullException(nameof(trainingScoresFilePath));
            this.AnalyzingMode = analyzingMode;
        }

        /// <summary>
        /// Estimates a pixel budget from free memory: the free figure is divided by 1024, then
        /// offset and scaled, so free = 16.0 gives (16.0 - 8.86) * 100000 = 714000. If reading the
        /// metrics fails, the error is logged and the fallback of 8.0 is used. That fallback, like
        /// any free value below 8.86, yields a negative budget.
        /// </summary>
        public static int GetTrainableImageSize()
        {
            double total = 8.0, free = 8.0;
            try
            {
                MemoryMetrics memoryMetrics = SystemInformation.GetMemoryMetrics();
                total = memoryMetrics.Total / 1024.0;
                free = memoryMetrics.Free / 1024.0;
                LogManager.Logger.Debug("剩余内存: " + free.ToString(CultureInfo.CurrentCulture));
                LogManager.Logger.Debug("全部内存: " + total.ToString(CultureInfo.CurrentCulture));
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("检测模型可训练图片大小时发生错误", ex);
            }
            return (int)((free - 8.86) * 100000);
        }

        /// <summary>
        /// Shape of the JSON sent to the Python service at startup.
        /// </summary>
        [DataContract]
        private class InitialParameters
        {
            [DataMember(Name = "device")]
            public string Device { get; set; }

            [DataMember(Name = "featureIndexesFilePath")]
            public string FeatureIndexesFilePath { get; set; }

            [DataMember(Name = "trainingFeaturesFilePath")]
            public string TrainingFeaturesFilePath { get; set; }

            [DataMember(Name = "trainingScoresFilePath")]
            public string TrainingScoresFilePath { get; set; }

            [DataMember(Name = "analyzingMode")]
            public int AnalyzingMode { get; set; }

            [DataMember(Name = "trainingImageChannel")]
            public int TrainingImageChannel { get; set; }
        }

        /// <summary>
        /// Joins each artifact path onto runtimeLocation; Path.Combine returns the stored path
        /// itself when that path is rooted. Device is taken from the instance property.
        /// </summary>
        protected override string PrepareInitializeParameters(string runtimeLocation, string device = "")
        {
            return JsonSerializer.ToJsonString(
                new InitialParameters
                {
                    Device = this.Device,
                    FeatureIndexesFilePath = Path.Combine(runtimeLocation, FeatureIndexesFilePath),
                    TrainingFeaturesFilePath = Path.Combine(runtimeLocation, TrainingFeaturesFilePath),
                    TrainingScoresFilePath = Path.Combine(runtimeLocation, TrainingScoresFilePath),
                    AnalyzingMode = AnalyzingMode,
                    TrainingImageChannel = TrainingImageChannel
                }
            );
        }

        /// <summary>
        /// 获得需要分割的尺寸
        /// </summary>
        /// <param name="imageSize"></param>
        /// <param name="processableImagePix"></param>
        /// <returns></returns>
        public static Size GetSplitSize(Size imageSize, int processableImagePix)
        {
            int processImagePix = imageSize.Width * imageSize.Height;

            // 不够大，不需要分割
            if (processImagePix <= processableImagePix)
            {
                // Images within the budget are returned at full size and skip the rounding below.
                return imageSize;
            }
            // Starts from a square tile that holds the budget, clamps each side to the image, then
            // gives any leftover budget to the other side. For example, a 3000x2000 image with a
            // budget of 1000000 gives a 1000x1000 square with no leftover.
            int sqrt = (int)Math.Sqrt(processableImagePix);
            Size split = new Size(sqrt, sqrt);
            bool trimedW = false, trimedH = false;
            if (split.Width > imageSize.Width)
            {
                split.Width = imageSize.Width;
                trimedW = true;
            }
            if (split.Height > imageSize.Height)
            {
                split.Height = imageSize.Height;
                trimedH = true;
            }
            // sub is the budget left after clamping. It is only spent when it adds at least one
            // full row or column.
            int sub = processableImagePix - split.Width * split.Height;
            if (sub / split.Width > 0 || sub / split.Height > 0)
            {
                if (trimedW)
                {
                    split.Height += sub / split.Width;
                }
                else if (trimedH)
                {
                    split.Width += sub / split.Height;
                }
                else
                {
                    // Neither side was clamped, so the width grows first. If that overshoots the
                    // image, the overshoot area is moved into extra height.
                    split.Width += sub / split.Height;
                    if (split.Width > imageSize.Width)
                    {
                        int remain = (split.Width - imageSize.Width) * split.Height;
                        split.Width = imageSize.Width;
                        split.Height += remain / split.Width;
                    }
                }
            }
            // 上限 1024
            if (split.Width > 1024)
            {
                split.Width = 1024;
            }
            if (split.Height > 1024)
            {
                split.Height = 1024;
            }

            // A side that divides the image exactly is raised by one coefficient before rounding
            // down. Continuing the example, 3000 % 1000 == 0 raises the width to 1032, which
            // rounds down to 1024, and the height does the same, giving 1024x1024.
            if (imageSize.Width % split.Width == 0)
            {
                split.Width += PredictabImageSizeCoefficient;
            }
            if (imageSize.Height % split.Height == 0)
            {
                split.Height += PredictabImageSizeCoefficient;
            }

            // Integer division rounds each side down to a multiple of
            // PredictabImageSizeCoefficient.
            split.Width = split.Width / PredictabImageSizeCoefficient * PredictabImageSizeCoefficient;
            split.Height = split.Height / PredictabImageSizeCoefficient * PredictabImageSizeCoefficient;

            return split;
        }

        /// <summary>
        /// 获得大图分割后小图分割位置
        /// </summary>
        /// <param name="imageSize"></param>
        /// <param name="splitSize"></param>
        /// <returns></returns>
        private static IList<Rectangle> GetSplitHats(Size imageSize, Size splitSize)
        {
            // rol and col count tiles along the width and height, rounding up so the tiles cover
            // the image.
            int rol = imageSize.Width / splitSize.Width;
            if (imageSize.Width % splitSize.Width != 0)
            {
                rol += 1;
            }
            int col = imageSize.Height / splitSize.Height;
            if (imageSize.Height % splitSize.Height != 0)
            {
                col += 1;
            }
            // With a single tile on an axis there is no gap between tiles, and forcing the divisor
            // to 1 avoids division by zero.
            int rolSub = rol - 1;
            if (rolSub == 0)
            {
                rolSub = 1;
            }
            int colSub = col - 1;
            if (colSub == 0)
            {
                colSub = 1;
            }

            // The total overhang is spread over the gaps between tiles as overlap, so tile origins
            // step by the tile size minus this overlap. For example, a 3000x2000 image with
            // 1024x1024 tiles gives 3x2 tiles, xSplit = (3072 - 3000) / 2 = 36 and ySplit = (2048
            // - 2000) / 1 = 48.
            int xSplit = (splitSize.Width * rol - imageSize.Width) / rolSub;
            int ySplit = (splitSize.Height * col - imageSize.Height) / colSub;

            IList<Rectangle> rects = new List<Rectangle>();

            int width = splitSize.Width - xSplit;
            int height = splitSize.Height - ySplit;

            // maxWidth and maxHeight are the last tile origins. They stay 0 when the tile is at
            // least as large as the image, which gives one tile on that axis.
            int maxWidth = 0;
            if (imageSize.Width > splitSize.Width)
            {
                maxWidth = imageSize.Width - splitSize.Width;
            }
            int maxHeight = 0;
            if (imageSize.Height > splitSize.Height)
            {
                maxHeight = imageSize.Height - splitSize.Height;
            }
            // Columns form the outer loop and rows the inner loop, and this order is the order in
            // which ParseOutputs consumes tile outputs. In the example, x takes 0, 988 and 1976
            // and y takes 0 and 976, giving six tiles with the last column ending at 3000.
            // Math.Min keeps the final origin from passing maxWidth or maxHeight.
            for (int wc = 0; wc < maxWidth + width; wc += width)
            {
                for (int hc = 0; hc < maxHeight + height; hc += height)
                {
                    rects.Add(new Rectangle(Math.Min(wc, maxWidth), Math.Min(hc, maxHeight), splitSize.Width, splitSize.Height));
                }
            }
            return rects;
        }

        /// <summary>
        /// Crops one image per tile and maps it to its rectangle. The caller must dispose the
        /// cropped images.
        /// </summary>
        public static IDictionary<IImage, Rectangle> GetSplitImage(IImage image, Size splitSize)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            IList<Rectangle> hats = GetSplitHats(new Size(image.Width, image.Height), splitSize);
            Dictionary<IImage, Rectangle> split = new Dictionary<IImage, Rectangle>();
            foreach (var hat in hats)
            {
                split.Add(image.Crop(hat), hat);
            }
            return split;
        }

        /// <summary>
        /// Returns null when every image already matches TrainingImageSize, which makes Predict
        /// send the originals. Otherwise every image in the batch is resized or tiled, including
        /// images that already match.
        /// </summary>
        protected override List<IImage> PrepareImages(IReadOnlyList<IImage> images)
        {
            if (images == null)
            {
                throw new ArgumentNullException(nameof(images));
            }
            // 如果已经符合大小要求，则不需要做 PrepareImages
            bool sizeChanged = false;
            foreach (IImage image in images)
            {
                if (image.Height != this.TrainingImageSize.Height || image.Width != this.TrainingImageSize.Width)
                {
                    sizeChanged = true;
                    break;
                }
            }
            if (!sizeChanged)
            {
                return null;
            }

            if (!IsTrainingImageSplit)
            {
                List<IImage> resizedImages = new List<IImage>();
                try
                {
                    foreach (IImage image in images)
                    {
                        resizedImages.Add(ResizeTo(image, this.TrainingImageSize));
                    }
                }
                catch (Exception ex)
                {
                    // Images created before the failure are disposed before rethrowing.
                    LogManager.Logger.Error("PrepareImages 失败", ex);

                    foreach (IImage image in resizedImages)
                    {
                        image.Dispose();
                    }
                    throw;
                }
                return resizedImages;
            }
            else
            {
                List<IImage> splitImages = new List<IImage>();
                try
                {
                    foreach (IImage image in images)
                    {
                        // Only the cropped tiles are kept, taken from the dictionary Keys.
                        // ParseOutputs expects them in the order that GetSplitHats yields.
                        splitImages.AddRange(GetSplitImage(image, this.TrainingImageSize).Keys);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error("PrepareImages 失败", ex);

                    foreach (IImage image in splitImages)
                    {
                        image.Dispose();
                    }
                    throw;
                }
                return splitImages;
            }
        }

        /// <summary>
        /// Turns service outputs back into one ImageSegmenterOutput per original image. Without
        /// splitting, output i belongs to original i; with splitting, a running index walks through
        /// the tiles of each image in turn.
        /// </summary>
        protected override List<IImagePredictorOutput> ParseOutputs(IReadOnlyList<byte[]> processOutputs, IReadOnlyList<IImage> originalImages, IReadOnlyList<IImage> preparedImages)
        {
            if (processOutputs == null)
            {
                throw new ArgumentNullException(nameof(processOutputs));
            }
            if (originalImages == null)
            {
                throw new ArgumentNullException(nameof(originalImages));
            }
            // Any output class count other than one throws.
            if (OutputClassNames.Count != 1)
            {
                throw new NotImplementedException("暂未适配多种类型的分割图检测");
            }

            List<IImagePredictorOutput> outputs = new List<IImagePredictorOutput>();
            try
            {
                if (!IsTrainingImageSplit)
                {
                    for (int index = 0; index < originalImages.Count; index++)
                    {
                        Dictionary<string, IImage> scoremaps = new Dictionary<string, IImage>();
                        try
                        {
                            IImage scoremap = null;
                            try
                            {
                                scoremap = new OpenCvImage(processOutputs[index]);
                                // A score map of another size is mapped back to the original size
                                // by ResizeFrom, which reverses the centered fit done by ResizeTo.
                                if (scoremap.Width != originalImages[index].Width || scoremap.Height != originalImages[index].Height)
                                {
                                    IImage resized = ResizeFrom(scoremap, new Size(originalImages[index].Width, originalImages[index].Height));
                                    scoremap.Dispose();
                                    scoremap = resized;
                                }
                                scoremaps.Add(OutputClassNames[0], scoremap);
                                // The dictionary now owns the map, so setting this to null keeps
                                // the finally block from disposing it.
                                scoremap = null;
                            }
                            finally
                            {
                                scoremap?.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Logger.Error("ParseOutputs 失败", ex);

                            foreach (IImage image in scoremaps.Values)
                            {
                                image.Dispose();
                            }
                            throw;
                        }
                        ImageSegmenterOutput imageSegmenterOutput = new ImageSegmenterOutput
                        {
                            InputImage = originalImages[index],
                            ScoreMaps = scoremaps
                        };
                        outputs.Add(imageSegmenterOutput);
                    }
                }
                else
                {
                    int index = 0;
                    foreach (IImage originalImage in originalImages)
                    {
                        Dictionary<string, IImage> scoremaps = new Dictionary<string, IImage>();
                        Size originalSize = new Size(originalImage.Width, originalImage.Height);
                        // Recomputes the tiling that PrepareImages used, so processOutputs[index]
                        // lines up with each rectangle.
                        IList<Rectangle> splitedSizes = GetSplitHats(originalSize, this.TrainingImageSize);
                        try
                        {
                            IImage scoremap = null;
                            try
                            {
                                // Each tile output is merged into a zeroed single-channel map the
                                // size of the original. The rectangles that MergeSplitScoremaps
                                // returns are collected for SmoothScoremap.
                                scoremap = OpenCvImage.CreateZeroedImage(originalSize, 1);
                                List<Rectangle> thresholdedAreas = new List<Rectangle>();
                                foreach (Rectangle rect in splitedSizes)
                                {
                                    using (OpenCvImage processed = new OpenCvImage(processOutputs[index]))
                                    {
                                        IList<Rectangle> thresholded = ImagePredictor.MergeSplitScoremaps(scoremap, processed, rect);
                                        thresholdedAreas.AddRange(thresholded);
                                    }
                                    // index advances once per tile and carries on across
                                    // originals.
                                    index++;
                                }
                                // Smoothing runs only when at least one area was returned.
                                if (thresholdedAreas.Any())
                                {
                                    LogManager.Logger.Debug("制图平滑");
                                    ImagePredictor.SmoothScoremap(scoremap, thresholdedAreas);
                                }
                                scoremaps.Add(OutputClassNames[0], scoremap);
                                scoremap = null;
                            }
                            finally
                            {
                                scoremap?.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Logger.Error("ParseOutputs 失败", ex);

                            foreach (IImage image in scoremaps.Values)
                            {
                                image.Dispose();
                            }
                            throw;
                        }
                        {
                            ImageSegmenterOutput imageSegmenterOutput = new ImageSegmenterOutput
                            {
                                InputImage = originalImage,
                                ScoreMaps = scoremaps
                            };
                            outputs.Add(imageSegmenterOutput);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure disposes every output built so far before rethrowing.
                LogManager.Logger.Error("ParseOutputs 失败", ex);

                foreach (IImagePredictorOutput preparedImage in outputs)
                {
                    preparedImage.Dispose();
                }
                throw;
            }
            return outputs;
        }

        static PythonImageAnomalyDetector()
        {
            PredictabImageSizeCoefficient = 32;
        }

        /// <summary>
        /// 将图像按照居中补 0 的形式转换到指定尺寸
        /// </summary>
        /// <param name="image"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private IImage ResizeTo(IImage image, Size size)
        {
            IImage pasteIn = null;
            try
            {
                // A larger image is scaled by the smaller of the two ratios so both sides fit,
                // then pasted centered on a zeroed canvas. For example, 2000x1000 into 1024x1024
                // uses 0.512, giving 1024x512 pasted at (0, 256).
                if (image.Width > size.Width || image.Height > size.Height)
                {
                    double xCoefficient = (double)size.Width / image.Width;
                    double yCoefficient = (double)size.Height / image.Height;
                    double coefficient = xCoefficient < yCoefficient ? xCoefficient : yCoefficient;
                    // Math.Ceiling on a floating-point product can exceed the target by one, which
                    // the clamps prevent.
                    int width = (int)Math.Ceiling(image.Width * coefficient);
                    if (width > size.Width)
                    {
                        width = size.Width;
                    }
                    int height = (int)Math.Ceiling(image.Height * coefficient);
                    if (height > size.Height)
                    {
                        height = size.Height;
                    }
                    using (IImage resized = image.CreateResizedImage(width, height))
                    {
                        pasteIn = OpenCvImage.CreateZeroedImage(size, image.ChannelNum);
                        pasteIn.PasteImage(resized, (size.Width - resized.Width) / 2, (size.Height - resized.Height) / 2);
                    }
                    return pasteIn;
                }
                else
                {
                    // An image that already fits is pasted centered without scaling.
                    pasteIn = OpenCvImage.CreateZeroedImage(size, image.ChannelNum);
                    pasteIn.PasteImage(image, (size.Width - image.Width) / 2, (size.Height - image.Height) / 2);
                    return pasteIn;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("PrepareResizedImages 失败", ex);

                // The using block disposes the scaled intermediate, so only the canvas needs
                // cleanup here.
                if (pasteIn != null)
                {
                    pasteIn.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// 将图像按照居中的形式转换到指定尺寸
        /// </summary>
        /// <param name="image"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private IImage ResizeFrom(IImage image, Size size)
        {
            // A map at least as large as the original on both axes is center-cropped to it.
            if (image.Width >= size.Width && image.Height >= size.Height)
            {
                return image.Crop((image.Width - size.Width) / 2, (image.Height - size.Height) / 2, size.Width, size.Height);
            }
            // Otherwise the centered region with the original's aspect ratio is cropped and scaled
            // up. Continuing the ResizeTo example, a 1024x1024 map for a 2000x1000 original uses
            // 0.512, crops 1024x512 at (0, 256) and resizes it to 2000x1000.
            double xC = (double)image.Width / size.Width;
            double yC = (double)image.Height / size.Height;
            double coe = xC < yC ? xC : yC;
            int w = (int)Math.Ceiling(size.Width * coe);
            if (w > image.Width)
            {
                w = image.Width;
            }
            int h = (int)Math.Ceiling(size.Height * coe);
            if (h > image.Height)
            {
                h = image.Height;
            }
            Size center = new Size(w, h);
            using (IImage cropped = image.Crop((image.Width - center.Width) / 2, (image.Height - center.Height) / 2, center.Width, center.Height))
            {
                return cropped.CreateResizedImage(size.Width, size.Height);
            }
        }
    }
}
