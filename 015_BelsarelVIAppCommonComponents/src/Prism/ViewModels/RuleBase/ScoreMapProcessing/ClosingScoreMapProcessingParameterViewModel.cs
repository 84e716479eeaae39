/*
 * Edits a closing parameter received through Prism navigation, offering kernel shapes as localized
 * entries alongside odd kernel sizes. The constructor builds Ellipse, Rectangle and Cross entries
 * and preselects Ellipse. OnNavigatedTo loads the parameter and aligns the selection with its
 * stored KernelShape. From then on, choosing an entry writes its shape directly into the
 * parameter.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.Core.Data;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class ClosingScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private ClosingScoreMapProcessingParameter closingScoreMapProcessingParameter;
        /// <summary>
        /// Readonly and filled once in the constructor, so the three entries keep their order for
        /// the instance's lifetime.
        /// </summary>
        private readonly List<KernelShapeViewModel> kernelShapeViewModels;
        private KernelShapeViewModel selectedKernelShapeViewModel;

        public ClosingScoreMapProcessingParameter ClosingScoreMapProcessingParameter
        {
            get { return closingScoreMapProcessingParameter; }
            set { SetProperty(ref closingScoreMapProcessingParameter, value); }
        }
        public List<KernelShapeViewModel> KernelShapeViewModels => kernelShapeViewModels;
        public KernelShapeViewModel SelectedKernelShapeViewModel
        {
            get { return selectedKernelShapeViewModel; }
            set
            {
                SetProperty(ref selectedKernelShapeViewModel, value);
                // Needs the parameter already assigned; the shape is written even when SetProperty
                // saw no change.
                ClosingScoreMapProcessingParameter.KernelShape = selectedKernelShapeViewModel.KernelShape;
            }
        }
        /// <summary>
        /// Ten odd sizes from 3 to 21.
        /// </summary>
        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };
        public ClosingScoreMapProcessingParameterViewModel()
        {
            var resourceDictionaryReader = new ResourceDictionaryReader();
            var ellipse = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_Closing_KernelShape_Ellipse");
            var rectangle = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_Closing_KernelShape_Rectangle");
            var cross = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_Closing_KernelShape_Cross");

            kernelShapeViewModels = new List<KernelShapeViewModel>()
            {
                    new KernelShapeViewModel(KernelShape.Ellipse, ellipse),
                    new KernelShapeViewModel(KernelShape.Rectangle, rectangle),
                    new KernelShapeViewModel(KernelShape.Cross, cross),
            };

            // Set through the field so that no write into the not-yet-assigned parameter is
            // attempted.
            selectedKernelShapeViewModel = kernelShapeViewModels.First();
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ClosingScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<ClosingScoreMapProcessingParameter>(nameof(ClosingScoreMapProcessingParameter));

            // The list is assigned in the constructor; a missing parameter ends the method here
            // and keeps the prior selection.
            if (kernelShapeViewModels == null || closingScoreMapProcessingParameter == null) return;

            // Takes the first entry matching the stored shape and stops. A stored Cross selects
            // the third entry and writes Cross back, leaving the parameter as it was. With no
            // match the selection is untouched.
            foreach (var kernelShapeViewModel in kernelShapeViewModels.Where(kernelShapeViewModel => kernelShapeViewModel.KernelShape == closingScoreMapProcessingParameter.KernelShape))
            {
                SelectedKernelShapeViewModel = kernelShapeViewModel;
                break;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // True makes Prism reuse this instance on later navigations to the view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
