/*
 * Lets a view pick a class name for an RGB luminance classification parameter and set border
 * values from fixed 0.0 to 1.0 lists. On navigation the class name list is rebuilt from the
 * parameter's TaskData, and the selection moves to the parameter's current class name or, failing
 * that, to the first name. The selection setter copies the chosen name into the parameter whenever
 * one is assigned, so a fallback selection also overwrites the stored name.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.LuminanceClassification
{
  public class RGBLuminanceClassificationParameterViewModel : BindableBase, INavigationAware
  {
    private RGBLuminanceClassificationParameter rgbLuminanceClassificationParameter;
    private List<string> classNameList;
    private string selectedClassName;

    /// <summary>
    /// The setter is private, so only OnNavigatedTo replaces the list, and it raises change
    /// notification so the view rebinds to the new list.
    /// </summary>
    public List<string> ClassNameList
    {
      get
      {
        return this.classNameList;
      }
      private set
      {
        this.SetProperty<List<string>>(ref this.classNameList, value, pf.ebh(65419));
      }
    }

    public string SelectedClassName
    {
      get
      {
        return this.selectedClassName;
      }
      set
      {
        this.SetProperty<string>(ref this.selectedClassName, value, pf.ebh(65413));
        // The selection is copied into the parameter on every set while a parameter is
        // assigned.
        if (this.rgbLuminanceClassificationParameter != null)
          this.rgbLuminanceClassificationParameter.ClassName = this.selectedClassName;
      }
    }

    /// <summary>
    /// Assigned only from navigation. SelectedClassName writes into it once it is non-null.
    /// </summary>
    public RGBLuminanceClassificationParameter RGBLuminanceClassificationParameter
    {
      get
      {
        return this.rgbLuminanceClassificationParameter;
      }
      set
      {
        this.SetProperty<RGBLuminanceClassificationParameter>(ref this.rgbLuminanceClassificationParameter, value, pf.ebh(65451));
      }
    }

    /// <summary>
    /// Eleven values from 0.0 to 1.0 in steps of 0.1. MaxBorderList and RateBorderList hold the
    /// same values in separate lists.
    /// </summary>
    public List<double> MinBorderList { get; } = new List<double>()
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

    public List<double> MaxBorderList { get; } = new List<double>()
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

    public List<double> RateBorderList { get; } = new List<double>()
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

    public RGBLuminanceClassificationParameterViewModel()
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      this.RGBLuminanceClassificationParameter = navigationContext?.Parameters.GetValue<RGBLuminanceClassificationParameter>(pf.ebh(65487));
      // Without a parameter or TaskData, the previous list and selection stay untouched.
      TaskData taskData = this.RGBLuminanceClassificationParameter?.TaskData;
      if (taskData == null)
        return;
      // Copies the names into a new list so the view gets a fresh instance on each navigation.
      this.ClassNameList = Enumerable.ToList<string>(taskData.ClassNames);
      bool found = false;
      // Uses an exact, case-sensitive string comparison against the parameter's stored name, and
      // takes the first match.
      foreach (string name in Enumerable.Where<string>(this.classNameList, className => className == this.RGBLuminanceClassificationParameter.ClassName))
      {
        this.SelectedClassName = name;
        found = true;
        break;
      }
      // Example: if the stored name is absent from names A and B, A is selected and written into
      // the parameter. An empty list selects null, and null is written.
      if (!found)
        this.SelectedClassName = Enumerable.FirstOrDefault<string>(this.classNameList);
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
