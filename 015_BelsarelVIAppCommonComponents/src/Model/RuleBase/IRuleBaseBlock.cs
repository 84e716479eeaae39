using Prism.Commands;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase
{
    /// <summary>
    /// ルールベースブロック
    /// </summary>
    public interface IRuleBaseBlock
    {
        /// <summary>
        /// 名前
        /// </summary>
        string Name { get; }
        /// <summary>
        /// 接続線を表示するかどうか
        /// </summary>
        bool IsViewConnectedLine { get; set; }
        /// <summary>
        /// 削除可能かどうか
        /// </summary>
        bool IsDeletable { get; set; }
        /// <summary>
        /// ルールベースパラメータ
        /// </summary>
        IRuleBaseParameter RuleBaseParameter { get; }
        /// <summary>
        /// 番号
        /// </summary>
        int Number { get; set; }
        /// <summary>
        /// ルールベースの設定のリスト
        /// </summary>
        List<IRuleBaseMethodSelector> RuleBaseMethodSelectors { get; }
        /// <summary>
        /// 削除
        /// </summary>
        DelegateCommand DeleteCommand { get; set; }
    }
}
