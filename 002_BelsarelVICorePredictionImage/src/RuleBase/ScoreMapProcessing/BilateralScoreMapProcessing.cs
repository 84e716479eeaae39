/*
 * Wraps one bilateral-filter call on a score map behind IScoreMapProcessing, keeping the three
 * filter settings in fields exposed as data-contract properties so a configured step can be
 * serialized and restored. Process rejects a null map, runs BilateralFilter on it with the stored
 * values, and logs then rethrows any failure.
 */
using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a BilateralScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class BilateralScoreMapProcessing : IScoreMapProcessing
  {
    /// <summary>
    /// Backing store for D. DataContract serialization reaches it only through the property,
    /// because the field itself carries no DataMember.
    /// </summary>
    private int
      _D;

    private double
      _SigmaSpace;

    private double
      _SigmaColor;

    /// <summary>
    /// 近傍領域の直径
    /// </summary>
    [DataMember(Name = "d")]
    public int
      D
    {
      get { return _D; }
      set { _D = value; }
    }

    /// <summary>
    /// 空間領域フィルタのパラメータ
    /// </summary>
    [DataMember(Name = "sigmaSpace")]
    public double
      SigmaSpace
    {
      get { return _SigmaSpace; }
      set { _SigmaSpace = value; }
    }

    /// <summary>
    /// 差フィルタのパラメータ
    /// </summary>
    [DataMember(Name = "sigmaColor")]
    public double
      SigmaColor
    {
      get { return _SigmaColor; }
      set { _SigmaColor = value; }
    }

    /// <summary>
    /// Creates a new BilateralScoreMapProcessing.
    /// </summary>
    /// <param name="d">近傍領域の直径</param>
    /// <param name="sigmaSpace">空間領域フィルタのパラメータ</param>
    /// <param name="sigmaColor">差フィルタのパラメータ</param>
    public BilateralScoreMapProcessing(int d, double sigmaSpace, double sigmaColor)
    {
      _D =
        d;

      _SigmaSpace =
        sigmaSpace;

      _SigmaColor =
        sigmaColor;
    }

    /// <summary>
    /// Executes the BilateralFilter processing.
    /// </summary>
    /// <param name="scoreMap">スコアマップ画像</param>
    /// <param name="image">入力画像</param>
    public void Process(IImage scoreMap, IImage image = null)
    {
      // The null check sits outside the try, so a missing score map is thrown without reaching the
      // error log.
      if (scoreMap == null)
      {
        throw
          new NullReferenceException("scoreMap");
      }

      try
      {
        scoreMap.BilateralFilter(_D, _SigmaSpace, _SigmaColor);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("[#27]ファイル検査: バイラテラルフィルタ処理に失敗しました。[[%s]]", exception);
        // A bare throw keeps the original exception and stack trace for the caller after the
        // failure is logged.
        throw;
      }
    }
  }
}
