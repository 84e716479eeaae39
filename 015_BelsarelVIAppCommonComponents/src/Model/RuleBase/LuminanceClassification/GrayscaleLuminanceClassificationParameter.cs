/*
 * Holds the editable settings of a grayscale luminance classification rule: one histogram range
 * plus the base class's ClassName, built either from defaults or from a core
 * GrayscaleLuminanceClassification. Both constructors connect the range's Updated callback to the
 * base UpdateHistogramRangeParameter handler and subscribe the base UpdateClass handler to the
 * shared TaskData's ClassUpdated. Edits inside the range therefore reach the base class, while
 * assigning a whole new range raises UpdateRuleBaseParameterEventArgs directly.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using System;
using static pf;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification
{
	public class GrayscaleLuminanceClassificationParameter : LuminanceClassificationParameter
	{
		public GrayscaleLuminanceClassificationParameter(TaskData taskData) : base(Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification.LuminanceClassificationMethod.GrayScale)
		{
			// The base constructor has already run when this check throws; TaskData cannot be null
			// because the last line subscribes to its ClassUpdated delegate.
			this._taskData = taskData ?? throw new ArgumentNullException(ebh(52368));
			this._grayScaleHistogramRangeParameter = new HistogramRangeParameter();
			// Delegate.Combine keeps any handlers already on Updated, and with none it returns
			// just the new one.
			this._grayScaleHistogramRangeParameter.Updated = (EventHandler)Delegate.Combine(this._grayScaleHistogramRangeParameter.Updated, new EventHandler(this.UpdateHistogramRangeParameter));
			// From here on TaskData holds a reference to this object through ClassUpdated, so the
			// object stays reachable and keeps receiving class updates for as long as TaskData
			// does.
			this._taskData.ClassUpdated = (EventHandler<UpdateClassEventArgs>)Delegate.Combine(this._taskData.ClassUpdated, new EventHandler<UpdateClassEventArgs>(this.UpdateClass));
		}

		public GrayscaleLuminanceClassificationParameter(TaskData taskData, Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification.GrayscaleLuminanceClassification grayscaleLuminanceClassification) : base(Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification.LuminanceClassificationMethod.GrayScale)
		{
			// The classification is checked before taskData, so when both arguments are null this
			// check is the one that throws.
			if (grayscaleLuminanceClassification == null)
			{
				throw new ArgumentNullException(ebh(52361));
			}
			this._taskData = taskData ?? throw new ArgumentNullException(ebh(52398));
			// The range copies the core GrayScaleHistogramRange values, so later edits here leave
			// the core object unchanged.
			this._grayScaleHistogramRangeParameter = new HistogramRangeParameter(grayscaleLuminanceClassification.GrayScaleHistogramRange);
			this._grayScaleHistogramRangeParameter.Updated = (EventHandler)Delegate.Combine(this._grayScaleHistogramRangeParameter.Updated, new EventHandler(this.UpdateHistogramRangeParameter));
			this.ClassName = grayscaleLuminanceClassification.ClassName;
			this._taskData.ClassUpdated = (EventHandler<UpdateClassEventArgs>)Delegate.Combine(this._taskData.ClassUpdated, new EventHandler<UpdateClassEventArgs>(this.UpdateClass));
		}

		public TaskData TaskData
		{
			get
			{
				return this._taskData;
			}
		}

		public HistogramRangeParameter GrayScaleHistogramRangeParameter
		{
			get
			{
				return this._grayScaleHistogramRangeParameter;
			}
			set
			{
				// SetProperty raises PropertyChanged only when the reference differs, but the
				// notification below runs on every assignment, including one that assigns the same
				// range again.
				base.SetProperty<HistogramRangeParameter>(ref this._grayScaleHistogramRangeParameter, value, ebh(52339));
				EventHandler<UpdateRuleBaseParameterEventArgs> updateRuleBaseParameterEventArgs = base.UpdateRuleBaseParameterEventArgs;
				if (updateRuleBaseParameterEventArgs != null)
				{
					updateRuleBaseParameterEventArgs(this, new UpdateRuleBaseParameterEventArgs(base.RuleBaseType, this));
				}
			}
		}

		private TaskData _taskData;

		private HistogramRangeParameter _grayScaleHistogramRangeParameter;
	}
}
