/*
 * Edits a resize parameter received through navigation: an interpolation mode chosen from three
 * localized options, and a scale picked as text that is turned into an integer size. ResizeText
 * and the size stored in the parameter are kept in step in both directions. SetText turns the
 * stored size into text, and the ResizeText setter turns that text back through ToResizeSize and
 * writes it into the parameter. Both selection setters write into the parameter, so OnNavigatedTo
 * must store the parameter before it sets them. The constructor sets the defaults on the fields
 * directly, so the parameter is not touched before it exists.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Data;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing
{
    public class ResizeImageProcessingParameterViewModel : BindableBase, INavigationAware
    {
        ResizeImageProcessingParameter resizeImageProcessingParameter;
        public ResizeImageProcessingParameter ResizeImageProcessingParameter
        {
            get => resizeImageProcessingParameter;
            set => SetProperty(ref resizeImageProcessingParameter, value);
        }

        /// <summary>
        /// Built once, in the order Area, Bilinear, Bicubic. Area is the default.
        /// </summary>
        private readonly List<ResizeModeViewModel> resizeModeViewModels;
        public List<ResizeModeViewModel> ResizeModeViewModels => resizeModeViewModels;
        ResizeModeViewModel selectedResizeModeViewModel;
        public ResizeModeViewModel SelectedResizeModeViewModel
        {
            get => selectedResizeModeViewModel;
            set
            {
                SetProperty(ref selectedResizeModeViewModel, value);
                // Copies the chosen mode into the parameter. A parameter must already be set.
                ResizeImageProcessingParameter.ResizeMode = selectedResizeModeViewModel.ResizeMode;
            }
        }

        /// <summary>
        /// The choices shown to the user. "0", "-" and "1/1" have no case of their own in
        /// ToResizeSize, so each becomes size 1.
        /// </summary>
        public List<string> ResizeList { get; } = new List<string>()
        {
            "0",
            "-",
            "1/1",
            "1/2",
            "1/4",
            "1/8",
            "1/16",
            "1/32",
            "1/64",
            "1/128",
            "2"
        };
        const string hyphenText = "-";
        string resizeText;
        public string ResizeText 
        {
            get => resizeText;
            // Each text change also writes its size into the parameter. For example, "1/8" stores
            // 8 and "2" stores -2.
            set 
            {
                SetProperty(ref resizeText, value);
                ResizeImageProcessingParameter.ResizeSize = ToResizeSize(resizeText);
            }
        }

        public ResizeImageProcessingParameterViewModel()
        {
            var resourceDictionaryReader = new ResourceDictionaryReader();
            var areaText = resourceDictionaryReader.GetValue<string>("AreaText");
            var bilinearText = resourceDictionaryReader.GetValue<string>("BilinearText");
            var bicubicText = resourceDictionaryReader.GetValue<string>("BicubicText");
            resizeModeViewModels = new List<ResizeModeViewModel>()
            {
                new ResizeModeViewModel(ResizeMode.Area, areaText),
                new ResizeModeViewModel(ResizeMode.Bilinear, bilinearText),
                new ResizeModeViewModel(ResizeMode.Bicubic, bicubicText)
            };
            selectedResizeModeViewModel = resizeModeViewModels.First();
            // The field is set directly, so the parameter's size is not written during
            // construction. The text becomes "0" until navigation replaces it.
            resizeText = "0";
        }

        /// <summary>
        /// Maps "2" to -2 and each "1/n" to n, so "1/4" gives 4, as ResizeImageProcessing reads
        /// them and SetText shows them. An empty string gives null, and any text not listed gives 1.
        /// </summary>
        private static int? ToResizeSize(string s)
        {
            switch (s)
            {
                case "":
                    return null;
                case "2":
                    return -2;
                case "1/2":
                    return 2;
                case "1/4":
                    return 4;
                case "1/8":
                    return 8;
                case "1/16":
                    return 16;
                case "1/32":
                    return 32;
                case "1/64":
                    return 64;
                case "1/128":
                    return 128;
            }

            return 1;
        }

        private void SetText(int? size)
        {
            // Null and 1 both show as "1/1". Because the ResizeText setter writes back
            // ToResizeSize("1/1"), which is 1, a null size in the parameter becomes 1.
            if (size == null || size == 1)
            {
                ResizeText = "1/1";
                return;
            }
            // A positive size n shows as "1/n", so 4 gives "1/4". A size that is not listed, such
            // as 3, gives "1/3", which ToResizeSize maps back to 1.
            if (size > 0)
            {
                ResizeText = "1/" + size;
                return;
            }
            // A negative size shows without its sign, so -2 gives "2", which ToResizeSize turns
            // back into -2.
            int negativeNumber = (int)(-size);
            ResizeText = negativeNumber.ToString();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ResizeImageProcessingParameter = 
                navigationContext?.Parameters.GetValue<ResizeImageProcessingParameter>(
                    nameof(ResizeImageProcessingParameter));
            // Without a parameter, neither setter below runs, because both write into it.
            if (resizeImageProcessingParameter == null) return;

            // Only the first matching mode is selected. With no match, the selection and the
            // parameter's mode stay as they were.
            foreach (ResizeModeViewModel resizeModeViewModel in resizeModeViewModels.Where(resizeModeViewModel => resizeModeViewModel.ResizeMode == resizeImageProcessingParameter.ResizeMode))
            {
                SelectedResizeModeViewModel = resizeModeViewModel;
                break;
            }
            // Runs after the mode is selected. It rewrites ResizeSize through the ResizeText
            // setter, which turns a null size into 1.
            SetText(resizeImageProcessingParameter.ResizeSize);
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance, so each navigation passes through
        /// OnNavigatedTo with the new parameter.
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
