/*
 * Supplies a gamma parameter from navigation to a view, plus eight ascending gamma choices from
 * 0.01 to 6.9.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
  public class GammaImageProcessingParameterViewModel : BindableBase, INavigationAware
  {
    private GammaImageProcessingParameter gammaImageProcessingParameter;

    public GammaImageProcessingParameter GammaImageProcessingParameter
    {
      get
      {
        return this.gammaImageProcessingParameter;
      }
      set
      {
        this.SetProperty<GammaImageProcessingParameter>(ref this.gammaImageProcessingParameter, value, pf.ebh(63623));
      }
    }

    public List<double> GammaList { get; } = new List<double>()
    {
      0.01,
      0.2,
      0.5,
      1.0,
      1.5,
      2.0,
      5.0,
      6.9
    };

    public GammaImageProcessingParameterViewModel()
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      // Each arrival replaces the parameter. A null context clears it.
      this.GammaImageProcessingParameter = navigationContext?.Parameters.GetValue<GammaImageProcessingParameter>(pf.ebh(63649));
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
      // True lets Prism reuse this one instance across navigations.
      return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }
  }
}
