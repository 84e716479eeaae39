/*
 * Fills contour regions of a score map within an area range by passing the stored minimum and
 * maximum to FillContours. The limits come from the constructor or, on deserialization, from the
 * DataMember properties. Process rejects a null map and logs and rethrows any error raised by the
 * fill.
 */
using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a FillScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class FillScoreMapProcessing : IScoreMapProcessing
  {
    /// <summary>
    /// The lower and upper area bounds are stored as given. Nothing here checks that MinArea is not
    /// above MaxArea.
    /// </summary>
    private int
      _MinArea;

    private int
      _MaxArea;

    /// <summary>
    /// 塗りつぶす最小領域の大きさ
    /// </summary>
    [DataMember(Name = "minArea")]
    public int
      MinArea
    {
      get { return _MinArea; }
      set { _MinArea = value; }
    }

    /// <summary>
    /// 塗りつぶす最大領域の大きさ
    /// </summary>
    [DataMember(Name = "maxArea")]
    public int
      MaxArea
    {
      get { return _MaxArea; }
      set { _MaxArea = value; }
    }

    /// <summary>
    /// Creates a new FillScoreMapProcessing.
    /// </summary>
    /// <param name="minArea">塗りつぶす最小領域の大きさ</param>
    /// <param name="maxArea">塗りつぶす最大領域の大きさ</param>
    public FillScoreMapProcessing(int minArea, int maxArea)
    {
      _MinArea =
        minArea;

      _MaxArea =
        maxArea;
    }

    /// <summary>
    /// Executes the FillContours.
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
        // Reads the backing fields directly. They always hold the same values the properties
        // return.
        scoreMap.FillContours(_MinArea, _MaxArea);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("塗りつぶし処理に失敗しました。[[%s]]", exception);
        // A bare throw rethrows the same exception after logging, so the caller sees the failure
        // unchanged.
        throw;
      }
    }
  }
}
