/*
 * Edits an erosion parameter delivered by Prism navigation, presenting kernel shapes as localized
 * entries next to odd kernel sizes. The constructor builds Ellipse, Rectangle and Cross entries
 * and preselects Ellipse. OnNavigatedTo assigns the parameter and then matches the selection to
 * its KernelShape. Choosing another entry afterwards writes that shape into the parameter
 * directly.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.Core.Data;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class ErodeScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private ErodeScoreMapProcessingParameter erodeScoreMapProcessingParameter;
        /// <summary>
        /// Filled once in the constructor and readonly, so the entries keep their order for the
        /// instance's lifetime.
        /// </summary>
        private readonly List<KernelShapeViewModel> kernelShapeViewModels;
        private KernelShapeViewModel selectedKernelShapeViewModel;
        public ErodeScoreMapProcessingParameter ErodeScoreMapProcessingParameter
        {
            get { return erodeScoreMapProcessingParameter; }
            set { SetProperty(ref erodeScoreMapProcessingParameter, value); }
        }
        public List<KernelShapeViewModel> KernelShapeViewModels => kernelShapeViewModels;
        public KernelShapeViewModel SelectedKernelShapeViewModel
        {
            get { return selectedKernelShapeViewModel; }
            set
            {
                SetProperty(ref selectedKernelShapeViewModel, value);
                // Depends on the parameter being set; the shape is written on every assignment,
                // even an unchanged one.
                ErodeScoreMapProcessingParameter.KernelShape = selectedKernelShapeViewModel.KernelShape;
            }
        }
        /// <summary>
        /// Ten odd sizes from 3 to 21.
        /// </summary>
        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };
        public ErodeScoreMapProcessingParameterViewModel()
        {
            var resourceDictionaryReader = new ResourceDictionaryReader();
            var ellipse = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_Erode_KernelShape_Ellipse");
            var rectangle = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_Erode_KernelShape_Rectangle");
            var cross = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_Erode_KernelShape_Cross");

            kernelShapeViewModels = new List<KernelShapeViewModel>()
            {
                    new KernelShapeViewModel(KernelShape.Ellipse, ellipse),
                    new KernelShapeViewModel(KernelShape.Rectangle, rectangle),
                    new KernelShapeViewModel(KernelShape.Cross, cross),
            };

            // Assigned via the field so that the setter's write into the parameter is skipped
            // while none exists.
            selectedKernelShapeViewModel = kernelShapeViewModels.First();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ErodeScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<ErodeScoreMapProcessingParameter>(nameof(ErodeScoreMapProcessingParameter));

            // Stops when navigation supplied no parameter, leaving the selection as it was.
            if (kernelShapeViewModels == null || erodeScoreMapProcessingParameter == null) return;

            // Selects the first matching shape and breaks. A stored Ellipse reselects the first
            // entry and writes Ellipse back, leaving the object as it came. If there is no match,
            // the selection is left alone.
            foreach (var kernelShapeViewModel in kernelShapeViewModels.Where(kernelShapeViewModel => kernelShapeViewModel.KernelShape == erodeScoreMapProcessingParameter.KernelShape))
            {
                SelectedKernelShapeViewModel = kernelShapeViewModel;
                break;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // True keeps this instance reused for navigations to the view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
