/*
 * Turns an image or a segmentation score map into contours and runs the configured
 * shape-extraction steps over them. CreateInputData binarizes the source with Threshold and
 * Inverse, extracts contours, and gives each one a bounding box cloned from the buffer. It wraps
 * them, together with the image, in a ShapeExtractionInputData. Process accepts only that input
 * type and returns null for anything else. It clones the contour list, applies each in-range step
 * whose method is not None, and returns the result with the input image.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction
{
  /// <summary>
  /// Represents a ShapeExtractionDataList.
  /// </summary>
  [Serializable]
  [DataContract]
  public class ShapeExtractionDataList : RuleBaseDataList
  {
    /// <summary>
    /// 入力輪郭線画像の抽出方法
    /// </summary>
    [DataMember(Name = "inputContourType")]
    public InputContourType
      InputContourType { get; set; }

    /// <summary>
    /// 二値化の閾値
    /// </summary>
    [DataMember(Name = "threshold")]
    public double
      Threshold { get; set; }

    /// <summary>
    /// 二値化反転
    /// </summary>
    [DataMember(Name = "inverse")]
    public bool
      Inverse { get; set; }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="inputContourType">入力輪郭線画像の抽出方法</param>
    /// <param name="threshold">二値化の閾値</param>
    /// <param name="inverse">二値化反転</param>
    public ShapeExtractionDataList(InputContourType inputContourType, double threshold, bool inverse)
    {
      InputContourType =
        inputContourType;
      Threshold =
        threshold;
      Inverse =
        inverse;
    }

    /// <summary>
    /// Processes this uniformity.
    /// </summary>
    /// <param name="ruleBaseInputData">入力データ</param>
    /// <param name="startNumber">開始番号</param>
    /// <param name="endNumber">終了番号</param>
    /// <returns>出力データ</returns>
    public override IRuleBaseOutputData Process(IRuleBaseInputData ruleBaseInputData, int startNumber = Int32.MinValue, int endNumber = Int32.MaxValue)
    {
      ShapeExtractionInputData
        shapeExtractionInputData =
          ruleBaseInputData as ShapeExtractionInputData;

      // Input of any other type yields null rather than an exception, so callers must check the
      // result.
      if (shapeExtractionInputData == null)
      {
        return
          null;
      }

      // The steps receive this clone, not the input data's own list.
      ContourList
        contourList =
          shapeExtractionInputData.ContourList.Clone();

      // Steps run in the order of RuleBaseDatas, each acting on the list as the previous step left
      // it.
      foreach (IRuleBaseData ruleBaseData in RuleBaseDatas)
      {
        ShapeExtractionData
          shapeExtractionData =
            ruleBaseData as ShapeExtractionData;

        // The range is inclusive at both ends, and the defaults span every int, so without
        // arguments all steps run. Example: for steps numbered 1 to 4, startNumber 2 and endNumber
        // 3 run only steps 2 and 3.
        if (shapeExtractionData != null && shapeExtractionData.Number >= startNumber && shapeExtractionData.Number <= endNumber)
        {
          if (shapeExtractionData.ShapeExtractionMethod != ShapeExtractionMethod.None)
          {
            shapeExtractionData.ShapeExtraction.Process(contourList);
          }
        }
      }

      return
        new ShapeExtractionOutputData(shapeExtractionInputData.InputImage, contourList);
    }

    /// <summary>
    /// 入力データを作成する
    /// </summary>
    /// <param name="processingImageBuffer">画像処理バッファ</param>
    /// <returns>入力データ</returns>
    public override IRuleBaseInputData CreateInputData(ProcessingImageBuffer processingImageBuffer)
    {
      if (processingImageBuffer == null)
      {
        throw
          new ArgumentNullException("processingImageBuffer");
      }

      // A single Holes step anywhere in the list makes contour extraction include holes for the
      // whole list. The loop stops at the first one found.
      bool
        hasHoles =
          false;

      foreach (IRuleBaseData ruleBaseData in RuleBaseDatas)
      {
        ShapeExtractionData
          shapeExtractionData =
            ruleBaseData as ShapeExtractionData;

        if (shapeExtractionData != null && shapeExtractionData.ShapeExtractionMethod == ShapeExtractionMethod.Holes)
        {
          hasHoles =
            true;
          break;
        }
      }

      // Declared outside the try so the finally can dispose it on every exit, including the early
      // null return and a rethrown exception.
      IImage
        grayscaledImage =
          null;

      try
      {
        switch (InputContourType)
        {
          case InputContourType.Image:
            // Single-channel images are thresholded directly into grayscaledImage. Others are
            // converted to grayscale first and then thresholded in place. Either way
            // grayscaledImage ends up holding the binarized image.
            if (processingImageBuffer.Image.ChannelNum == 1)
            {
              grayscaledImage =
                processingImageBuffer.Image.CreateThresholdedImage(Threshold, Inverse);
            }
            else
            {
              grayscaledImage =
                processingImageBuffer.Image.CreateGrayscaledImage();

              grayscaledImage.Threshold(Threshold, Inverse);
            }
            break;
          case InputContourType.ScoreMap:
            {
              ImageSegmenterOutput
                imageSegmenterOutput =
                  processingImageBuffer.Output as ImageSegmenterOutput;

              // Without segmenter output there is no score map to read, so no input data is
              // produced.
              if (imageSegmenterOutput == null)
              {
                return
                  null;
              }

              // Only the first score map is used, through its Value. An empty collection makes
              // First throw, and that exception is logged and rethrown below.
              var
                scoreMap =
                  imageSegmenterOutput.ScoreMaps.First();

              grayscaledImage =
                scoreMap.Value.CreateThresholdedImage(Threshold, Inverse);
            }
            break;
          default:
            throw
              new ArgumentOutOfRangeException(InputContourType.ToString());
        }

        ContourList
          contourList =
            new ContourList();

        System.Collections.Generic.IList<IContour>
          contours =
            grayscaledImage.CreateContours(grayscaledImage, hasHoles);

        // A null contour result is treated as no contours: Process gets an input with an empty
        // list and the source image.
        if (contours == null)
        {
          return
            new ShapeExtractionInputData(contourList, processingImageBuffer.Image);
        }

        // クリップした位置の補正
        foreach (IContour contour in contours)
        {
          // Each contour gets its own clone of the buffer's BoundingBox rather than a shared
          // reference.
          contour.BoundingBox =
            processingImageBuffer.BoundingBox.Clone();

          contourList.Add(contour);
        }

        return
          new ShapeExtractionInputData(contourList, processingImageBuffer.Image);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("[#27]ファイル検査: 輪郭線抽出に失敗しました。[[%s]]", exception);
        throw;
      }
      finally
      {
        grayscaledImage?.Dispose();
      }
    }
  }
}
