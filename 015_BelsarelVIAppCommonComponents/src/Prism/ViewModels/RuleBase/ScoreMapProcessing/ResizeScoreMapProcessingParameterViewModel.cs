/*
 * Holds a resize score-map parameter passed in by Prism navigation and lets a view set its resize
 * mode and resize size. The three mode entries each pair a ResizeMode with a label from the
 * resource dictionary. Sizes are picked as text from ResizeList, and CountSizeFromText turns that
 * text into the stored integer. Both selections write straight back into the parameter. On
 * navigation, the stored mode and size are turned back into a selected entry and a text, so the
 * view shows what is stored.
 */
using System.Collections.Generic;
using System.Linq;

using Prism.Mvvm;
using Prism.Regions;

using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing
{
    public class ResizeScoreMapProcessingParameterViewModel : BindableBase, INavigationAware
    {
        private ResizeScoreMapProcessingParameter resizeScoreMapProcessingParameter;

        private readonly List<ResizeModeViewModel> resizeModeViewModels;
        private ResizeModeViewModel selectedResizeModeViewModel;
        public ResizeScoreMapProcessingParameter ResizeScoreMapProcessingParameter
        {
            get => resizeScoreMapProcessingParameter;
            set => SetProperty(ref resizeScoreMapProcessingParameter, value);
        }

        public List<ResizeModeViewModel> ResizeModeViewModels => resizeModeViewModels;
        public ResizeModeViewModel SelectedResizeModeViewModel
        {
            get => selectedResizeModeViewModel;
            set
            {
                SetProperty(ref selectedResizeModeViewModel, value);
                ResizeScoreMapProcessingParameter.ResizeMode = selectedResizeModeViewModel.ResizeMode;
            }
        }


        /// <summary>
        /// The text "-" maps to a null size, and it is not among the ResizeList entries.
        /// </summary>
        private const string Magnify = "-";

        /// <summary>
        /// Converts the display text to the stored size. 1 means unchanged, "⅛" to "1/128" give
        /// their denominators, and "×2", "×4" and "×8" give negative values. Any text not listed
        /// gives 1.
        /// </summary>
        private static int? CountSizeFromText(string magnificationText)
        {
            int? size;
            switch (magnificationText)
            {
                case "⅛": size = 8; break;
                case "¼": size = 4; break;
                case "½": size = 2; break;
                case "1/16": size = 16; break;
                case "1/32": size = 32; break;
                case "1/64": size = 64; break;
                case "1/128": size = 128; break;
                case "Same": size = 1; break;
                case "×2": size = -2; break;
                case "×4": size = -4; break;
                case "×8": size = -8; break;
                case Magnify: size = null; break;
                default: size = 1; break;
            }
            return size;
        }

        private string resizeText;
        public string ResizeText
        {
            get => resizeText;
            set
            {
                SetProperty(ref resizeText, value);
                // Every text change rewrites ResizeSize. For example, choosing "×4" stores -4 and
                // choosing "1/32" stores 32.
                ResizeScoreMapProcessingParameter.ResizeSize = CountSizeFromText(resizeText);
            }
        }

        /// <summary>
        /// Turns a stored size back into the ResizeList entry that gives it, e.g. 32 gives "1/32"
        /// and -4 gives "×4". Null, and a size no entry gives, show "Same".
        /// </summary>
        private void SetResizeText(int? sizeParameter)
        {
            // ResizeText is set through its setter, so the size is written back. A stored 3
            // matches no entry, shows "Same" and is stored as 1. A stored null is also stored as
            // 1.
            ResizeText = ResizeList.FirstOrDefault(text => CountSizeFromText(text) == sizeParameter) ?? "Same";
        }

        /// <summary>
        /// SetResizeText takes the first entry that yields a size. Every entry yields a different
        /// size, so each stored size maps to at most one text.
        /// </summary>
        public List<string> ResizeList { get; } = new List<string> { "⅛", "¼", "½", "1/16", "1/32", "1/64", "1/128", "Same", "×2", "×4", "×8" };


        public ResizeScoreMapProcessingParameterViewModel()
        {
            var reader = new ResourceDictionaryReader();
            string downText = reader.GetValue<string>("logicalHalf");
            string holdText = reader.GetValue<string>("Hold");
            string upText = reader.GetValue<string>("logicalAdd");

            resizeModeViewModels = new List<ResizeModeViewModel>
            {
                new ResizeModeViewModel(ResizeMode.Down, downText),
                new ResizeModeViewModel(ResizeMode.Hold, holdText),
                new ResizeModeViewModel(ResizeMode.Up, upText),
            };
            // The fields are set directly so that neither setter writes into a parameter before
            // navigation supplies one. The view starts on the first mode and on "⅛".
            selectedResizeModeViewModel = resizeModeViewModels.First();
            resizeText = "⅛";
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The parameter is read under a key equal to the property name. A null context or a
            // missing entry leaves it null and leaves both selections untouched.
            ResizeScoreMapProcessingParameter = navigationContext?.Parameters.GetValue<ResizeScoreMapProcessingParameter>(nameof(ResizeScoreMapProcessingParameter));

            if (resizeScoreMapProcessingParameter == null) return;
            // The first mode entry matching the stored mode is selected, and setting it writes the
            // same mode back. If nothing matches, the earlier selection stays.
            foreach (var resizeModeViewModel in resizeModeViewModels
                .Where(resizeModeViewModel => resizeModeViewModel.ResizeMode == resizeScoreMapProcessingParameter.ResizeMode))
            {
                SelectedResizeModeViewModel = resizeModeViewModel;
                break;
            }

            SetResizeText(resizeScoreMapProcessingParameter.ResizeSize);
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance, so each navigation re-reads the
        /// parameter and resyncs the mode and size text.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
