/*
 * Holds the GaussianImageProcessingParameter object that Prism navigation passes in, so the view
 * can bind to it and edit it. It also exposes fixed lists of kernel sizes and sigma values for the
 * view to offer as choices. The object it edits is the one held in the navigation parameters, not
 * a copy made here.
 */
using System.Collections.Generic;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
    public class GaussianImageProcessingParameterViewModel : BindableBase, INavigationAware
    {
        GaussianImageProcessingParameter gaussianImageProcessingParameter;
        public GaussianImageProcessingParameter GaussianImageProcessingParameter
        {
            get => gaussianImageProcessingParameter;
            set => SetProperty(ref gaussianImageProcessingParameter, value);
        }

        /// <summary>
        /// Odd sizes from 3 to 21 in steps of 2, the same set the Laplacian, Mean, Median and
        /// Opening view models offer.
        /// </summary>
        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };
        public List<double> SigmaList { get; } = new List<double>() { 0.1, 0.5, 1.0, 5.0, 10.0, 50.0, 100.0 };

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A null navigation context yields a null parameter. SetProperty raises
            // PropertyChanged only when the reference actually changes.
            GaussianImageProcessingParameter = navigationContext?.Parameters.GetValue<GaussianImageProcessingParameter>(nameof(GaussianImageProcessingParameter));
        }

        /// <summary>
        /// Returning true tells Prism to reuse this existing instance on every navigation to the
        /// view instead of creating a new one.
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
