/*
 * Presents a core ScriptInspectionItemConditionOutput as a condition result by forwarding Id and
 * Result to it on each read. The values therefore follow the wrapped output rather than a copy. A
 * null output is rejected in the constructor.
 */
using Belsarel.VI.Core.Prediction.Image.Output;
using System;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class ScriptInspectionItemConditionResult : ITaskInspectionItemConditionResult
    {
        #region 公開プロパティ

        /// <summary>
        /// 判定条件Id
        /// </summary>
        public int Id
        {
            get { return this.InnerScriptInspectionItemConditionResult .Id; }
        }

        /// <summary>
        /// 判定結果
        /// </summary>
        public bool Result
        {
            get { return this.InnerScriptInspectionItemConditionResult .Result; }
        }

        #endregion

        #region 内部プロパティ

        /// <summary>
        /// This is set only in the constructor and is never null afterwards, so the forwarding
        /// getters need no null checks.
        /// </summary>
        private ScriptInspectionItemConditionOutput InnerScriptInspectionItemConditionResult { get; set; }

        #endregion

        #region 構築・破棄

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scriptInspectionItemConditionOutput"></param>
        public ScriptInspectionItemConditionResult(ScriptInspectionItemConditionOutput scriptInspectionItemConditionOutput)
        {
            this.InnerScriptInspectionItemConditionResult = scriptInspectionItemConditionOutput ?? throw new ArgumentNullException(nameof(scriptInspectionItemConditionOutput));
        }

        #endregion
    }
}
