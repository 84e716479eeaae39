using System;

namespace Belsarel.VI.Core.Prediction.Image.Options
{
    /// <summary>
    /// 閾値の評価ラベルを表します。
    /// </summary>
    [Serializable]
    public class ThresholdLabel : IThresholdLabel
    {
        /// <summary>
        /// 信頼度の上限閾値以上の場合に表示されるラベルを取得または設定します。
        /// </summary>
        public string Upper { get; set; } = "OK";

        /// <summary>
        /// 信頼度の下限閾値以下の場合に表示されるラベルを取得または設定します。
        /// </summary>
        public string Lower { get; set; } = "NG";

        /// <summary>
        /// 信頼度の上限閾値と下限閾値の間の場合に表示されるラベルを取得または設定します。
        /// </summary>
        public string Middle { get; set; } = "Middle";
    }
}
