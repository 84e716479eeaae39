/*
 * Erodes a score map with a configurable kernel size and shape. Process checks the map for null
 * and calls Morphology with MorphologyType.Erode, the stored kernel settings and a true flag. Any
 * failure is logged and rethrown.
 */
using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a ErodeScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class ErodeScoreMapProcessing : IScoreMapProcessing
  {
    /// <summary>
    /// Kernel size and shape are kept exactly as supplied. No range check is made here, and
    /// serialization goes through the properties named kernelSize and kernelShape.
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
    /// Creates a new ErodeScoreMapProcessing.
    /// </summary>
    /// <param name="kernelSize">近傍領域の大きさ</param>
    /// <param name="kernelShape">近傍領域の種類</param>
    public ErodeScoreMapProcessing(int kernelSize, KernelShape kernelShape)
    {
      _KernelSize =
        kernelSize;

      _KernelShape =
        kernelShape;
    }

    /// <summary>
    /// Executes the erode processing.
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
        // Only the MorphologyType separates this call from the dilate, close and open steps. The
        // kernel values are read through the properties, so later changes apply.
        scoreMap.Morphology(MorphologyType.Erode, KernelSize, KernelShape, true);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("[#27]ファイル検査: 収縮処理に失敗しました。[[%s]]", exception);
        // Rethrows after logging so the caller still receives the original failure.
        throw;
      }
    }
  }
}
