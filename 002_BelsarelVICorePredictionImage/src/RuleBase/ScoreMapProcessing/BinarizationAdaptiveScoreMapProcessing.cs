/*
 * Holds the settings for adaptive thresholding of a score map and applies them in one call. The
 * four values come from the constructor or, on deserialization, from the DataMember properties.
 * Process passes them unchanged to AdaptiveThreshold on the given score map. A null map is
 * rejected before any work, and a failure inside the call is logged and rethrown.
 */
using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a BinarizationAdaptiveScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class BinarizationAdaptiveScoreMapProcessing : IScoreMapProcessing
  {
    /// <summary>
    /// Selects how AdaptiveThreshold derives its threshold. It is stored as given and passed on
    /// without any check.
    /// </summary>
    private AdaptiveThresholdType
      _AdaptiveThresholdType;

    private bool
      _Inverse;

    /// <summary>
    /// Neighbourhood size for AdaptiveThreshold. The constructor and the setter accept any int
    /// value, with no range or parity check here.
    /// </summary>
    private int
      _BlockSize;

    private double
      _C;

    /// <summary>
    /// 二値化時の閾値の決め方
    /// </summary>
    [DataMember(Name = "adaptiveThresholdType")]
    public AdaptiveThresholdType
      AdaptiveThresholdType
    {
      get { return _AdaptiveThresholdType; }
      set { _AdaptiveThresholdType = value; }
    }

    /// <summary>
    /// 二値化反転
    /// </summary>
    [DataMember(Name = "inverse")]
    public bool
      Inverse
    {
      get { return _Inverse; }
      set { _Inverse = value; }
    }

    /// <summary>
    /// 近傍領域の大きさ
    /// </summary>
    [DataMember(Name = "blockSize")]
    public int
      BlockSize
    {
      get { return _BlockSize; }
      set { _BlockSize = value; }
    }

    /// <summary>
    /// 定数
    /// </summary>
    [DataMember(Name = "c")]
    public double
      C
    {
      get { return _C; }
      set { _C = value; }
    }

    /// <summary>
    /// Creates a new BinarizationAdaptiveScoreMapProcessing.
    /// </summary>
    /// <param name="adaptiveThresholdType">適応的閾値処理の種類</param>
    /// <param name="inverse">二値化反転</param>
    /// <param name="blockSize">近傍領域の大きさ</param>
    /// <param name="c">定数</param>
    public BinarizationAdaptiveScoreMapProcessing(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c)
    {
      _AdaptiveThresholdType =
        adaptiveThresholdType;

      _Inverse =
        inverse;

      _BlockSize =
        blockSize;

      _C =
        c;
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
        // All four settings are read from the fields at call time, so a value set through a
        // property after construction takes effect on the next call. The arguments go in the order
        // type, inverse, block size, constant.
        scoreMap.AdaptiveThreshold(_AdaptiveThresholdType, _Inverse, _BlockSize, _C);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("[#27]ファイル検査: 二値化(三角)処理に失敗しました。[[%s]]", exception);
        // Rethrows the same exception after logging, so the caller still sees the failure with its
        // original stack trace.
        throw;
      }
    }
  }
}
