/*
 * Bindable model of a fixed-threshold binarization step holding a threshold, an inversion flag and
 * an automatic-threshold flag. Each setter writes through the base SetProperty and then raises
 * UpdateRuleBaseParameterEventArgs with RuleBaseType and this instance. Constructors supply
 * defaults, explicit values, or a copy of a core BinarizationImageProcessing object, and each one
 * tags the base with ImageProcessingMethod.Binarization.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    public class BinarizationImageProcessingParameter : ImageProcessingParameter
    {
        #region Threshold
        private double threshold;
        public double Threshold
        {
            get
            {
                return this.threshold;
            }
            set
            {
                this.SetProperty(ref this.threshold, value);

                // Raised after every assignment whether or not the value changed. It is skipped
                // only when no handler is attached.
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion Threshold

        #region Inverse
        private bool inverse;
        public bool Inverse
        {
            get
            {
                return this.inverse;
            }
            set
            {
                this.SetProperty(ref this.inverse, value);

                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion Inverse

        #region IsAutoThreshold
        private bool isAutoThreshold;
        /// <summary>
        /// Stored independently of Threshold, so this class does not clear or alter Threshold when
        /// the flag is turned on.
        /// </summary>
        public bool IsAutoThreshold
        {
            get
            {
                return this.isAutoThreshold;
            }
            set
            {
                this.SetProperty(ref this.isAutoThreshold, value);

                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion IsAutoThreshold

        /// <summary>
        /// Defaults are applied through the setters, so each one passes through SetProperty and the
        /// update event just as a user edit would.
        /// </summary>
        public BinarizationImageProcessingParameter() : base(ImageProcessingMethod.Binarization)
        {
            this.Threshold = 0.5;
            this.Inverse = false;
            this.IsAutoThreshold = false;
        }
        public BinarizationImageProcessingParameter(double threshold, bool inverse, bool isAutoThreshold) : base(ImageProcessingMethod.Binarization)
        {
            this.Threshold = threshold;
            this.Inverse = inverse;
            this.IsAutoThreshold = isAutoThreshold;
        }
        /// <summary>
        /// A null input throws ArgumentNullException before any field is written. Otherwise the
        /// three values are copied one by one.
        /// </summary>
        public BinarizationImageProcessingParameter(BinarizationImageProcessing binarizationImageProcessing) : base(ImageProcessingMethod.Binarization)
        {
            if (binarizationImageProcessing == null)
            {
                throw new ArgumentNullException(nameof(binarizationImageProcessing));
            }
            this.Threshold = binarizationImageProcessing.Threshold;
            this.Inverse = binarizationImageProcessing.Inverse;
            this.IsAutoThreshold = binarizationImageProcessing.IsAutoThreshold;
        }
    }
}
