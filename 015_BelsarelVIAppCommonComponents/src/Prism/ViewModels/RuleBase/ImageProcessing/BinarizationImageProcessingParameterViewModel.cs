/*
 * Binds a fixed-threshold binarization parameter, delivered through navigation, to a view and
 * supplies eleven threshold choices from 0.0 to 1.0 in steps of 0.1.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
  public class BinarizationImageProcessingParameterViewModel : BindableBase, INavigationAware
  {
    private BinarizationImageProcessingParameter binarizationImageProcessingParameter;

    public BinarizationImageProcessingParameter BinarizationImageProcessingParameter
    {
      get
      {
        return this.binarizationImageProcessingParameter;
      }
      set
      {
        this.SetProperty<BinarizationImageProcessingParameter>(ref this.binarizationImageProcessingParameter, value, pf.ebh(64748));
      }
    }

    public List<double> ThresholdList { get; } = new List<double>()
    {
      0.0,
      0.1,
      0.2,
      0.3,
      0.4,
      0.5,
      0.6,
      0.7,
      0.8,
      0.9,
      1.0
    };

    public BinarizationImageProcessingParameterViewModel()
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      // Every arrival replaces the parameter. A null context leaves it null, while the threshold
      // list is unaffected.
      this.BinarizationImageProcessingParameter = navigationContext?.Parameters.GetValue<BinarizationImageProcessingParameter>(pf.ebh(64769));
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
      // True keeps this one instance for every repeat navigation to the view.
      return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }
  }
}
