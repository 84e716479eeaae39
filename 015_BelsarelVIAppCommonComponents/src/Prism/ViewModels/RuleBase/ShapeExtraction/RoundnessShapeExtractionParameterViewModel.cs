/*
 * Exposes a roundness shape-extraction parameter received through Prism navigation, together with
 * fixed rate choices for its minimum and maximum. A view binds to the parameter's own properties,
 * and navigation only swaps the parameter object.
 */
using System.Collections.Generic;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    public class RoundnessShapeExtractionParameterViewModel : BindableBase, INavigationAware
    {
        private RoundnessShapeExtractionParameter _roundnessShapeExtractionParameter;

        public RoundnessShapeExtractionParameter RoundnessShapeExtractionParameter
        {
            get => _roundnessShapeExtractionParameter;

            set => SetProperty(ref _roundnessShapeExtractionParameter, value);
        }

        /// <summary>
        /// There are 11 values from 0 to 1 in steps of 0.1.
        /// </summary>
        public List<double> MinRateList { get; } = new() { 0d, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1d };

        /// <summary>
        /// This list is the same as the minimum list, so both bounds share one scale from 0 to 1.
        /// </summary>
        public List<double> MaxRateList { get; } = new() { 0d, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1d };

        public RoundnessShapeExtractionParameterViewModel()
        {
        }

        /// <summary>
        /// A null context leaves the parameter null.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext) => RoundnessShapeExtractionParameter = navigationContext?.Parameters.GetValue<RoundnessShapeExtractionParameter>(nameof(RoundnessShapeExtractionParameter));

        /// <summary>
        /// Returning true keeps this instance alive across navigations.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
