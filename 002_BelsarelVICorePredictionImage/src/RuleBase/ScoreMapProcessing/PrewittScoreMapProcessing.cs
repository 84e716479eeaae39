using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
  /// <summary>
  /// Represents a PrewittScoreMapProcessing.
  /// </summary>
  [Serializable]
  [DataContract]
  public class PrewittScoreMapProcessing : IScoreMapProcessing
  {
    /// <summary>
    /// Creates a new PrewittScoreMapProcessing.
    /// </summary>
    public PrewittScoreMapProcessing()
    {
    }

    /// <summary>
    /// Executes the PrewittFilter.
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
        // The Prewitt operator takes no settings, so nothing is serialized for this step. It turns
        // the map into an edge-strength image in place.
        scoreMap.PrewittFilter();
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error("プレヴィトフィルタ処理に失敗しました。[[%s]]", exception);
        throw;
      }
    }
  }
}
