/*
 * Takes the Gaussian smoothing parameter from Prism navigation and lists the kernel sizes and
 * sigma values that a view offers for it.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class GaussianScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private GaussianScoreMapProcessingParameter gaussianScoreMapProcessingParameter;

        public GaussianScoreMapProcessingParameter GaussianScoreMapProcessingParameter
        {
            get { return gaussianScoreMapProcessingParameter; }
            set { SetProperty(ref gaussianScoreMapProcessingParameter, value); }
        }
        /// <summary>
        /// Ten odd sizes from 3 to 21.
        /// </summary>
        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };
        /// <summary>
        /// Seven values spanning 0.1 to 100.
        /// </summary>
        public List<double> SigmaList { get; } = new List<double>() { 0.1, 0.5, 1.0, 5.0, 10, 50.0, 100.0 };
        public GaussianScoreMapProcessingParameterViewModel()
        {
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The key must equal the property name; a null context gives null.
            GaussianScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<GaussianScoreMapProcessingParameter>(nameof(GaussianScoreMapProcessingParameter));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // True lets Prism reuse this instance for each navigation here.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
