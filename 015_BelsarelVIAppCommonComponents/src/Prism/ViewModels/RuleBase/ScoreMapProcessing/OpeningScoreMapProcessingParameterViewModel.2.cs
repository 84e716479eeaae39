/*
 * Holds an opening score-map parameter passed in by Prism navigation and lets a view pick its
 * kernel shape and size. The three shape entries each pair a KernelShape value with a label read
 * from the resource dictionary, and picking one writes that value into the parameter. Each
 * navigation replaces the parameter and selects the entry whose shape matches it, so the list
 * shows the stored shape.
 */
using System.Collections.Generic;
using System.Linq;

using Prism.Mvvm;
using Prism.Regions;

using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class OpeningScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private OpeningScoreMapProcessingParameter openingScoreMapProcessingParameter;

        private readonly List<KernelShapeViewModel> kernelShapeViewModels;
        private KernelShapeViewModel selectedKernelShapeViewModel;

        public OpeningScoreMapProcessingParameter OpeningScoreMapProcessingParameter
        {
            get => openingScoreMapProcessingParameter;
            set => SetProperty(ref openingScoreMapProcessingParameter, value);
        }

        public List<KernelShapeViewModel> KernelShapeViewModels => kernelShapeViewModels;
        public KernelShapeViewModel SelectedKernelShapeViewModel
        {
            get => selectedKernelShapeViewModel;
            set
            {
                SetProperty(ref selectedKernelShapeViewModel, value);
                // The choice is written back into the parameter, so the parameter must already be
                // set when a selection is made.
                OpeningScoreMapProcessingParameter.KernelShape = selectedKernelShapeViewModel.KernelShape;
            }
        }
        /// <summary>
        /// Only odd sizes from 3 to 21 are offered, so every kernel has a centre pixel.
        /// </summary>
        public List<int> KernelSizeList { get; } = new List<int> { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };


        public OpeningScoreMapProcessingParameterViewModel()
        {
            var reader = new ResourceDictionaryReader();
            string rectText = reader.GetValue<string>("Rectangle");
            string crossText = reader.GetValue<string>("CROSS");
            string ellipseText = reader.GetValue<string>("Ellipse");

            kernelShapeViewModels = new List<KernelShapeViewModel>
            {
                new KernelShapeViewModel(KernelShape.Rectangle, rectText),
                new KernelShapeViewModel(KernelShape.Cross, crossText),
                new KernelShapeViewModel(KernelShape.Ellipse, ellipseText),
            };
            // The field is set directly so the setter, which needs a parameter, does not run
            // before navigation supplies one.
            selectedKernelShapeViewModel = kernelShapeViewModels.First();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The parameter is read under the key "parameter". A null context or a missing entry
            // leaves it null, and the method returns before the selection changes.
            OpeningScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<OpeningScoreMapProcessingParameter>("parameter");

            if (openingScoreMapProcessingParameter == null) return;
            // Only the first entry with a matching shape is selected. If none matches, the earlier
            // selection stays.
            foreach (var kernelShapeViewModel in kernelShapeViewModels
                .Where(kernelShapeViewModel => kernelShapeViewModel.KernelShape == openingScoreMapProcessingParameter.KernelShape))
            {
                SelectedKernelShapeViewModel = kernelShapeViewModel;
                break;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
