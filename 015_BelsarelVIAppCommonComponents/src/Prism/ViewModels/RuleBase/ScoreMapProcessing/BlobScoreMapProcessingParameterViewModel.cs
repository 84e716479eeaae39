/*
 * Edits blob filter limits on a parameter received through Prism navigation. The maximum size and
 * area are shown as text, so a localized "not set" label can sit among the numeric choices. Text
 * and stored integers stay in step: the text setters parse into the parameter, and OnNavigatedTo
 * turns stored values back into text.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class BlobScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private BlobScoreMapProcessingParameter blobParameter;
        /// <summary>
        /// Read from the resources anew on each access; the list initializers capture the label
        /// once for each instance.
        /// </summary>
        private static string NotSet => new ResourceDictionaryReader().GetValue<string>("ML_Model_RuleBase_Blob_NotSet");
        private string maxSizeText;
        private string maxAreaText;

        public BlobScoreMapProcessingParameter BlobScoreMapProcessingParameter
        {
            get { return blobParameter; }
            set { SetProperty(ref blobParameter, value); }
        }
        public string MaxSizeText
        {
            get { return maxSizeText; }
            set
            {
                SetProperty(ref maxSizeText, value);
                // The result depends on int.TryParse. "1000" stores 1000, while the NotSet label
                // or any other non-integer text stores int.MinValue.
                BlobScoreMapProcessingParameter.MaxSize = int.TryParse(MaxSizeText, out var maxSize) && !double.IsInfinity(maxSize)
                    ? maxSize
                    : int.MinValue;
            }
        }
        public string MaxAreaText
        {
            get { return maxAreaText; }
            set
            {
                SetProperty(ref maxAreaText, value);
                BlobScoreMapProcessingParameter.MaxArea = int.TryParse(maxAreaText, out var maxArea) && !double.IsInfinity(maxArea)
                    ? maxArea
                    : int.MinValue;
            }
        }
        public List<int> MinSizeList { get; } = new List<int>() { 0, 5, 10, 100, 200, 500 };
        /// <summary>
        /// The NotSet label comes first, followed by three numeric limits as strings.
        /// </summary>
        public List<string> MaxSizeList { get; } = new List<string>() { NotSet, "100", "1000", "2000" };
        public List<int> MinAreaList { get; } = new List<int>() { 0, 5, 10, 100, 500, 1000, 10000 };
        public List<string> MaxAreaList { get; } = new List<string>() { NotSet, "100", "1000", "2000", "3000", "4000" };
        public BlobScoreMapProcessingParameterViewModel()
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            BlobScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<BlobScoreMapProcessingParameter>(nameof(BlobScoreMapProcessingParameter));

            // The parameter must be assigned before the text properties, since their setters write
            // into it.
            if (BlobScoreMapProcessingParameter == null) return;

            // A negative limit is shown as NotSet. Traced: MaxSize -5 becomes NotSet, which the
            // setter stores back as int.MinValue, while 2000 becomes "2000" and stays 2000.
            MaxSizeText = BlobScoreMapProcessingParameter.MaxSize < 0 ? NotSet : BlobScoreMapProcessingParameter.MaxSize.ToString();
            MaxAreaText = BlobScoreMapProcessingParameter.MaxArea < 0 ? NotSet : BlobScoreMapProcessingParameter.MaxArea.ToString();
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
