/*
 * Holds the three settings of a bilateral score-map filter as a bindable model that reports
 * changes through the inherited update handler. The values come from defaults, from explicit
 * arguments, or are copied from a core BilateralScoreMapProcessing object, and each constructor
 * passes ScoreMapProcessingMethod.Bilateral to the base. Constructors write the backing fields
 * directly, so building an instance raises no notifications. Each property setter calls
 * SetProperty and then the handler.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    public class BilateralScoreMapProcessingParameter : ScoreMapProcessingParameter
    {
        private int d;
        private double sigmaSpace;
        private double sigmaColor;

        /// <summary>
        /// 周辺のピクセルの直径を取得または設定します。
        /// </summary>
        public int D
        {
            get => d;
            set
            {
                // The handler call below ignores SetProperty's result, so assigning the current
                // value again still invokes it. The args carry RuleBaseType and this instance, so
                // a listener can read every current value.
                SetProperty(ref d, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// 色空間内のシグマを取得または設定します。
        /// </summary>
        public double SigmaSpace
        {
            get => sigmaSpace;
            set
            {
                SetProperty(ref sigmaSpace, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// 色の分散を取得または設定します。
        /// </summary>
        public double SigmaColor
        {
            get => sigmaColor;
            set
            {
                SetProperty(ref sigmaColor, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// <see cref="BilateralScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="BilateralScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public BilateralScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Bilateral)
        {
            // Defaults used when nothing else is supplied are a diameter of 3 and both sigmas at
            // 10. No setter runs here, so nothing is notified.
            d = 3;
            sigmaSpace = 10;
            sigmaColor = 10;
        }

        /// <summary>
        /// <see cref="BilateralScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="d">周辺のピクセルの直径。</param>
        /// <param name="sigmaSpace">色空間内のシグマ。</param>
        /// <param name="sigmaColor">色の分散。</param>
        public BilateralScoreMapProcessingParameter(int d, double sigmaSpace, double sigmaColor) : base(ScoreMapProcessingMethod.Bilateral)
        {
            // Arguments are stored as passed, with no range checks and no notification.
            this.d = d;
            this.sigmaSpace = sigmaSpace;
            this.sigmaColor = sigmaColor;
        }

        /// <summary>
        /// 渡された<see cref="BilateralScoreMapProcessing"/>の値で初期化した新しい<see cref="BilateralScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        /// <param name="bilateralScoreMapProcessing">初期化に使用する<seealso cref="BilateralScoreMapProcessing"/>。</param>
        public BilateralScoreMapProcessingParameter(BilateralScoreMapProcessing bilateralScoreMapProcessing) : base(ScoreMapProcessingMethod.Bilateral)
        {
            // A null source fails with ArgumentNullException before any field is copied. Otherwise
            // the three values are copied as they are, without range checks.
            if (bilateralScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(bilateralScoreMapProcessing));
            }

            d = bilateralScoreMapProcessing.D;
            sigmaSpace = bilateralScoreMapProcessing.SigmaSpace;
            sigmaColor = bilateralScoreMapProcessing.SigmaColor;
        }
    }
}
