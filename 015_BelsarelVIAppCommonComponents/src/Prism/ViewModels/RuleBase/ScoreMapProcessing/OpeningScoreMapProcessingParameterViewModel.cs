/*
 * Edits an opening parameter passed in by Prism navigation, offering kernel shapes as localized
 * entries together with odd kernel sizes. The constructor sets up Ellipse, Rectangle and Cross
 * entries and preselects Ellipse. OnNavigatedTo assigns the parameter and moves the selection to
 * its stored KernelShape. Each later selection writes its shape directly into the parameter.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.Core.Data;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class OpeningScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private OpeningScoreMapProcessingParameter openingScoreMapProcessingParameter;
        /// <summary>
        /// Readonly and filled once in the constructor, so the three entries are fixed for the
        /// instance's lifetime.
        /// </summary>
        private readonly List<KernelShapeViewModel> kernelShapeViewModels;
        private KernelShapeViewModel selectedKernelShapeViewModel;

        public OpeningScoreMapProcessingParameter OpeningScoreMapProcessingParameter
        {
            get { return openingScoreMapProcessingParameter; }
            set { SetProperty(ref openingScoreMapProcessingParameter, value); }
        }
        public List<KernelShapeViewModel> KernelShapeViewModels => kernelShapeViewModels;
        public KernelShapeViewModel SelectedKernelShapeViewModel
        {
            get { return selectedKernelShapeViewModel; }
            set
            {
                SetProperty(ref selectedKernelShapeViewModel, value);
                // Needs the parameter to be assigned; the shape is written even if SetProperty
                // found no change.
                OpeningScoreMapProcessingParameter.KernelShape = selectedKernelShapeViewModel.KernelShape;
            }
        }
        /// <summary>
        /// Ten odd sizes, 3 to 21.
        /// </summary>
        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };
        public OpeningScoreMapProcessingParameterViewModel()
        {
            var resourceDictionaryReader = new ResourceDictionaryReader();
            var ellipse = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_Eerode_KernelShape_Ellipse");
            var rectangle = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_Erode_KernelShape_Rectangle");
            var cross = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_Erode_KernelShape_Cross");

            kernelShapeViewModels = new List<KernelShapeViewModel>()
            {
                    new KernelShapeViewModel(KernelShape.Ellipse, ellipse),
                    new KernelShapeViewModel(KernelShape.Rectangle, rectangle),
                    new KernelShapeViewModel(KernelShape.Cross, cross),
            };

            // Set through the field, so no shape is written before a parameter exists.
            selectedKernelShapeViewModel = kernelShapeViewModels.First();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            OpeningScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<OpeningScoreMapProcessingParameter>(nameof(OpeningScoreMapProcessingParameter));

            // If navigation supplied no parameter, the method ends here and the constructor's or
            // an earlier selection remains.
            if (kernelShapeViewModels == null || OpeningScoreMapProcessingParameter == null) return;

            // The first entry with the stored shape is selected and the loop stops. A stored Cross
            // picks the third entry and writes Cross back without changing the object. If nothing
            // matches, the selection is not touched.
            foreach (var kernelShapeViewModel in kernelShapeViewModels.Where(kernelShapeViewModel => kernelShapeViewModel.KernelShape == OpeningScoreMapProcessingParameter.KernelShape))
            {
                SelectedKernelShapeViewModel = kernelShapeViewModel;
                break;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // True lets Prism reuse this instance for later navigations to the view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
