using System;

namespace Belsarel.VI.Core.Prediction.Image.Options
{
    /// <summary>
    /// タスクの出力後処理オプションを表します。
    /// </summary>
    [Serializable]
    public class TaskOutputProcessOption : ITaskOutputProcessOption
    {
        /// <summary>
        /// タスク名を取得または設定します。
        /// </summary>
        public string TaskName { get; set; }
    }
}
