/*
 * Holds the settings of fixed-threshold binarization on a score map as a bindable model: the
 * threshold, inversion, and whether the threshold is computed automatically. Each constructor
 * passes ScoreMapProcessingMethod.Binarization to the base. It fills the fields directly without
 * notifying, using defaults, explicit arguments or a copy of a core BinarizationScoreMapProcessing
 * object. Later assignments through the properties call SetProperty and then invoke the inherited
 * update handler with this instance.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    /// <summary>
    /// 2値化スコアマップ処理のパラメータを表すクラス。
    /// </summary>
    public class BinarizationScoreMapProcessingParameter : ScoreMapProcessingParameter
    {
        private double threshold;
        private bool inverse;
        private bool isAutoThreshold;

        /// <summary>
        /// 閾値を取得または設定します。
        /// </summary>
        public double Threshold
        {
            get => threshold;
            set
            {
                // The handler call that follows is unconditional, so a listener is invoked even
                // when the assigned threshold equals the stored one.
                SetProperty(ref threshold, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// 溝を反転するかどうかを取得または設定します。
        /// </summary>
        public bool Inverse
        {
            get => inverse;
            set
            {
                SetProperty(ref inverse, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// 閾値 を自動で算出するかどうかを取得または設定します。
        /// </summary>
        public bool IsAutoThreshold
        {
            get => isAutoThreshold;
            set
            {
                // IsAutoThreshold and Threshold are independent here. Switching auto on leaves the
                // stored threshold untouched, and nothing in this class computes a threshold.
                SetProperty(ref isAutoThreshold, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// <see cref="BinarizationScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="BinarizationScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public BinarizationScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Binarization)
        {
            // Defaults are a threshold of 0.5, no inversion and a manual threshold.
            threshold = 0.5;
            inverse = false;
            isAutoThreshold = false;
        }

        /// <summary>
        /// <see cref="BinarizationScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="threshold">閾値。</param>
        /// <param name="inverse">溝を反転するかどうか。</param>
        /// <param name="isAutoThreshold">閾値を自動で算出するかどうか。</param>
        public BinarizationScoreMapProcessingParameter(double threshold, bool inverse, bool isAutoThreshold) : base(ScoreMapProcessingMethod.Binarization)
        {
            // Values are stored exactly as given, and no range check is applied to the threshold.
            this.threshold = threshold;
            this.inverse = inverse;
            this.isAutoThreshold = isAutoThreshold;
        }

        /// <summary>
        /// 渡された <see cref="BinarizationScoreMapProcessing"/> の値で初期化した<see cref="BinarizationScoreMapProcessingParameter"/> の新しいクラスを返します。
        /// </summary>
        /// <param name="binarizationScoreMapProcessing">初期化に使用する<seealso cref="BinarizationScoreMapProcessing"/>。</param>
        public BinarizationScoreMapProcessingParameter(BinarizationScoreMapProcessing binarizationScoreMapProcessing) : base(ScoreMapProcessingMethod.Binarization)
        {
            // A null source throws ArgumentNullException. A non-null one has its three values
            // copied without checks.
            if (binarizationScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(binarizationScoreMapProcessing));
            }

            threshold = binarizationScoreMapProcessing.Threshold;
            inverse = binarizationScoreMapProcessing.Inverse;
            isAutoThreshold = binarizationScoreMapProcessing.IsAutoThreshold;
        }
    }
}
