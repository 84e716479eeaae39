/*
 * Exposes a contrast smoothing parameter received through navigation to a view. It offers no value
 * lists, so the view binds to the parameter alone.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
  public class ContrastSmoothingImageProcessingParameterViewModel : BindableBase, INavigationAware
  {
    private ContrastSmoothingImageProcessingParameter contrastSmoothingImageProcessingParameter;

    public ContrastSmoothingImageProcessingParameter ContrastSmoothingImageProcessingParameter
    {
      get
      {
        return this.contrastSmoothingImageProcessingParameter;
      }
      set
      {
        this.SetProperty<ContrastSmoothingImageProcessingParameter>(ref this.contrastSmoothingImageProcessingParameter, value, pf.ebh(64181));
      }
    }

    public ContrastSmoothingImageProcessingParameterViewModel()
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      // Each navigation replaces the parameter. A null context sets it to null.
      this.ContrastSmoothingImageProcessingParameter = navigationContext?.Parameters.GetValue<ContrastSmoothingImageProcessingParameter>(pf.ebh(64195));
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
      // True lets Prism reuse this instance for every navigation to the view.
      return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }
  }
}
