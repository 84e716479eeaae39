using Belsarel.VI.Core.Prediction.Image.RuleBase;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase
{
    /// <summary>
    /// ルールベースパラメータ
    /// </summary>
    public interface IRuleBaseParameter
    {
        /// <summary>
        /// 更新処理
        /// </summary>
        EventHandler<UpdateRuleBaseParameterEventArgs> UpdateRuleBaseParameterEventArgs { get; set; }
        /// <summary>
        /// ルールベースタイプ
        /// </summary>
        RuleBaseType RuleBaseType { get; }
    }
}
