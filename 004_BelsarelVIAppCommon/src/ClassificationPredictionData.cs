/*
 * Holds a classification prediction as a list of scored regions. It maps a query box to the region
 * whose ROI GetContainsCenterPointBoundingBox picks from all region ROIs, and returns that region
 * or its best class name. Null or empty Regions, or no pick, give null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common
{
    public class ClassificationPredictionData : PredictionData
	{
		public IList<ClassificationRegionPredictionData> Regions { get; private set; } = new List<ClassificationRegionPredictionData>();

		public ClassificationPredictionData() : 
			base()
		{
			PredictionType = TaskType.Classification;
		}

		/// <summary>
		/// Chains to the parameterless constructor so PredictionType is set to Classification here
		/// too.
		/// </summary>
		public ClassificationPredictionData(IList<ClassificationRegionPredictionData> regions) :
			this()
		{
			Regions = regions ?? throw new ArgumentNullException(nameof(regions));
		}

		public string GetNearestBestClassName(IBoundingBox boundingBox)
		{
			ClassificationRegionPredictionData nearestData = GetNearestClassificationRegionPredictionData(boundingBox);

			if (!(nearestData is null))
				return nearestData.BestClassName;

			return null;
		}

		public ClassificationRegionPredictionData GetNearestClassificationRegionPredictionData(IBoundingBox boundingBox)
		{
			if (boundingBox is null)
				throw new ArgumentNullException(nameof(boundingBox));

			if (Regions?.Any() == true)
			{
				// The ROIs are collected into a list in region order.
				List<IBoundingBox> boundingBoxs = Regions.Select(data => data.ROI).ToList();

				IBoundingBox data = boundingBox.GetContainsCenterPointBoundingBox(boundingBoxs);

				if (!(data is null))
					return FindClassificationRegionPredictionData(data);
			}

			return null;
		}

		private ClassificationRegionPredictionData FindClassificationRegionPredictionData(IBoundingBox boundingBox)
		{
			if (!(Regions is null))
			{
				// Matches by Equal; when several regions share an equal ROI, the first in list
				// order is returned.
				ClassificationRegionPredictionData data = Regions.FirstOrDefault(data => data.ROI.Equal(boundingBox));

				if (!(data is null))
					return data;
			}

			return null;
		}
	}
}
