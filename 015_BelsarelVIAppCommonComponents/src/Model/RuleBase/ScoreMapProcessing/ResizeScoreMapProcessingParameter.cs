/*
 * Holds the target size and resize mode for a score-map resize step as an editable model, tagged
 * with the Resize method through the base constructor. Each setter stores its value and then
 * raises UpdateRuleBaseParameterEventArgs with this instance. The constructors write the fields
 * directly, so building an instance does not trigger that update here.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    public class ResizeScoreMapProcessingParameter : ScoreMapProcessingParameter
    {

        private int? resizeSize;
        public int? ResizeSize
        {
            get => resizeSize;
            set
            {
                SetProperty(ref resizeSize, value);
                // Invoked unconditionally after SetProperty, so listeners are notified even when
                // the assigned value equals the current one.
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        private ResizeMode resizeMode;
        public ResizeMode ResizeMode
        {
            get => resizeMode;
            set
            {
                SetProperty(ref resizeMode, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        public ResizeScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Resize)
        {
            resizeSize = null;
            resizeMode = default(ResizeMode);
        }
        public ResizeScoreMapProcessingParameter(int? resizeSize, ResizeMode resizeMode) : base(ScoreMapProcessingMethod.Resize)
        {
            this.resizeSize = resizeSize;
            this.resizeMode = resizeMode;
        }
        public ResizeScoreMapProcessingParameter(ResizeScoreMapProcessing resizeScoreMapProcessing) : base(ScoreMapProcessingMethod.Resize)
        {
            // Rejects a null source before either value is copied from it.
            if (resizeScoreMapProcessing is null)
            {
                throw new ArgumentNullException(nameof(resizeScoreMapProcessing));
            }

            resizeSize = resizeScoreMapProcessing.ResizeSize;
            resizeMode = resizeScoreMapProcessing.ResizeMode;
        }
    }
}
