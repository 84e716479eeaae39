/*
 * Receives the binarization parameter through Prism navigation and exposes eleven threshold
 * choices, 0.0 to 1.0 in steps of 0.1, for a view to bind.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class BinarizationScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private BinarizationScoreMapProcessingParameter binarizationParameter;

        public BinarizationScoreMapProcessingParameter BinarizationScoreMapProcessingParameter
        {
            get { return binarizationParameter; }
            set { 
                // Notifies bindings so the view shows the newly navigated object's values.
                SetProperty(ref binarizationParameter, value);
            }
        }
        public List<double> ThresholdList { get; } = new List<double>() { 0.0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };
        public BinarizationScoreMapProcessingParameterViewModel()
        {
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The lookup key is the property name; a null context yields null.
            BinarizationScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<BinarizationScoreMapProcessingParameter>(nameof(BinarizationScoreMapProcessingParameter));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // True keeps one instance reused across navigations to this view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
