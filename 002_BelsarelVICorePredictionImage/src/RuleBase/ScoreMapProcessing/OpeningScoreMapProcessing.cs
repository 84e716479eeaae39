/*
 * Applies a morphological open to a score map with a configurable kernel size and shape. Process
 * checks for a null map, then calls Morphology with MorphologyType.Open, the stored kernel values
 * and a true flag. Errors are logged and rethrown.
 */
using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a OpeningScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class OpeningScoreMapProcessing : IScoreMapProcessing
  {
    /// <summary>
    /// Kernel size and shape are stored without validation. They are serialized only through the
    /// kernelSize and kernelShape properties.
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
    /// Creates a new OpeningScoreMapProcessing.
    /// </summary>
    /// <param name="kernelSize">近傍領域の大きさ</param>
    /// <param name="kernelShape">近傍領域の種類</param>
    public OpeningScoreMapProcessing(int kernelSize, KernelShape kernelShape)
    {
      _KernelSize =
        kernelSize;

      _KernelShape =
        kernelShape;
    }

    /// <summary>
    /// Executes the opening processing.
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
        // Shares its call shape with the close, dilate and erode steps; only the MorphologyType
        // differs. The kernel values are read through the properties at call time.
        scoreMap.Morphology(MorphologyType.Open, KernelSize, KernelShape, true);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("[#27]ファイル検査: 収縮後膨張処理に失敗しました。[[%s]]", exception);
        // Rethrowing after logging passes the original exception on with its stack intact.
        throw;
      }
    }
  }
}
