/*
 * Base for shape-extraction parameter models, built on Prism's BindableBase for change
 * notification. It records which ShapeExtractionMethod a subclass stands for and fixes the
 * rule-base type to ShapeExtraction. The update handler is a plain settable property, so assigning
 * it replaces any earlier handler rather than adding to it. Only derived classes can construct an
 * instance.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    /// <summary>
    /// 形状抽出方法のパラメータを表すクラス。
    /// </summary>
    public class ShapeExtractionParameter : BindableBase, IRuleBaseParameter
    {
        /// <summary>
        /// パラメータ更新時に呼び出されるハンドラーを取得または設定します。
        /// </summary>
        public EventHandler<UpdateRuleBaseParameterEventArgs> UpdateRuleBaseParameterEventArgs { get; set; }

        /// <summary>
        /// ルールベースのタイプを取得します。
        /// </summary>
        public RuleBaseType RuleBaseType => ruleBaseType;

        /// <summary>
        /// ルールベースのタイプを格納するフィールド。
        /// </summary>
        private RuleBaseType ruleBaseType;

        /// <summary>
        /// 形状抽出方法の処理名を取得します。
        /// </summary>
        public ShapeExtractionMethod ShapeExtractionMethod => shapeExtractionMethod;

        /// <summary>
        /// 形状抽出方法の処理名を格納するフィールド。
        /// </summary>
        private ShapeExtractionMethod shapeExtractionMethod;

        /// <summary>
        /// <see cref="ShapeExtractionParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="shapeExtractionMethod">形状抽出方法の処理名。</param>
        protected ShapeExtractionParameter(ShapeExtractionMethod shapeExtractionMethod)
        {
            this.shapeExtractionMethod = shapeExtractionMethod;
            // Every instance reports RuleBaseType.ShapeExtraction. Neither field has a public
            // setter, so both keep the values set by the constructor.
            this.ruleBaseType = RuleBaseType.ShapeExtraction;
        }
    }
}
