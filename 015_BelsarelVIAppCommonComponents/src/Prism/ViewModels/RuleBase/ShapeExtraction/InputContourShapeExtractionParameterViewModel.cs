/*
 * Lets the user pick the input contour type for a shape-extraction parameter that arrives through
 * Prism navigation. OnNavigatedTo reads the parent task type from the same navigation parameters.
 * It builds the list of offered contour types from that task type, then selects the entry that
 * matches the stored value. Selecting an entry writes its type back into the parameter, so the
 * parameter must be set before any selection.
 */
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    public class InputContourShapeExtractionParameterViewModel : BindableBase, INavigationAware
    {
        private InputContourShapeExtractionParameter _inputContourShapeExtractionParameter;

        public InputContourShapeExtractionParameter InputContourShapeExtractionParameter
        {
            get => _inputContourShapeExtractionParameter;
            set => SetProperty(ref _inputContourShapeExtractionParameter, value);
        }

        /// <summary>
        /// A new list is built on every navigation, because which contour types are offered depends
        /// on the parent task type.
        /// </summary>
        private List<InputContourTypeViewModel> _inputContourTypeViewModels;

        public List<InputContourTypeViewModel> InputContourTypeViewModels
        {
            get => _inputContourTypeViewModels;
            private set => SetProperty(ref _inputContourTypeViewModels, value);
        }

        /// <summary>
        /// The threshold choices run from 0 to 1 in steps of 0.1, giving 11 entries.
        /// </summary>
        public List<double> ThresholdList { get; } = new() { 0d, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };

        private InputContourTypeViewModel _selectedInputContourTypeViewModel;

        public InputContourTypeViewModel SelectedInputContourTypeViewModel
        {
            get => _selectedInputContourTypeViewModel;
            set
            {
                // SetProperty returns false when the same item is assigned again, and a null
                // selection is ignored. Only a real change to another item writes the contour type
                // into the parameter.
                if (SetProperty(ref _selectedInputContourTypeViewModel, value) && _selectedInputContourTypeViewModel != null)
                {
                    InputContourShapeExtractionParameter.InputContourType = _selectedInputContourTypeViewModel.InputContourType;
                }
            }
        }

        public InputContourShapeExtractionParameterViewModel()
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // When this comes out null, the method returns without building the list or touching
            // the selection.
            InputContourShapeExtractionParameter = navigationContext?.Parameters.GetValue<InputContourShapeExtractionParameter>(nameof(InputContourShapeExtractionParameter));
            if (InputContourShapeExtractionParameter is null)
            {
                return;
            }

            // The raw parameter is turned into a string and parsed with Enum.TryParse, which
            // accepts a member name or a numeric text. A missing or unparsable value gives null.
            var taskType = navigationContext != null && System.Enum.TryParse(navigationContext.Parameters.GetValue<object>(nameof(ShapeExtractionBlock.ParentTaskType))?.ToString(), out Core.Engine.TaskType parsed) ? parsed : default(Core.Engine.TaskType?);
            // Only these four task types count as 2D. A null task type compares false with each of
            // them, so it falls into the non-2D branch.
            var is2d = taskType == Core.Engine.TaskType.EncoderOffset ||
                       taskType == Core.Engine.TaskType.Contour2d ||
                       taskType == Core.Engine.TaskType.ContourPosition2d ||
                       taskType == Core.Engine.TaskType.Figure2d;
            var resourceReader = new ResourceDictionaryReader(null);
            var binaryText = resourceReader.GetValue<string>("Rule_Common_ColorSpace_Binary");
            var edgeText = resourceReader.GetValue<string>("Rule_Common_ColorSpace_Edge");

            // For 2D tasks both Binary and Edge are offered, and every other task gets Binary
            // alone. Either way the list is never empty, which the First() fallback below relies
            // on.
            InputContourTypeViewModels = is2d
                ? new List<InputContourTypeViewModel>
                {
                    new(Core.Prediction.Image.RuleBase.ShapeExtraction.InputContourType.Binary, binaryText),
                    new(Core.Prediction.Image.RuleBase.ShapeExtraction.InputContourType.Edge, edgeText)
                }
                : new List<InputContourTypeViewModel>
                {
                    new(Core.Prediction.Image.RuleBase.ShapeExtraction.InputContourType.Binary, binaryText)
                };

            // If the stored type is not offered, the first entry (Binary) is chosen. Through the
            // setter, that rewrites the parameter: for example, a stored Edge on a non-2D task
            // becomes Binary.
            SelectedInputContourTypeViewModel = InputContourTypeViewModels.FirstOrDefault(inputContourTypeInformation => inputContourTypeInformation.InputContourType == InputContourShapeExtractionParameter.InputContourType) ?? InputContourTypeViewModels.First();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
