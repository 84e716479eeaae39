/*
 * Bindable model of a morphological closing step holding a kernel size and a kernel shape. Each
 * setter stores through the base SetProperty and then raises UpdateRuleBaseParameterEventArgs with
 * RuleBaseType and this instance. Constructors build it from defaults, explicit values, or a core
 * ClosingImageProcessing object, and each tags the base with ImageProcessingMethod.Closing.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    public class ClosingImageProcessingParameter : ImageProcessingParameter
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

                // Raised on every assignment, even of an equal value. It does nothing when no
                // handler is attached.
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

        /// <summary>
        /// Defaults to size 3 with a rectangular shape, set through the properties so the usual
        /// notification path runs.
        /// </summary>
        public ClosingImageProcessingParameter() : base(ImageProcessingMethod.Closing)
        {
            this.KernelSize = 3;
            this.KernelShape = KernelShape.Rectangle;
        }
        /// <summary>
        /// Kernel size is stored unchecked, so zero, negative or even sizes are not rejected here.
        /// </summary>
        public ClosingImageProcessingParameter(int kernelSize, KernelShape kernelShape) : base(ImageProcessingMethod.Closing)
        {
            this.KernelSize = kernelSize;
            this.KernelShape = kernelShape;
        }
        /// <summary>
        /// Throws ArgumentNullException on null input, then copies the size and then the shape.
        /// </summary>
        public ClosingImageProcessingParameter(ClosingImageProcessing closingImageProcessing) : base(ImageProcessingMethod.Closing)
        {
            if (closingImageProcessing == null)
            {
                throw new ArgumentNullException(nameof(closingImageProcessing));
            }
            this.KernelSize = closingImageProcessing.KernelSize;
            this.KernelShape = closingImageProcessing.KernelShape;
        }
    }
}
