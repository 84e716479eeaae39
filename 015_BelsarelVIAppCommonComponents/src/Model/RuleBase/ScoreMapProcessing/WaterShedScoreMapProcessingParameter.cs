/*
 * Holds the editable settings of a watershed score map processing step: an upper and a lower
 * threshold. It can be built with defaults, from explicit values, or as a copy of a core
 * WaterShedScoreMapProcessing. Each setter raises PropertyChanged through SetProperty and then
 * reports the whole parameter through the base UpdateRuleBaseParameterEventArgs callback.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;
using static pf;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
	public class WaterShedScoreMapProcessingParameter : ScoreMapProcessingParameter
	{
		public WaterShedScoreMapProcessingParameter() : base(Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.WaterShed)
		{
			// Defaults are 0.75 for the upper and 0.25 for the lower threshold.
			this._upperThreshold = 0.75;
			this._lowerThreshold = 0.25;
		}

		public WaterShedScoreMapProcessingParameter(double upperThreshold, double lowerThreshold) : base(Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.WaterShed)
		{
			// Values are stored as given; neither the constructors nor the setters compare the two
			// thresholds.
			this._upperThreshold = upperThreshold;
			this._lowerThreshold = lowerThreshold;
		}

		public WaterShedScoreMapProcessingParameter(Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.WaterShedScoreMapProcessing waterShedScoreMapProcessing) : base(Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.WaterShed)
		{
			if (waterShedScoreMapProcessing == null)
			{
				// Only the two doubles are copied, so later edits here leave the core object
				// unchanged.
				throw new ArgumentNullException(ebh(52311));
			}
			this._upperThreshold = waterShedScoreMapProcessing.UpperThreshold;
			this._lowerThreshold = waterShedScoreMapProcessing.LowerThreshold;
		}

		public double UpperThreshold
		{
			get
			{
				return this._upperThreshold;
			}
			set
			{
				// PropertyChanged fires only on a changed value, but the update callback below
				// runs on every assignment.
				base.SetProperty<double>(ref this._upperThreshold, value, ebh(52277));
				EventHandler<UpdateRuleBaseParameterEventArgs> updateRuleBaseParameterEventArgs = base.UpdateRuleBaseParameterEventArgs;
				if (updateRuleBaseParameterEventArgs != null)
				{
					updateRuleBaseParameterEventArgs(this, new UpdateRuleBaseParameterEventArgs(base.RuleBaseType, this));
				}
			}
		}

		public double LowerThreshold
		{
			get
			{
				return this._lowerThreshold;
			}
			set
			{
				// Same pattern as UpperThreshold; listeners receive the whole parameter, not just
				// the lower threshold.
				base.SetProperty<double>(ref this._lowerThreshold, value, ebh(52260));
				EventHandler<UpdateRuleBaseParameterEventArgs> updateRuleBaseParameterEventArgs = base.UpdateRuleBaseParameterEventArgs;
				if (updateRuleBaseParameterEventArgs != null)
				{
					updateRuleBaseParameterEventArgs(this, new UpdateRuleBaseParameterEventArgs(base.RuleBaseType, this));
				}
			}
		}

		private double _upperThreshold;

		private double _lowerThreshold;
	}
}
