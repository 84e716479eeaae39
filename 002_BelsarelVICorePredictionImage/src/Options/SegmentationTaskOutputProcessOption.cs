using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Options
{
    /// <summary>
    /// セグメンテーションタスクの出力後処理オプションを表します。
    /// </summary>
    [Serializable]
    public class SegmentationTaskOutputProcessOption : TaskOutputProcessOption, ISegmentationTaskOutputProcessOption
    {
        /// <summary>
        /// ターゲットのクラス名リストを取得します。
        /// </summary>
        public IReadOnlyList<string> TargetClassNames { get; set; }

        /// <summary>
        /// クラスと閾値のリストを取得します。
        /// </summary>
        public IReadOnlyDictionary<string, ISegmentationClassOutputProcessOption> Classes { get; set; }
    }
}
