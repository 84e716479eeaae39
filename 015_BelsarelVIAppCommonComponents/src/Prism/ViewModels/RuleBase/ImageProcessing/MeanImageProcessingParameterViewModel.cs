/*
 * Holds the MeanImageProcessingParameter received through Prism navigation so the view can edit it
 * in place, and offers the kernel size choices.
 */
using System.Collections.Generic;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
    public class MeanImageProcessingParameterViewModel : BindableBase, INavigationAware
    {
        MeanImageProcessingParameter meanImageProcessingParameter;
        public MeanImageProcessingParameter MeanImageProcessingParameter
        {
            get => meanImageProcessingParameter;
            set => SetProperty(ref meanImageProcessingParameter, value);
        }

        /// <summary>
        /// Odd sizes from 3 to 21 only. Even sizes are not offered.
        /// </summary>
        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The parameter is looked up under its own property name. A null context gives null.
            MeanImageProcessingParameter = navigationContext?.Parameters.GetValue<MeanImageProcessingParameter>(nameof(MeanImageProcessingParameter));
        }

        /// <summary>
        /// Prism reuses this instance instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
