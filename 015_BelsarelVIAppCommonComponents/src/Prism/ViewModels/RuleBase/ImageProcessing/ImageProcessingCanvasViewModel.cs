/*
 * Previews one image-processing block of a rule-based block chain on the original image.
 * ProcessPreviousBlock runs every block before the selected one on each processing buffer and
 * keeps the results. ProcessSelectedBlock then runs only the selected block on those kept results
 * and pastes each output back at its bounding box on a copy of the original image. Because the
 * results are kept, repeating ProcessSelectedBlock does not rerun the earlier blocks. Initialize
 * fixes the call order: the images are built first, the mask color is filled next, then the two
 * processing steps run. Release disposes everything the view model holds.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Prism.Regions;
using Belsarel.VI.Core.Data;
using System.Diagnostics;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
    // 画像処理専用のViewModel
    public class ImageProcessingCanvasViewModel : RuleBaseCanvasViewModel
    {
        /// <summary>
        /// Holds the outputs of blocks 0 to Number-1, one entry per processing buffer, with the
        /// same bounding box and a mask resized to the output size.
        /// </summary>
        List<ProcessingImageBuffer> previousProcessingImageBuffers = null;
        private readonly string regionName = RegionNames.ImageProcessingConnectionContent;

        // 重複した処理を避けるためすべて保存しておく
        public List<ProcessingImageBuffer> PreviousProcessingImageBuffers 
        {
            get => previousProcessingImageBuffers;
            private set
            {
                // Replacing the list disposes every buffer in the old one first, so a result list
                // must not be shared with other code that still uses it. Null entries are skipped.
                if (previousProcessingImageBuffers != null)
                {
                    foreach (var processingImageBuffer in previousProcessingImageBuffers)
                    {
                        processingImageBuffer?.Dispose();
                    }
                }
                SetProperty(ref previousProcessingImageBuffers, value);
            }
        }

        /// <summary>
        /// Gives the base class the region name stored in the readonly field.
        /// </summary>
        protected override string RegionName => regionName;

        public ImageProcessingCanvasViewModel(IRegionManager regionManager, IResourceReader resourceReader) : base(regionManager, resourceReader)
        {
        }

        //-----------------------------------
        // 初期化
        protected override void Initialize()
        {
            // Every step below needs a selected block, so nothing is built when none is selected.
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;

            // 画像生成
            CreateROIMaskImage();
            // The processing buffers must exist before FillMaskColor and ProcessPreviousBlock,
            // because both iterate ProcessingImageBuffers.
            CreateMaskImage();
            CreateProcessingImages();

            // マスク画像を色で塗りつぶす
            if (HasMask) FillMaskColor();

            // 前の処理画像を入手
            ProcessPreviousBlock();

            // 選択中のブロックを処理
            ProcessSelectedBlock();
        }

        //-----------------------------------
        // 直前までの前処理
        protected override void ProcessPreviousBlock()
        {
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;

            // Example: if the selected block's Number is 3, blocks 0 to 2 run here and block 3
            // runs in ProcessSelectedBlock.
            var previousBlockNum = RuleBaseBlockList.SelectedRuleBaseBlock.Number - 1;
            IRuleBaseDataList ruleBaseDataList =
                RuleBaseBlockList.CreateRuleBaseDataList();

            // Assigning through the property disposes the previous results before the new list is
            // filled.
            PreviousProcessingImageBuffers = new List<ProcessingImageBuffer>();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                foreach (var processingImageBuffer in ProcessingImageBuffers)
                {
                    var boundingBox = processingImageBuffer.BoundingBox;

                    var inputData =
                        ruleBaseDataList.CreateInputData(processingImageBuffer);
                    // Runs the chain from block 0 through previousBlockNum on this buffer. A
                    // result that is not ImageProcessingOutputData becomes null and the buffer is
                    // skipped.
                    var outData =
                        ruleBaseDataList.Process(inputData, 0, previousBlockNum)
                            as ImageProcessingOutputData;
                    if (outData == null) continue;

                    int previousProcessingImageWidth = outData.Image.Width;
                    int previousProcessingImageHeight = outData.Image.Height;

                    // The mask is cloned so that resizing it does not change the mask of the
                    // source buffer.
                    var maskImage = processingImageBuffer.MaskImage?.Clone();
                    if (maskImage != null)
                    {
                        // An earlier block may have changed the image size, for example through a
                        // resize block. The mask is scaled bicubically to match, so it still lines
                        // up with the output image.
                        if (previousProcessingImageWidth != maskImage.Width ||
                            previousProcessingImageHeight != maskImage.Height)
                        {
                            maskImage.Resize(previousProcessingImageWidth,
                                previousProcessingImageHeight, ResizeMode.Bicubic);
                        }
                    }

                    // The bounding box is carried over unchanged, so ProcessSelectedBlock can
                    // paste the result at its original place and angle.
                    PreviousProcessingImageBuffers.Add(
                        new ProcessingImageBuffer(outData.Image, true)
                        {
                            BoundingBox = boundingBox,
                            MaskImage = maskImage
                        });
                }
            }
            catch (Exception e)
            {
                // Any failure logs the error and shows a dialog. Buffers processed before the
                // failure stay in the list, and the elapsed time is still recorded.
                LogManager.Logger.Error("画像処理ブロックに失敗しました", e);
                DialogServices.ShowMessageDialog(ResourceReader.GetValue<string>("FailedText"));
            }
            sw.Stop();
            // The time is in milliseconds. It is added to the selected block's time in
            // ProcessSelectedBlock.
            PreviousProcessTime = (int)sw.ElapsedMilliseconds;
        }

        //-----------------------------------
        // 現在選択中のブロックを処理する
        protected override void ProcessSelectedBlock()
        {
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;

            // Reads from PreviousProcessingImageBuffers, so ProcessPreviousBlock must have run for
            // the current selection first. Otherwise the selected block works on stale or missing
            // input.
            IRuleBaseDataList ruleBaseDataList =
                RuleBaseBlockList.CreateRuleBaseDataList();
            int selectedBlockNum = RuleBaseBlockList.SelectedRuleBaseBlock.Number;
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                // Results are pasted onto a copy, so OriginalImage stays untouched for later runs.
                // The copy is disposed when the try block ends.
                using var fullImage = OriginalImage.Clone();

                foreach (var processingImageBuffer in PreviousProcessingImageBuffers)
                {
                    var boundingBox = processingImageBuffer.BoundingBox;
                    // The channel count of the input is recorded so the output can be brought back
                    // to it before pasting.
                    var channelNum = processingImageBuffer.Image.ChannelNum;
                    var inputData =
                        ruleBaseDataList.CreateInputData(processingImageBuffer);
                    var outData =
                        ruleBaseDataList.Process(inputData,
                            selectedBlockNum, selectedBlockNum)
                            as ImageProcessingOutputData;

                    // A buffer with no image output leaves its region showing the original image.
                    if (outData == null) continue;

                    // The output is scaled back to the bounding box size. For example, a 100x50
                    // box whose block halved the image to 50x25 is resized to 100x50 before
                    // pasting.
                    if (outData.Image.Width != boundingBox.Width ||
                        outData.Image.Height != boundingBox.Height)
                    {
                        outData.Image.Resize(boundingBox.Width,
                            boundingBox.Height, ResizeMode.Bicubic);
                    }
                    if (outData.Image.ChannelNum != channelNum) // 画像生成系対策
                    {
                        outData.Image.ConvertChannel(channelNum);
                    }
                    // Each output is pasted at its box position, rotated by the box angle, onto
                    // the full-size copy.
                    fullImage.PasteRotatedImage(outData.Image,
                        boundingBox.X, boundingBox.Y, boundingBox.Angle);
                }
                ProcessingImageSource = BitmapSourceConverter.ToBitmapSource(fullImage);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("画像処理ブロックに失敗しました", e);
                DialogServices.ShowMessageDialog(ResourceReader.GetValue<string>("FailedText"));
            }
            sw.Stop();
            SelectedBlockProcessTime = (int)sw.ElapsedMilliseconds;
            // Example: 40 ms for the earlier blocks plus 15 ms for this block gives a ProcessTime
            // of 55. PreviousProcessTime comes from the most recent ProcessPreviousBlock run.
            ProcessTime = PreviousProcessTime + SelectedBlockProcessTime;
        }

        //-----------------------------------
        // マスク画像を色で塗りつぶす
        protected override void FillMaskColor()
        {
            var maskColor = DatasetImage.Masker.MaskColor;
            // The Default color leaves the images as they are.
            if (maskColor == MaskColor.Default) return;

            try
            {
                foreach (var processingImageBuffer in ProcessingImageBuffers)
                {
                    // The inverted mask is what FillMaskImage receives as its mask. It is disposed
                    // after each buffer is filled.
                    using var invImage = processingImageBuffer.MaskImage.CreateBitwiseNotImage();
                    processingImageBuffer.Image.FillMaskImage(invImage,
                        Masker.GetColor(maskColor));
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("マスク画像の加工に失敗しました", e);
                // Unlike the processing steps, this method logs the error and then rethrows it, so
                // the failure reaches the caller of Initialize.
                throw;
            }

        }

        //-----------------------------------
        // リソースの開放
        protected override void Release()
        {
            // Each resource is disposed and then set to null, so a later Release or any code that
            // checks for null sees it as gone.
            OriginalImage?.Dispose();
            OriginalImage = null;

            // ROIマスクの破棄
            ROIMaskImage?.Dispose();
            ROIMaskImage = null;

            // 背景の破棄
            BackgroundPainter?.Dispose();
            BackgroundPainter = null;

            // A null list is treated as empty and null buffers are skipped. The lists themselves
            // are not cleared here.
            foreach (var processingImageBuffer in ProcessingImageBuffers ?? new List<ProcessingImageBuffer>())
            {
                processingImageBuffer?.Dispose();
            }
            foreach (var processingImageBuffer in PreviousProcessingImageBuffers ?? new List<ProcessingImageBuffer>())
            {
                processingImageBuffer?.Dispose();
            }
        }
    }
}
