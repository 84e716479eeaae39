using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Prism.Commands;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// 前処理要素のデフォルトの選択肢を生成するクラス。
    /// </summary>
    public class ImageProcessingMethodSelector : IRuleBaseMethodSelector
    {
        /// <summary>
        /// Set to ImageProcessing by the constructor, but the setter lets a caller relabel it
        /// afterwards.
        /// </summary>
        private RuleBaseType _ruleBaseType;
        private ImageProcessingMethod _imageProcessingMethod;
        private string _methodName;

        /// <inheritdoc />
        public EventHandler<SelectedRuleBaseMethodEventArgs> Selected { get; set; }

        /// <inheritdoc />
        public RuleBaseType RuleBaseType
        {
            get => _ruleBaseType;
            set => _ruleBaseType = value;
        }

        /// <inheritdoc cref="ImageProcessingMethod"/>
        public ImageProcessingMethod ImageProcessingMethod => _imageProcessingMethod;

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
        /// <param name="imageProcessingMethod">画像前処理手法</param>
        public ImageProcessingMethodSelector(ImageProcessingMethod imageProcessingMethod)
        {
            _ruleBaseType = RuleBaseType.ImageProcessing;
            _imageProcessingMethod = imageProcessingMethod;
            // Each selector builds its own ImageProcessingMethodText, so the resource texts are
            // read again on every construction. A method missing from that table throws
            // KeyNotFoundException here.
            _methodName = new ImageProcessingMethodText().GetTaskTypeName(imageProcessingMethod);
            SelectedCommand = new DelegateCommand(SelectedCommandImplementation);
        }

        /// <summary>
        /// Passes this selector as the payload so the listener knows which method was picked. Does
        /// nothing if no handler is attached.
        /// </summary>
        private void SelectedCommandImplementation()
        {
            Selected?.Invoke(this, new SelectedRuleBaseMethodEventArgs(this));
        }
    }
}
