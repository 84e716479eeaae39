/*
 * Backs a view for an erode parameter, pairing a fixed list of odd kernel sizes with three kernel
 * shape entries whose display text comes from the resource dictionary. The entries are created in
 * Ellipse, Cross, Rectangle order, and the first is preselected without touching any parameter. On
 * navigation the parameter is installed and the selection follows its stored shape. Later
 * selection changes are written straight into the parameter.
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
  public class ErodeImageProcessingParameterViewModel : BindableBase, INavigationAware
  {
    private ErodeImageProcessingParameter erodeImageProcessingParameter;
    /// <summary>
    /// Readonly; assigned once in the constructor.
    /// </summary>
    private readonly List<KernelShapeViewModel> kernelShapeViewModels;
    private KernelShapeViewModel selectedKernelShapeViewModel;

    public ErodeImageProcessingParameter ErodeImageProcessingParameter
    {
      get
      {
        return this.erodeImageProcessingParameter;
      }
      set
      {
        this.SetProperty<ErodeImageProcessingParameter>(ref this.erodeImageProcessingParameter, value, pf.ebh(64388));
      }
    }

    public List<KernelShapeViewModel> KernelShapeViewModels
    {
      get
      {
        return this.kernelShapeViewModels;
      }
    }

    public KernelShapeViewModel SelectedKernelShapeViewModel
    {
      get
      {
        return this.selectedKernelShapeViewModel;
      }
      set
      {
        this.SetProperty<KernelShapeViewModel>(ref this.selectedKernelShapeViewModel, value, pf.ebh(64422));
        // Dereferences the parameter on every set, so ErodeImageProcessingParameter must be
        // assigned before any selection change.
        this.ErodeImageProcessingParameter.KernelShape = this.selectedKernelShapeViewModel.KernelShape;
      }
    }

    /// <summary>
    /// Ten odd kernel sizes from 3 to 21.
    /// </summary>
    public List<int> KernelSizeList { get; } = new List<int>()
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

    public ErodeImageProcessingParameterViewModel()
    {
      ResourceDictionaryReader dictionaryReader = new ResourceDictionaryReader(null);
      string str1 = dictionaryReader.GetValue<string>(pf.ebh(64451));
      string str2 = dictionaryReader.GetValue<string>(pf.ebh(64503));
      string str3 = dictionaryReader.GetValue<string>(pf.ebh(63518));
      this.kernelShapeViewModels = new List<KernelShapeViewModel>()
      {
        new KernelShapeViewModel(KernelShape.Ellipse, str1),
        new KernelShapeViewModel(KernelShape.Cross, str2),
        new KernelShapeViewModel(KernelShape.Rectangle, str3)
      };
      // The field is set directly because the property setter would write into the still-null
      // parameter.
      this.selectedKernelShapeViewModel = Enumerable.First<KernelShapeViewModel>((IEnumerable<KernelShapeViewModel>) this.kernelShapeViewModels);
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      this.ErodeImageProcessingParameter = navigationContext?.Parameters.GetValue<ErodeImageProcessingParameter>(pf.ebh(63491));
      // With no parameter from navigation the method stops, keeping the previous selection.
      if (this.kernelShapeViewModels == null || this.erodeImageProcessingParameter == null)
        return;
      // The first entry matching the stored shape is selected through the setter, which notifies
      // the view and writes the shape back unchanged. If none matches, the selection is left as it
      // was.
      foreach (KernelShapeViewModel kernelShapeViewModel in Enumerable.Where<KernelShapeViewModel>((IEnumerable<KernelShapeViewModel>) this.kernelShapeViewModels, (Func<KernelShapeViewModel, bool>) (kernelShapeViewModel => kernelShapeViewModel.KernelShape == this.erodeImageProcessingParameter.KernelShape)))
      {
        this.SelectedKernelShapeViewModel = kernelShapeViewModel;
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
