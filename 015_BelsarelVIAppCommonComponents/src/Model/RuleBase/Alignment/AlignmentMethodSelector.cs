/*
 * Offers one alignment method as a choice in the add menu. It carries the method, its UI name and
 * the Alignment rule type, and when SelectedCommand runs it raises Selected with itself, so a
 * listener such as AlignmentBlock can read the chosen method.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment;
using Prism.Commands;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.Alignment
{
    /// <summary>
    /// 位置合わせ要素のデフォルトの選択肢を生成するクラス。
    /// </summary>
    public class AlignmentMethodSelector : IRuleBaseMethodSelector
    {
        /// <summary>
        /// Set to Alignment in the constructor; the public setter allows it to be changed later.
        /// </summary>
        private RuleBaseType _ruleBaseType;
        private AlignmentMethod _alignmentMethod;
        private string _methodName;

        /// <inheritdoc />
        public EventHandler<SelectedRuleBaseMethodEventArgs> Selected { get; set; }

        /// <inheritdoc />
        public RuleBaseType RuleBaseType
        {
            get => _ruleBaseType;
            set => _ruleBaseType = value;
        }

        /// <inheritdoc cref="AlignmentMethod"/>
        public AlignmentMethod AlignmentMethod => _alignmentMethod;

        /// <inheritdoc />
        public string MethodName
        {
            get => _methodName;
            set => _methodName = value;
        }

        /// <inheritdoc />
        public DelegateCommand SelectedCommand { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="alignmentMethod">位置合わせ手法</param>
        public AlignmentMethodSelector(AlignmentMethod alignmentMethod)
        {
            _ruleBaseType = RuleBaseType.Alignment;
            _alignmentMethod = alignmentMethod;
            // Each selector builds its own AlignmentMethodText, which reads the resource labels
            // again; a method without a label throws KeyNotFoundException.
            _methodName = new AlignmentMethodText().GetTaskTypeName(alignmentMethod);
            SelectedCommand = new DelegateCommand(SelectedCommandImplementation);
        }

        private void SelectedCommandImplementation()
        {
            // With no subscriber, running the command has no effect.
            Selected?.Invoke(this, new SelectedRuleBaseMethodEventArgs(this));
        }
    }
}
