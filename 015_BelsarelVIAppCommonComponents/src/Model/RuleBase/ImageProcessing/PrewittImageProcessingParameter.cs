using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// プレウィットフィルタのパラメータのモデル
    /// </summary>
    public class PrewittImageProcessingParameter : ImageProcessingParameter
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PrewittImageProcessingParameter() : base(ImageProcessingMethod.Prewitt)
        {
        }
    }
}
