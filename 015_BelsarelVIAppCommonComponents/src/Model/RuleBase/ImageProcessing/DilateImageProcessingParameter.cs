/*
 * Bindable model of a dilation step with a kernel size and kernel shape. Setters write through the
 * base SetProperty, then raise UpdateRuleBaseParameterEventArgs with RuleBaseType and this
 * instance, so listeners learn of each edit. It can be built from defaults, explicit arguments, or
 * a core DilateImageProcessing object, and every constructor hands ImageProcessingMethod.Dilate to
 * the base.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    public class DilateImageProcessingParameter : ImageProcessingParameter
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

                // The return value of SetProperty is not checked, so reassigning the same size
                // still raises the event.
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion KernelSize

        #region KernelShape
        private KernelShape kernelShape;

        /// <summary>KernelShape</summary>
        public KernelShape KernelShape
        {
            get
            {
                return this.kernelShape;
            }
            set
            {
                this.SetProperty(ref this.kernelShape, value);

                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion KernelShape

        public DilateImageProcessingParameter() : base(ImageProcessingMethod.Dilate)
        {
            // Size 3 with a rectangular shape, assigned through the setters rather than the
            // fields.
            this.KernelSize = 3;
            this.KernelShape = KernelShape.Rectangle;
        }
        public DilateImageProcessingParameter(int kernelSize, KernelShape kernelShape) : base(ImageProcessingMethod.Dilate)
        {
            this.KernelSize = kernelSize;
            this.KernelShape = kernelShape;
        }
        /// <summary>
        /// A null source throws ArgumentNullException. Otherwise size and shape are copied in that
        /// order.
        /// </summary>
        public DilateImageProcessingParameter(DilateImageProcessing dilateImageProcessing) : base(ImageProcessingMethod.Dilate)
        {
            if (dilateImageProcessing == null)
            {
                throw new ArgumentNullException(nameof(dilateImageProcessing));
            }
            this.KernelSize = dilateImageProcessing.KernelSize;
            this.KernelShape = dilateImageProcessing.KernelShape;
        }
    }
}
