/*
 * Holds the kernel size of a median step on a score map as a bindable model. Constructors pass
 * ScoreMapProcessingMethod.Median to the base and take the size from the default of 3, an
 * argument, or a core MedianScoreMapProcessing object. The KernelSize setter stores the value
 * through SetProperty and then calls the inherited update handler.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    /// <summary>
    /// メジアン スコアマップ処理のパラメータを表すクラス。
    /// </summary>
    public class MedianScoreMapProcessingParameter : ScoreMapProcessingParameter
    {
        private int kernelSize;

        /// <summary>
        /// カーネルのサイズを取得または設定します。
        /// </summary>
        public int KernelSize
        {
            get => kernelSize;
            set
            {
                // The handler runs on every assignment, including an unchanged value.
                SetProperty(ref kernelSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// <see cref="MedianScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="MedianScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public MedianScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Median)
        {
            // This goes through the KernelSize setter, so SetProperty and the handler call run
            // during construction. The ?. call does nothing unless a handler is already set.
            KernelSize = 3;
        }

        /// <summary>
        /// <see cref="MedianScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="kernelSize">カーネルのサイズ。</param>
        public MedianScoreMapProcessingParameter(int kernelSize):base(ScoreMapProcessingMethod.Median)
        {
            // The field is written directly here, so no notification is raised.
            this.kernelSize= kernelSize;
        }

        /// <summary>
        /// 渡された <see cref="MedianScoreMapProcessing"/> の値で初期化した<see cref="MedianScoreMapProcessingParameter"/> の新しいクラスを返します。
        /// </summary>
        /// <param name="medianScoreMapProcessing">初期化に使用する<seealso cref="MedianScoreMapProcessing"/>。</param>
        public MedianScoreMapProcessingParameter(MedianScoreMapProcessing medianScoreMapProcessing) : base(ScoreMapProcessingMethod.Median)
        {
            // A null source throws ArgumentNullException. Otherwise the size is copied directly
            // into the field.
            if (medianScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(medianScoreMapProcessing));
            }

            kernelSize = medianScoreMapProcessing.KernelSize;
        }
    }
}
