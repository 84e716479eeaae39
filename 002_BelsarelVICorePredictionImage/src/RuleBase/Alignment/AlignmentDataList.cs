/*
 * Runs the alignment entries of the rule list whose number lies in the inclusive start-to-end
 * range, skipping entries whose method is None.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment
{
	[Serializable]
	[DataContract]
	public class AlignmentDataList : RuleBaseDataList
	{
		/// <summary>
		/// Each selected entry's processing is called with null, and the method itself returns
		/// null. The default bounds cover every int, so by default every entry runs.
		/// </summary>
		public override IRuleBaseOutputData Process(IRuleBaseInputData ruleBaseInputData, int startNumber = int.MinValue, int endNumber = int.MaxValue)
		{
			foreach (AlignmentData alignmentData in this.RuleBaseDatas.OfType<AlignmentData>())
			{
				if (alignmentData == null)
					continue;

				if (alignmentData.Number < startNumber)
					continue;

				if (alignmentData.Number > endNumber)
					continue;

				if (alignmentData.AlignmentMethod == AlignmentMethod.None)
					continue;

				alignmentData.AlignmentProcessing.Process(null);
			}

			return null;
		}

		/// <summary>
		/// Process reads no input, so there is none to make.
		/// </summary>
		public override IRuleBaseInputData CreateInputData(Preprocessing.ProcessingImageBuffer processingImageBuffer)
		{
			return null;
		}
	}
}
