/*
 * Receives the Laplacian parameter through Prism navigation and exposes ten odd kernel sizes, 3 to
 * 21, for a view to bind.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class LaplacianScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private LaplacianScoreMapProcessingParameter laplacianScoreMapProcessingParameter;

        public LaplacianScoreMapProcessingParameter LaplacianScoreMapProcessingParameter
        {
            get { return laplacianScoreMapProcessingParameter; }
            // Change notification makes the bindings show the newly navigated object's values.
            set { SetProperty(ref laplacianScoreMapProcessingParameter, value); }
        }
        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };
        public LaplacianScoreMapProcessingParameterViewModel()
        {
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Null when the context is null; the sender must use the property name as the key.
            LaplacianScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<LaplacianScoreMapProcessingParameter>(nameof(LaplacianScoreMapProcessingParameter));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true keeps a single instance reused for this view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
