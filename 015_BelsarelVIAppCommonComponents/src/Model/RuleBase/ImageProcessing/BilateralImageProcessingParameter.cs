/*
 * Holds the three settings of the bilateral smoothing step (neighbourhood size d, spatial sigma
 * and colour sigma) as bindable properties for the image-processing rule base. Each setter stores
 * the value through SetProperty and then raises UpdateRuleBaseParameterEventArgs with this object,
 * so a listener sees every edit. The constructors write the fields directly, so building an
 * instance raises nothing. An instance starts from fixed defaults, from explicit values, or from
 * an existing BilateralImageProcessing whose D and sigma values are copied.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// 平滑化（バイラテラルフィルタ） のパラメータのクラス。
    /// </summary>
    public class BilateralImageProcessingParameter : ImageProcessingParameter
    {
        #region フィールド

        private int d;

        private double sigmaSpace;
        private double sigmaColor;

        #endregion フィールド

        #region プロパティ

        /// <summary>
        /// 近傍の範囲を取得／設定する property です。
        /// </summary>
        public int D
        {
            get => this.d;
            set
            {
                this.SetProperty(ref this.d, value);
                // The update event is raised even when SetProperty found the value unchanged,
                // because its result is not checked, so assigning the same D again still notifies
                // listeners.
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }

        /// <summary>
        /// 空間方向のガウススケールを取得／設定する property です。
        /// </summary>
        public double SigmaSpace
        {
            get => this.sigmaSpace;
            set
            {
                this.SetProperty(ref this.sigmaSpace, value);
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }

        /// <summary>
        /// 色空間のガウススケールを取得／設定する property です。
        /// </summary>
        public double SigmaColor
        {
            get => this.sigmaColor;
            set
            {
                this.SetProperty(ref this.sigmaColor, value);
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion プロパティ

        #region コンストラクタ

        /// <summary>
        /// <see cref="BilateralImageProcessingParameter"/> class の新しいインスタンスを生成します。
        /// </summary>
        public BilateralImageProcessingParameter() : base(ImageProcessingMethod.Bilateral)
        {
            // Defaults for a newly added bilateral step: d = 3, sigmaSpace = 10, sigmaColor = 10.
            this.d = 3;
            this.sigmaSpace = 10;
            this.sigmaColor = 10;
        }

        /// <summary>
        /// 近傍の範囲と空間方向のガウススケールと色空間のガウススケールを指定して、<see cref="BilateralImageProcessingParameter"/> class の新しいインスタンスを生成します。
        /// </summary>
        public BilateralImageProcessingParameter(int d, double sigmaSpace, double sigmaColor) : base(ImageProcessingMethod.Bilateral)
        {
            this.d = d;
            this.sigmaSpace = sigmaSpace;
            this.sigmaColor = sigmaColor;
        }

        /// <summary>
        /// 平滑化（バイラテラルフィルタ）を指定して、<see cref="BilateralImageProcessingParameter"/> class の新しいインスタンスを生成します。
        /// </summary>
        public BilateralImageProcessingParameter(BilateralImageProcessing bilateralImageProcessing) : base(ImageProcessingMethod.Bilateral)
        {
            // Checked before any field is read; the value constructor takes plain numbers and
            // accepts any of them, including zero or negative values.
            if (bilateralImageProcessing == null)
            {
                throw new ArgumentNullException(nameof(bilateralImageProcessing));
            }

            this.d = bilateralImageProcessing.D;
            this.sigmaSpace = bilateralImageProcessing.SigmaSpace;
            this.sigmaColor = bilateralImageProcessing.SigmaColor;
        }
        #endregion コンストラクタ
    }
}
