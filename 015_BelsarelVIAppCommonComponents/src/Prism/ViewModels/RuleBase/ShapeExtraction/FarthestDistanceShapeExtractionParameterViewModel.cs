/*
 * Edits a farthest-distance shape-extraction parameter that arrives through Prism navigation.
 * OnNavigatedTo stores the parameter and then shows its maximum length as text: a negative length
 * becomes the shared label. Editing the text parses it back into a double, and text that can't be
 * parsed is stored as int.MinValue.
 */
using System.Collections.Generic;
using System.Globalization;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    public class FarthestDistanceShapeExtractionParameterViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// The label is read from the resource dictionary through a new reader on every access.
        /// </summary>
        private static string FiniteText => new ResourceDictionaryReader(null).GetValue<string>("Rule_Common_FiniteText");

        private FarthestDistanceShapeExtractionParameter _farthestDistanceShapeExtractionParameter;

        public FarthestDistanceShapeExtractionParameter FarthestDistanceShapeExtractionParameter
        {
            get => _farthestDistanceShapeExtractionParameter;
            set => SetProperty(ref _farthestDistanceShapeExtractionParameter, value);
        }

        /// <summary>
        /// The minimum binds as a plain double, while the maximum goes through MaxLengthText.
        /// </summary>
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
                // Invariant parsing is tried first, so "12.5" written by OnNavigatedTo reads back
                // unchanged. The current culture is the fallback, for example "12,5" under a
                // comma-decimal culture. Failed or infinite results store int.MinValue
                // (-2147483648), which OnNavigatedTo shows as the label.
                FarthestDistanceShapeExtractionParameter.MaxLength = (double.TryParse(_maxLengthText, NumberStyles.Float, CultureInfo.InvariantCulture, out var length) || double.TryParse(_maxLengthText, out length)) && !double.IsInfinity(length) ? length : int.MinValue;
            }
        }

        public FarthestDistanceShapeExtractionParameterViewModel()
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // If this is null, the method returns before MaxLengthText's setter can dereference
            // it.
            FarthestDistanceShapeExtractionParameter = navigationContext?.Parameters.GetValue<FarthestDistanceShapeExtractionParameter>(nameof(FarthestDistanceShapeExtractionParameter));
            if (FarthestDistanceShapeExtractionParameter is null)
            {
                return;
            }

            // Invariant formatting matches the first parse attempt in the setter, so the value
            // round-trips whatever the current culture is.
            MaxLengthText = FarthestDistanceShapeExtractionParameter.MaxLength < 0 ? FiniteText : FarthestDistanceShapeExtractionParameter.MaxLength.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returning true makes Prism reuse the instance and call OnNavigatedTo again.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
