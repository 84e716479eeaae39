/*
 * Holds a Sobel score-map parameter passed in by Prism navigation, together with the fixed choices
 * a view offers for it.
 */
using System.Collections.Generic;

using Prism.Mvvm;
using Prism.Regions;

using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class SobelScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private SobelScoreMapProcessingParameter sobelScoreMapProcessingParameter;

        public SobelScoreMapProcessingParameter SobelScoreMapProcessingParameter
        {
            get => sobelScoreMapProcessingParameter;
            set => SetProperty(ref sobelScoreMapProcessingParameter, value);
        }

        /// <summary>
        /// Each axis offers derivative order 0 or 1, as the Sobel operator takes them.
        /// </summary>
        public List<int> XOrderList { get; } = new List<int> { 0, 1 };
        public List<int> YOrderList { get; } = new List<int> { 0, 1 };
        /// <summary>
        /// Only odd sizes from 3 to 21 are offered, so every kernel has a centre pixel.
        /// </summary>
        public List<int> KernelSizeList { get; } = new List<int> { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };


        /// <summary>
        /// The parameter stays null until the first navigation.
        /// </summary>
        public SobelScoreMapProcessingParameterViewModel()
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Each navigation replaces the parameter. A null context or a missing parameter
            // entry leaves it null.
            SobelScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<SobelScoreMapProcessingParameter>(nameof(SobelScoreMapProcessingParameter));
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
