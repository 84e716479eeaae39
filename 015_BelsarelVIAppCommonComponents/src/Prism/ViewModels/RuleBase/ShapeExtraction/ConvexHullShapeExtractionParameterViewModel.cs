/*
 * Lets a view edit a convex-hull shape-extraction parameter that Prism passes in through the
 * navigation parameters. OnNavigatedTo must run first, because it stores the parameter object that
 * both text setters write into. The minimum lists bind as numbers. Each maximum is edited as text,
 * so that its list can start with a label. A text that doesn't parse is stored as int.MinValue,
 * and any negative stored maximum is shown as that label again.
 */
using System.Collections.Generic;
using System.Globalization;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    public class ConvexHullShapeExtractionParameterViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// A new reader fetches this label on every access. It is the first entry of each maximum
        /// list and the text shown for a negative stored maximum.
        /// </summary>
        private static string FiniteText => new ResourceDictionaryReader(null).GetValue<string>("Rule_Common_FiniteText");

        private ConvexHullShapeExtractionParameter _convexHullShapeExtractionParameter;

        public ConvexHullShapeExtractionParameter ConvexHullShapeExtractionParameter
        {
            get => _convexHullShapeExtractionParameter;
            set => SetProperty(ref _convexHullShapeExtractionParameter, value);
        }

        /// <summary>
        /// These bind straight to the numeric minimum, unlike the maximum, which goes through a
        /// text property.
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
                // int.TryParse uses the current culture, so "25" stores 25, while null or any text
                // that fails to parse, such as a non-numeric label, stores int.MinValue. The
                // parameter must already be non-null here.
                ConvexHullShapeExtractionParameter.MaxCount = int.TryParse(_maxCountText, out var count) && !double.IsInfinity(count) ? count : int.MinValue;
            }
        }

        public List<double> MinLengthList { get; } = new() { 0, 10, 50, 100, 500, 1000, 5000 };

        public List<string> MaxLengthList { get; } = new()
        {
            FiniteText, "100", "50", "25", "10", "1000", "500", "250"
        };

        private string _maxLengthText;

        public string MaxLengthText
        {
            get => _maxLengthText;
            set
            {
                SetProperty(ref _maxLengthText, value);
                // Parsing uses int.TryParse, so a text with a decimal point such as "12.5" fails
                // and stores int.MinValue, just as the label does.
                ConvexHullShapeExtractionParameter.MaxLength = int.TryParse(_maxLengthText, out var length) && !double.IsInfinity(length) ? length : int.MinValue;
            }
        }

        public ConvexHullShapeExtractionParameterViewModel()
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A null context leaves the property null. Any null result returns before the text
            // setters, which dereference it.
            ConvexHullShapeExtractionParameter = navigationContext?.Parameters.GetValue<ConvexHullShapeExtractionParameter>(nameof(ConvexHullShapeExtractionParameter));
            if (ConvexHullShapeExtractionParameter is null)
            {
                return;
            }

            // Setting the text runs its setter, which writes the value back. For example, a
            // MaxCount of 20 becomes "20" and is stored again as 20.
            MaxCountText = ConvexHullShapeExtractionParameter.MaxCount < 0 ? FiniteText : ConvexHullShapeExtractionParameter.MaxCount.ToString();
            MaxLengthText = ConvexHullShapeExtractionParameter.MaxLength < 0 ? FiniteText : ConvexHullShapeExtractionParameter.MaxLength.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance, so OnNavigatedTo reloads the parameter on
        /// each visit.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
