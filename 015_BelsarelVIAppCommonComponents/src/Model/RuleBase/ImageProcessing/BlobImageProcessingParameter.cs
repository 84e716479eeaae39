/*
 * Bindable model of a blob filtering step holding integer minimum and maximum size and minimum and
 * maximum area. Every setter stores through the base SetProperty and then raises
 * UpdateRuleBaseParameterEventArgs with RuleBaseType and this instance. Constructors fill the four
 * limits from defaults, from explicit arguments, or from a core BlobImageProcessing object, and
 * each registers ImageProcessingMethod.Blob with the base.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    public class BlobImageProcessingParameter : ImageProcessingParameter
    {
        #region MinSize
        private int minSize;
        /// <summary>MinSize</summary>
        public int MinSize
        {
            get
            {
                return this.minSize;
            }
            set
            {
                this.SetProperty(ref this.minSize, value);

                // Fires even when the value is unchanged, since SetProperty's result is not
                // consulted.
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion MinSize

        #region MaxSize
        private int maxSize;
        /// <summary>MaxSize</summary>
        public int MaxSize
        {
            get
            {
                return this.maxSize;
            }
            set
            {
                this.SetProperty(ref this.maxSize, value);

                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion MaxSize

        #region MinArea
        private int minArea;
        /// <summary>MinArea</summary>
        public int MinArea
        {
            get
            {
                return this.minArea;
            }
            set
            {
                this.SetProperty(ref this.minArea, value);

                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion MinArea

        #region MaxArea
        private int maxArea;
        /// <summary>MaxArea</summary>
        public int MaxArea
        {
            get
            {
                return this.maxArea;
            }
            set
            {
                this.SetProperty(ref this.maxArea, value);

                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }
        #endregion MaxArea

        public BlobImageProcessingParameter() : base(ImageProcessingMethod.Blob)
        {
            this.MinSize = 0;
            // The maxima default to int.MinValue while the minima default to 0. This class gives
            // that value no special handling, so its meaning is left to whatever consumes the
            // parameters.
            this.MaxSize = int.MinValue;
            this.MinArea = 0;
            this.MaxArea = int.MinValue;
        }
        /// <summary>
        /// Values are stored as given, with no check that a minimum does not exceed its maximum or
        /// that any limit is non-negative.
        /// </summary>
        public BlobImageProcessingParameter(int minSize, int maxSize, int minArea, int maxArea) : base(ImageProcessingMethod.Blob)
        {
            this.MinSize = minSize;
            this.MaxSize = maxSize;
            this.MinArea = minArea;
            this.MaxArea = maxArea;
        }
        /// <summary>
        /// A null source throws ArgumentNullException. Otherwise each of the four limits is copied,
        /// and each assignment raises the update event in turn.
        /// </summary>
        public BlobImageProcessingParameter(BlobImageProcessing blobImageProcessing) : base(ImageProcessingMethod.Blob)
        {
            if (blobImageProcessing == null)
            {
                throw new ArgumentNullException(nameof(blobImageProcessing));
            }
            this.MinSize = blobImageProcessing.MinSize;
            this.MaxSize = blobImageProcessing.MaxSize;
            this.MinArea = blobImageProcessing.MinArea;
            this.MaxArea = blobImageProcessing.MaxArea;
        }
    }
}
