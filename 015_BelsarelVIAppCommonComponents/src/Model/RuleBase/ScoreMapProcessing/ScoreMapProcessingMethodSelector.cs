/*
 * Represents one score map processing method as a selectable UI entry. The constructor fixes the
 * rule base type, stores the method, looks up its display name through
 * ScoreMapProcessingMethodText and binds SelectedCommand to OnSelected. Executing the command
 * raises Selected with event args wrapping this selector, so a listener learns which method was
 * picked.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using Prism.Commands;
using System;
using static pf;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
	public class ScoreMapProcessingMethodSelector : IRuleBaseMethodSelector
	{
		public ScoreMapProcessingMethodSelector(Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod scoreMapProcessingMethod)
		{
			// The rule base type is always set to ScoreMapProcessing here, even though the
			// property setter lets callers change it later.
			this._ruleBaseType = Belsarel.VI.Core.Prediction.Image.RuleBase.RuleBaseType.ScoreMapProcessing;
			this.ScoreMapProcessingMethod = scoreMapProcessingMethod;
			// A new text table is built for each selector, so every selector reads all the display
			// strings from resources once.
			ScoreMapProcessingMethodText scoreMapProcessingMethodText = new ScoreMapProcessingMethodText();
			// Throws KeyNotFoundException if the method has no entry in the text table.
			this._methodName = scoreMapProcessingMethodText.GetTaskTypeName(scoreMapProcessingMethod);
			this.SelectedCommand = new DelegateCommand(new Action(this.OnSelected));
		}

		public EventHandler<SelectedRuleBaseMethodEventArgs> Selected { get; set; }

		public Belsarel.VI.Core.Prediction.Image.RuleBase.RuleBaseType RuleBaseType
		{
			get
			{
				return this._ruleBaseType;
			}
			set
			{
				// Neither RuleBaseType nor MethodName raises change notifications; the class does
				// not derive from BindableBase.
				this._ruleBaseType = value;
			}
		}

		public Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod ScoreMapProcessingMethod
		{
			get
			{
				return this._scoreMapProcessingMethod;
			}
			private set
			{
				this._scoreMapProcessingMethod = value;
			}
		}

		public string MethodName
		{
			get
			{
				return this._methodName;
			}
			set
			{
				this._methodName = value;
			}
		}

		public DelegateCommand SelectedCommand { get; set; }

		/// <summary>
		/// Copying Selected to a local before the null check means a handler removed concurrently
		/// cannot cause a null call between check and invoke.
		/// </summary>
		private void OnSelected()
		{
			EventHandler<SelectedRuleBaseMethodEventArgs> selected = this.Selected;
			if (selected != null)
			{
				selected(this, new SelectedRuleBaseMethodEventArgs(this));
			}
		}

		private Belsarel.VI.Core.Prediction.Image.RuleBase.RuleBaseType _ruleBaseType;

		private Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod _scoreMapProcessingMethod;

		private string _methodName;
	}
}
