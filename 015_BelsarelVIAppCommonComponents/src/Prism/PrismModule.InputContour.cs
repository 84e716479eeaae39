using Prism.Ioc;

using Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction;
using Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ShapeExtraction;

namespace Belsarel.VI.App.Common.Components.Prism
{
    public partial class PrismModule
    {
        /// <summary>
        /// Registers the input contour settings view.
        /// </summary>
        static partial void RegisterInputContourView(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<InputContourShapeExtractionParameterView, InputContourShapeExtractionParameterViewModel>(ViewNames.InputContourRuleBaseSettingsView);
        }
    }
}
