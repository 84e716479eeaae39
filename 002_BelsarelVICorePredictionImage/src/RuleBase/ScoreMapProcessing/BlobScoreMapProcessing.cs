/*
 * Keeps only the connected regions of a score map that pass a size and area check, and
 * re-binarizes each kept region at its own threshold. Process extracts blobs, filters them through
 * a BlobList with the four limits, then rebuilds the map. It takes an untouched clone, applies
 * Threshold(1.1, false) to the map, and ORs each surviving blob's thresholded crop from the clone
 * back at the blob's position. If no blob is found or none survives, the map only gets that
 * threshold call.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.RuleBase;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a BlobScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class BlobScoreMapProcessing : IScoreMapProcessing
  {
    private int
      _MinSize;

    private int
      _MaxSize;

    private int
      _MinArea;

    private int
      _MaxArea;

    /// <summary>
    /// Gets / Sets MinSize.
    /// </summary>
    [DataMember(Name = "minSize")]
    public int
      MinSize
    {
      get { return _MinSize; }
      set { _MinSize = value; }
    }

    /// <summary>
    /// Gets / Sets MaxSize.
    /// </summary>
    [DataMember(Name = "maxSize")]
    public int
      MaxSize
    {
      get { return _MaxSize; }
      set { _MaxSize = value; }
    }

    /// <summary>
    /// Gets / Sets MinArea.
    /// </summary>
    [DataMember(Name = "minArea")]
    public int
      MinArea
    {
      get { return _MinArea; }
      set { _MinArea = value; }
    }

    /// <summary>
    /// Gets / Sets MaxArea.
    /// </summary>
    [DataMember(Name = "maxArea")]
    public int
      MaxArea
    {
      get { return _MaxArea; }
      set { _MaxArea = value; }
    }

    /// <summary>
    /// Creates a new BlobScoreMapProcessing.
    /// </summary>
    /// <param name="minSize">the <see cref="MinSize"/>.</param>
    /// <param name="maxSize">the <see cref="MaxSize"/>.</param>
    /// <param name="minArea">the <see cref="MinArea"/>.</param>
    /// <param name="maxArea">the <see cref="MaxArea"/>.</param>
    public BlobScoreMapProcessing(int minSize, int maxSize, int minArea, int maxArea)
    {
      _MinSize =
        minSize;

      _MaxSize =
        maxSize;

      _MinArea =
        minArea;

      _MaxArea =
        maxArea;
    }

    /// <summary>
    /// Executes the processing.
    /// </summary>
    /// <param name="scoreMap">スコアマップ画像</param>
    /// <param name="image">入力画像</param>
    public void Process(IImage scoreMap, IImage image = null)
    {
      if (scoreMap == null)
      {
        throw
          new NullReferenceException("scoreMap");
      }

      try
      {
        // Blob
        System.Collections.Generic.IList<IBlob>
          blobList =
            scoreMap.GetConnectedComponetBlobs(0.5);

        // With no blobs at all, Process takes the same exit as when every blob is filtered out
        // below.
        if (!blobList.Any())
        {
          scoreMap.Threshold(1.1, false);
          return;
        }

        var
          blobs =
            new BlobList(blobList);

        // Check applies all four limits as read through the properties at call time. The surviving
        // blobs are then read from blobs.Blobs.
        blobs.Check(MinSize, MaxSize, MinArea, MaxArea);
        if (!blobs.Blobs.Any())
        {
          scoreMap.Threshold(1.1, false);
          return;
        }

        // The clone is taken before the map is thresholded, so every crop reads the original score
        // values rather than the thresholded map. The using disposes the clone once all blobs are
        // merged.
        using (IImage dst = scoreMap.Clone())
        {
          scoreMap.Threshold(1.1, false);

          foreach (IBlob blob in blobs.Blobs)
          {
            using (IImage crop = dst.Crop(blob.Rect))
            {
              crop.Threshold(blob.Threshold, false);
              // Each crop is ORed in at the blob's Left and Top, which puts its pixels back at the
              // place they were cropped from.
              scoreMap.BitwiseORIntersected(crop, blob.Left, blob.Top);
            }
          }
        }
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("[#27]ファイル検査: Blob処理に失敗しました。[[%s]]", exception);
        throw;
      }
    }
  }
}
