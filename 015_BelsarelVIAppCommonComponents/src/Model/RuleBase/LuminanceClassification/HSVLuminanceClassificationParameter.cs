/*
 * Holds the editable settings of an HSV luminance classification rule: three histogram ranges for
 * hue, saturation and value, plus the base class's ClassName. A parameter is built either with
 * default ranges or by copying the three ranges and the class name from a core
 * HSVLuminanceClassification. Both constructors route the Updated callback of every range to the
 * single base UpdateHistogramRangeParameter handler, so the handler gets the changed range as
 * sender but no indication of which channel it belongs to. Both constructors also subscribe the
 * base UpdateClass handler to the shared TaskData's ClassUpdated. Assigning a whole new range
 * through a property raises UpdateRuleBaseParameterEventArgs carrying the rule base type and this
 * object.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using System;
using static pf;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification
{
	public class HSVLuminanceClassificationParameter : LuminanceClassificationParameter
	{
		public HSVLuminanceClassificationParameter(TaskData taskData) : base(Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification.LuminanceClassificationMethod.HSV)
		{
			// TaskData is required because the constructor ends by subscribing to its ClassUpdated
			// delegate.
			this._taskData = taskData ?? throw new ArgumentNullException(ebh(52554));
			// Each channel starts from the HistogramRangeParameter defaults: borders 0.0 to 1.0,
			// IsOutRange false, rate 0.0.
			this._hueHistogramRangeParameter = new HistogramRangeParameter();
			this._saturationHistogramRangeParameter = new HistogramRangeParameter();
			this._valueHistogramRangeParameter = new HistogramRangeParameter();
			// All three ranges share one handler; Delegate.Combine appends it to whatever each
			// range's Updated already holds.
			this._hueHistogramRangeParameter.Updated = (EventHandler)Delegate.Combine(this._hueHistogramRangeParameter.Updated, new EventHandler(this.UpdateHistogramRangeParameter));
			this._saturationHistogramRangeParameter.Updated = (EventHandler)Delegate.Combine(this._saturationHistogramRangeParameter.Updated, new EventHandler(this.UpdateHistogramRangeParameter));
			this._valueHistogramRangeParameter.Updated = (EventHandler)Delegate.Combine(this._valueHistogramRangeParameter.Updated, new EventHandler(this.UpdateHistogramRangeParameter));
			// This subscription lets TaskData keep a reference to this object for as long as
			// TaskData lives.
			this._taskData.ClassUpdated = (EventHandler<UpdateClassEventArgs>)Delegate.Combine(this._taskData.ClassUpdated, new EventHandler<UpdateClassEventArgs>(this.UpdateClass));
		}

		public HSVLuminanceClassificationParameter(TaskData taskData, Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification.HSVLuminanceClassification hsvLuminanceClassification) : base(Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification.LuminanceClassificationMethod.HSV)
		{
			// The classification is checked first, so with both arguments null this is the
			// exception thrown.
			if (hsvLuminanceClassification == null)
			{
				throw new ArgumentNullException(ebh(52547));
			}
			this._taskData = taskData ?? throw new ArgumentNullException(ebh(52590));
			// Each range is a value copy of the matching core range, so edits here do not write
			// back into hsvLuminanceClassification.
			this._hueHistogramRangeParameter = new HistogramRangeParameter(hsvLuminanceClassification.HueHistogramRange);
			this._saturationHistogramRangeParameter = new HistogramRangeParameter(hsvLuminanceClassification.SaturationHistogramRange);
			this._valueHistogramRangeParameter = new HistogramRangeParameter(hsvLuminanceClassification.ValueHistogramRange);
			this._hueHistogramRangeParameter.Updated = (EventHandler)Delegate.Combine(this._hueHistogramRangeParameter.Updated, new EventHandler(this.UpdateHistogramRangeParameter));
			this._saturationHistogramRangeParameter.Updated = (EventHandler)Delegate.Combine(this._saturationHistogramRangeParameter.Updated, new EventHandler(this.UpdateHistogramRangeParameter));
			this._valueHistogramRangeParameter.Updated = (EventHandler)Delegate.Combine(this._valueHistogramRangeParameter.Updated, new EventHandler(this.UpdateHistogramRangeParameter));
			// ClassName belongs to the base class and is copied before the ClassUpdated
			// subscription is made.
			this.ClassName = hsvLuminanceClassification.ClassName;
			this._taskData.ClassUpdated = (EventHandler<UpdateClassEventArgs>)Delegate.Combine(this._taskData.ClassUpdated, new EventHandler<UpdateClassEventArgs>(this.UpdateClass));
		}

		public TaskData TaskData
		{
			get
			{
				return this._taskData;
			}
		}

		public HistogramRangeParameter HueHistogramRangeParameter
		{
			get
			{
				return this._hueHistogramRangeParameter;
			}
			set
			{
				// SetProperty raises PropertyChanged only on a changed reference, but the update
				// notification below fires on every assignment.
				base.SetProperty<HistogramRangeParameter>(ref this._hueHistogramRangeParameter, value, ebh(52460));
				EventHandler<UpdateRuleBaseParameterEventArgs> updateRuleBaseParameterEventArgs = base.UpdateRuleBaseParameterEventArgs;
				if (updateRuleBaseParameterEventArgs != null)
				{
					updateRuleBaseParameterEventArgs(this, new UpdateRuleBaseParameterEventArgs(base.RuleBaseType, this));
				}
			}
		}

		public HistogramRangeParameter SaturationHistogramRangeParameter
		{
			get
			{
				return this._saturationHistogramRangeParameter;
			}
			set
			{
				// Same pattern as the hue setter: PropertyChanged for the saturation range, then
				// the update notification carrying this whole parameter.
				base.SetProperty<HistogramRangeParameter>(ref this._saturationHistogramRangeParameter, value, ebh(52491));
				EventHandler<UpdateRuleBaseParameterEventArgs> updateRuleBaseParameterEventArgs = base.UpdateRuleBaseParameterEventArgs;
				if (updateRuleBaseParameterEventArgs != null)
				{
					updateRuleBaseParameterEventArgs(this, new UpdateRuleBaseParameterEventArgs(base.RuleBaseType, this));
				}
			}
		}

		public HistogramRangeParameter ValueHistogramRangeParameter
		{
			get
			{
				return this._valueHistogramRangeParameter;
			}
			set
			{
				// Same pattern again for the value channel; listeners receive the whole parameter,
				// not just the channel that changed.
				base.SetProperty<HistogramRangeParameter>(ref this._valueHistogramRangeParameter, value, ebh(52521));
				EventHandler<UpdateRuleBaseParameterEventArgs> updateRuleBaseParameterEventArgs = base.UpdateRuleBaseParameterEventArgs;
				if (updateRuleBaseParameterEventArgs != null)
				{
					updateRuleBaseParameterEventArgs(this, new UpdateRuleBaseParameterEventArgs(base.RuleBaseType, this));
				}
			}
		}

		private TaskData _taskData;

		private HistogramRangeParameter _hueHistogramRangeParameter;

		private HistogramRangeParameter _saturationHistogramRangeParameter;

		private HistogramRangeParameter _valueHistogramRangeParameter;
	}
}
