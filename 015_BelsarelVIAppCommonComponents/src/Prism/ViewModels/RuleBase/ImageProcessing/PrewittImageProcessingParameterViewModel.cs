/*
 * Stores the PrewittImageProcessingParameter that Prism navigation passes in under its property
 * name, for the view to bind to. A null context stores null, and the instance is reused for every
 * navigation.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
    public class PrewittImageProcessingParameterViewModel : BindableBase, INavigationAware
    {
        PrewittImageProcessingParameter prewittImageProcessingParameter;
        public PrewittImageProcessingParameter PrewittImageProcessingParameter
        {
            get => prewittImageProcessingParameter;
            set => SetProperty(ref prewittImageProcessingParameter, value);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            PrewittImageProcessingParameter = navigationContext?.Parameters.GetValue<PrewittImageProcessingParameter>(nameof(PrewittImageProcessingParameter));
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
