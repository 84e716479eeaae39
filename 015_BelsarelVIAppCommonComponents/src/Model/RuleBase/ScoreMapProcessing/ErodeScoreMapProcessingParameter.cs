/*
 * Stores the kernel size and shape for an erosion step on a score map as a bindable model. Each of
 * the three constructors passes ScoreMapProcessingMethod.Erode to the base and assigns the backing
 * fields directly, so no notification fires while building. The values come from defaults,
 * explicit arguments, or a core ErodeScoreMapProcessing object. Later assignments through the
 * properties call SetProperty and then the inherited update handler, with this instance as the
 * payload.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    /// <summary>
    /// 収縮スコアマップ処理のパラメータを表すクラス。
    /// </summary>
    public class ErodeScoreMapProcessingParameter : ScoreMapProcessingParameter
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
                // The handler call is unconditional, so setting an equal size still notifies. When
                // no handler is assigned, the ?. call does nothing.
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
                // As with KernelSize, any shape assignment reaches the handler.
                SetProperty(ref kernelShape, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// <see cref="ErodeScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="ErodeScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public ErodeScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Erode)
        {
            // Defaults are a rectangular kernel of size 3.
            kernelSize = 3;
            kernelShape = KernelShape.Rect;
        }

        /// <summary>
        /// <see cref="ErodeScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="kernelSize"><see cref="ErodeScoreMapProcessing"/> のカーネルサイズ。</param>
        /// <param name="kernelShape"><see cref="ErodeScoreMapProcessing"/> のカーネル形状。</param>
        public ErodeScoreMapProcessingParameter(int kernelSize, KernelShape kernelShape) : base(ScoreMapProcessingMethod.Erode)
        {
            // No validation is done; values are stored exactly as passed.
            this.kernelSize = kernelSize;
            this.kernelShape = kernelShape;
        }

        /// <summary>
        /// 渡された<see cref="ErodeScoreMapProcessing"/>の値で初期化した新しい<see cref="ErodeScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        /// <param name="erodeScoreMapProcessing">初期化に使用する<seealso cref="ErodeScoreMapProcessing"/>。</param>
        public ErodeScoreMapProcessingParameter(ErodeScoreMapProcessing erodeScoreMapProcessing) : base(ScoreMapProcessingMethod.Erode)
        {
            // Throws ArgumentNullException on a null source. Otherwise the size and shape are
            // copied as they are.
            if (erodeScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(erodeScoreMapProcessing));
            }

            kernelSize = erodeScoreMapProcessing.KernelSize;
            kernelShape = erodeScoreMapProcessing.KernelShape;
        }
    }
}
