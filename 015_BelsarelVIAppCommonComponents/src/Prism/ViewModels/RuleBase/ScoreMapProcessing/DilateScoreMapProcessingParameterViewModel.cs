/*
 * Edits a dilation parameter received through Prism navigation, with kernel shapes offered as
 * localized entries and a fixed list of odd kernel sizes. The constructor creates Ellipse,
 * Rectangle and Cross entries and starts on Ellipse. OnNavigatedTo loads the parameter and moves
 * the selection to its stored shape. Every later selection writes its KernelShape back into that
 * parameter object.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.Core.Data;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class DilateScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private DilateScoreMapProcessingParameter dilateScoreMapProcessingParameter;
        /// <summary>
        /// Readonly and created once in the constructor, so the three entries never change after
        /// construction.
        /// </summary>
        private readonly List<KernelShapeViewModel> kernelShapeViewModels;
        private KernelShapeViewModel selectedKernelShapeViewModel;

        public DilateScoreMapProcessingParameter DilateScoreMapProcessingParameter
        {
            get { return dilateScoreMapProcessingParameter; }
            set { SetProperty(ref dilateScoreMapProcessingParameter, value); }
        }
        public List<KernelShapeViewModel> KernelShapeViewModels => kernelShapeViewModels;
        public KernelShapeViewModel SelectedKernelShapeViewModel
        {
            get { return selectedKernelShapeViewModel; }
            set
            {
                SetProperty(ref selectedKernelShapeViewModel, value);
                // Requires an assigned parameter; the shape is written even when the selection did
                // not change.
                DilateScoreMapProcessingParameter.KernelShape = selectedKernelShapeViewModel.KernelShape;
            }
        }
        /// <summary>
        /// Ten odd sizes, 3 to 21.
        /// </summary>
        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };
        public DilateScoreMapProcessingParameterViewModel()
        {
            var resourceDictionaryReader = new ResourceDictionaryReader();
            var ellipse = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_Dilate_KernelShape_Ellipse");
            var rectangle = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_Dilate_KernelShape_Rectangle");
            var cross = resourceDictionaryReader.GetValue<string>("ML_Model_RuleBase_Dilate_KernelShape_Cross");

            kernelShapeViewModels = new List<KernelShapeViewModel>()
            {
                    new KernelShapeViewModel(KernelShape.Ellipse, ellipse),
                    new KernelShapeViewModel(KernelShape.Rectangle, rectangle),
                    new KernelShapeViewModel(KernelShape.Cross, cross),
            };

            // Uses the field directly, so no shape is written before a parameter arrives.
            selectedKernelShapeViewModel = kernelShapeViewModels.First();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            DilateScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<DilateScoreMapProcessingParameter>(nameof(DilateScoreMapProcessingParameter));

            // A null parameter from navigation ends the method here, and the earlier selection is
            // kept.
            if (kernelShapeViewModels == null || dilateScoreMapProcessingParameter == null) return;

            // The first entry whose shape matches is selected and the loop stops. A stored
            // Rectangle picks the second entry and writes Rectangle back unchanged. When nothing
            // matches, the selection stays as it was.
            foreach (var kernelShapeViewModel in kernelShapeViewModels.Where(kernelShapeViewModel => kernelShapeViewModel.KernelShape == dilateScoreMapProcessingParameter.KernelShape))
            {
                SelectedKernelShapeViewModel = kernelShapeViewModel;
                break;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for each navigation here.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
