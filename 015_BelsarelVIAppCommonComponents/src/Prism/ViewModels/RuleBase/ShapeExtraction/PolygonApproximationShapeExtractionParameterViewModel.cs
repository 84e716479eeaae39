/*
 * Edits a polygon-approximation shape-extraction parameter that Prism passes in. Line counts and
 * minimum lengths bind as plain numbers. The maximum length goes through MaxLengthText, where a
 * negative stored length is shown as the shared label and a parse failure is stored as
 * int.MinValue. OnNavigatedTo must assign the parameter before the text setter runs.
 */
using System.Collections.Generic;
using System.Globalization;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    public class PolygonApproximationShapeExtractionParameterViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// The label is re-read through a new reader on every access, and it heads MaxLengthList.
        /// </summary>
        private static string FiniteText => new ResourceDictionaryReader(null).GetValue<string>("Rule_Common_FiniteText");

        private PolygonApproximationShapeExtractionParameter _polygonsApproximationShapeExtractionParameter;

        public PolygonApproximationShapeExtractionParameter PolygonApproximationShapeExtractionParameter
        {
            get => _polygonsApproximationShapeExtractionParameter;
            set => SetProperty(ref _polygonsApproximationShapeExtractionParameter, value);
        }

        /// <summary>
        /// The choices run from 3 to 10 lines, giving eight entries.
        /// </summary>
        public List<int> LineCountList { get; } = new() { 3, 4, 5, 6, 7, 8, 9, 10 };
        public List<double> MinLengthList { get; } = new() { 0, 1, 5, 10, 50, 100, 500, 1000 };

        public List<string> MaxLengthList { get; } = new()
        {
            FiniteText, "10000", "5000", "1000", "500", "300", "100", "50", "10"
        };

        private string _maxLengthText;

        public string MaxLengthText
        {
            get => _maxLengthText;
            set
            {
                SetProperty(ref _maxLengthText, value);
                // The invariant culture is tried before the current one. For example, "500" stores
                // 500, and "5,5" can parse under a comma-decimal culture. Failures and infinite
                // results store int.MinValue.
                PolygonApproximationShapeExtractionParameter.MaxLength = (double.TryParse(_maxLengthText, NumberStyles.Float, CultureInfo.InvariantCulture, out var length) || double.TryParse(_maxLengthText, out length)) && !double.IsInfinity(length) ? length : int.MinValue;
            }
        }

        public PolygonApproximationShapeExtractionParameterViewModel()
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // If this is null, the method returns before MaxLengthText's setter, which
            // dereferences the parameter.
            PolygonApproximationShapeExtractionParameter = navigationContext?.Parameters.GetValue<PolygonApproximationShapeExtractionParameter>(nameof(PolygonApproximationShapeExtractionParameter));
            if (PolygonApproximationShapeExtractionParameter is null)
            {
                return;
            }

            // Invariant formatting matches the first parse attempt, so a stored 50 becomes "50"
            // and is written back as 50.
            MaxLengthText = PolygonApproximationShapeExtractionParameter.MaxLength < 0 ? FiniteText : PolygonApproximationShapeExtractionParameter.MaxLength.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returning true makes Prism reuse this view model.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
