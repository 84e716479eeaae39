/*
 * Pairs an alignment method with the processing object that carries it out, as one numbered rule
 * entry of type Alignment.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment
{
	[Serializable]
	[DataContract]
	[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
	public class AlignmentData : RuleBaseData
	{
		private AlignmentMethod _AlignmentMethod;
		[DataMember(Name = "alignmentMethod")]
		public AlignmentMethod AlignmentMethod
		{
			get
			{
				return this._AlignmentMethod;
			}
			set
			{
				this._AlignmentMethod = value;
			}
		}

		private IAlignmentProcessing _AlignmentProcessing;
		[DataMember(Name = "alignmentProcessing")]
		public IAlignmentProcessing AlignmentProcessing
		{
			get
			{
				return this._AlignmentProcessing;
			}
			set
			{
				this._AlignmentProcessing = value;
			}
		}

		/// <summary>
		/// The number goes to the base rule entry. AlignmentDataList compares it with its start and
		/// end numbers to decide whether this entry runs.
		/// </summary>
		public AlignmentData(AlignmentMethod alignmentMethod, IAlignmentProcessing alignmentProcessing, int number)
			: base(RuleBaseType.Alignment, number)
		{
			this._AlignmentMethod = alignmentMethod;
			this._AlignmentProcessing = alignmentProcessing;
		}
	}
}
