/*
 * Exposes a bilateral filter parameter received through Prism region navigation to a view,
 * together with fixed lists of candidate values for its settings. Each arrival replaces the
 * parameter, and the view edits that same object through the property; this class makes no copy of
 * it.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
  public class BilateralImageProcessingParameterViewModel : BindableBase, INavigationAware
  {
    private BilateralImageProcessingParameter bilateralImageProcessingParameter;

    public BilateralImageProcessingParameter BilateralImageProcessingParameter
    {
      get
      {
        return this.bilateralImageProcessingParameter;
      }
      set
      {
        // SetProperty raises change notification only when the new reference differs from the
        // stored one, so navigating again with the same object does not refresh bindings.
        this.SetProperty<BilateralImageProcessingParameter>(ref this.bilateralImageProcessingParameter, value, pf.ebh(65507));
      }
    }

    /// <summary>
    /// Ten odd values, from 3 to 21 in steps of 2.
    /// </summary>
    public List<int> DList { get; } = new List<int>()
    {
      3,
      5,
      7,
      9,
      11,
      13,
      15,
      17,
      19,
      21
    };

    /// <summary>
    /// Seven choices from 0.1 to 100, alternating a 1 and a 5 in each power of ten.
    /// </summary>
    public List<double> SigmaSpaceList { get; } = new List<double>()
    {
      0.1,
      0.5,
      1.0,
      5.0,
      10.0,
      50.0,
      100.0
    };

    /// <summary>
    /// Holds the same seven values as SigmaSpaceList but in a separate list instance, so changing
    /// one list leaves the other intact.
    /// </summary>
    public List<double> SigmaColorList { get; } = new List<double>()
    {
      0.1,
      0.5,
      1.0,
      5.0,
      10.0,
      50.0,
      100.0
    };

    public BilateralImageProcessingParameterViewModel()
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      // A null context makes the null-conditional yield null, which clears the parameter.
      this.BilateralImageProcessingParameter = navigationContext?.Parameters.GetValue<BilateralImageProcessingParameter>(pf.ebh(64513));
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
      // Returning true lets Prism reuse this one instance for every navigation to the view, so
      // OnNavigatedTo swaps the parameter in place instead of a new view model being built.
      return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }
  }
}
