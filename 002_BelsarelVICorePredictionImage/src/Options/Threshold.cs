using System;

namespace Belsarel.VI.Core.Prediction.Image.Options
{
    /// <summary>
    /// 閾値を表します。
    /// </summary>
    [Serializable]
    public class Threshold : IThreshold
    {
        /// <summary>
        /// 信頼度の上限閾値を取得または設定します。
        /// </summary>
        public double Upper { get; set; } = 0.5;

        /// <summary>
        /// 信頼度の下限閾値を取得または設定します。
        /// </summary>
        public double Lower { get; set; } = 0.5;
    }
}
