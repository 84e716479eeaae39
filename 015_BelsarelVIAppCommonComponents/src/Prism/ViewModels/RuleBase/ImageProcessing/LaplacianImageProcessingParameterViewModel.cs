/*
 * Holds the LaplacianImageProcessingParameter that Prism navigation passes in, for the view to
 * bind to, and offers odd kernel sizes from 3 to 21. Edits go straight into the object taken from
 * the navigation parameters.
 */
using System.Collections.Generic;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
    public class LaplacianImageProcessingParameterViewModel : BindableBase, INavigationAware
    {
        LaplacianImageProcessingParameter laplacianImageProcessingParameter;
        public LaplacianImageProcessingParameter LaplacianImageProcessingParameter
        {
            get => laplacianImageProcessingParameter;
            set => SetProperty(ref laplacianImageProcessingParameter, value);
        }

        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The key is the property name. A null navigation context leaves the parameter null.
            LaplacianImageProcessingParameter = navigationContext?.Parameters.GetValue<LaplacianImageProcessingParameter>(nameof(LaplacianImageProcessingParameter));
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance for each navigation to the view.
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
