/*
 * Holds one editable histogram range (minimum and maximum border, an IsOutRange flag and a rate
 * border) for binding in the UI. It is built either with defaults or as a value copy of a core
 * HistogramRange, and ToHistogramRange turns the current values back into a new core object. Every
 * setter raises PropertyChanged through SetProperty and then calls the Updated callback, which the
 * luminance classification parameters use to hear about edits.
 */
using Belsarel.VI.Core.Data;
using Prism.Mvvm;
using System;
using static pf;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification
{
	public class HistogramRangeParameter : BindableBase
	{
		/// <summary>
		/// Defaults span the whole 0.0 to 1.0 border range with IsOutRange false and a rate border
		/// of 0.0.
		/// </summary>
		public HistogramRangeParameter()
		{
			this._minBorder = 0.0;
			this._maxBorder = 1.0;
			this._isOutRange = false;
			this._rateBorder = 0.0;
		}

		public HistogramRangeParameter(Belsarel.VI.Core.Data.HistogramRange histogramRange)
		{
			// Only the four values are copied, so the new object keeps no link to histogramRange.
			if (histogramRange == null)
			{
				throw new ArgumentNullException(ebh(52477));
			}
			this._minBorder = histogramRange.MinBorder;
			this._maxBorder = histogramRange.MaxBorder;
			this._isOutRange = histogramRange.IsOutRange;
			this._rateBorder = histogramRange.RateBorder;
		}

		/// <summary>
		/// Each call returns a fresh snapshot; changing this object afterwards does not alter a
		/// range returned earlier.
		/// </summary>
		public Belsarel.VI.Core.Data.HistogramRange ToHistogramRange()
		{
			return new Belsarel.VI.Core.Data.HistogramRange(this._minBorder, this._maxBorder, this._isOutRange, this._rateBorder);
		}

		/// <summary>
		/// Updated is a settable delegate property rather than an event, so any holder can replace
		/// or clear the handlers others have combined onto it.
		/// </summary>
		public EventHandler Updated { get; set; }

		public double MinBorder
		{
			get
			{
				return this._minBorder;
			}
			set
			{
				// PropertyChanged fires only if the value differs, but Updated is called on every
				// assignment, even with an equal value.
				base.SetProperty<double>(ref this._minBorder, value, ebh(52391));
				EventHandler updated = this.Updated;
				if (updated != null)
				{
					updated(this, EventArgs.Empty);
				}
			}
		}

		public double MaxBorder
		{
			get
			{
				return this._maxBorder;
			}
			set
			{
				base.SetProperty<double>(ref this._maxBorder, value, ebh(52445));
				EventHandler updated = this.Updated;
				if (updated != null)
				{
					updated(this, EventArgs.Empty);
				}
			}
		}

		public bool IsOutRange
		{
			get
			{
				return this._isOutRange;
			}
			set
			{
				base.SetProperty<bool>(ref this._isOutRange, value, ebh(52427));
				EventHandler updated = this.Updated;
				if (updated != null)
				{
					updated(this, EventArgs.Empty);
				}
			}
		}

		public double RateBorder
		{
			get
			{
				return this._rateBorder;
			}
			set
			{
				base.SetProperty<double>(ref this._rateBorder, value, ebh(52422));
				EventHandler updated = this.Updated;
				if (updated != null)
				{
					updated(this, EventArgs.Empty);
				}
			}
		}

		private double _minBorder;

		private double _maxBorder;

		private bool _isOutRange;

		private double _rateBorder;
	}
}
