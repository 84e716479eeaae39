/*
 * Exposes a line-slope shape-extraction parameter received through Prism navigation, along with
 * fixed choice lists for its minimum and maximum slope. There is no text conversion here, so a
 * view binds straight to the parameter's properties.
 */
using System.Collections.Generic;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    public class LineSlopeShapeExtractionParameterViewModel : BindableBase, INavigationAware
    {
        private LineSlopeShapeExtractionParameter _lineSlopeShapeExtractionParameter;

        public LineSlopeShapeExtractionParameter LineSlopeShapeExtractionParameter
        {
            get => _lineSlopeShapeExtractionParameter;
            set => SetProperty(ref _lineSlopeShapeExtractionParameter, value);
        }

        /// <summary>
        /// There are 12 values from 0 to 165 in steps of 15. The float literals widen to double
        /// exactly because they are whole numbers.
        /// </summary>
        public List<double> MinSlopeList { get; } = new() { 0f, 15f, 30f, 45f, 60f, 75f, 90f, 105f, 120f, 135f, 150f, 165f };

        /// <summary>
        /// This list matches the minimum list, so either bound can take any of the same 12 values.
        /// </summary>
        public List<double> MaxSlopeList { get; } = new() { 0f, 15f, 30f, 45f, 60f, 75f, 90f, 105f, 120f, 135f, 150f, 165f };

        public LineSlopeShapeExtractionParameterViewModel()
        {
        }

        /// <summary>
        /// A null context leaves the parameter null, and nothing else is initialised here.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext) => LineSlopeShapeExtractionParameter = navigationContext?.Parameters.GetValue<LineSlopeShapeExtractionParameter>(nameof(LineSlopeShapeExtractionParameter));

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
