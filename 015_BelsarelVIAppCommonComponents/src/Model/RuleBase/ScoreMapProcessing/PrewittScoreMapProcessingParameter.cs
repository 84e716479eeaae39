using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    /// <summary>
    /// プリューウィット スコアマップ処理のパラメータを表すクラス。
    /// </summary>
    public class PrewittScoreMapProcessingParameter : ScoreMapProcessingParameter
    {
        /// <summary>
        /// <see cref="PrewittScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="PrewittScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public PrewittScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Prewitt)
        {

        }
    }
}
