/*
 * Base for the preprocessing parameter models. It fixes the rule type to ImageProcessing and
 * records which method a subclass configures, while subclasses raise the shared update event from
 * their own property setters.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// 撮影画像前処理要素の各種手法のパラメータの基底クラス。
    /// </summary>
    public class ImageProcessingParameter : BindableBase, IRuleBaseParameter
    {
        /// <summary>
        /// Always ImageProcessing; no member changes it after construction.
        /// </summary>
        private RuleBaseType _ruleBaseType;
        private ImageProcessingMethod _imageProcessingMethod;

        /// <inheritdoc />
        public EventHandler<UpdateRuleBaseParameterEventArgs> UpdateRuleBaseParameterEventArgs { get; set; }

        /// <inheritdoc cref="RuleBase.RuleBaseType"/>
        public RuleBaseType RuleBaseType => _ruleBaseType;

        /// <inheritdoc cref="ImageProcessingMethod" />
        public ImageProcessingMethod ImageProcessingMethod => _imageProcessingMethod;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="imageProcessingMethod">画像前処理手法</param>
        protected ImageProcessingParameter(ImageProcessingMethod imageProcessingMethod)
        {
            // The constructor is protected, so only subclasses create instances, and each one
            // passes its own method.
            _imageProcessingMethod = imageProcessingMethod;
            _ruleBaseType = RuleBaseType.ImageProcessing;
        }
    }
}
