using Prism.Ioc;

using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction;
using Belsarel.VI.App.Common.Components.Prism.Views;
using Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ShapeExtraction;

namespace Belsarel.VI.App.Common.Components.Prism
{
    public partial class PrismModule
    {
        /// <summary>
        /// Registers the mask and ROI editors and the input contour settings view.
        /// </summary>
        static partial void RegisterMaskAndRoiEditors(IContainerRegistry containerRegistry)
        {
            RegisterDialog<EditMaskView, EditMaskViewModel>(containerRegistry, nameof(EditMaskView));
            RegisterDialog<EditROIWindowView, EditROIWindowViewModel>(containerRegistry, nameof(EditROIWindowView));
            containerRegistry.RegisterForNavigation<InputContourShapeExtractionParameterView, InputContourShapeExtractionParameterViewModel>(ViewNames.InputContourRuleBaseSettingsView);
        }
    }
}
