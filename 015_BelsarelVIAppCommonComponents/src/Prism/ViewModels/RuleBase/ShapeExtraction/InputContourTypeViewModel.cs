/*
 * Pairs an input contour type with the display name shown for it in a selection list. Both values
 * are set once through the public constructor and are only exposed read-only.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    public class InputContourTypeViewModel : BindableBase
    {
        private readonly InputContourType _inputContourType;
        private readonly string _name;

        public InputContourType InputContourType => _inputContourType;

        public string Name => _name;

        /// <summary>
        /// The private parameterless constructor leaves the default enum value and a null name.
        /// </summary>
        private InputContourTypeViewModel()
        {
        }

        public InputContourTypeViewModel(InputContourType inputContourType, string name)
        {
            _inputContourType = inputContourType;
            _name = name;
        }
    }
}
