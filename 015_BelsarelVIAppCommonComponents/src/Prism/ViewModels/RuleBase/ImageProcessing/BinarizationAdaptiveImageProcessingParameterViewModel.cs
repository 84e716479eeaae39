/*
 * Binds an adaptive binarization parameter to a view, offering fixed block-size and C choices plus
 * a pick list of the two adaptive threshold types with display text from the resource dictionary.
 * The constructor builds the type list and preselects its first entry. OnNavigatedTo then installs
 * the parameter from navigation and moves the selection to the entry matching the parameter's
 * stored type. Setting the selection writes the chosen type back into the parameter, so a
 * parameter must be assigned before the selection setter runs.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Data;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
  public class BinarizationAdaptiveImageProcessingParameterViewModel : BindableBase, INavigationAware
  {
    private BinarizationAdaptiveImageProcessingParameter binarizationAdaptiveImageProcessingParameter;
    /// <summary>
    /// Built once in the constructor with Mean first and Gaussian second, and never replaced
    /// afterwards.
    /// </summary>
    private readonly List<AdaptiveThresholdTypeViewModel> adaptiveThresholdTypeViewModels;
    private AdaptiveThresholdTypeViewModel selectedAdaptiveThresholdTypeViewModel;

    public BinarizationAdaptiveImageProcessingParameter BinarizationAdaptiveImageProcessingParameter
    {
      get
      {
        return this.binarizationAdaptiveImageProcessingParameter;
      }
      set
      {
        this.SetProperty<BinarizationAdaptiveImageProcessingParameter>(ref this.binarizationAdaptiveImageProcessingParameter, value, pf.ebh(64551));
      }
    }

    public List<AdaptiveThresholdTypeViewModel> AdaptiveThresholdTypeViewModels
    {
      get
      {
        return this.adaptiveThresholdTypeViewModels;
      }
    }

    public AdaptiveThresholdTypeViewModel SelectedAdaptiveThresholdTypeViewModel
    {
      get
      {
        return this.selectedAdaptiveThresholdTypeViewModel;
      }
      set
      {
        this.SetProperty<AdaptiveThresholdTypeViewModel>(ref this.selectedAdaptiveThresholdTypeViewModel, value, pf.ebh(64624));
        // Runs after SetProperty even when the value did not change, and it dereferences the
        // parameter, so it relies on a parameter already being assigned.
        this.BinarizationAdaptiveImageProcessingParameter.AdaptiveThresholdType = this.selectedAdaptiveThresholdTypeViewModel.AdaptiveThresholdType;
      }
    }

    /// <summary>
    /// Ten odd values, from 3 to 21 in steps of 2.
    /// </summary>
    public List<int> BlockSizeList { get; } = new List<int>()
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
    /// Seven values: 0, then 0.5, then whole numbers 1 through 5.
    /// </summary>
    public List<double> CList { get; } = new List<double>()
    {
      0.0,
      0.5,
      1.0,
      2.0,
      3.0,
      4.0,
      5.0
    };

    public BinarizationAdaptiveImageProcessingParameterViewModel()
    {
      // Both display strings are read from the resource dictionary before the entries are built,
      // so the list shows that text rather than the enum names.
      ResourceDictionaryReader dictionaryReader = new ResourceDictionaryReader(null);
      string str1 = dictionaryReader.GetValue<string>(pf.ebh(64651));
      string str2 = dictionaryReader.GetValue<string>(pf.ebh(64689));
      this.adaptiveThresholdTypeViewModels = new List<AdaptiveThresholdTypeViewModel>()
      {
        new AdaptiveThresholdTypeViewModel(AdaptiveThresholdType.Mean, str1),
        new AdaptiveThresholdTypeViewModel(AdaptiveThresholdType.Gaussian, str2)
      };
      // Assigns the field directly and bypasses the property setter, because no parameter exists
      // yet for the setter to write into.
      this.selectedAdaptiveThresholdTypeViewModel = Enumerable.First<AdaptiveThresholdTypeViewModel>((IEnumerable<AdaptiveThresholdTypeViewModel>) this.adaptiveThresholdTypeViewModels);
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      this.BinarizationAdaptiveImageProcessingParameter = navigationContext?.Parameters.GetValue<BinarizationAdaptiveImageProcessingParameter>(pf.ebh(64723));
      // Without a parameter the selection stays as it was, which is the first entry on the first
      // navigation.
      if (this.BinarizationAdaptiveImageProcessingParameter == null)
        return;
      // Picks the first entry whose type equals the parameter's. Going through the property setter
      // notifies the view and writes the same type back. If no entry matches, the previous
      // selection remains but is not written into the new parameter.
      foreach (AdaptiveThresholdTypeViewModel thresholdTypeViewModel in Enumerable.Where<AdaptiveThresholdTypeViewModel>((IEnumerable<AdaptiveThresholdTypeViewModel>) this.adaptiveThresholdTypeViewModels, (Func<AdaptiveThresholdTypeViewModel, bool>) (adaptiveThresholdTypeViewModel => adaptiveThresholdTypeViewModel.AdaptiveThresholdType == this.BinarizationAdaptiveImageProcessingParameter.AdaptiveThresholdType)))
      {
        this.SelectedAdaptiveThresholdTypeViewModel = thresholdTypeViewModel;
        break;
      }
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
