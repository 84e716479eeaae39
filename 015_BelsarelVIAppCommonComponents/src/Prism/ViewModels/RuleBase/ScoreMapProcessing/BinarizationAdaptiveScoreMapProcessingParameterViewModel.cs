/*
 * Edits the adaptive binarization parameter passed in by Prism navigation, pairing each
 * AdaptiveThresholdType with a localized label for a selection list. The constructor builds two
 * entries and preselects Mean. OnNavigatedTo then loads the parameter and moves the selection to
 * the entry that matches its stored type. After that, each selection change is written straight
 * into the parameter's AdaptiveThresholdType. Fixed block-size and C option lists are exposed next
 * to it.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.Core.Data;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class BinarizationAdaptiveScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private BinarizationAdaptiveScoreMapProcessingParameter binarizationAdaptiveParameter;
        /// <summary>
        /// Built once in the constructor with Mean first and Gauss second; it is readonly, so the
        /// offered entries stay the same for the instance's lifetime.
        /// </summary>
        private readonly List<AdaptiveThresholdTypeViewModel> adaptiveThresholdTypeViewModels;
        private AdaptiveThresholdTypeViewModel selectedAdaptiveThresholdTypeViewModel;

        public BinarizationAdaptiveScoreMapProcessingParameter BinarizationAdaptiveScoreMapProcessingParameter
        {
            get { return binarizationAdaptiveParameter; }
            set { SetProperty(ref binarizationAdaptiveParameter, value); }
        }
        public List<AdaptiveThresholdTypeViewModel> AdaptiveThresholdTypeViewModels => adaptiveThresholdTypeViewModels;
        public AdaptiveThresholdTypeViewModel SelectedAdaptiveThresholdTypeViewModel
        {
            // Starts as the Mean entry from the constructor until navigation selects another.
            get { return selectedAdaptiveThresholdTypeViewModel; }
            set
            {
                SetProperty(ref selectedAdaptiveThresholdTypeViewModel, value);
                // Requires the parameter to be assigned; the type is written even when SetProperty
                // found the same entry.
                BinarizationAdaptiveScoreMapProcessingParameter.AdaptiveThresholdType = selectedAdaptiveThresholdTypeViewModel.AdaptiveThresholdType;
            }
        }
        /// <summary>
        /// Ten odd sizes, 3 to 21.
        /// </summary>
        public List<int> BlockSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };
        public List<double> CList { get; } = new List<double>() { 0.0, 0.5, 1.0, 2.0, 3.0, 4.0, 5.0 };
        public BinarizationAdaptiveScoreMapProcessingParameterViewModel()
        {
            var resourceDictionaryReader = new ResourceDictionaryReader();
            var meanC = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_ThresholdAdaptiveForImage_MeanC");
            var gaussian = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_ThresholdAdaptiveForImage_Gaussian");
            adaptiveThresholdTypeViewModels = new List<AdaptiveThresholdTypeViewModel>()
            {
                    new AdaptiveThresholdTypeViewModel(AdaptiveThresholdType.Mean, meanC),
                    new AdaptiveThresholdTypeViewModel(AdaptiveThresholdType.Gauss, gaussian),
            };

            // Assigned through the field rather than the setter, because no parameter exists yet
            // to receive the type.
            selectedAdaptiveThresholdTypeViewModel = adaptiveThresholdTypeViewModels.First();
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            BinarizationAdaptiveScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<BinarizationAdaptiveScoreMapProcessingParameter>(nameof(BinarizationAdaptiveScoreMapProcessingParameter));

            // With no parameter the method stops here and the earlier selection stays.
            if (BinarizationAdaptiveScoreMapProcessingParameter == null) return;

            // Selects the first entry whose type equals the stored one and stops. For example, a
            // stored Gauss selects the second entry and writes Gauss back, so the object ends as
            // it arrived. If nothing matches, the selection is left unchanged.
            foreach (var adaptiveThresholdTypeViewModel in adaptiveThresholdTypeViewModels.Where(adaptiveThresholdTypeViewModel => adaptiveThresholdTypeViewModel.AdaptiveThresholdType == BinarizationAdaptiveScoreMapProcessingParameter.AdaptiveThresholdType))
            {
                SelectedAdaptiveThresholdTypeViewModel = adaptiveThresholdTypeViewModel;
                break;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
