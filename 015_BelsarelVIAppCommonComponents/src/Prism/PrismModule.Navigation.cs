/*
 * Registers the views that regions navigate to: the information panel and its contents, the
 * rule-base parameter and connection views, the four rule-base canvases and the task inspection
 * editors. Each call pairs a view with its view model once per given name through the
 * RegisterForNavigation helper. RegisterTypes runs this part after the edit dialogs and before the
 * rule-base settings views.
 */
using Prism.Ioc;

using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Information;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase;
using Belsarel.VI.App.Common.Components.Prism.Views;
using Belsarel.VI.App.Common.Components.Prism.Views.Information;
using Belsarel.VI.App.Common.Components.Prism.Views.Information.Contents;
using Belsarel.VI.App.Common.Components.Prism.Views.RuleBase;

namespace Belsarel.VI.App.Common.Components.Prism
{
    public partial class PrismModule
    {
        /// <summary>
        /// Registers the navigation views: the information panel and its contents, the rule-base
        /// editors and their block connection view, and the task inspection editors.
        /// </summary>
        static partial void RegisterNavigationViews(IContainerRegistry containerRegistry)
        {
            RegisterForNavigation<InformationControlView, InformationControlViewModel>(containerRegistry, nameof(InformationControlView));
            RegisterForNavigation<TaskConnectionThumbnailView, TaskConnectionThumbnailViewModel>(containerRegistry, nameof(TaskConnectionThumbnailView));
            RegisterForNavigation<SegmentationInformationView, SegmentationInformationViewModel>(containerRegistry, nameof(SegmentationInformationView));
            RegisterForNavigation<RuleBaseParameterView, RuleBaseParameterViewModel>(containerRegistry, nameof(RuleBaseParameterView));

            // The connection view answers to the bare string ConnectionView as well as to its
            // class name. These literals are not kept in ViewNames, so a caller must spell them
            // exactly the same way.
            RegisterForNavigation<RuleBaseConnectionView, RuleBaseConnectionViewModel>(containerRegistry, "ConnectionView", nameof(RuleBaseConnectionView));
            // Each rule-base canvas is registered under a literal equal to its view class name.
            // The score map pair differs in namespace: its view comes from ScoreMap, but its view
            // model comes from ScoreMapProcessing.
            RegisterForNavigation<Views.RuleBase.ImageProcessing.ImageProcessingCanvasView, ViewModels.RuleBase.ImageProcessing.ImageProcessingCanvasViewModel>(containerRegistry, "ImageProcessingCanvasView");
            RegisterForNavigation<Views.RuleBase.ScoreMap.ScoreMapProcessingCanvasView, ViewModels.RuleBase.ScoreMapProcessing.ScoreMapProcessingCanvasViewModel>(containerRegistry, "ScoreMapProcessingCanvasView");
            RegisterForNavigation<Views.RuleBase.ShapeExtraction.ShapeExtractionCanvasView, ViewModels.RuleBase.ShapeExtraction.ShapeExtractionCanvasViewModel>(containerRegistry, "ShapeExtractionCanvasView");
            RegisterForNavigation<Views.RuleBase.LuminanceClassification.LuminanceClassificationCanvasView, ViewModels.RuleBase.LuminanceClassification.LuminanceClassificationCanvasViewModel>(containerRegistry, "LuminanceClassificationCanvasView");

            RegisterForNavigation<EditTaskInspectionsView, EditTaskInspectionsViewModel>(containerRegistry, nameof(EditTaskInspectionsView));
            // This view has three names: its class name and two literals, none of them kept in
            // ViewNames.
            RegisterForNavigation<EditTaskInspectionItemsView, EditTaskInspectionItemsViewModel>(containerRegistry,
                nameof(EditTaskInspectionItemsView), "EditTaskInspectionItems", "EditTaskInspectionItemsContentView");
        }
    }
}
