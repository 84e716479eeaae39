/*
 * Holds the kernel size of a mean (averaging) step on a score map as a bindable model.
 * Constructors pass ScoreMapProcessingMethod.Mean to the base and write the field directly, so no
 * callback fires. The size comes from the default of 3, an argument, or a core
 * MeanScoreMapProcessing object. Afterwards the setter stores the value through SetProperty and
 * then invokes the inherited update handler with this instance.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    /// <summary>
    /// 平均 スコアマップ処理のパラメータを表すクラス。
    /// </summary>
    public class MeanScoreMapProcessingParameter : ScoreMapProcessingParameter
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
                // Notifies on every assignment, even when the size is unchanged, and nothing
                // checks the size.
                SetProperty(ref kernelSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// <see cref="MeanScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="MeanScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public MeanScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Mean)
        {
            kernelSize = 3;
        }

        /// <summary>
        /// <see cref="MeanScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="kernelSize"><see cref="MeanScoreMapProcessing"/> のカーネルサイズ。</param>
        public MeanScoreMapProcessingParameter(int kernelSize) : base(ScoreMapProcessingMethod.Mean)
        {
            // Kept as given, without notification.
            this.kernelSize = kernelSize;
        }

        /// <summary>
        /// 渡された<see cref="MeanScoreMapProcessing"/>の値で初期化した新しい<see cref="MeanScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        /// <param name="meanScoreMapProcessing">初期化に使用する<seealso cref="MeanScoreMapProcessing"/>。</param>
        public MeanScoreMapProcessingParameter(MeanScoreMapProcessing meanScoreMapProcessing) : base(ScoreMapProcessingMethod.Mean)
        {
            // A null source throws ArgumentNullException. Otherwise the size is copied.
            if (meanScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(meanScoreMapProcessing));
            }

            kernelSize = meanScoreMapProcessing.KernelSize;
        }
    }
}
