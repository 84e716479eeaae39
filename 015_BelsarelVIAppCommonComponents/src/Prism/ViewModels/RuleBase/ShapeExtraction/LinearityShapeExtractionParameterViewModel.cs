/*
 * Exposes a linearity shape-extraction parameter received through Prism navigation, plus a fixed
 * list of allowable-distance choices. A view binds straight to the parameter, and OnNavigatedTo
 * only replaces the parameter object.
 */
using System.Collections.Generic;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    public class LinearityShapeExtractionParameterViewModel : BindableBase, INavigationAware
    {
        private LinearityShapeExtractionParameter _linearityShapeExtractionParameter;

        public LinearityShapeExtractionParameter LinearityShapeExtractionParameter
        {
            get => _linearityShapeExtractionParameter;
            set => SetProperty(ref _linearityShapeExtractionParameter, value);
        }

        /// <summary>
        /// There are eight whole-number choices from 1 to 100. As floats they widen to double
        /// without loss.
        /// </summary>
        public List<double> AllowableDistanceList { get; } = new() { 1f, 5f, 10f, 20f, 30f, 40f, 50f, 100f };

        public LinearityShapeExtractionParameterViewModel()
        {
        }

        /// <summary>
        /// The parameter is replaced on each navigation, and a null context gives null.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext) => LinearityShapeExtractionParameter = navigationContext?.Parameters.GetValue<LinearityShapeExtractionParameter>(nameof(LinearityShapeExtractionParameter));

        /// <summary>
        /// Returning true keeps the same instance, so later navigations go through OnNavigatedTo
        /// again.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
