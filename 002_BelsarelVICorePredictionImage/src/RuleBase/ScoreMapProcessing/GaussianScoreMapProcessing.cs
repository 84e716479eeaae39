/*
 * Smooths a score map with a Gaussian filter of configurable kernel size and sigma. Both values
 * are stored by the constructor or restored through the DataMember properties. Process rejects a
 * null map, calls GaussianFilter on it with those values, and logs and rethrows any failure.
 */
using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a GaussianScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class GaussianScoreMapProcessing : IScoreMapProcessing
  {
    private int
      _KernelSize;

    /// <summary>
    /// Sigma is an independent setting; nothing here derives it from KernelSize or checks it
    /// against KernelSize.
    /// </summary>
    private double
      _Sigma;

    /// <summary>
    /// 近傍領域の大きさ
    /// </summary>
    [DataMember(Name = "kernelSize")]
    public int
      KernelSize
    {
      get { return _KernelSize; }
      set { _KernelSize = value; }
    }

    /// <summary>
    /// ガウシアンフィルタのパラメータ
    /// </summary>
    [DataMember(Name = "sigma")]
    public double
      Sigma
    {
      get { return _Sigma; }
      set { _Sigma = value; }
    }

    /// <summary>
    /// Creates a new GaussianScoreMapProcessing.
    /// </summary>
    /// <param name="kernelSize">近傍領域の大きさ</param>
    /// <param name="sigma">ガウシアンフィルタのパラメータ</param>
    public GaussianScoreMapProcessing(int kernelSize, double sigma)
    {
      _KernelSize =
        kernelSize;

      _Sigma =
        sigma;
    }

    /// <summary>
    /// Executes the GaussianFilter processing.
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
        // Reads through the properties at call time, so values changed or deserialized after
        // construction are the ones used.
        scoreMap.GaussianFilter(KernelSize, Sigma);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("ガウシアンフィルタ処理に失敗しました。[[%s]]", exception);
        // Rethrowing after logging keeps the original exception and stack trace for the caller.
        throw;
      }
    }
  }
}
