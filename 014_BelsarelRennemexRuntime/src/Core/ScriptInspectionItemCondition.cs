/*
 * Wraps a core script inspection item condition for the runtime layer and rejects null in the
 * constructor. It declares no public members of its own, and the wrapped condition is held in a
 * private property.
 */
using System;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class ScriptInspectionItemCondition : TaskInspectionItemCondition, IScriptInspectionItemCondition
    {
        #region private プロパティ

        private VI.Core.Prediction.Image.Inspection.ScriptInspectionItemCondition InnerScriptInspectionItemCondition { get; set; }

        #endregion

        #region 構築・破棄

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scriptInspectionItemCondition">スクリプト用判定アイテム条件</param>
        public ScriptInspectionItemCondition(VI.Core.Prediction.Image.Inspection.ScriptInspectionItemCondition scriptInspectionItemCondition)
        {
            this.InnerScriptInspectionItemCondition = scriptInspectionItemCondition ?? throw new ArgumentNullException(nameof(scriptInspectionItemCondition));
        }

        #endregion
    }
}
