/*
 * Bindable model of a brightness and contrast adjustment holding two doubles. Each setter writes
 * through the base SetProperty and then raises UpdateRuleBaseParameterEventArgs carrying
 * RuleBaseType and this instance. Instances come from defaults, explicit values, or a copy of a
 * core BrightnessAndContrastImageProcessing object, with
 * ImageProcessingMethod.BrightnessAndContrast passed to the base.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    public class BrightnessAndContrastImageProcessingParameter : ImageProcessingParameter
    {
        #region Brightness
        private double brightness;
        /// <summary>Brightness</summary>
        public double Brightness
        {
            get
            {
                return this.brightness;
            }
            set
            {
                this.SetProperty(ref this.brightness, value);

                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion Brightness

        #region Contrast
        private double contrast;
        /// <summary>Contrast</summary>
        public double Contrast
        {
            get
            {
                return this.contrast;
            }
            set
            {
                this.SetProperty(ref this.contrast, value);

                // No range is enforced, so a negative or zero contrast is stored as given.
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion Contrast

        /// <summary>
        /// Brightness starts at 0.0 and contrast at 1.0. Both pass through their setters, so any
        /// attached handler would see two update events during construction.
        /// </summary>
        public BrightnessAndContrastImageProcessingParameter() : base(ImageProcessingMethod.BrightnessAndContrast)
        {
            this.Brightness = 0.0;
            this.Contrast = 1.0;
        }
        public BrightnessAndContrastImageProcessingParameter(double brightness, double contrast) : base(ImageProcessingMethod.BrightnessAndContrast)
        {
            this.Brightness = brightness;
            this.Contrast = contrast;
        }
        /// <summary>
        /// A null input throws ArgumentNullException. Otherwise brightness is copied before
        /// contrast, so listeners see the brightness update first.
        /// </summary>
        public BrightnessAndContrastImageProcessingParameter(BrightnessAndContrastImageProcessing brightnessAndContrastImageProcessing) : base(ImageProcessingMethod.BrightnessAndContrast)
        {
            if (brightnessAndContrastImageProcessing == null)
            {
                throw new ArgumentNullException(nameof(brightnessAndContrastImageProcessing));
            }
            this.Brightness = brightnessAndContrastImageProcessing.Brightness;
            this.Contrast = brightnessAndContrastImageProcessing.Contrast;
        }
    }
}
