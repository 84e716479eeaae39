/*
 * Applies a median filter of configurable kernel size to a score map. Process rejects a null map,
 * calls MedianFilter with the stored size, and logs and rethrows any failure.
 */
using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a MedianScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class MedianScoreMapProcessing : IScoreMapProcessing
  {
    /// <summary>
    /// The only setting, passed unchanged to MedianFilter. The constructor and the setter accept
    /// any int value.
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
    /// Creates a new MedianScoreMapProcessing.
    /// </summary>
    /// <param name="kernelSize">近傍領域の大きさ</param>
    public MedianScoreMapProcessing(int kernelSize)
    {
      _KernelSize =
        kernelSize;
    }

    /// <summary>
    /// Executes the MedianFilter.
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
        scoreMap.MedianFilter(KernelSize);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("メディアンフィルタ処理に失敗しました。[[%s]]", exception);
        // The error is logged and then rethrown unchanged, so the caller still sees it.
        throw;
      }
    }
  }
}
