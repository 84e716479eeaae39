/*
 * Bindable model of a Gaussian blur step holding an integer kernel size and a double sigma.
 * Setters write through the base SetProperty and then raise UpdateRuleBaseParameterEventArgs with
 * RuleBaseType and this instance. Constructors apply defaults, explicit values, or a copy of a
 * core GaussianImageProcessing object, passing ImageProcessingMethod.Gaussian to the base.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    public class GaussianImageProcessingParameter : ImageProcessingParameter
    {
        #region KernelSize
        private int kernelSize;

        /// <summary>KernelSize</summary>
        public int KernelSize
        {
            get
            {
                return this.kernelSize;
            }
            set
            {
                this.SetProperty(ref this.kernelSize, value);

                // Raised even if the size did not change, since SetProperty's result is not used.
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion KernelSize

        #region Sigma
        private double sigma;

        /// <summary>Sigma</summary>
        public double Sigma
        {
            get
            {
                return this.sigma;
            }
            set
            {
                this.SetProperty(ref this.sigma, value);

                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion Sigma

        public GaussianImageProcessingParameter() : base(ImageProcessingMethod.Gaussian)
        {
            // Each default is routed through its setter, so the notification path matches a later
            // edit.
            this.KernelSize = 3;
            this.Sigma = 1.0;
        }
        /// <summary>
        /// Neither argument is validated, so any int size and any double sigma are stored.
        /// </summary>
        public GaussianImageProcessingParameter(int kernelSize, double sigma) : base(ImageProcessingMethod.Gaussian)
        {
            this.KernelSize = kernelSize;
            this.Sigma = sigma;
        }
        /// <summary>
        /// A null source throws ArgumentNullException. Otherwise size is copied before sigma.
        /// </summary>
        public GaussianImageProcessingParameter(GaussianImageProcessing gaussianImageProcessing) : base(ImageProcessingMethod.Gaussian)
        {
            if (gaussianImageProcessing == null)
            {
                throw new ArgumentNullException(nameof(gaussianImageProcessing));
            }
            this.KernelSize = gaussianImageProcessing.KernelSize;
            this.Sigma = gaussianImageProcessing.Sigma;
        }
    }
}
