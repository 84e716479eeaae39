/*
 * Holds the editable settings of an adaptive binarization step as a bindable model built on
 * ImageProcessingParameter: threshold type, inversion, block size and the constant C. Each setter
 * stores its value through the base SetProperty and then raises UpdateRuleBaseParameterEventArgs
 * with the base RuleBaseType and this instance, so a listener sees every edit. Three constructors
 * fill the model: with fixed defaults, from explicit values, or by copying a
 * BinarizationAdaptiveImageProcessing object from the core library. All of them pass
 * ImageProcessingMethod.BinarizationAdaptive to the base.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    public class BinarizationAdaptiveImageProcessingParameter : ImageProcessingParameter
    {
        #region AdaptiveThresholdType
        private AdaptiveThresholdType adaptiveThesholdType;
        /// <summary>AdaptiveThresholdType</summary>
        public AdaptiveThresholdType AdaptiveThresholdType
        {
            get
            {
                return this.adaptiveThesholdType;
            }
            set
            {
                this.SetProperty(ref this.adaptiveThesholdType, value);

                // SetProperty's result is ignored, so the update event fires on every assignment,
                // including one that repeats the current value. The null-conditional call does
                // nothing when no handler is attached.
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion AdaptiveThresholdType

        #region Inverse
        private bool inverse;
        /// <summary>Inverse</summary>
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

        #region BlockSize
        private int blockSize;
        /// <summary>BlockSize</summary>
        public int BlockSize
        {
            get
            {
                return this.blockSize;
            }
            set
            {
                // Any int is accepted here, with no range or parity check.
                this.SetProperty(ref this.blockSize, value);

                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion BlockSize

        #region C
        private double c;
        /// <summary>C</summary>
        public double C
        {
            get
            {
                return this.c;
            }
            set
            {
                this.SetProperty(ref this.c, value);

                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion C

        /// <summary>
        /// The defaults are Mean thresholding, no inversion, block size 3 and C of 0.0. Each goes
        /// through its setter, so it takes the same notification path as a later edit.
        /// </summary>
        public BinarizationAdaptiveImageProcessingParameter() : base(ImageProcessingMethod.BinarizationAdaptive)
        {
            this.AdaptiveThresholdType = AdaptiveThresholdType.Mean;
            this.Inverse = false;
            this.BlockSize = 3;
            this.C = 0.0;
        }
        public BinarizationAdaptiveImageProcessingParameter(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c) : base(ImageProcessingMethod.BinarizationAdaptive)
        {
            this.AdaptiveThresholdType = adaptiveThresholdType;
            this.Inverse = inverse;
            this.BlockSize = blockSize;
            this.C = c;
        }
        /// <summary>
        /// Copies the four settings from a core processing object. A null argument throws
        /// ArgumentNullException before any property is written.
        /// </summary>
        public BinarizationAdaptiveImageProcessingParameter(BinarizationAdaptiveImageProcessing binarizationAdaptiveImageProcessing) : base(ImageProcessingMethod.BinarizationAdaptive)
        {
            if (binarizationAdaptiveImageProcessing == null)
            {
                throw new ArgumentNullException(nameof(binarizationAdaptiveImageProcessing));
            }
            this.AdaptiveThresholdType = binarizationAdaptiveImageProcessing.AdaptiveThresholdType;
            this.Inverse = binarizationAdaptiveImageProcessing.Inverse;
            this.BlockSize = binarizationAdaptiveImageProcessing.BlockSize;
            this.C = binarizationAdaptiveImageProcessing.C;
        }
    }
}
