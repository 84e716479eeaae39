/*
 * Runs each incoming buffer through an optional crop step and then an optional mask step, and
 * collects the results into a new list. A crop can turn one buffer into several; each of them is
 * masked, and the cropped intermediates are disposed once their masked copies exist. With neither
 * processor set, each buffer is cloned. On any failure, everything built so far is disposed and
 * the exception is rethrown, so the caller gets either the full list or nothing.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
    public class Preprocessor
    {
        /// <summary>
        /// Assigning a new mask processor disposes the previous one, so the preprocessor owns it;
        /// the crop processor is stored without any disposal.
        /// </summary>
        public IMaskProcessor MaskProcessor
        {
            get => _MaskProcessor;
            set
            {
                _MaskProcessor?.Dispose();
                _MaskProcessor = value;
            }
        }
        public ICropProcessor CropProcessor
        {
            get => _CropProcessor;
            set => _CropProcessor = value;
        }

        private IMaskProcessor _MaskProcessor;
        private ICropProcessor _CropProcessor;

        public Preprocessor(IMaskProcessor maskProcessor, ICropProcessor cropProcessor)
        {
            this.MaskProcessor = maskProcessor;
            this.CropProcessor = cropProcessor;
        }

        public List<ProcessingImageBuffer> PreprocessImage(IImage originalImage, IReadOnlyList<ProcessingImageBuffer> imageBuffers)
        {
            if (imageBuffers is null) { throw new ArgumentNullException(nameof(imageBuffers)); }

            var result = new List<ProcessingImageBuffer>();
            try
            {
                foreach (var imageBuffer in imageBuffers)
                {
                    // Clone copies the bounding box, mask and output but shares the Image
                    // reference with the input buffer.
                    if (MaskProcessor is null && CropProcessor is null)
                    {
                        result.Add(imageBuffer.Clone());
                        continue;
                    }

                    IList<ProcessingImageBuffer> processedBuffer = null;
                    IList<ProcessingImageBuffer> croppedBuffer = null;
                    IList<ProcessingImageBuffer> finalBuffer = null;
                    try
                    {
                        // crop banding boxes
                        croppedBuffer = CropProcessor?.Process(originalImage, imageBuffer);
                        // A null crop result means the buffer is used as it is; with no mask
                        // processor, that same input buffer object is placed in the result.
                        finalBuffer = croppedBuffer ?? new List<ProcessingImageBuffer> { imageBuffer };

                        // mask processing
                        if (MaskProcessor != null)
                        {
                            processedBuffer = finalBuffer.Select(processingImageBuffer => MaskProcessor.Process(processingImageBuffer)).ToList();
                            result.AddRange(processedBuffer);

                            // dispose intermediate resut
                            if (croppedBuffer != null) { foreach (var cropped in finalBuffer) { cropped?.Dispose(); } }
                            continue;
                        }

                        // final processsing
                        result.AddRange(finalBuffer);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("An error occurred while preprocessing images.", ex);
                        // dispose intermediate resut
                        if (processedBuffer != null) { foreach (var processed in processedBuffer) { processed?.Dispose(); } }
                        if (croppedBuffer != null) { foreach (var cropped in croppedBuffer) { cropped?.Dispose(); } }
                        // finalBuffer may be the one-item list holding the caller's buffer, which
                        // is skipped by reference so that the input stays usable.
                        if (finalBuffer != null) { foreach (var final in finalBuffer) { if (!ReferenceEquals(final, imageBuffer)) { final?.Dispose(); } } }
                        throw;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("An error occurred while preprocessing images.", ex);
                // The inner catch rethrows into this one, so buffers that finished earlier are
                // disposed too and the error is logged again.
                foreach (var image in result) { image.Dispose(); }
                throw;
            }
        }

        /// <summary>
        /// Forwards a single buffer to MaskProcessor with no crop step.
        /// </summary>
        private ProcessingImageBuffer MaskAndCropProcessing(ProcessingImageBuffer processingImageBuffer)
        {
            return MaskProcessor.Process(processingImageBuffer);
        }
    }
}
