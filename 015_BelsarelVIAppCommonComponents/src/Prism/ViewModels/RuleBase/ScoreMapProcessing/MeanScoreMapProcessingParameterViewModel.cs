/*
 * Receives the mean-filter parameter through Prism navigation and offers ten odd kernel sizes, 3
 * to 21, for binding.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class MeanScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private MeanScoreMapProcessingParameter meanScoreMapProcessingParameter;

        public MeanScoreMapProcessingParameter MeanScoreMapProcessingParameter
        {
            get { return meanScoreMapProcessingParameter; }
            // Notifies bindings so the view shows the new object's values.
            set { SetProperty(ref meanScoreMapProcessingParameter, value); }
        }
        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };
        public MeanScoreMapProcessingParameterViewModel()
        {
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The lookup key is the property name; a null context results in null.
            MeanScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<MeanScoreMapProcessingParameter>(nameof(MeanScoreMapProcessingParameter));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // True lets Prism reuse this instance on every navigation here.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
