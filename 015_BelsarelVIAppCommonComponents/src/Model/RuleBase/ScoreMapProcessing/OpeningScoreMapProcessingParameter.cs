/*
 * Holds the kernel size and shape for a morphological opening step on a score map as a bindable
 * model. The constructors give ScoreMapProcessingMethod.Opening to the base and set both fields
 * directly, so no notification fires while building. The values come from defaults, arguments or a
 * core OpeningScoreMapProcessing object. Each later property assignment calls SetProperty and then
 * the inherited update handler, which receives this instance.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    /// <summary>
    /// オープニング スコアマップ処理のパラメータを表すクラス。
    /// </summary>
    public class OpeningScoreMapProcessingParameter : ScoreMapProcessingParameter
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
                // The handler call does not depend on SetProperty's result, so it also runs when
                // the size is set to its current value. The size is not validated.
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
                // Shape assignments notify the handler in the same way.
                SetProperty(ref kernelShape, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// <see cref="OpeningScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="OpeningScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public OpeningScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Opening)
        {
            // Defaults are size 3 and KernelShape.Rect.
            kernelSize = 3;
            kernelShape = KernelShape.Rect;
        }

        /// <summary>
        /// <see cref="OpeningScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="kernelSize"><see cref="OpeningScoreMapProcessing"/> のカーネルサイズ。</param>
        /// <param name="kernelShape"><see cref="OpeningScoreMapProcessing"/> のカーネル形状。</param>
        public OpeningScoreMapProcessingParameter(int kernelSize, KernelShape kernelShape) : base(ScoreMapProcessingMethod.Opening)
        {
            // Stored exactly as passed, without notification.
            this.kernelSize = kernelSize;
            this.kernelShape = kernelShape;
        }

        /// <summary>
        /// 渡された<see cref="OpeningScoreMapProcessing"/>の値で初期化した新しい<see cref="OpeningScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        /// <param name="openingScoreMapProcessing">初期化に使用する<seealso cref="OpeningScoreMapProcessing"/>。</param>
        public OpeningScoreMapProcessingParameter(OpeningScoreMapProcessing openingScoreMapProcessing) : base(ScoreMapProcessingMethod.Opening)
        {
            // A null source throws ArgumentNullException. Otherwise the size and shape are copied.
            if (openingScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(openingScoreMapProcessing));
            }

            kernelSize = openingScoreMapProcessing.KernelSize;
            kernelShape = openingScoreMapProcessing.KernelShape;
        }
    }
}
