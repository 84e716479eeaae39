/*
 * Common base for the bindable settings of a single score map processing step. It fixes the rule
 * base type to ScoreMapProcessing, records which method the subclass stands for, and exposes the
 * UpdateRuleBaseParameterEventArgs callback that subclass setters invoke after each change.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using Prism.Mvvm;
using System;
using static pf;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
	public class ScoreMapProcessingParameter : BindableBase, IRuleBaseParameter
	{
		/// <summary>
		/// Protected, so instances exist only through subclasses, and both values it sets are
		/// read-only afterwards.
		/// </summary>
		protected ScoreMapProcessingParameter(Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod scoreMapProcessingMethod)
		{
			this._scoreMapProcessingMethod = scoreMapProcessingMethod;
			this._ruleBaseType = Belsarel.VI.Core.Prediction.Image.RuleBase.RuleBaseType.ScoreMapProcessing;
		}

		/// <summary>
		/// A settable delegate property, not an event: assigning it replaces every handler already
		/// combined onto it.
		/// </summary>
		public EventHandler<UpdateRuleBaseParameterEventArgs> UpdateRuleBaseParameterEventArgs { get; set; }

		public Belsarel.VI.Core.Prediction.Image.RuleBase.RuleBaseType RuleBaseType
		{
			get
			{
				return this._ruleBaseType;
			}
		}

		public Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod ScoreMapProcessingMethod
		{
			get
			{
				return this._scoreMapProcessingMethod;
			}
		}

		private Belsarel.VI.Core.Prediction.Image.RuleBase.RuleBaseType _ruleBaseType;

		private Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod _scoreMapProcessingMethod;
	}
}
