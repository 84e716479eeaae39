/*
 * Holds a brightness-and-contrast parameter taken from navigation so a view can edit it, along
 * with fixed candidate lists for each of the two settings.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
  public class BrightnessAndContrastImageProcessingParameterViewModel : BindableBase, INavigationAware
  {
    private BrightnessAndContrastImageProcessingParameter brightnessAndContrastImageProcessingParameter;

    public BrightnessAndContrastImageProcessingParameter BrightnessAndContrastImageProcessingParameter
    {
      get
      {
        return this.brightnessAndContrastImageProcessingParameter;
      }
      set
      {
        this.SetProperty<BrightnessAndContrastImageProcessingParameter>(ref this.brightnessAndContrastImageProcessingParameter, value, pf.ebh(64940));
      }
    }

    /// <summary>
    /// Seventeen values symmetric around 0, doubling from ±1 to ±64 and ending at ±127.
    /// </summary>
    public List<double> BrightnessList { get; } = new List<double>()
    {
      -127.0,
      -64.0,
      -32.0,
      -16.0,
      -8.0,
      -4.0,
      -2.0,
      -1.0,
      0.0,
      1.0,
      2.0,
      4.0,
      8.0,
      16.0,
      32.0,
      64.0,
      127.0
    };

    /// <summary>
    /// Seven positive values from 0.1 to 5, with 1.0 among them.
    /// </summary>
    public List<double> ContrastList { get; } = new List<double>()
    {
      0.1,
      0.5,
      1.0,
      2.0,
      3.0,
      4.0,
      5.0
    };

    public BrightnessAndContrastImageProcessingParameterViewModel()
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      // Replaces the parameter on every navigation. A null context sets it to null.
      this.BrightnessAndContrastImageProcessingParameter = navigationContext?.Parameters.GetValue<BrightnessAndContrastImageProcessingParameter>(pf.ebh(65022));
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
