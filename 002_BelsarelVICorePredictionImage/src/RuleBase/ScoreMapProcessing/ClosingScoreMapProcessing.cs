/*
 * Applies a morphological close to a score map with a configurable kernel size and shape. Process
 * validates the map, then calls Morphology with MorphologyType.Close, the stored kernel settings
 * and a true flag. Any failure is logged and rethrown.
 */
using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a ClosingScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class ClosingScoreMapProcessing : IScoreMapProcessing
  {
    /// <summary>
    /// Kernel size and shape are passed through without validation. They are serialized under the
    /// names kernelSize and kernelShape.
    /// </summary>
    private int
      _KernelSize;

    private KernelShape
      _KernelShape;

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
    /// 近傍領域の種類
    /// </summary>
    [DataMember(Name = "kernelShape")]
    public KernelShape
      KernelShape
    {
      get { return _KernelShape; }
      set { _KernelShape = value; }
    }

    /// <summary>
    /// Creates a new ClosingScoreMapProcessing.
    /// </summary>
    /// <param name="kernelSize">近傍領域の大きさ</param>
    /// <param name="kernelShape">近傍領域の種類</param>
    public ClosingScoreMapProcessing(int kernelSize, KernelShape kernelShape)
    {
      _KernelSize =
        kernelSize;

      _KernelShape =
        kernelShape;
    }

    /// <summary>
    /// Executes the Closing processing.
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
        // The kernel values are read through the properties, so a change made after construction,
        // or one restored by deserialization, applies to the next call. The dilate, erode and open
        // steps use the same call and differ only in MorphologyType.
        scoreMap.Morphology(MorphologyType.Close, KernelSize, KernelShape, true);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("[#27]ファイル検査: 膨張後収縮処理に失敗しました。[[%s]]", exception);
        // Rethrowing keeps the original exception and stack for the caller after the error is
        // logged.
        throw;
      }
    }
  }
}
