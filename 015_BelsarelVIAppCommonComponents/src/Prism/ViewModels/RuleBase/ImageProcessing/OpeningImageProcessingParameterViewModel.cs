/*
 * Lets the user edit an opening parameter received through navigation: a kernel shape chosen from
 * three localized options and a kernel size from a fixed odd list. The constructor builds the
 * shape options and selects Rect without writing to the parameter, which is still null at that
 * point. OnNavigatedTo stores the parameter and selects the option that matches its shape. Later
 * selections are copied into the parameter through the SelectedKernelShapeViewModel setter, so the
 * parameter must be set before the view changes the selection.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Data;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
    // Opening　オープニング処理　膨張処理と収縮処理を同じ回数ずつ行う処理
    public class OpeningImageProcessingParameterViewModel : BindableBase, INavigationAware
    {
        OpeningImageProcessingParameter openingImageProcessingParameter;
        public OpeningImageProcessingParameter OpeningImageProcessingParameter
        {
            get => openingImageProcessingParameter;
            set => SetProperty(ref openingImageProcessingParameter, value);
        }

        /// <summary>
        /// Fixed at construction in the order Rect, Cross, Ellipse. The labels are read in a
        /// different order, but this list order decides which option is the default.
        /// </summary>
        readonly List<KernelShapeViewModel> kernelShapeViewModels;
        public List<KernelShapeViewModel> KernelShapeViewModels => kernelShapeViewModels;
        KernelShapeViewModel selectedKernelShapeViewModel;
        public KernelShapeViewModel SelectedKernelShapeViewModel
        {
            get => selectedKernelShapeViewModel;
            set
            {
                SetProperty(ref selectedKernelShapeViewModel, value);
                // Writes into the parameter with no null check, so this setter depends on
                // OnNavigatedTo having stored a parameter.
                OpeningImageProcessingParameter.KernelShape = selectedKernelShapeViewModel.KernelShape;
            }
        }

        public List<int> KernelSizeList { get; } = new List<int>() { 3, 5, 7, 9, 11, 13, 15, 17, 19, 21 };

        public OpeningImageProcessingParameterViewModel()
        {
            var resourceDictionaryReader = new ResourceDictionaryReader();
            var crossText = resourceDictionaryReader.GetValue<string>("CrossText");
            var ellipseText = resourceDictionaryReader.GetValue<string>("EllipseText");
            var rectText = resourceDictionaryReader.GetValue<string>("RectangleText");
            kernelShapeViewModels = new List<KernelShapeViewModel>()
            {
                new KernelShapeViewModel(KernelShape.Rect, rectText),
                new KernelShapeViewModel(KernelShape.Cross, crossText),
                new KernelShapeViewModel(KernelShape.Ellipse, ellipseText)
            };
            // Assigned to the field so that the setter's write into the still-null parameter is
            // skipped.
            selectedKernelShapeViewModel = kernelShapeViewModels.First();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            OpeningImageProcessingParameter =
                navigationContext?.Parameters.GetValue<OpeningImageProcessingParameter>(
                    nameof(OpeningImageProcessingParameter));
            // Without a parameter the shape selection keeps its previous value.
            if (openingImageProcessingParameter == null) return;
            // Takes the first option whose shape equals the parameter's shape. With no match, both
            // the selection and the parameter stay as they were.
            foreach (KernelShapeViewModel kernelShapeViewModel in kernelShapeViewModels.Where(kernelShapeViewModel => kernelShapeViewModel.KernelShape == openingImageProcessingParameter.KernelShape))
            {
                SelectedKernelShapeViewModel = kernelShapeViewModel;
                break;
            }
        }

        /// <summary>
        /// Returning true keeps one instance in use across navigations.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
