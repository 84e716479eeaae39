/*
 * Event data carrying the prediction region that was selected. It is created only inside this
 * assembly.
 */
using System;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    public class PredictionResultRegionSelectedEventArgs : EventArgs
    {
        #region constructors

        internal PredictionResultRegionSelectedEventArgs(PredictionResultRegion region)
        {
            SelectedRegion = region;
        }

        #endregion

        #region properties

        public PredictionResultRegion SelectedRegion { get; private set; }

        #endregion
    }
}
