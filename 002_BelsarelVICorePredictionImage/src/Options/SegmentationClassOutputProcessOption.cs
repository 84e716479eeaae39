using System;

namespace Belsarel.VI.Core.Prediction.Image.Options
{
    /// <summary>
    /// セグメンテーションクラスの出力後処理オプションを表します。
    /// </summary>
    [Serializable]
    public class SegmentationClassOutputProcessOption : ClassOutputProcessOption, ISegmentationClassOutputProcessOption
    {
        #region Constants

        /// <summary>
        /// 信頼度の上限閾値の既定値を表します。
        /// </summary>
        public const double DefaultUpperThreshold = 0.5;

        /// <summary>
        /// 信頼度の下限閾値の既定値を表します。
        /// </summary>
        public const double DefaultLowerThreshold = 0.5;

        /// <summary>
        /// 領域合計面積の最小面積閾値の既定値を表します。
        /// </summary>
        public const int DefaultMinimumTotalArea = 0;

        /// <summary>
        /// BLOBサイズの最小面積閾値の既定値を表します。
        /// </summary>
        public const int DefaultMinimumSize = 0;

        /// <summary>
        /// 連結線間の最大距離の既定値を表します。
        /// </summary>
        public const int DefaultConnectLineRange = 5;

        /// <summary>
        /// 連結線間の最大角度差の既定値を表します。
        /// </summary>
        public const int DefaultConnectLineAngle = 5;

        #endregion

        /// <summary>
        /// セグメンテーションタスクの出力後処理の種類を取得または設定します。
        /// </summary>
        public SegmentationTaskOutputProcessType? Type { get; set; }

        /// <summary>
        /// 閾値を取得または設定します。
        /// </summary>
        public IThreshold Threshold { get; set; }

        /// <summary>
        /// 閾値の評価ラベルを取得または設定します。
        /// </summary>
        public IThresholdLabel ThresholdLabel { get; set; }

        /// <summary>
        /// 領域合計面積の最小面積閾値を取得または設定します。
        /// </summary>
        public int? MinimumTotalArea { get; set; }

        /// <summary>
        /// BLOBサイズの最小面積閾値を取得または設定します。
        /// </summary>
        public int? MinimumSize { get; set; }

        /// <summary>
        /// 連結線間の最大距離を取得または設定します。
        /// </summary>
        public int? ConnectLineRange { get; set; }

        /// <summary>
        /// 連結線間の最大角度差を取得または設定します。
        /// </summary>
        public int? ConnectLineAngle { get; set; }
    }
}
