/*
 * Exposes a detection task's target class names and per-class options as read-only views over two
 * private collections. The views return null while those fields are unset.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Options
{
    /// <summary>
    /// 検知タスクの出力後処理オプションを表します。
    /// </summary>
    [Serializable]
    public class DetectionTaskOutputProcessOption : TaskOutputProcessOption, IDetectionTaskOutputProcessOption
    {
        /// <summary>
        /// ターゲットのクラス名リストを取得します。
        /// </summary>
        public IReadOnlyList<string> TargetClassNames => this.InnterTargetClassNames;

        /// <summary>
        /// クラスと閾値のリストを取得します。
        /// </summary>
        public IReadOnlyDictionary<string, IDetectionClassOutputProcessOption> Classes => this.InnerClasses;

        /// <summary>
        /// Backing list for TargetClassNames; the view returns this same list object.
        /// </summary>
        private List<string> InnterTargetClassNames;
        /// <summary>
        /// Backing dictionary for Classes, keyed by class name.
        /// </summary>
        private Dictionary<string, IDetectionClassOutputProcessOption> InnerClasses;
    }
}
