/*
 * Carries a Prewitt score-map parameter from Prism navigation to a view for binding, and keeps no
 * choice lists or other state of its own.
 */
using Prism.Mvvm;
using Prism.Regions;

using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class PrewittScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private PrewittScoreMapProcessingParameter prewittScoreMapProcessingParameter;

        public PrewittScoreMapProcessingParameter PrewittScoreMapProcessingParameter
        {
            get => prewittScoreMapProcessingParameter;
            set => SetProperty(ref prewittScoreMapProcessingParameter, value);
        }

        /// <summary>
        /// Nothing is prepared here, and the parameter stays null until the first navigation.
        /// </summary>
        public PrewittScoreMapProcessingParameterViewModel()
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Each navigation replaces the parameter. A null context or a missing parameter
            // entry leaves it null.
            PrewittScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<PrewittScoreMapProcessingParameter>(nameof(PrewittScoreMapProcessingParameter));
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation to the view, so
        /// OnNavigatedTo swaps in the new parameter each time.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
