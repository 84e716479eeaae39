using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Prism.Commands;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase
{
    /// <summary>
    /// ルールベースの設定を表す
    /// </summary>
    public interface IRuleBaseMethodSelector
    {
        /// <summary>
        /// 設定メソッドが選択されたときに発生するイベント
        /// </summary>
        EventHandler<SelectedRuleBaseMethodEventArgs> Selected { get; set; }
        /// <summary>
        /// ルールベースのタイプ
        /// </summary>
        RuleBaseType RuleBaseType { get; set; }
        /// <summary>
        /// メソッド名
        /// </summary>
        string MethodName { get; set; }
        /// <summary>
        /// 選択したときに実行される
        /// </summary>
        DelegateCommand SelectedCommand { get; set; }
    }
}
