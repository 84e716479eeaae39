/*
 * Holds the bilateral-filter parameter that a Prism region navigation hands in, and supplies fixed
 * option lists for D, space sigma and color sigma that a view can bind to. The parameter is
 * assigned only in OnNavigatedTo.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class BilateralScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private BilateralScoreMapProcessingParameter bilateralScoreMapProcessingParameter;

        public BilateralScoreMapProcessingParameter BilateralScoreMapProcessingParameter
        {
            get { return bilateralScoreMapProcessingParameter; }
            // SetProperty raises change notification, so bindings re-read the values of the newly
            // navigated object.
            set { SetProperty(ref bilateralScoreMapProcessingParameter, value); }
        }
        /// <summary>
        /// Ten odd values from 3 to 21.
        /// </summary>
        public List<int> DList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };
        public List<double> SigmaSpaceList { get; } = new List<double>() { 0.1, 0.5, 1.0, 5.0, 10, 50.0, 100.0 };
        public List<double> SigmaColorList { get; } = new List<double>() { 0.1, 0.5, 1.0, 5.0, 10, 50.0, 100.0 };
        public BilateralScoreMapProcessingParameterViewModel()
        {
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Gives null when the context is null; the sender must store the object under the
            // property's own name.
            BilateralScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<BilateralScoreMapProcessingParameter>(nameof(BilateralScoreMapProcessingParameter));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for each navigation to the view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
