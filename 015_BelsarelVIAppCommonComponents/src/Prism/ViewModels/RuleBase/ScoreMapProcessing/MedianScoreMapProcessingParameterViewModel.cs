/*
 * Takes the median-filter parameter from Prism navigation and exposes ten odd kernel sizes, 3 to
 * 21, for a view to bind.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class MedianScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private MedianScoreMapProcessingParameter medianScoreMapProcessingParameter;

        public MedianScoreMapProcessingParameter MedianScoreMapProcessingParameter
        {
            get { return medianScoreMapProcessingParameter; }
            // Raises change notification so the view picks up the newly navigated object.
            set { SetProperty(ref medianScoreMapProcessingParameter, value); }
        }
        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };
        public MedianScoreMapProcessingParameterViewModel()
        {
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The key matches the property name; a null context yields null.
            MedianScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<MedianScoreMapProcessingParameter>(nameof(MedianScoreMapProcessingParameter));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // True makes Prism reuse this instance rather than create another.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
