/*
 * Bindable model of a gamma adjustment holding one double. Its setter stores through the base
 * SetProperty and then raises UpdateRuleBaseParameterEventArgs with RuleBaseType and this
 * instance. Constructors take the default, an explicit value, or a core GammaImageProcessing
 * object, and each tags the base with ImageProcessingMethod.Gamma.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    public class GammaImageProcessingParameter : ImageProcessingParameter
    {
        #region Gamma
        private double gamma;
        /// <summary>Gamma</summary>
        public double Gamma
        {
            get
            {
                return this.gamma;
            }
            set
            {
                this.SetProperty(ref this.gamma, value);

                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion Gamma

        public GammaImageProcessingParameter() : base(ImageProcessingMethod.Gamma)
        {
            // Defaults to 2.0. No bound is enforced, so a zero or negative gamma is accepted.
            this.Gamma = 2.0;
        }
        public GammaImageProcessingParameter(double gamma) : base(ImageProcessingMethod.Gamma)
        {
            this.Gamma = gamma;
        }
        /// <summary>
        /// A null input throws ArgumentNullException before Gamma is set.
        /// </summary>
        public GammaImageProcessingParameter(GammaImageProcessing gammaImageProcessing) : base(ImageProcessingMethod.Gamma)
        {
            if (gammaImageProcessing == null)
            {
                throw new ArgumentNullException(nameof(gammaImageProcessing));
            }
            this.Gamma = gammaImageProcessing.Gamma;
        }
    }
}
