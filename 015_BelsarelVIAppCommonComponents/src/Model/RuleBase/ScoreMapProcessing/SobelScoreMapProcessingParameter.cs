/*
 * Holds the editable settings of a Sobel score map processing step: the derivative orders in x and
 * y and the kernel size. It can be built with defaults, from explicit values, or as a copy of a
 * core SobelScoreMapProcessing. Each setter raises PropertyChanged through SetProperty and then
 * reports the whole parameter through the base UpdateRuleBaseParameterEventArgs callback.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;
using static pf;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
	public class SobelScoreMapProcessingParameter : ScoreMapProcessingParameter
	{
		/// <summary>
		/// Defaults are first order in both directions with a kernel size of 3.
		/// </summary>
		public SobelScoreMapProcessingParameter() : base(Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Sobel)
		{
			this._xOrder = 1;
			this._yOrder = 1;
			this._kernelSize = 3;
		}

		/// <summary>
		/// The values are stored as given; this class does not check their ranges or whether the
		/// kernel size is odd.
		/// </summary>
		public SobelScoreMapProcessingParameter(int xOrder, int yOrder, int kernelSize) : base(Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Sobel)
		{
			this._xOrder = xOrder;
			this._yOrder = yOrder;
			this._kernelSize = kernelSize;
		}

		public SobelScoreMapProcessingParameter(Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.SobelScoreMapProcessing sobelScoreMapProcessing) : base(Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing.ScoreMapProcessingMethod.Sobel)
		{
			if (sobelScoreMapProcessing == null)
			{
				// Only the three integers are copied, so the new parameter keeps no link to
				// sobelScoreMapProcessing.
				throw new ArgumentNullException(ebh(52237));
			}
			this._xOrder = sobelScoreMapProcessing.XOrder;
			this._yOrder = sobelScoreMapProcessing.YOrder;
			this._kernelSize = sobelScoreMapProcessing.KernelSize;
		}

		public int XOrder
		{
			get
			{
				return this._xOrder;
			}
			set
			{
				// PropertyChanged fires only when the value differs, but the update callback below
				// runs on every assignment, with the base RuleBaseType and this object.
				base.SetProperty<int>(ref this._xOrder, value, ebh(53220));
				EventHandler<UpdateRuleBaseParameterEventArgs> updateRuleBaseParameterEventArgs = base.UpdateRuleBaseParameterEventArgs;
				if (updateRuleBaseParameterEventArgs != null)
				{
					updateRuleBaseParameterEventArgs(this, new UpdateRuleBaseParameterEventArgs(base.RuleBaseType, this));
				}
			}
		}

		public int YOrder
		{
			get
			{
				return this._yOrder;
			}
			set
			{
				// Same pattern as XOrder, for the y derivative order.
				base.SetProperty<int>(ref this._yOrder, value, ebh(52255));
				EventHandler<UpdateRuleBaseParameterEventArgs> updateRuleBaseParameterEventArgs = base.UpdateRuleBaseParameterEventArgs;
				if (updateRuleBaseParameterEventArgs != null)
				{
					updateRuleBaseParameterEventArgs(this, new UpdateRuleBaseParameterEventArgs(base.RuleBaseType, this));
				}
			}
		}

		public int KernelSize
		{
			get
			{
				return this._kernelSize;
			}
			set
			{
				// Same pattern again; listeners receive the whole parameter rather than the single
				// changed value.
				base.SetProperty<int>(ref this._kernelSize, value, ebh(52246));
				EventHandler<UpdateRuleBaseParameterEventArgs> updateRuleBaseParameterEventArgs = base.UpdateRuleBaseParameterEventArgs;
				if (updateRuleBaseParameterEventArgs != null)
				{
					updateRuleBaseParameterEventArgs(this, new UpdateRuleBaseParameterEventArgs(base.RuleBaseType, this));
				}
			}
		}

		private int _xOrder;

		private int _yOrder;

		private int _kernelSize;
	}
}
