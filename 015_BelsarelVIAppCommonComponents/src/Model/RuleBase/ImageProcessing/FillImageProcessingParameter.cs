/*
 * Bindable model of a fill step bounded by a minimum and a maximum area. Each setter writes
 * through the base SetProperty and then raises UpdateRuleBaseParameterEventArgs with RuleBaseType
 * and this instance. Values come from defaults, explicit arguments, or a core FillImageProcessing
 * object, with ImageProcessingMethod.Fill given to the base.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    public class FillImageProcessingParameter : ImageProcessingParameter
    {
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

        public FillImageProcessingParameter() : base(ImageProcessingMethod.Fill)
        {
            this.MinArea = 0;
            // MaxArea defaults to int.MinValue, matching the maxima in
            // BlobImageProcessingParameter. Nothing in this class interprets that value.
            this.MaxArea = int.MinValue;
        }
        /// <summary>
        /// Both areas are stored as given, with no ordering or sign check.
        /// </summary>
        public FillImageProcessingParameter(int minArea, int maxArea) : base(ImageProcessingMethod.Fill)
        {
            this.MinArea = minArea;
            this.MaxArea = maxArea;
        }
        /// <summary>
        /// A null input throws ArgumentNullException. Otherwise MinArea is copied before MaxArea.
        /// </summary>
        public FillImageProcessingParameter(FillImageProcessing fillImageProcessing) : base(ImageProcessingMethod.Fill)
        {
            if (fillImageProcessing == null)
            {
                throw new ArgumentNullException(nameof(fillImageProcessing));
            }
            this.MinArea = fillImageProcessing.MinArea;
            this.MaxArea = fillImageProcessing.MaxArea;
        }
    }
}
