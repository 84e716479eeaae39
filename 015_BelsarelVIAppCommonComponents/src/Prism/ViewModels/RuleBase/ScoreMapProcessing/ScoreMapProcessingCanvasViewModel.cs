/*
 * Builds the preview for a score-map processing block in a rule-base chain. Initialize first
 * pastes each buffer's segmenter score map into one image the size of the original. It then runs
 * every block before the selected one on each buffer, keeping the results in
 * PreviousProcessingImageBuffers, and runs only the selected block on those results. The selected
 * block's outputs are merged into a zeroed copy of that image and drawn as a heatmap, as red blob
 * rectangles, or as both, depending on the two view toggles. Each toggle reruns the selected
 * block. Images and buffers replaced through their setters are disposed, and Release disposes the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

using Prism.Regions;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class ScoreMapProcessingCanvasViewModel : RuleBaseCanvasViewModel
    {
        #region ConstantFields

        /// <summary>
        /// This is the colour of the blob rectangles drawn by GetRectangles, which uses a line
        /// width of 2.
        /// </summary>
        private readonly Color fetusColor = Color.Red;

        private const int HeatMapMethodIndexNumber = 3;

        private readonly string regionName = RegionNames.ScoreMapProcessingConnectionContent;

        #endregion

        #region Properties

        protected override string RegionName => regionName;

        private List<ProcessingImageBuffer> previousProcessingImageBuffers;
        public List<ProcessingImageBuffer> PreviousProcessingImageBuffers
        {
            get => previousProcessingImageBuffers;
            // The old list's buffers are disposed before the new list is stored, so this view
            // model owns every buffer placed here and callers must not keep them.
            private set
            {
                if (previousProcessingImageBuffers != null)
                {
                    foreach (var previousProcessingImageBuffer in previousProcessingImageBuffers)
                    {
                        previousProcessingImageBuffer?.Dispose();
                    }
                }
                SetProperty(ref previousProcessingImageBuffers, value);
            }
        }

        private IImage scoreMapImage;
        public IImage ScoreMapImage
        {
            get => scoreMapImage;
            // The previous image is disposed when it is replaced, so this property owns the image
            // it holds.
            set
            {
                scoreMapImage?.Dispose();
                SetProperty(ref scoreMapImage, value);
            }
        }

        #region View button properties

        private bool isViewHeatmap;
        public bool IsViewHeatmap
        {
            get => isViewHeatmap;
            set
            {
                SetProperty(ref isViewHeatmap, value);
                // Toggling either view option reruns only the selected block and reuses the
                // earlier blocks' results.
                ProcessSelectedBlock();
            }
        }

        private bool isViewRectangle;
        public bool IsViewRectangle
        {
            get => isViewRectangle;
            set
            {
                SetProperty(ref isViewRectangle, value);
                ProcessSelectedBlock();
            }
        }

        #endregion

        #endregion

        #region Constructors

        public ScoreMapProcessingCanvasViewModel(IRegionManager regionManager, IResourceReader resourceReader)
            : base(regionManager, resourceReader)
        {
            // The field is assigned directly so no processing runs during construction. The
            // preview starts with the heatmap shown and the rectangles hidden.
            isViewHeatmap = true;
        }

        #endregion

        #region Private methods

        private void SetScoreMapToScoreMapImage()
        {
            try
            {
                // The grayscale copy serves only as a template for a zeroed image shaped like it,
                // and it is disposed right afterwards.
                using (var grayscaledImage = OriginalImage.CreateGrayscaledImage())
                {
                    ScoreMapImage = grayscaledImage.CreateZeroedImage();
                    foreach (var previousProcessingImageBuffer in ProcessingImageBuffers)
                    {
                        // Buffers without a segmenter output add nothing. From each output only
                        // the first score map is pasted, at the bounding box's X and Y and rotated
                        // by its Angle.
                        if (!(previousProcessingImageBuffer.Output is ImageSegmenterOutput output))
                        {
                            continue;
                        }

                        var boundingBox = previousProcessingImageBuffer.BoundingBox;
                        var scoreMap = output.ScoreMaps.Values.First();
                        ScoreMapImage.PasteRotatedImage(scoreMap, boundingBox.X, boundingBox.Y, boundingBox.Angle);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("Error : SetScoreMapToScoreMapImage", ex);
                // Errors are logged and rethrown, so Initialize stops before running any block.
                throw;
            }
        }

        private void RefreshProcessingImageSource(IImage scoreMap)
        {
            // The display image starts black at the score map's size. Overlays are combined with
            // OR, so with both toggles off the preview stays black.
            using (var processingDisplayImage = OpenCvImage.CreateZeroedImage(
                new Size(scoreMap.Width, scoreMap.Height), ColorChannels))
            {
                // Set heatmap
                if (isViewHeatmap)
                {
                    // Add heatmap to mixed image
                    using (var heatMap = scoreMap.CreateHeatmapImage())
                    {
                        processingDisplayImage.BitwiseOR(heatMap);
                    }
                }

                if (isViewRectangle)
                {
                    // When the task has no segmentation parameters, the result is null, so nothing
                    // is disposed and no overlay is added.
                    using (var rectangles = GetRectangles(scoreMap))
                    {
                        if (rectangles != null)
                        {
                            processingDisplayImage.BitwiseOR(rectangles);
                        }
                    }
                }
                // The bitmap is converted before the display image is disposed at the end of the
                // using block.
                ProcessingImageSource = BitmapSourceConverter.ToBitmapSource(processingDisplayImage);
            }
        }

        private IImage GetRectangles(IImage scoreMap)
        {
            // The threshold and minimum area come from the task's segmentation parameters. Any
            // other parameter type yields null, so no rectangles are drawn.
            var imageSegmentationProcessingParameters = DatasetImage.TaskData.ProcessingParameters as SegmentationProcessingParameters;
            if (imageSegmentationProcessingParameters == null) return null;

            var gain = imageSegmentationProcessingParameters.Threshold;
            var threshold = imageSegmentationProcessingParameters.MinAreaThreshold;
            try
            {
                // Threshold is passed as the blob threshold, and blobs smaller than
                // MinAreaThreshold are skipped. With a minimum of 50, an area of 49 is dropped and
                // an area of 50 is drawn. The caller owns and disposes the returned image.
                var blobs = scoreMap.GetConnectedComponetBlobs(gain);

                var rectImage = OpenCvImage.CreateZeroedImage(new Size(scoreMap.Width, scoreMap.Height), ColorChannels);
                foreach (var blob in blobs)
                {
                    if (blob.Area < threshold) continue;
                    rectImage.DrawRect(blob.Rect, fetusColor, 2);
                }
                return rectImage;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("Error : GetRectangles", ex);
                throw;
            }
        }

        #endregion

        #region Public methods

        #region Image processing

        protected override void Initialize()
        {
            // Nothing is built until a block is selected. The order is fixed: the merged score map
            // sizes the canvas, the earlier blocks fill PreviousProcessingImageBuffers, and only
            // then can the selected block run on them.
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;

            CreateROIMaskImage();
            CreateProcessingImages();
            SetScoreMapToScoreMapImage();

            ProcessPreviousBlock();
            ProcessSelectedBlock();
        }

        protected override void ProcessPreviousBlock()
        {
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;

            // Blocks 0 to Number - 1 are passed to Process. For example, when block 3 is selected,
            // the range passed is 0 to 2.
            int previousNumber = RuleBaseBlockList.SelectedRuleBaseBlock.Number - 1;

            var ruleBaseDataList = RuleBaseBlockList.CreateRuleBaseDataList();

            // Assigning a new list disposes the buffers from the last run.
            PreviousProcessingImageBuffers = new List<ProcessingImageBuffer>();

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                foreach (var processingImageBuffer in ProcessingImageBuffers)
                {
                    var boundingBox = processingImageBuffer.BoundingBox;

                    var inputData = ruleBaseDataList.CreateInputData(processingImageBuffer);

                    var outputData = ruleBaseDataList.Process(inputData, 0, previousNumber)
                        as Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingOutputData;
                    // Buffers whose result is not a score-map output are skipped, so this list can
                    // be shorter than ProcessingImageBuffers.
                    if (outputData == null) continue;

                    // The mask is cloned so the new buffer owns its own copy. When the sizes
                    // differ, the clone is scaled with ResizeMode.Up to the score map's size.
                    var mask = processingImageBuffer.MaskImage?.Clone();
                    var width = outputData.ScoreMaps.Values.First().Width;
                    var height = outputData.ScoreMaps.Values.First().Height;
                    if (mask != null)
                    {
                        if (width != mask.Width || height != mask.Height)
                        {
                            mask.Resize(width, height, ResizeMode.Up);
                        }
                    }
                    // Each result keeps the source image and bounding box but wraps the score maps
                    // in an ImageSegmenterOutput, which is the form ProcessSelectedBlock accepts.
                    PreviousProcessingImageBuffers.Add(new ProcessingImageBuffer(processingImageBuffer.Image, true)
                    {
                        BoundingBox = boundingBox,
                        MaskImage = mask,
                        Output = new ImageSegmenterOutput()
                        {
                            ScoreMaps = outputData.ScoreMaps,
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are shown in a dialog rather than rethrown. Buffers added before the
                // failure stay, and the elapsed time is still recorded.
                LogManager.Logger.Error("Error : ProcessPreviousBlock", ex);
                DialogServices.ShowMessageDialog(ResourceReader.GetValue<string>("ProcessingFailed"));
            }

            stopwatch.Stop();
            PreviousProcessTime = (int)stopwatch.ElapsedMilliseconds;
        }

        protected override void ProcessSelectedBlock()
        {
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;

            var ruleBaseDataList = RuleBaseBlockList.CreateRuleBaseDataList();

            int number = RuleBaseBlockList.SelectedRuleBaseBlock.Number;

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                using (var processedImage = ScoreMapImage.CreateZeroedImage())
                {
                    foreach (var previousProcessingImageBuffer in PreviousProcessingImageBuffers)
                    {
                        if (!(previousProcessingImageBuffer.Output is ImageSegmenterOutput)) continue;

                        var boundingBox = previousProcessingImageBuffer.BoundingBox;

                        var inputData = ruleBaseDataList.CreateInputData(previousProcessingImageBuffer);

                        // Only the selected block runs, on the earlier blocks' output, so toggling
                        // a view option does not repeat the earlier work.
                        var outputData = ruleBaseDataList.Process(inputData, number, number)
                            as Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingOutputData;
                        if (outputData == null) continue;

                        var originalScoreMap = outputData.ScoreMaps.First().Value;
                        // The first score map is scaled to the bounding box size so it lines up
                        // with the region it is merged into. For example, a 64 × 64 map for a 128
                        // × 96 box becomes 128 × 96.
                        if (originalScoreMap.Width != boundingBox.Width ||
                            originalScoreMap.Height != boundingBox.Height)
                        {
                            originalScoreMap.Resize(boundingBox.Width, boundingBox.Height, ResizeMode.Up);
                        }

                        // An unrotated box merges at its Rect. A rotated box is merged as a
                        // rotated copy at the rectangle GetRotatedRectangle returns.
                        if (boundingBox.Angle == 0.0)
                        {
                            ImagePredictor.MergeSplitScoremaps(processedImage, originalScoreMap, boundingBox.Rect);
                        }
                        else
                        {
                            using (var scoreMap = originalScoreMap.CreateRotatedImage(boundingBox))
                            {
                                var rect = boundingBox.GetRotatedRectangle();
                                ImagePredictor.MergeSplitScoremaps(processedImage, scoreMap, rect);
                            }
                        }
                    }

                    // Timing stops before drawing, so ProcessTime counts the processing in both
                    // stages but not the building of the preview.
                    stopwatch.Stop();
                    SelectedBlockProcessTime = (int)stopwatch.ElapsedMilliseconds;
                    ProcessTime = PreviousProcessTime + SelectedBlockProcessTime;

                    RefreshProcessingImageSource(processedImage);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("Error : ProcessSelectedBlock", ex);
                // Errors here are reported, not rethrown, and the refresh is never reached, so the
                // earlier preview stays on screen.
                DialogServices.ShowMessageDialog(ResourceReader.GetValue<string>("ProcessingFailed"));
            }
        }

        protected override void FillMaskColor()
        {
            try
            {
                using (var imageMask = DatasetImage.CreateMaskImage())
                {
                    foreach (var processingImageBuffer in ProcessingImageBuffers)
                    {
                        var boundingBox = processingImageBuffer.BoundingBox;
                        // Only buffers with a segmenter output are filled, and only their first
                        // score map.
                        if (!(processingImageBuffer.Output is ImageSegmenterOutput output))
                        {
                            continue;
                        }

                        var scoreMap = output.ScoreMaps.Values.First();
                        // The dataset mask is cropped to the box's Rect to match that buffer's
                        // score map. Each crop is disposed per buffer, while the full mask image
                        // is created once for all buffers.
                        using (var mask = imageMask.Crop(boundingBox.Rect))
                        {
                            mask.BitwiseNot();
                            scoreMap.FillMaskImage(mask, Masker.GetColor(MaskColor.Magenta));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("Error : FillMaskColor", ex);
                throw;
            }
        }

        protected override void Release()
        {
            // Each image is disposed and its reference cleared, so later calls see null rather
            // than a disposed image.
            OriginalImage?.Dispose();
            OriginalImage = null;

            ROIMaskImage?.Dispose();
            ROIMaskImage = null;

            BackgroundPainter?.Dispose();
            BackgroundPainter = null;

            ScoreMapImage?.Dispose();
            ScoreMapImage = null;

            // A null list counts as empty. PreviousProcessingImageBuffers is null until
            // ProcessPreviousBlock first runs.
            foreach (var processingImageBuffer in ProcessingImageBuffers ?? Enumerable.Empty<ProcessingImageBuffer>())
            {
                processingImageBuffer?.Dispose();
            }

            foreach (var processingImageBuffer in PreviousProcessingImageBuffers ?? Enumerable.Empty<ProcessingImageBuffer>())
            {
                processingImageBuffer?.Dispose();
            }
        }
        #endregion

        #endregion
    }
}
