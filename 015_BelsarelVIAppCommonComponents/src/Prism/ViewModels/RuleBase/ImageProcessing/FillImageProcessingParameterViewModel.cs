/*
 * Edits a fill parameter's area limits from a view. The maximum is handled as text so a no-limit
 * label can be offered alongside fixed choices. The text setter parses into MaxArea and stores
 * int.MinValue when parsing fails. OnNavigatedTo maps a negative stored MaxArea back to the label.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
  public class FillImageProcessingParameterViewModel : BindableBase, INavigationAware
  {
    private FillImageProcessingParameter fillImageProcessingParameter;
    private string maxAreaText;

    /// <summary>
    /// Read from the resource dictionary on each access. It is static so the MaxAreaList
    /// initializer can use it.
    /// </summary>
    private static string NoLimitName
    {
      get
      {
        return new ResourceDictionaryReader(null).GetValue<string>(pf.ebh(63533));
      }
    }

    public FillImageProcessingParameter FillImageProcessingParameter
    {
      get
      {
        return this.fillImageProcessingParameter;
      }
      set
      {
        this.SetProperty<FillImageProcessingParameter>(ref this.fillImageProcessingParameter, value, pf.ebh(63582));
      }
    }

    public string MaxAreaText
    {
      get
      {
        return this.maxAreaText;
      }
      set
      {
        this.SetProperty<string>(ref this.maxAreaText, value, pf.ebh(63611));
        int result;
        // Example: "1000" stores 1000, while text that int.TryParse rejects stores int.MinValue.
        // The parameter must be assigned before this setter runs.
        this.FillImageProcessingParameter.MaxArea = !int.TryParse(this.maxAreaText, out result) || double.IsInfinity((double) result) ? int.MinValue : result;
      }
    }

    public List<int> MinAreaList { get; } = new List<int>()
    {
      0,
      5,
      10,
      100,
      500,
      1000,
      10000
    };

    /// <summary>
    /// The no-limit label comes first. The remaining entries are parsed by the MaxAreaText setter
    /// when chosen.
    /// </summary>
    public List<string> MaxAreaList { get; } = new List<string>()
    {
      FillImageProcessingParameterViewModel.NoLimitName,
      pf.ebh(63607),
      pf.ebh(63595),
      pf.ebh(63599),
      pf.ebh(63584),
      pf.ebh(63584)
    };

    public FillImageProcessingParameterViewModel()
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      this.FillImageProcessingParameter = navigationContext?.Parameters.GetValue<FillImageProcessingParameter>(pf.ebh(63642));
      if (this.FillImageProcessingParameter == null)
        return;
      // Uses the property so the parse runs again. Zero or a positive value round-trips as its
      // decimal string, and a negative value becomes the label.
      this.MaxAreaText = this.FillImageProcessingParameter.MaxArea >= 0 ? this.FillImageProcessingParameter.MaxArea.ToString() : FillImageProcessingParameterViewModel.NoLimitName;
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
