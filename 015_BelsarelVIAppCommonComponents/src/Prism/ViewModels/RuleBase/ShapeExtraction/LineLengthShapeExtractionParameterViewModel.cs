/*
 * Edits a line-length shape-extraction parameter that arrives through Prism navigation.
 * OnNavigatedTo stores the parameter, then shows the maximum length as invariant text, with
 * negative values shown as the shared label. The text setter parses the value back into the
 * parameter, so it depends on OnNavigatedTo having set a non-null parameter.
 */
using System.Collections.Generic;
using System.Globalization;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    public class LineLengthShapeExtractionParameterViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// A new resource reader looks up this label on every access, and it heads MaxLengthList.
        /// </summary>
        private static string FiniteText => new ResourceDictionaryReader(null).GetValue<string>("Rule_Common_FiniteText");

        private LineLengthShapeExtractionParameter _lineLengthShapeExtractionParameter;

        public LineLengthShapeExtractionParameter LineLengthShapeExtractionParameter
        {
            get => _lineLengthShapeExtractionParameter;
            set => SetProperty(ref _lineLengthShapeExtractionParameter, value);
        }

        /// <summary>
        /// The minimum binds as a double. The maximum is offered as strings so that the label can
        /// come first.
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
                // The invariant culture is tried first, then the current culture. For example,
                // "300" stores 300. Unparsable text, or a value that parses to infinity, stores
                // int.MinValue, which reappears as the label on the next navigation.
                LineLengthShapeExtractionParameter.MaxLength = (double.TryParse(_maxLengthText, NumberStyles.Float, CultureInfo.InvariantCulture, out var length) || double.TryParse(_maxLengthText, out length)) && !double.IsInfinity(length) ? length : int.MinValue;
            }
        }

        public LineLengthShapeExtractionParameterViewModel()
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A null context or a null result makes the method return before MaxLengthText is
            // assigned.
            LineLengthShapeExtractionParameter = navigationContext?.Parameters.GetValue<LineLengthShapeExtractionParameter>(nameof(LineLengthShapeExtractionParameter));
            if (LineLengthShapeExtractionParameter is null)
            {
                return;
            }

            // Formatting with the invariant culture matches the setter's first parse attempt, so
            // the text-to-value round trip gives back the same number.
            MaxLengthText = LineLengthShapeExtractionParameter.MaxLength < 0 ? FiniteText : LineLengthShapeExtractionParameter.MaxLength.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returning true keeps this instance for later navigations.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
