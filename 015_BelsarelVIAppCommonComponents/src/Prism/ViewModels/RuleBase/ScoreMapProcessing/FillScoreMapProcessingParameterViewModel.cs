/*
 * Edits the fill step's parameter from Prism navigation, showing its maximum area as text so a
 * localized "not set" label can stand beside fixed numbers. OnNavigatedTo converts the stored area
 * to text, and the text setter parses it back into the parameter.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class FillScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private FillScoreMapProcessingParameter fillScoreMapProcessingParameter;
        /// <summary>
        /// Fetched from the resources on every read; MaxAreaList captures it once at construction.
        /// </summary>
        private static string NotSet => new ResourceDictionaryReader().GetValue<string>("ML_Model_RuleBase_Blob_NotSet");
        private string maxAreaText;

        public FillScoreMapProcessingParameter FillScoreMapProcessingParameter
        {
            get { return fillScoreMapProcessingParameter; }
            set { SetProperty(ref fillScoreMapProcessingParameter, value); }
        }
        public string MaxAreaText
        {
            get { return maxAreaText; }
            set
            {
                SetProperty(ref maxAreaText, value);
                // "3000" stores 3000, while the NotSet label or any text that is not an integer
                // stores int.MinValue.
                FillScoreMapProcessingParameter.MaxArea = int.TryParse(maxAreaText, out var maxArea) && !double.IsInfinity(maxArea)
                    ? maxArea
                    : int.MinValue;
            }
        }
        public List<int> MinAreaList { get; } = new List<int>() { 0, 5, 10, 100, 500, 1000, 10000 };
        public List<string> MaxAreaList { get; } = new List<string>() { NotSet, "100", "1000", "2000", "3000", "4000" };
        public FillScoreMapProcessingParameterViewModel()
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            FillScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<FillScoreMapProcessingParameter>(nameof(FillScoreMapProcessingParameter));
            // Returns before MaxAreaText is set, because that setter writes into the parameter.
            if (FillScoreMapProcessingParameter == null) return;

            // Any negative area shows as NotSet and is written back as int.MinValue; an area of
            // 100 round-trips as 100.
            MaxAreaText = FillScoreMapProcessingParameter.MaxArea < 0 ? NotSet : FillScoreMapProcessingParameter.MaxArea.ToString();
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
