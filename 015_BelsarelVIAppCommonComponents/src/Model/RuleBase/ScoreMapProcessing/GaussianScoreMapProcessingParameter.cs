/*
 * Holds the kernel size and sigma for a Gaussian smoothing step on a score map as a bindable
 * model. Every constructor passes ScoreMapProcessingMethod.Gaussian to the base and fills the
 * fields directly, so creating an instance raises nothing. The values come from defaults, explicit
 * arguments or a core GaussianScoreMapProcessing object. Property setters then call SetProperty
 * followed by the inherited update handler, passing this instance so a listener sees both values.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    /// <summary>
    /// ガウシアン スコアマップ処理のパラメータを表すクラス。
    /// </summary>
    public class GaussianScoreMapProcessingParameter : ScoreMapProcessingParameter
    {
        private int kernelSize;
        private double sigma;

        /// <summary>
        /// カーネルのサイズを取得または設定します。
        /// </summary>
        public int KernelSize
        {
            get => kernelSize;
            set
            {
                // The handler is invoked for every assignment, including unchanged values. Neither
                // the size nor sigma is range-checked anywhere here.
                SetProperty(ref kernelSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// xおよびyのガウシアンカーネルの標準偏差を取得または設定します。
        /// </summary>
        public double Sigma
        {
            get => sigma;
            set
            {
                // Sigma follows the same store-then-notify order, so the listener reads the new
                // sigma.
                SetProperty(ref sigma, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// <see cref="GaussianScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="GaussianScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public GaussianScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Gaussian)
        {
            // Defaults are a kernel size of 3 and a sigma of 1.
            kernelSize = 3;
            sigma = 1;
        }

        /// <summary>
        /// <see cref="GaussianScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="kernelSize"><see cref="GaussianScoreMapProcessing"/> のカーネルサイズ。</param>
        /// <param name="sigma"><see cref="GaussianScoreMapProcessing"/> のパラメータ sigma。</param>
        public GaussianScoreMapProcessingParameter(int kernelSize, double sigma) : base(ScoreMapProcessingMethod.Gaussian)
        {
            // Stored exactly as given.
            this.kernelSize = kernelSize;
            this.sigma = sigma;
        }

        /// <summary>
        /// 渡された<see cref="GaussianScoreMapProcessing"/>の値で初期化した新しい<see cref="GaussianScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        /// <param name="gaussianScoreMapProcessing">初期化に使用する<seealso cref="GaussianScoreMapProcessing"/>。</param>
        public GaussianScoreMapProcessingParameter(GaussianScoreMapProcessing gaussianScoreMapProcessing) : base(ScoreMapProcessingMethod.Gaussian)
        {
            // A null source raises ArgumentNullException. Otherwise both values are copied.
            if (gaussianScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(gaussianScoreMapProcessing));
            }

            kernelSize = gaussianScoreMapProcessing.KernelSize;
            sigma = gaussianScoreMapProcessing.Sigma;
        }
    }
}
