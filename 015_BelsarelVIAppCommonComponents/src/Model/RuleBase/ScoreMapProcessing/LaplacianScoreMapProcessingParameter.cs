/*
 * Holds the single kernel-size setting of a Laplacian step on a score map as a bindable model.
 * Each constructor passes ScoreMapProcessingMethod.Laplacian to the base and sets the field
 * directly: to the default of 3, to an argument, or to a copy from a core
 * LaplacianScoreMapProcessing object. The KernelSize setter stores the value through SetProperty
 * and then calls the inherited update handler.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    public class LaplacianScoreMapProcessingParameter : ScoreMapProcessingParameter
    {
        /// <summary>
        /// This backing field is written directly by the constructors and through SetProperty by
        /// the setter.
        /// </summary>
        private int kernelSize;

        /// <summary>
        /// カーネルのサイズを取得または設定します。
        /// </summary>
        public int KernelSize
        {
            get => kernelSize;
            set
            {
                // SetProperty's result is not used, so the handler fires even for an unchanged
                // size.
                SetProperty(ref kernelSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// <see cref="LaplacianScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="LaplacianScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public LaplacianScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Laplacian)
        {
            // The default size is 3, set without notification.
            kernelSize = 3;
        }

        /// <summary>
        /// <see cref="LaplacianScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="kernelSize"><see cref="LaplacianScoreMapProcessing"/> のカーネルサイズ。</param>
        public LaplacianScoreMapProcessingParameter(int kernelSize) : base(ScoreMapProcessingMethod.Laplacian)
        {
            // No validation or notification happens on this path.
            this.kernelSize = kernelSize;
        }

        /// <summary>
        /// 渡された<see cref="LaplacianScoreMapProcessing"/>の値で初期化した新しい<see cref="LaplacianScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        /// <param name="laplacianScoreMapProcessing">初期化に使用する<seealso cref="LaplacianScoreMapProcessing"/>。</param>
        public LaplacianScoreMapProcessingParameter(LaplacianScoreMapProcessing laplacianScoreMapProcessing) : base(ScoreMapProcessingMethod.Laplacian)
        {
            // Throws ArgumentNullException for a null source before copying the size.
            if (laplacianScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(laplacianScoreMapProcessing));
            }

            kernelSize = laplacianScoreMapProcessing.KernelSize;
        }
    }
}
