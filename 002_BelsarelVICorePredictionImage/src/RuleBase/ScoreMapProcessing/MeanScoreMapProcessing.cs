using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a MeanScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class MeanScoreMapProcessing : IScoreMapProcessing
  {
    /// <summary>
    /// Each pixel becomes the plain average of its KernelSize neighbourhood. Larger kernels smooth
    /// more and blur region borders further.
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
    /// Creates a new MeanScoreMapProcessing.
    /// </summary>
    /// <param name="kernelSize">近傍領域の大きさ</param>
    public MeanScoreMapProcessing(int kernelSize)
    {
      _KernelSize =
        kernelSize;
    }

    /// <summary>
    /// Executes the Blur processing.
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
        // The blur overwrites scoreMap in place. Failures are logged and rethrown with throw;.
        scoreMap.Blur(KernelSize);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("平滑化処理に失敗しました。[[%s]]", exception);
        throw;
      }
    }
  }
}
