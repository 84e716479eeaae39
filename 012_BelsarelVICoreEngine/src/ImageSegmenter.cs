/*
 * Runs a native segmentation model over images and returns one score map per output class for each
 * image. Predict checks that all inputs share size, channel count and element size, groups them
 * into batches of BatchSize, and sends batches of more than one image straight to PredictImpl. A
 * batch of a single image whose pixel count exceeds the square of GetPredictableSize is cut into
 * overlapping tiles by CreateSplitSegmenetImages. The tiles are predicted in parallel, with native
 * calls serialized by a mutex, and each tile's maps are pasted into full-size maps. A subclass's
 * Load must set NativeSegmenter before Predict is called, and Dispose releases it.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// Segmentation analysis using trained image models.
    /// </summary>
    [DataContract]
    [Serializable]
    public abstract class ImageSegmenter : ImagePredictor, IImageSegmenter
    {
        /// <summary>
        /// Tile side length used when a subclass does not override GetPredictableSize; an image is
        /// split only when its pixel count exceeds this value squared.
        /// </summary>
        private const int DefaultPredictableSize = 8192;

        /// <summary>
        /// Width of the strip shared by neighbouring tiles; tile origins advance by tile size minus
        /// this value, so it must stay below the tile size for the tiling loops to move forward.
        /// </summary>
        private const int DefaultOverlapPitch = 48;

        /// <summary>
        /// Class names in native output order: the score map at native index i is stored under the
        /// i-th name, so the count and order must match the loaded model.
        /// </summary>
        [DataMember(Name = "outputClassNames")]
        private List<string> _OutputClassNames;

        public IReadOnlyList<string> OutputClassNames
        {
            get => _OutputClassNames;
            // ToList copies into a new list, so later changes to the caller's collection do not
            // reach the segmenter; null stays null.
            set => _OutputClassNames = value?.ToList();
        }

        private bool disposedValue = false;

        /// <summary>
        /// Runs before the first use of the class, so the native library search path and the native
        /// logger are set up before any P/Invoke call below.
        /// </summary>
        static ImageSegmenter()
        {
            NativeInitializer.EnsureInitialized();
        }

        /// <summary>
        /// Handle to the native model, set by a subclass's Load; Predict refuses to run while it is
        /// zero, and Dispose releases it and resets it to zero.
        /// </summary>
        protected IntPtr NativeSegmenter { get; set; } = IntPtr.Zero;

        public ImageSegmenter() : base(ImagePredictorType.Segmentation)
        {
        }

        public override IList<IImagePredictorOutput> Predict(IReadOnlyList<IImage> images)
        {
            if (NativeSegmenter == IntPtr.Zero)
                throw new InvalidOperationException($"{nameof(NativeSegmenter)} must not be null untile this object is disposed.");
            if (images == null)
                throw new ArgumentNullException(nameof(images));
            if (images.Count <= 0)
                throw new ArgumentException(nameof(images));

            List<IImage> batchImages = new List<IImage>();
            List<IImagePredictorOutput> outputList = new List<IImagePredictorOutput>();
            for (int i = 0; i < images.Count; i++)
            {
                // Every image is compared with the first because a native batch is described by a
                // single width, height, channel count and element size.
                if (images[0].Width != images[i].Width || images[0].Height != images[i].Height ||
                    images[0].ChannelNum != images[i].ChannelNum || images[0].ElemSize1 != images[i].ElemSize1)
                {
                    throw new ArgumentException($"{nameof(images)} elements must not differ in size, channel size, and factors.");
                }

                batchImages.Add(images[i]);

                // A batch is flushed when it reaches BatchSize or at the last image, so with 5
                // images and BatchSize 2 the calls cover images 0-1, 2-3 and then image 4 alone,
                // which takes the single-image path below.
                if (batchImages.Count >= BatchSize || i == images.Count - 1)
                {
                    try
                    {
                        if (batchImages.Count > 1)
                        {
                            outputList.AddRange(this.PredictImpl(batchImages));
                        }
                        else
                        {
                            // Only a lone image is eligible for tiling; with BatchSize 1 every
                            // image goes this way.
                            var singleBatchImage = batchImages[0];
                            var predictableSize = GetPredictableSize();
                            var overlapPitch = GetOverlapPitch();
                            var splitImages = CreateSplitSegmenetImages(singleBatchImage, predictableSize, overlapPitch);
                            // Null means the image fits in one tile; the continue still runs the
                            // outer finally, which clears the batch.
                            if (splitImages == null)
                            {
                                outputList.Add(this.PredictImpl(singleBatchImage));
                                continue;
                            }

                            LogManager.Logger.Debug("Start Split Image Process");

                            Dictionary<ImageSegmenterOutput, Rectangle> outputs = new Dictionary<ImageSegmenterOutput, Rectangle>();
                            try
                            {
                                Dictionary<string, IImage> outputScoreMaps = new Dictionary<string, IImage>();
                                // Accumulation maps start zeroed, with one channel, at the input's
                                // full size, one per class; the others are clones of the first, so
                                // OutputClassNames must not be empty.
                                outputScoreMaps.Add(OutputClassNames[0], OpenCvImage.CreateZeroedImage(new Size(singleBatchImage.Width, singleBatchImage.Height), 1));
                                foreach (var className in OutputClassNames.Skip(1))
                                    outputScoreMaps.Add(className, outputScoreMaps[OutputClassNames[0]].Clone());

                                // Up to four tiles run at once; the mutex is handed to
                                // PredictImpl, which holds it only around the native predict call,
                                // so pinning and score-map unwrapping can overlap.
                                using (Mutex predictMutex = new Mutex())
                                    Parallel.ForEach(splitImages, new ParallelOptions() { MaxDegreeOfParallelism = 4 }, splitImage =>
                                    {
                                        ImageSegmenterOutput output = this.PredictImpl(splitImage.Key, predictMutex);
                                        // Dictionary is not thread-safe, so tile outputs are
                                        // recorded under a lock to be disposed after all tiles
                                        // finish.
                                        lock (outputs)
                                            outputs.Add(output, splitImage.Value);

                                        // Each class map of the tile is pasted into the matching
                                        // full-size map at the tile's rectangle, with the overlap
                                        // width passed along.
                                        foreach (var className in OutputClassNames)
                                            ImagePredictor.PasteSplitScoreMap(
                                                outputScoreMaps[className], output.ScoreMaps[className], splitImage.Value, overlapPitch);
                                    });

                                // The combined output owns the accumulation maps and refers to the
                                // original image, not to any tile.
                                var combinedScoreMapOutput = new ImageSegmenterOutput()
                                {
                                    InputImage = singleBatchImage,
                                    ScoreMaps = outputScoreMaps
                                };

                                outputList.Add(combinedScoreMapOutput);
                            }
                            finally
                            {
                                // Tile outputs and tile crops are disposed whether or not pasting
                                // succeeded; only the accumulated maps outlive this block.
                                foreach (var key in outputs)
                                    key.Key.Dispose();
                                foreach (var splitImage in splitImages)
                                    splitImage.Key.Dispose();
                            }

                            LogManager.Logger.Debug("Complete Split Image Process");
                        }
                    }
                    finally
                    {
                        // Clearing in finally starts the next batch empty even after an exception
                        // or the continue above.
                        batchImages.Clear();
                    }
                }
            }

            return outputList;
        }

        /// <summary>
        /// Returns null when the image has at most splitSize squared pixels, else a map from each
        /// cropped tile to its nominal rectangle. Tiles are splitSize square when both sides exceed
        /// splitSize; when one side is shorter, the tile spans that side fully and the other side
        /// grows to keep about splitSize squared pixels. For 1000x10000 with splitSize 2048 and
        /// overlap 48: tile 1000x4194, pitch 4146, tiles at y 0, 4146 and 8292.
        /// </summary>
        Dictionary<IImage, Rectangle> CreateSplitSegmenetImages(IImage image, int splitSize, int overlapPitch)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            if (image.Width * image.Height <= splitSize * splitSize)
                return null;

            Dictionary<IImage, Rectangle> dstSegmentImages = new Dictionary<IImage, Rectangle>();

            int segmentActiveWidth = splitSize;
            int segmentActiveHeight = splitSize;
            if (image.Width > splitSize && image.Height > splitSize)
            {
                segmentActiveWidth = Math.Min(splitSize, image.Width);
                segmentActiveHeight = Math.Min(splitSize, image.Height);
            }
            else if (image.Width < splitSize)
            {
                segmentActiveWidth = image.Width;
                segmentActiveHeight = (splitSize * splitSize) / image.Width;
            }
            else if (image.Height < splitSize)
            {
                segmentActiveWidth = (splitSize * splitSize) / image.Height;
                segmentActiveHeight = image.Height;
            }

            int xPitch = segmentActiveWidth - overlapPitch;
            int yPitch = segmentActiveHeight - overlapPitch;

            // Each loop stops once a tile reaches the far edge, so the last tile in a row or
            // column may run past the image and is trimmed by the crop. For 5000x3000 with
            // splitSize 2048 and overlap 48 the origins are x 0, 2000, 4000 and y 0, 2000, giving
            // six tiles.
            for (int imageX = 0; imageX < image.Width; imageX += xPitch)
            {
                for (int imageY = 0; imageY < image.Height; imageY += yPitch)
                {
                    Rectangle dstImageRectangle = new Rectangle(new Point(imageX, imageY),
                            new Size(segmentActiveWidth, segmentActiveHeight));

                    // The stored rectangle keeps the nominal tile size even where the crop is
                    // trimmed at the border.
                    dstSegmentImages.Add(CreateSplitCropImage(image, dstImageRectangle), dstImageRectangle);
                    if (imageY + segmentActiveHeight >= image.Height) break;
                }
                if (imageX + segmentActiveWidth >= image.Width) break;
            }

            return dstSegmentImages;

            // Clamps the crop to what remains of the image from the tile origin, e.g. a 2048-wide
            // tile at x 4000 in a 5000-wide image becomes 1000 wide.
            IImage CreateSplitCropImage(IImage srcSplitImage, Rectangle rect)
            {
                return srcSplitImage.Crop(rect.X, rect.Y, GetCorrectedWidth(), GetCorrectedHeight());

                int GetCorrectedWidth()
                {
                    if (rect.Width <= srcSplitImage.Width - rect.X)
                        return rect.Width;
                    else
                        return srcSplitImage.Width - rect.X;
                }

                int GetCorrectedHeight()
                {
                    if (rect.Height <= srcSplitImage.Height - rect.Y)
                        return rect.Height;
                    else
                        return srcSplitImage.Height - rect.Y;
                }
            }
        }

        /// <summary>
        /// Overridable tile side; LibTorchImageSegmenter scales it with usable memory.
        /// </summary>
        protected virtual int GetPredictableSize()
        {
            return DefaultPredictableSize;
        }

        protected virtual int GetOverlapPitch()
        {
            return DefaultOverlapPitch;
        }

        /// <summary>
        /// Runs one image through the batch path and returns its only output.
        /// </summary>
        ImageSegmenterOutput PredictImpl(IImage inputImage, Mutex predictMutex = null)
        {
            return this.PredictImpl(new List<IImage>() { inputImage }, predictMutex)[0];
        }

        /// <summary>
        /// Pins the images into one native input, runs the model once for the whole list, then
        /// wraps each class score map of each image as a one-channel image keyed by class name. The
        /// native output handle is released in finally, after all maps are wrapped or when an error
        /// stops the loop.
        /// </summary>
        IList<ImageSegmenterOutput> PredictImpl(List<IImage> images, Mutex predictMutex = null)
        {
            List<ImageSegmenterOutput> segmentationOutputs = new List<ImageSegmenterOutput>();
            IntPtr pNativeSegmenterOutputInstance = IntPtr.Zero;
            try
            {
                using (var imageBufferPin = new ImageBufferPin(images))
                {
                    LogManager.Logger.Debug("LibTorchImageSegmenter_Predict Start");

                    // Only the native call is serialized; waiting and releasing happen on the same
                    // thread, which Mutex requires.
                    if (predictMutex != null)
                        predictMutex.WaitOne();

                    try
                    {
                        pNativeSegmenterOutputInstance = SegmenterNative.ImageSegmenter_Predict(
                            this.NativeSegmenter,
                            imageBufferPin.InputDataPtr,
                            imageBufferPin.InputWidth,
                            imageBufferPin.InputHeight,
                            imageBufferPin.InputChannelSize,
                            imageBufferPin.ElemSize1,
                            images.Count);
                    }
                    finally
                    {
                        predictMutex?.ReleaseMutex();
                    }

                    LogManager.Logger.Debug("LibTorchImageSegmenter_Predict End");

                    for (int index = 0; index < images.Count; index++)
                    {
                        Dictionary<string, IImage> outputScoreMaps = new Dictionary<string, IImage>();
                        try
                        {
                            for (int outputScoreMapIndex = 0; outputScoreMapIndex < OutputClassNames.Count; outputScoreMapIndex++)
                            {
                                // The map is fetched by image index within the batch and by class
                                // index, matching the OutputClassNames order.
                                IntPtr pOutputScoreMap =
                                    SegmenterNative.ImageSegmentationOutput_ScoreMap(pNativeSegmenterOutputInstance,
                                        index, outputScoreMapIndex);

                                IImage outputScoreMap = null;
                                IImage outputScoreMapRemovedMirroring = null;
                                try
                                {
                                    // Wrapped with the pinned buffer's width, height and element
                                    // size rather than the caller image's, then passed through
                                    // RemovePadding.
                                    outputScoreMap =
                                        new OpenCvImage(pOutputScoreMap, 1, imageBufferPin.InputWidth,
                                            imageBufferPin.InputHeight, imageBufferPin.ElemSize1);

                                    outputScoreMapRemovedMirroring = imageBufferPin.RemovePadding(outputScoreMap);
                                    // A non-null result replaces the wrapped map, which is
                                    // disposed; null means the map is used as wrapped.
                                    if (outputScoreMapRemovedMirroring != null)
                                    {
                                        if (outputScoreMap != null)
                                            outputScoreMap.Dispose();

                                        outputScoreMap = outputScoreMapRemovedMirroring;
                                        outputScoreMapRemovedMirroring = null;
                                    }

                                    outputScoreMaps.Add(OutputClassNames[outputScoreMapIndex], outputScoreMap);
                                    // Nulling hands ownership to the dictionary so the finally
                                    // below does not dispose a map that is now in use.
                                    outputScoreMap = null;
                                }
                                catch (Exception ex)
                                {
                                    LogManager.Logger.Error("LibTorchImageSegmenter_ScoreMap Error", ex);
                                    throw;
                                }
                                finally
                                {
                                    if (outputScoreMap != null)
                                        outputScoreMap.Dispose();
                                    if (outputScoreMapRemovedMirroring != null)
                                        outputScoreMapRemovedMirroring.Dispose();
                                }


                            }
                        }
                        catch
                        {
                            // If any class map of this image fails, the maps already gathered for
                            // it are disposed before the exception continues.
                            foreach (var image in outputScoreMaps.Values)
                                image.Dispose();

                            throw;
                        }

                        ImageSegmenterOutput output = new ImageSegmenterOutput()
                        {
                            InputImage = images[index],
                            ScoreMaps = outputScoreMaps
                        };

                        segmentationOutputs.Add(output);
                    }
                }
            }
            finally
            {
                if (pNativeSegmenterOutputInstance != IntPtr.Zero)
                    SegmenterNative.ImageSegmentationOutput_Release(pNativeSegmenterOutputInstance);
            }

            return segmentationOutputs;
        }

        /// <summary>
        /// Releases the native model only once; the handle is reset to zero, so later Predict calls
        /// throw InvalidOperationException.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (NativeSegmenter != IntPtr.Zero)
                {
                    SegmenterNative.ImageSegmenter_Release(NativeSegmenter);
                }

                NativeSegmenter = IntPtr.Zero;

                disposedValue = true;
            }
        }

        /// <summary>
        /// Bindings to the native engine: ImageSegmenter_Predict returns an output handle that must
        /// be passed to ImageSegmentationOutput_Release, and score maps are read from that handle
        /// by image and class index.
        /// </summary>
        private static class SegmenterNative
        {
            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "ImageSegmenter_Predict")]
            internal static extern IntPtr ImageSegmenter_Predict(
            IntPtr p0, IntPtr p1,
            Int32 p2, Int32 p3,
            Int32 p4, Int32 p5, Int32 p6);

            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "ImageSegmenter_Release")]
            internal static extern void ImageSegmenter_Release(IntPtr p0);

            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "ImageSegmentationOutput_ScoreMap")]
            internal static extern IntPtr ImageSegmentationOutput_ScoreMap(
                IntPtr p0,
               [MarshalAs(UnmanagedType.I4)] int p1, [MarshalAs(UnmanagedType.I4)] int p2);

            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "ImageSegmentationOutput_Release")]
            internal static extern void ImageSegmentationOutput_Release(IntPtr p0);
        }
    }
}
