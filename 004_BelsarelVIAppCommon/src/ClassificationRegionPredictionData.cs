/*
 * Plain holder for one region's prediction: its ROI, the best class name and score, and per-class
 * scores keyed by class name.
 */
using System.Collections.Generic;

using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common
{
	public class ClassificationRegionPredictionData
	{
		public IBoundingBox ROI { get; set; }
		public string BestClassName { get; set; }
		public double BestScore { get; set; }
		public IReadOnlyDictionary<string, double> ClassScores { get; set; }
	}
}
