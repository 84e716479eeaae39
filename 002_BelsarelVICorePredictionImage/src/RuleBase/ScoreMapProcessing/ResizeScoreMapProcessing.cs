/*
 * Rescales a score map by an integer factor whose sign picks the direction. A null ResizeSize
 * leaves the map untouched. A positive value divides both dimensions, a negative one multiplies
 * them by its magnitude, and the chosen ResizeMode is passed to Resize. Failures are logged and
 * rethrown.
 */
using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a ResizeScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class ResizeScoreMapProcessing : IScoreMapProcessing
  {
    /// <summary>
    /// Null means no resize at all. Zero still calls Resize, with the current dimensions.
    /// </summary>
    private int?
      _ResizeSize;

    private ResizeMode
      _ResizeMode;

    /// <summary>
    /// リサイズサイズ
    /// </summary>
    [DataMember(Name = "resizeSize")]
    public int?
      ResizeSize
    {
      get { return _ResizeSize; }
      set { _ResizeSize = value; }
    }

    /// <summary>
    /// リサイズモード
    /// </summary>
    [DataMember(Name = "resizeMode")]
    public ResizeMode
      ResizeMode
    {
      get { return _ResizeMode; }
      set { _ResizeMode = value; }
    }

    /// <summary>
    /// Creates a new ResizeScoreMapProcessing.
    /// </summary>
    /// <param name="resizeSize">リサイズサイズ</param>
    /// <param name="resizeMode">リサイズモード</param>
    public ResizeScoreMapProcessing(int? resizeSize, ResizeMode resizeMode)
    {
      _ResizeSize =
        resizeSize;

      _ResizeMode =
        resizeMode;
    }

    /// <summary>
    /// Executes the shrink processing.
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
        // Returns before reading the map's size, so a disabled step makes no image call.
        if (!ResizeSize.HasValue)
        {
          return;
        }

        int
          width =
            scoreMap.Width;

        int
          height =
            scoreMap.Height;

        int
          resizeSize =
            ResizeSize.Value;

        // Example for a 641×480 map: ResizeSize 2 gives 320×240, since integer division truncates.
        // ResizeSize −2 gives 1282×960. ResizeSize 0 skips both branches and resizes to 641×480.
        if (resizeSize > 0)
        {
          width /= resizeSize;
          height /= resizeSize;
        }
        else if (resizeSize < 0)
        {
          width *= -resizeSize;
          height *= -resizeSize;
        }

        scoreMap.Resize(width, height, ResizeMode);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("縮拡処理に失敗しました。[[%s]]", exception);
        throw;
      }
    }
  }
}
