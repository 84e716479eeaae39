/*
 * Cuts one crop per detected region from a segmented image. Each crop's size comes from its region
 * scaled by Rate rather than from a fixed size. Process takes the regions and a score map from
 * either a segmenter output or a shape-extraction output, then hands them to ProcessInternal.
 * ProcessInternal filters, scales, merges, shifts and bounds the regions. It then cuts the image,
 * the score map and any mask into new buffers, each carrying a bounding box in original-image
 * coordinates.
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
  [DataContract]
  [Serializable]
  public class CropSegmentedAutoRectProcessor : CropProcessor
  {
    /// <summary>
    /// Width and height factors passed to MultiplySizeRate; the default (1, 1) keeps region sizes
    /// as found.
    /// </summary>
    [DataMember(Name = "rate")]
    public SizeF Rate { get; set; } = new SizeF(1, 1);

    [DataMember(Name = "maxSize")]
    public int MaxSize { get; set; } = -1;

    [DataMember(Name = "maxArea")]
    public int MaxArea { get; set; } = -1;

    /// <summary>
    /// Merging runs only when this is below 1, so the default of 1 skips it.
    /// </summary>
    [DataMember(Name = "overlappingLimit")]
    public double OverlappingLimit { get; set; } = 1;

    public CropSegmentedAutoRectProcessor()
      : base(CropType.SegmentedAutoRect) { }

    /// <summary>
    /// No single crop size applies here, because each crop's size follows its own region.
    /// </summary>
    public override Size? MaxAreaCropSize => null;

    [DataMember(Name = "className")]
    public string ClassName { get; set; }

    [DataMember(Name = "threshold")]
    public double Threshold { get; set; }

    [DataMember(Name = "offset")]
    public Point Offset { get; set; }

    [DataMember(Name = "minSize")]
    public int MinSize { get; set; }

    [DataMember(Name = "minArea")]
    public int MinArea { get; set; }

    [DataMember(Name = "centroid")]
    public bool Centroid { get; set; }

    public override IList<ProcessingImageBuffer> Process(IImage originalImage, ProcessingImageBuffer imageBuffer)
    {
      if (originalImage is null) throw new ArgumentNullException(nameof(originalImage));
      if (imageBuffer is null) throw new ArgumentNullException(nameof(imageBuffer));

      try
      {
        LogManager.Logger.Debug("CropSegmentedAutoRectProcessor", null);
        
        var output = imageBuffer.Output;
        switch (output)
        {
          case IImageSegmenterOutput segmenterOutput:
            {
              // ClassName must name a score map present in the segmenter output; Threshold is then
              // applied to that map to find connected regions.
              var scoreMap = segmenterOutput.ScoreMaps[ClassName];
              var blobs = scoreMap.GetConnectedComponetBlobs(Threshold);
              return ProcessInternal(originalImage, imageBuffer, blobs, scoreMap);
            }

          case ShapeExtractionOutputData shapeOutput:
            {
              var contours = shapeOutput.ContourList.ToBlobList(false);
              var size = new Size(imageBuffer.Image.Width, imageBuffer.Image.Height);
              // The temporary score map lives until this case block returns, so ProcessInternal's
              // crops of it are made before it is disposed.
              using var tempScoreMap = shapeOutput.ToScoreMap(size);

              return ProcessInternal(originalImage, imageBuffer, contours, tempScoreMap);
            }
          default:
            // Any other output type is unsupported and fails here, and the catch below logs the
            // failure.
            throw new NotImplementedException();
        }
      }
      catch (Exception e)
      {
        LogManager.Logger.Error("CropSegmentedAutoRectProcessor", e);
        // A bare throw keeps the original stack trace after logging.
        throw;
      }
    }

    private List<ProcessingImageBuffer> ProcessInternal(IImage originalImage, ProcessingImageBuffer imageBuffer, IList<IBlob> blobs, IImage scoreMap)
    {
      var cropped = new List<ProcessingImageBuffer>();
      if (!blobs.Any()) return cropped;

      var blobList = new BlobList(blobs);
      // Regions are checked against the min/max size and area limits, and the emptiness check
      // after it stops early when none remain.
      blobList.Check(MinSize, MaxSize, MinArea, MaxArea);
      if (!blobList.Blobs.Any()) return cropped;

      var originalImageSize = new Size(originalImage.Width, originalImage.Height);
      // Scaling runs after the limit check, so the limits apply to the unscaled regions.
      blobList.MultiplySizeRate(Rate.Width, Rate.Height, Centroid);
      blobList.CheckSize();
      if (!blobList.Blobs.Any()) return cropped;
      if (OverlappingLimit < 1) blobList.MergeBlobs(OverlappingLimit);

      if (Offset.X != 0 || Offset.Y != 0) blobList.Shift(Offset.X, Offset.Y);

      // The original image expressed in the buffer's own coordinates; with a bounding box at (100,
      // 50) and a 640x480 original this is (-100, -50, 640, 480).
      var imageRectangle = new Rectangle(-imageBuffer.BoundingBox.X, -imageBuffer.BoundingBox.Y, originalImage.Width, originalImage.Height);
      blobList.CheckRect(imageRectangle);
      if (!blobList.Blobs.Any()) return cropped;

      var rects = blobList.ToRectangles().ToList();
      var imageRect = new Rectangle(new Point(0, 0), new Size(imageBuffer.Image.Width, imageBuffer.Image.Height));
      // When every rect fits inside the buffer image, crops come straight from it; otherwise they
      // come from the original image, which needs the rotation undone first.
      bool allInTarget = rects.All(roi => imageRect.Contains(roi));

      // Remove Rotation
      IImage tempScoreMap = default;
      IImage tempMaskImage = default;
      if (!allInTarget)
      {
        // Original-sized black canvas onto which the score map is pasted at the bounding box
        // position and angle, so it lines up with the original image.
        tempScoreMap = OpenCvImage.CreateGrayRectangle(originalImageSize, 0);
        tempScoreMap.PasteRotatedImage(scoreMap, imageBuffer.BoundingBox.Rect.X, imageBuffer.BoundingBox.Rect.Y, imageBuffer.BoundingBox.Angle);
        if (imageBuffer.IsMasked && imageBuffer.MaskImage is not null)
        {
          tempMaskImage = OpenCvImage.CreateGrayRectangle(originalImageSize, 0);
          tempMaskImage.PasteRotatedImage(imageBuffer.MaskImage, imageBuffer.BoundingBox.Rect.X, imageBuffer.BoundingBox.Rect.Y, imageBuffer.BoundingBox.Angle);
          // A 0.5 threshold is applied only when a nonzero angle was pasted.
          if (imageBuffer.BoundingBox.Angle != 0) tempMaskImage.Threshold(0.5);
        }
      }

      // Maps each cropped image to its rect; in the second branch rects are moved into original
      // coordinates by adding the bounding box location.
      var dict =
        allInTarget
          ? rects.ToDictionary(imageBuffer.Image.Crop, r => r)
          : rects.Select(roi => new Rectangle(roi.X + imageBuffer.BoundingBox.Rect.X, roi.Y + imageBuffer.BoundingBox.Rect.Y, roi.Width, roi.Height))
                 .ToList()
                 .ToDictionary(originalImage.Crop, r => r);
      try
      {
        foreach (var pair in dict)
        {
          var croppedImage = pair.Key;
          var rect = pair.Value;
          var size = new Size(croppedImage.Width, croppedImage.Height);
          IImage tempMask = default;
          var outputScoreMapDics = new Dictionary<string, IImage>();
          try
          {
            Rectangle actualRect;
            if (!allInTarget)
            {
              // In this branch rect is already in original coordinates, so it serves directly as
              // the new bounding box location.
              actualRect = new Rectangle(rect.Location, size);
              outputScoreMapDics.Add(ClassName, tempScoreMap.Crop(rect));
              tempMask = tempMaskImage?.Crop(rect);
            }
            else
            {
              // Buffer-relative rect plus the buffer's location; a box at (100, 50) and a rect at
              // (10, 20) give (110, 70).
              var location = imageBuffer.BoundingBox.Rect.Location;
              location.X += rect.X;
              location.Y += rect.Y;
              actualRect = new Rectangle(location, size);
              outputScoreMapDics.Add(ClassName, scoreMap.Crop(rect));
              tempMask = imageBuffer.MaskImage?.Crop(rect);
            }

            cropped.Add(new ProcessingImageBuffer(croppedImage, true)
            {
              BoundingBox = new BoundingBox
              {
                Angle = imageBuffer.BoundingBox.Angle,
                Rect = actualRect
              },
              MaskImage = tempMask,
              IsMasked = imageBuffer.IsMasked,
              Output = new ImageSegmenterOutput { InputImage = croppedImage, ScoreMaps = outputScoreMapDics }
            });
          }
          catch (Exception)
          {
            // On a failure for one crop, its score map and mask are disposed and the loop moves on
            // to the next pair.
            tempMask?.Dispose();
            foreach (var score in outputScoreMapDics)
              score.Value.Dispose();
          }
        }
      }
      catch (Exception)
      {
        // Disposes every cropped image in the dictionary before rethrowing.
        foreach (var image in dict.Keys)
          image.Dispose();
        throw;
    }
      finally
      {
        // The full-size canvases are only sources for cropping and are released whichever way the
        // loop ends.
        tempScoreMap?.Dispose();
        tempMaskImage?.Dispose();
      }

      LogManager.Logger.Debug("Rule based shape extraction cropped images: ",
  null);

      return cropped;
      }

    /// <summary>
    /// Data contract deserialization does not run field initializers, so this restores the default
    /// of 1 for data that has no overlappingLimit.
    /// </summary>
    [OnDeserializing]
    void OnForwardCompatibiltyV1100(StreamingContext context)
    {
      OverlappingLimit = 1;
    }
  }
}
