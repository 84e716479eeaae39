/*
 * Holds a watershed score-map parameter passed in by Prism navigation, together with the threshold
 * choices a view offers for it.
 */
using System.Collections.Generic;

using Prism.Mvvm;
using Prism.Regions;

using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class WaterShedScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private WaterShedScoreMapProcessingParameter waterShedScoreMapProcessingParameter;

        public WaterShedScoreMapProcessingParameter WaterShedScoreMapProcessingParameter
        {
            get => waterShedScoreMapProcessingParameter;
            set => SetProperty(ref waterShedScoreMapProcessingParameter, value);
        }

        /// <summary>
        /// Each list has eleven values from 0.0 to 1.0 in steps of 0.1. The upper and lower lists
        /// are separate instances holding the same values.
        /// </summary>
        public List<double> UpperThresholdList { get; } = new List<double> { 0.0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };
        public List<double> LowerThresholdList { get; } = new List<double> { 0.0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };


        /// <summary>
        /// The parameter stays null until the first navigation.
        /// </summary>
        public WaterShedScoreMapProcessingParameterViewModel()
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Each navigation replaces the parameter. A null context or a missing parameter
            // entry leaves it null.
            WaterShedScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<WaterShedScoreMapProcessingParameter>(nameof(WaterShedScoreMapProcessingParameter));
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance, so each navigation only replaces the
        /// parameter.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
