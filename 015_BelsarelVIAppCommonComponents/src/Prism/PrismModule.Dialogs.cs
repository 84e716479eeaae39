/*
 * Registers the overwrite, rename, app configuration and edit dialogs through the RegisterDialog
 * helper in PrismModule.RegisterTypes.cs, once per name. The first name is usually the view's own
 * class name, and the rest are DialogNames aliases, any of which opens the same dialog.
 */
using Prism.Ioc;

using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.Views;

namespace Belsarel.VI.App.Common.Components.Prism
{
    public partial class PrismModule
    {
        /// <summary>
        /// Registers the edit dialogs under their view names and the other names their callers use.
        /// </summary>
        static partial void RegisterEditDialogs(IContainerRegistry containerRegistry)
        {
            RegisterDialog<OverwriteMessageView, OverwriteMessageViewModel>(containerRegistry,
                DialogNames.OverwriteMessageView, nameof(OverwriteMessageViewModel));
            RegisterDialog<RenameClassView, RenameClassViewModel>(containerRegistry,
                nameof(RenameClassView), DialogNames.CreateNewClass, DialogNames.EditClassNameDialogView);
            // PartsPositioningNameEditorDialog is listed in DialogNames among the task editor's
            // settings dialogs, but here it opens the task rename dialog.
            RegisterDialog<RenameTaskView, RenameTaskViewModel>(containerRegistry,
                nameof(RenameTaskView), DialogNames.RenameTaskViewModel, DialogNames.TaskNameDialog, DialogNames.PartsPositioningNameEditorDialog);
            RegisterDialog<AppInstallerView, AppInstallerViewModel>(containerRegistry, nameof(AppInstallerView));
            RegisterDialog<CreateAppConfigView, CreateAppConfigViewModel>(containerRegistry,
                nameof(CreateAppConfigView), DialogNames.CreateConfigFileNameDialogView);
            RegisterDialog<EditAppConfigView, EditAppConfigViewModel>(containerRegistry, nameof(EditAppConfigView));
            RegisterDialog<EditFixedMaskView, EditFixedMaskViewModel>(containerRegistry,
                nameof(EditFixedMaskView), DialogNames.EditFixedMaskWindow);
            // Mask, preprocess, ROI and template image editing answer to task editor names whose
            // wording differs from the view: TaskDataProcessingSettingEditDialog,
            // TaskDataSettingDialog, SelectROISettingInspectBeforeDialog and
            // DifferenceTaskInspectionEditDialog.
            RegisterDialog<EditMaskView, EditMaskViewModel>(containerRegistry, nameof(EditMaskView), DialogNames.TaskDataProcessingSettingEditDialog);
            RegisterDialog<EditPreprocessView, EditPreprocessViewModel>(containerRegistry, nameof(EditPreprocessView), DialogNames.TaskDataSettingDialog);
            RegisterDialog<EditROIWindowView, EditROIWindowViewModel>(containerRegistry, nameof(EditROIWindowView), DialogNames.SelectROISettingInspectBeforeDialog);
            RegisterDialog<EditTemplateImageView, EditTemplateImageViewModel>(containerRegistry, nameof(EditTemplateImageView), DialogNames.DifferenceTaskInspectionEditDialog);
            RegisterDialog<ExplanationMaskView, ExplanationMaskViewModel>(containerRegistry, nameof(ExplanationMaskView));
            // Registered only under the alias. The view's class name is used for its navigation
            // registration in PrismModule.Navigation.cs, so TaskInspectionSettingDialog opens it
            // as a dialog and EditTaskInspectionsView navigates to it.
            RegisterDialog<EditTaskInspectionsView, EditTaskInspectionsViewModel>(containerRegistry, DialogNames.TaskInspectionSettingDialog);
            RegisterDialog<EditCompositeImageParameterView, EditCompositeImageParameterViewModel>(containerRegistry,
                nameof(EditCompositeImageParameterView), DialogNames.CompositeImageParameterEditViewModel);
        }
    }
}
