/*
 * Turns contours from an earlier shape-extraction step into fixed-size crops. Points sampled along
 * each contour become equal-size rectangles centred on them. These rectangles can optionally be
 * merged, are checked against the original image's extent, and are then cut from the buffer's own
 * image or, when any of them reaches past it, from the original image. Each crop carries a score
 * map under ClassName, cut from the contour outline drawn in white, plus the matching mask when
 * there is one. Cropped images are disposed if the crop loop throws, and the intermediate canvases
 * are released on every path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
    [Serializable]
    [DataContract]
    public class CropContourFixedRectProcessor : CropProcessor
    {
        /// <summary>
        /// Width and height of every crop rectangle; the default 256x256 is also reported as
        /// MaxAreaCropSize.
        /// </summary>
        [DataMember(Name = "size")]
        public Size Size { get; set; } = new Size(256, 256);

        /// <summary>
        /// Overlapping rectangles are merged only when this is below 1, so the default of 1 keeps
        /// every sampled rectangle separate.
        /// </summary>
        [DataMember(Name = "overlappingLimit")]
        public double OverlappingLimit { get; set; } = 1;
        /// <summary>
        /// Passed as the steps argument to ToPoints when sampling points along each contour.
        /// </summary>
        [DataMember(Name = "steps")]
        public int Steps { get; set; } = 256;

        public CropContourFixedRectProcessor() : base(CropType.ContourFixedRect)
        {
        }

        /// <summary>
        /// Reports the configured Size, the size every crop rectangle is built with.
        /// </summary>
        public override Size? MaxAreaCropSize => Size;

        /// <summary>
        /// Key under which each crop's contour score map is stored in the output's ScoreMaps.
        /// </summary>
        [DataMember(Name = "className")]
        public string ClassName { get; set; }

        /// <summary>
        /// Requires imageBuffer.Output to be ShapeExtractionOutputData; otherwise
        /// NotImplementedException is thrown and, like any other failure here, logged and rethrown.
        /// </summary>
        public override IList<ProcessingImageBuffer> Process(IImage originalImage,
            ProcessingImageBuffer imageBuffer)
        {
            if (originalImage == null)
            {
                throw new ArgumentNullException(nameof(originalImage));
            }

            if (imageBuffer == null)
            {
                throw new ArgumentNullException(nameof(imageBuffer));
            }

            try
            {
                LogManager.Logger.Debug("開始 ContourFixedRect 裁切預處理...");

                var area = Size.Width * Size.Height;
                // Half the size is subtracted from each point so the rectangle is centred on it;
                // with 256x256, a point at (300, 140) gives a top-left of (172, 12), and the int
                // cast truncates any fraction.
                var shiftX = Size.Width * 0.5;
                var shiftY = Size.Height * 0.5;
                var shapeExtractionOutput = imageBuffer.Output as ShapeExtractionOutputData;
                if (shapeExtractionOutput == null)
                {
                    throw new NotImplementedException();
                }

                // Every sampled point of every contour yields one Blob, so the blob count grows
                // with the number of points, and all blobs share the same area.
                var blobs = shapeExtractionOutput.ContourList
                    .Contours.SelectMany(contour => contour.Points.ToPoints(centraOriented: false, steps: Steps),
                        (contour, point) => new { contour, point }).Select(a =>
                        new
                        {
                            a,
                            topLeft = new Point((int)(a.point.X - shiftX), (int)(a.point.Y - shiftY)),
                        })
                    .Select(a => new Blob()
                    {
                        Rect = new Rectangle(a.topLeft, Size),
                        Centroid = a.a.point,
                        Area = area,
                    })
                    .Cast<IBlob>()
                    .ToList();

                var retList = new List<ProcessingImageBuffer>();

                // With no contours or no sampled points, an empty list is returned before any
                // image is allocated.
                if (!blobs.Any())
                {
                    return retList;
                }

                //合併
                var blobList = new BlobList(blobs);
                // Merged blobs are then passed to FixedSize with the configured width and height.
                if (OverlappingLimit < 1)
                {
                    blobList.MergeBlobs(overlappingLimit: OverlappingLimit);
                    blobList.FixedSize(width: Size.Width, height: Size.Height, centerized: false);
                }

                var size = new Size(originalImage.Width, originalImage.Height);
                // The original image's extent in the buffer's coordinates: a bounding box at (100,
                // 50) on a 1000x800 original gives (-100, -50, 1000, 800).
                var cropBoundary = new Rectangle(-1 * imageBuffer.BoundingBox.X, -1 * imageBuffer.BoundingBox.Y,
                    originalImage.Width, originalImage.Height);
                blobList.CheckRect(cropBoundary);
                // If no blobs remain after the check, the result is empty.
                if (!blobList.Blobs.Any())
                {
                    return retList;
                }

                var roiList = blobList.ToRectangles().ToList();

                var imageLoaction = new Point(0, 0);
                var imageSize = new Size(imageBuffer.Image.Width, imageBuffer.Image.Height);
                var imageRect = new Rectangle(imageLoaction, imageSize);

                // Cropping stays in the buffer's image only when every rectangle fits inside it; a
                // single rectangle reaching outside switches all crops to the original image.
                var shouldCropInOriginal = roiList.All(roi => imageRect.Contains(roi));

                IImage largerGrayscaledImage = null;
                IImage largerGrayscaledMask = null;

                // Single-channel zeroed canvas the size of the buffer image; the contours are
                // drawn on it in white with thickness 1, and it is the source of the score maps.
                using (var contourMat = OpenCvImage.CreateZeroedImage(
                    new Size(imageBuffer.Image.Width, imageBuffer.Image.Height), 1))
                {
                    shapeExtractionOutput.ContourList
                        .DrawContours(contourMat, Color.White, 1);
                    // For original-image cropping, the contour drawing and the mask are pasted at
                    // the buffer's position and angle onto original-size canvases, so they line up
                    // with the shifted rectangles.
                    if (!shouldCropInOriginal)
                    {
                        largerGrayscaledImage = OpenCvImage.CreateGrayRectangle(size, 0);
                        largerGrayscaledImage.PasteRotatedImage(contourMat, imageBuffer.BoundingBox.Rect.X,
                            imageBuffer.BoundingBox.Rect.Y, imageBuffer.BoundingBox.Angle);
                        if (imageBuffer.IsMasked && imageBuffer.MaskImage != null)
                        {
                            largerGrayscaledMask = OpenCvImage.CreateGrayRectangle(size, 0);
                            largerGrayscaledMask.PasteRotatedImage(imageBuffer.MaskImage,
                                imageBuffer.BoundingBox.Rect.X, imageBuffer.BoundingBox.Rect.Y,
                                imageBuffer.BoundingBox.Angle);
                            // The mask is thresholded at 0.5 only when it was pasted at a non-zero
                            // angle.
                            if (imageBuffer.BoundingBox.Angle != 0)
                            {
                                largerGrayscaledMask.Threshold(0.5, false);
                            }
                        }
                    }

                    // Keys are the cropped images and values are the rectangles; in the
                    // original-image case each rectangle is first shifted by the buffer's
                    // position, so (172, 12) with the box at (100, 50) becomes (272, 62).
                    var dic = shouldCropInOriginal
                        ? roiList.ToDictionary(imageBuffer.Image.Crop)
                        : roiList.Select(roi => new Rectangle(roi.X + imageBuffer.BoundingBox.Rect.X,
                                roi.Y + imageBuffer.BoundingBox.Rect.Y, roi.Width, roi.Height)).ToList()
                            .ToDictionary(originalImage.Crop);

                    try
                    {
                        foreach (var kvp in dic)
                        {
                            var extractedImage = kvp.Key;
                            var roi = kvp.Value;
                            var blobSize = new Size(extractedImage.Width, extractedImage.Height);
                            IImage mask = null;
                            var scoreMaps = new Dictionary<string, IImage>();

                            try
                            {
                                Rectangle rect;
                                // When cropping in the buffer's image, the reported rectangle is
                                // the roi shifted into original coordinates; in the other branch
                                // the roi is already in them.
                                if (shouldCropInOriginal)
                                {
                                    rect =
                                        new Rectangle(roi.X + imageBuffer.BoundingBox.Rect.X, roi.Y + imageBuffer.BoundingBox.Rect.Y,
                                            blobSize.Width, blobSize.Height);
                                    scoreMaps.Add(ClassName, contourMat.Crop(roi));
                                    mask = imageBuffer.MaskImage?.Crop(roi);
                                }
                                else
                                {
                                    rect =
                                        new Rectangle(roi.Location,
                                            blobSize);
                                    scoreMaps.Add(ClassName, largerGrayscaledImage.Crop(roi));
                                    mask = largerGrayscaledMask?.Crop(roi);
                                }

                                // Each output keeps the parent's angle and masking flag and wraps
                                // the crop as an ImageSegmenterOutput holding the contour score
                                // map.
                                retList.Add(new ProcessingImageBuffer(extractedImage)
                                {
                                    BoundingBox = new BoundingBox()
                                    {
                                        Angle = imageBuffer.BoundingBox.Angle,
                                        Rect = rect
                                    },
                                    MaskImage = mask,
                                    IsMasked = imageBuffer.IsMasked,
                                    Output = new ImageSegmenterOutput()
                                    {
                                        InputImage = extractedImage,
                                        ScoreMaps = scoreMaps
                                    }
                                });
                            }
                            catch (Exception)
                            {
                                // A failure on one crop is swallowed: its mask and score maps are
                                // disposed, and the loop moves on to the next rectangle.
                                mask?.Dispose();
                                foreach (var image in scoreMaps.Values)
                                {
                                    image.Dispose();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // If the loop itself throws, every cropped image is disposed before
                        // rethrowing.
                        foreach (var image in dic.Keys)
                        {
                            image.Dispose();
                        }

                        throw;
                    }
                    finally
                    {
                        // The original-size canvases are needed only to cut score maps and masks,
                        // and they are released on every path.
                        largerGrayscaledImage?.Dispose();
                        largerGrayscaledMask?.Dispose();
                    }
                }

                return retList;
            }
            catch (Exception ex)
            {
                // Any failure is logged and rethrown to the caller.
                LogManager.Logger.Error("ContourFixedRect 裁切預處理錯誤", ex);
                throw;
            }
        }

        /// <summary>
        /// DataContract deserialization does not run field initializers, so this sets
        /// OverlappingLimit to 1 before data is read; a stored value still overrides it.
        /// </summary>
        [OnDeserializing]
        void DefaultValueHandle(StreamingContext context)
        {
            OverlappingLimit = 1;
        }
    }
}
