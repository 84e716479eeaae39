/*
 * Binarizes a score map either at a fixed threshold or at an automatically chosen one, as selected
 * by IsAutoThreshold. The flags and the threshold are stored by the constructor or restored
 * through the DataMember properties. Process reads them at call time, checks the map for null,
 * runs one of the two threshold calls on it, and logs and rethrows any failure.
 */
using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a BinarizationScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class BinarizationScoreMapProcessing : IScoreMapProcessing
  {
    private double
      _Threshold;

    private bool
      _Inverse;

    /// <summary>
    /// When true, Process ignores the stored Threshold and uses only Inverse.
    /// </summary>
    private bool
      _IsAutoThreshold;

    /// <summary>
    /// 閾値
    /// </summary>
    [DataMember(Name = "threshold")]
    public double
      Threshold
    {
      get { return _Threshold; }
      set { _Threshold = value; }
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
    /// 二値化しきい値自動選択
    /// </summary>
    [DataMember(Name = "isAutoThreshold")]
    public bool
      IsAutoThreshold
    {
      get { return _IsAutoThreshold; }
      set { _IsAutoThreshold = value; }
    }

    /// <summary>
    /// Creates a new BinarizationScoreMapProcessing.
    /// </summary>
    /// <param name="threshold">閾値</param>
    /// <param name="inverse">二値化反転</param>
    /// <param name="isAutoThreshold">二値化しきい値自動選択</param>
    public BinarizationScoreMapProcessing(double threshold, bool inverse, bool isAutoThreshold)
    {
      _Threshold =
        threshold;

      _Inverse =
        inverse;

      _IsAutoThreshold =
        isAutoThreshold;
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
        // Example: with IsAutoThreshold false, Threshold 0.5 and Inverse true, Process calls
        // Threshold(0.5, true). With IsAutoThreshold true, the same object calls
        // ThresholdAuto(true) and never reads 0.5.
        if (IsAutoThreshold)
        {
          scoreMap.ThresholdAuto(Inverse);
        }
        else
        {
          scoreMap.Threshold(Threshold, Inverse);
        }
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("[#27]ファイル検査: 二値化処理に失敗しました。[[%s]]", exception);
        throw;
      }
    }
  }
}
