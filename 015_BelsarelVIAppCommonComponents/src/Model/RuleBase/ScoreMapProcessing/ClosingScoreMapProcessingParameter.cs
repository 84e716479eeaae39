/*
 * Holds the kernel size and kernel shape for a morphological closing step on a score map as a
 * bindable model. Constructors pass ScoreMapProcessingMethod.Closing to the base. They fill the
 * two fields from defaults, arguments or a core ClosingScoreMapProcessing object without raising
 * notifications. Later changes through the properties go through SetProperty and then the
 * inherited update handler.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    /// <summary>
    /// クロージング スコアマップ処理のパラメータを表すクラス。
    /// </summary>
    public class ClosingScoreMapProcessingParameter : ScoreMapProcessingParameter
    {
        private int kernelSize;
        private KernelShape kernelShape;

        /// <summary>
        /// カーネルのサイズを取得または設定します。
        /// </summary>
        public int KernelSize
        {
            get => kernelSize;
            set
            {
                // The handler is called whatever SetProperty returns, so assigning the same size
                // again still notifies. No check is made on the size.
                SetProperty(ref kernelSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// カーネルのタイプを取得または設定します。
        /// </summary>
        public KernelShape KernelShape
        {
            get => kernelShape;
            set
            {
                // This follows the same pattern as KernelSize: any assignment, changed or not,
                // reaches the handler with this instance as the payload.
                SetProperty(ref kernelShape, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// <see cref="ClosingScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="ClosingScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public ClosingScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Closing)
        {
            // Defaults are a kernel 3 wide with KernelShape.Rect.
            kernelSize = 3;
            kernelShape = KernelShape.Rect;
        }

        /// <summary>
        /// <see cref="ClosingScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="kernelSize"><see cref="ClosingScoreMapProcessing"/> のカーネルサイズ。</param>
        /// <param name="kernelShape"><see cref="ClosingScoreMapProcessing"/> のカーネル形状。</param>
        public ClosingScoreMapProcessingParameter(int kernelSize, KernelShape kernelShape) : base(ScoreMapProcessingMethod.Closing)
        {
            // Stored without validation and without notification.
            this.kernelSize = kernelSize;
            this.kernelShape = kernelShape;
        }

        /// <summary>
        /// 渡された<see cref="ClosingScoreMapProcessing"/>の値で初期化した新しい<see cref="ClosingScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        /// <param name="closingScoreMapProcessing">初期化に使用する<seealso cref="ClosingScoreMapProcessing"/>。</param>
        public ClosingScoreMapProcessingParameter(ClosingScoreMapProcessing closingScoreMapProcessing) : base(ScoreMapProcessingMethod.Closing)
        {
            // A null source raises ArgumentNullException. Otherwise the size and shape are copied
            // as they are.
            if (closingScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(closingScoreMapProcessing));
            }

            kernelSize = closingScoreMapProcessing.KernelSize;
            kernelShape = closingScoreMapProcessing.KernelShape;
        }
    }
}
