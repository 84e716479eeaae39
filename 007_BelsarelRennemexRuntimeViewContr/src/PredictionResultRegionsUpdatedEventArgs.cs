/*
 * Event data carrying the updated sortable collection of prediction regions. It is passed on as
 * given, with no copy and no null check.
 */
using System;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    public class PredictionResultRegionsUpdatedEventArgs : EventArgs
    {
        #region constructors

        public PredictionResultRegionsUpdatedEventArgs(
            SortableObservableCollection<PredictionResultRegion> predictionResultRegions)
        {
            PredictionResultRegions = predictionResultRegions;
        }

        #endregion

        #region properties

        public SortableObservableCollection<PredictionResultRegion> PredictionResultRegions { get; private set; }

        #endregion
    }
}
