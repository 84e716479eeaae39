/*
 * Bindable model of a grayscale conversion step holding a single GrayscaleType. Its setter stores
 * through the base SetProperty and then raises UpdateRuleBaseParameterEventArgs with RuleBaseType
 * and this instance. Constructors use the ToLightness default, an explicit type, or a core
 * GrayscaleImageProcessing object, and each registers ImageProcessingMethod.Grayscale with the
 * base.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// グレースケールのルールベース画像処理パラメータ
    /// </summary>
    public class GrayscaleImageProcessingParameter : ImageProcessingParameter
    {
        #region GrayscaleType
        private GrayscaleType grayscaleType;

        /// <summary>グレースケールの種類</summary>
        public GrayscaleType GrayscaleType
        {
            get
            {
                return this.grayscaleType;
            }
            set
            {
                this.SetProperty(ref this.grayscaleType, value);

                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion GrayscaleType

        public GrayscaleImageProcessingParameter() : base(ImageProcessingMethod.Grayscale)
        {
            this.GrayscaleType = GrayscaleType.ToLightness;
        }
        public GrayscaleImageProcessingParameter(GrayscaleType grayscaleType) : base(ImageProcessingMethod.Grayscale)
        {
            // Writes the backing field directly, so unlike the other constructors this path does
            // not go through SetProperty or raise the update event.
            this.grayscaleType = grayscaleType;
        }
        /// <summary>
        /// A null input throws ArgumentNullException. Otherwise the type is copied through the
        /// property, which raises the update event.
        /// </summary>
        public GrayscaleImageProcessingParameter(GrayscaleImageProcessing grayscaleImageProcessing) : base(ImageProcessingMethod.Grayscale)
        {
            if (grayscaleImageProcessing == null)
            {
                throw new ArgumentNullException(nameof(grayscaleImageProcessing));
            }
            this.GrayscaleType = grayscaleImageProcessing.GrayscaleType;
        }
    }
}
