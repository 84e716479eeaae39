/*
 * Edits a blob parameter's size and area limits from a view, where the upper limits are handled as
 * text so one choice can mean no limit. Each text setter parses its text and writes the result
 * into the parameter, storing int.MinValue when parsing fails. On navigation the reverse mapping
 * runs: a negative stored limit becomes the no-limit label and any other value becomes its decimal
 * string. That text then flows back through the same setter.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
  public class BlobImageProcessingParameterViewModel : BindableBase, INavigationAware
  {
    private BlobImageProcessingParameter blobImageProcessingParameter;
    private string maxSizeText;
    private string maxAreaText;

    /// <summary>
    /// Read anew from the resource dictionary on each access. It is static so the list initializers
    /// below can call it during field initialization.
    /// </summary>
    private static string NoLimitName
    {
      get
      {
        return new ResourceDictionaryReader(null).GetValue<string>(pf.ebh(64858));
      }
    }

    public BlobImageProcessingParameter BlobImageProcessingParameter
    {
      get
      {
        return this.blobImageProcessingParameter;
      }
      set
      {
        this.SetProperty<BlobImageProcessingParameter>(ref this.blobImageProcessingParameter, value, pf.ebh(64855));
      }
    }

    public string MaxSizeText
    {
      get
      {
        return this.maxSizeText;
      }
      set
      {
        this.SetProperty<string>(ref this.maxSizeText, value, pf.ebh(64880));
        int result;
        // Example: text "500" stores 500, and text that int.TryParse rejects stores int.MinValue,
        // which OnNavigatedTo later shows as no limit because it is negative. The parameter must
        // already be assigned.
        this.BlobImageProcessingParameter.MaxSize = !int.TryParse(this.MaxSizeText, out result) || double.IsInfinity((double) result) ? int.MinValue : result;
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
        this.SetProperty<string>(ref this.maxAreaText, value, pf.ebh(64876));
        int result;
        // Uses the same text-to-number mapping as MaxSizeText and also needs
        // BlobImageProcessingParameter to be set first.
        this.BlobImageProcessingParameter.MaxArea = !int.TryParse(this.maxAreaText, out result) || double.IsInfinity((double) result) ? int.MinValue : result;
      }
    }

    /// <summary>
    /// Six fixed minimum sizes from 0 to 500.
    /// </summary>
    public List<int> MinSizeList { get; } = new List<int>()
    {
      0,
      5,
      10,
      100,
      200,
      500
    };

    /// <summary>
    /// The first entry is the no-limit label. The other entries go through the same parse in the
    /// setter when chosen.
    /// </summary>
    public List<string> MaxSizeList { get; } = new List<string>()
    {
      BlobImageProcessingParameterViewModel.NoLimitName,
      pf.ebh(64920),
      pf.ebh(64924),
      pf.ebh(64912)
    };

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
    /// The no-limit label again comes first, followed by fixed entries that pass through the
    /// MaxAreaText parse.
    /// </summary>
    public List<string> MaxAreaList { get; } = new List<string>()
    {
      BlobImageProcessingParameterViewModel.NoLimitName,
      pf.ebh(64920),
      pf.ebh(64912),
      pf.ebh(64916),
      pf.ebh(64905),
      pf.ebh(64905)
    };

    public BlobImageProcessingParameterViewModel()
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      this.BlobImageProcessingParameter = navigationContext?.Parameters.GetValue<BlobImageProcessingParameter>(pf.ebh(64899));
      if (this.BlobImageProcessingParameter == null)
        return;
      // Goes through the property rather than the field, so the parse runs again. A negative
      // stored value becomes the label, and the setter then writes int.MinValue back unless the
      // label parses as an integer.
      this.MaxSizeText = this.BlobImageProcessingParameter.MaxSize >= 0 ? this.BlobImageProcessingParameter.MaxSize.ToString() : BlobImageProcessingParameterViewModel.NoLimitName;
      // Applies the same mapping to MaxArea. Because it runs after the parameter is assigned, both
      // setters can write into it.
      this.MaxAreaText = this.BlobImageProcessingParameter.MaxArea >= 0 ? this.BlobImageProcessingParameter.MaxArea.ToString() : BlobImageProcessingParameterViewModel.NoLimitName;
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
