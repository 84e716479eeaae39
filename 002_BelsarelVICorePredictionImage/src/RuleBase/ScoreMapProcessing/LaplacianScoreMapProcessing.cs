using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a LaplacianScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class LaplacianScoreMapProcessing : IScoreMapProcessing
  {
    /// <summary>
    /// The Laplacian responds to second-order change, so flat regions go to about zero while edges
    /// and points stand out. The result is an edge map rather than a score map.
    /// </summary>
    private int
      _KernelSize;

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
    /// Creates a new LaplacianScoreMapProcessing.
    /// </summary>
    /// <param name="kernelSize">近傍領域の大きさ</param>
    public LaplacianScoreMapProcessing(int kernelSize)
    {
      _KernelSize =
        kernelSize;
    }

    /// <summary>
    /// Executes the LaplacianFilter processing.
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
        // Replaces scoreMap in place. Errors are logged and rethrown.
        scoreMap.LaplacianFilter(KernelSize);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("ラプラシアンフィルタ処理に失敗しました。[[%s]]", exception);
        throw;
      }
    }
  }
}
