/*
 * Edits a hole-count shape-extraction parameter that Prism passes in on navigation. Minimum counts
 * bind as ints. The maximum is edited through MaxCountText: a parse failure is stored as
 * int.MinValue, and a negative count is shown as the shared label. OnNavigatedTo must assign the
 * parameter before the text setter is used.
 */
using System.Collections.Generic;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    public class HolesShapeExtractionParameterViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// The label text is fetched again with a new reader on each access.
        /// </summary>
        private static string FiniteText => new ResourceDictionaryReader(null).GetValue<string>("Rule_Common_FiniteText");

        private HolesShapeExtractionParameter _holesShapeExtractionParameter;

        public HolesShapeExtractionParameter HolesShapeExtractionParameter
        {
            get => _holesShapeExtractionParameter;
            set => SetProperty(ref _holesShapeExtractionParameter, value);
        }

        /// <summary>
        /// These are numeric choices for the minimum count. The first maximum choice is the label
        /// instead of a number.
        /// </summary>
        public List<int> MinCountList { get; } = new() { 0, 1, 2, 3, 5, 10, 100 };

        public List<string> MaxCountList { get; } = new()
        {
            FiniteText, "100", "50", "30", "25", "20", "15", "10"
        };

        private string _maxCountText;

        public string MaxCountText
        {
            get => _maxCountText;
            set
            {
                SetProperty(ref _maxCountText, value);
                // int.TryParse uses the current culture. For example, "15" stores 15, while the
                // label, null or any other unparsable text stores int.MinValue.
                HolesShapeExtractionParameter.MaxCount = int.TryParse(_maxCountText, out var count) && !double.IsInfinity(count) ? count : int.MinValue;
            }
        }

        public HolesShapeExtractionParameterViewModel()
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A null context or a null result stops before the text setter, which would
            // dereference the parameter.
            HolesShapeExtractionParameter = navigationContext?.Parameters.GetValue<HolesShapeExtractionParameter>(nameof(HolesShapeExtractionParameter));
            if (HolesShapeExtractionParameter is null)
            {
                return;
            }

            // Assigning through the property runs the setter, so the count is parsed and written
            // back straight away.
            MaxCountText = HolesShapeExtractionParameter.MaxCount < 0 ? FiniteText : HolesShapeExtractionParameter.MaxCount.ToString();
        }

        /// <summary>
        /// Prism reuses this instance for later navigations.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
