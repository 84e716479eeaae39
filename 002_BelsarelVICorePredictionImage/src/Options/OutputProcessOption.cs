using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.Options
{
    /// <summary>
    /// 予測出力の後処理オプションを表します。
    /// </summary>
    [Serializable]
    public class OutputProcessOption : IOutputProcessOption
    {
        /// <summary>
        /// 全タスクで共有されたターゲットタスクリストを取得または設定します。
        /// </summary>
        public IReadOnlyList<string> TargetTaskNames { get; set; }

        /// <summary>
        /// タスク毎の出力後処理オプションリストを取得または設定します。
        /// </summary>
        public IReadOnlyList<ITaskOutputProcessOption> TaskOutputOptions { get; set; }
    }
}
