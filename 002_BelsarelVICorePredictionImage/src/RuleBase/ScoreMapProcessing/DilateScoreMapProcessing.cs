/*
 * Dilates a score map with a configurable kernel size and shape. Process rejects a null map and
 * calls Morphology with MorphologyType.Dilate, the stored kernel values and a true flag. Errors
 * from that call are logged and rethrown.
 */
using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a DilateScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class DilateScoreMapProcessing : IScoreMapProcessing
  {
    /// <summary>
    /// The constructor and the setter accept any kernel size, and the shape is stored as given.
    /// Both are serialized only through their DataMember properties.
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
    /// Creates a new DilateScoreMapProcessing.
    /// </summary>
    /// <param name="kernelSize">近傍領域の大きさ</param>
    /// <param name="kernelShape">近傍領域の種類</param>
    public DilateScoreMapProcessing(int kernelSize, KernelShape kernelShape)
    {
      _KernelSize =
        kernelSize;

      _KernelShape =
        kernelShape;
    }

    /// <summary>
    /// Executes the Dilation processing.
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
        // Uses the same Morphology call as the close, erode and open steps, with only the type
        // changed. The kernel values are read through the properties at call time.
        scoreMap.Morphology(MorphologyType.Dilate, KernelSize, KernelShape, true);
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("[#27]ファイル検査: 膨張処理に失敗しました。[[%s]]", exception);
        // A bare throw passes the logged exception on unchanged, with its stack trace intact.
        throw;
      }
    }
  }
}
