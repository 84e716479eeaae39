/*
 * Lets the user pick a grayscale conversion type from four localized options and writes the choice
 * straight into the GrayscaleImageProcessingParameter that navigation supplies. The constructor
 * builds the options and selects the first one without touching the parameter, which does not
 * exist yet. OnNavigatedTo then stores the parameter and moves the selection to the option
 * matching its current type. After that, each selection the user makes is copied back into the
 * parameter through the SelectedGrayscaleTypeViewModel setter.
 */
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Data;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
    public class GrayscaleImageProcessingParameterViewModel : BindableBase, INavigationAware
    {
        GrayscaleImageProcessingParameter grayscaleImageProcessingParameter;
        /// <summary>
        /// Built once in the constructor, in the order Avg, Max, Min, Val. The getter hands out
        /// this same list instance.
        /// </summary>
        List<GrayscaleTypeViewModel> grayscaleTypeViewModels;
        GrayscaleTypeViewModel selectedGrayscaleTypeViewModel;

        public GrayscaleImageProcessingParameter GrayscaleImageProcessingParameter
        {
            get => grayscaleImageProcessingParameter;
            set => SetProperty(ref grayscaleImageProcessingParameter, value);
        }

        public List<GrayscaleTypeViewModel> GrayscaleTypeViewModels => grayscaleTypeViewModels;

        /// <summary>
        /// The setter writes the chosen type into the parameter, so a parameter must already have
        /// been received through navigation before the view sets this property.
        /// </summary>
        public GrayscaleTypeViewModel SelectedGrayscaleTypeViewModel
        {
            get => selectedGrayscaleTypeViewModel;
            set
            {
                SetProperty(ref selectedGrayscaleTypeViewModel, value);
                GrayscaleImageProcessingParameter.GrayscaleType = selectedGrayscaleTypeViewModel.GrayscaleType;
            }
        }

        /// <summary>
        /// Labels come from resource keys, so the displayed text follows the current resources
        /// while the enum value stays fixed.
        /// </summary>
        public GrayscaleImageProcessingParameterViewModel()
        {
            var resourceDictionaryReader = new ResourceDictionaryReader();
            var avgText = resourceDictionaryReader.GetValue<string>("AverageText");
            var maxText = resourceDictionaryReader.GetValue<string>("MaximumText");
            var minText = resourceDictionaryReader.GetValue<string>("MinimumText");
            var valText = resourceDictionaryReader.GetValue<string>("ValueText");
            grayscaleTypeViewModels = new List<GrayscaleTypeViewModel>()
            {
                new GrayscaleTypeViewModel(GrayscaleType.Avg, avgText),
                new GrayscaleTypeViewModel(GrayscaleType.Max, maxText),
                new GrayscaleTypeViewModel(GrayscaleType.Min, minText),
                new GrayscaleTypeViewModel(GrayscaleType.Val, valText)
            };
            // The default is assigned to the field rather than the property because the property
            // setter would write into a parameter that is still null at this point.
            selectedGrayscaleTypeViewModel = grayscaleTypeViewModels.First();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            GrayscaleImageProcessingParameter = navigationContext?.Parameters.GetValue<GrayscaleImageProcessingParameter>(nameof(GrayscaleImageProcessingParameter));
            // With no parameter, the method returns and the previous selection is left as it was.
            if (GrayscaleImageProcessingParameter == null) return;

            // Only the first match is used. If no option matches the parameter's type, the
            // selection stays unchanged and the parameter keeps its own value. Going through the
            // property writes the same type back, which leaves the parameter's value the same.
            foreach (var grayscaleTypeViewModel in grayscaleTypeViewModels.Where(grayscaleTypeViewModel => grayscaleTypeViewModel.GrayscaleType == GrayscaleImageProcessingParameter.GrayscaleType))
            {
                SelectedGrayscaleTypeViewModel = grayscaleTypeViewModel;
                break;
            }
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance, so OnNavigatedTo runs again with each
        /// new parameter.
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
