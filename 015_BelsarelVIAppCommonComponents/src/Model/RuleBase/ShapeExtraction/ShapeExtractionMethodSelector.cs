/*
 * Represents one entry of a block's add-method menu. The entry fixes a shape-extraction method and
 * its display name at construction, and running SelectedCommand raises Selected carrying the
 * selector itself, so a listening block can learn which method was picked.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using Prism.Commands;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    /// <summary>
    /// 形状抽出法のセレクター。
    /// </summary>
    public class ShapeExtractionMethodSelector : IRuleBaseMethodSelector
    {
        private RuleBaseType ruleBaseType;

        private ShapeExtractionMethod shapeExtractionMethod;

        private string methodName;

        /// <summary>
        /// 形状抽出が選ばれたことを知らせるイベント呼び出しのためのイベントハンドラ。
        /// ブロック (<see cref="ShapeExtractionBlock"/>) に対してメソッド (<see cref="ShapeExtractionBlock.OnSelected"/>) を
        /// 関連付ける。
        /// </summary>
        public EventHandler<SelectedRuleBaseMethodEventArgs> Selected { get; set; }

        /// <summary>
        /// ルールベースの種類。
        /// </summary>
        public RuleBaseType RuleBaseType { get => ruleBaseType; set => ruleBaseType = value; }

        /// <summary>
        /// 形状抽出法。
        /// </summary>
        public ShapeExtractionMethod ShapeExtractionMethod => shapeExtractionMethod;

        /// <summary>
        /// 表示される抽出法の名称。(画面のテキストブロックと連動)
        /// </summary>
        public string MethodName { get => methodName; set => methodName = value; }

        /// <summary>
        /// 抽出法が選ばれた時に呼び出すコマンド。
        /// </summary>
        public DelegateCommand SelectedCommand { get; set; }

        /// <summary>
        /// <see cref="ShapeExtractionMethodSelector"/> をインスタンス化する。
        /// </summary>
        /// <param name="shapeExtractionMethod">形状抽出法。</param>
        public ShapeExtractionMethodSelector(ShapeExtractionMethod shapeExtractionMethod)
        {
            // Set to ShapeExtraction on construction; the public setter can overwrite it later.
            ruleBaseType = RuleBaseType.ShapeExtraction;

            this.shapeExtractionMethod = shapeExtractionMethod;

            // Computed once here; changing MethodName later replaces the shown text without
            // affecting shapeExtractionMethod.
            methodName = new ShapeExtractionMethodText().GetTaskTypeName(shapeExtractionMethod);

            // No can-execute condition is given, so the command is always enabled; its only effect
            // is raising Selected.
            SelectedCommand = new DelegateCommand(ExecuteCommand);
        }

        private void ExecuteCommand()
        {
            // Passes this selector in the args so the handler can read its method. With no
            // subscriber, executing the command does nothing.
            Selected?.Invoke(this, new SelectedRuleBaseMethodEventArgs(this));
        }
    }
}
