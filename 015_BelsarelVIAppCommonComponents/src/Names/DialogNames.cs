namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Names under which PrismModule registers the dialogs of this assembly. Callers use several
    /// names for one dialog; each name is listed here next to the dialog it opens, so this is the one
    /// table of dialog names.
    /// </summary>
    public static class DialogNames
    {
        // Colour picker (PaintColorChangeDialogViewModel), also ViewNames.PaintColorChangeDialog.
        public const string SelectColor = nameof(SelectColor);
        public const string ColorPickerDialog = nameof(ColorPickerDialog);
        public const string ColorPickerView = nameof(ColorPickerView);
        public const string SelectColorDialogView = nameof(SelectColorDialogView);

        // Class name (RenameClassViewModel).
        public const string CreateNewClass = nameof(CreateNewClass);
        public const string EditClassNameDialogView = nameof(EditClassNameDialogView);

        // Task name (RenameTaskViewModel).
        public const string RenameTaskViewModel = nameof(RenameTaskViewModel);
        public const string TaskNameDialog = nameof(TaskNameDialog);

        // Message (MessageViewModel), also ViewServiceFullClassName.MessageView.
        public const string MessageView = ViewNames.MessageView;
        public const string MessageViewModel = nameof(MessageViewModel);
        public const string MessageDialog = nameof(MessageDialog);

        // Overwrite confirmation (OverwriteMessageViewModel).
        public const string OverwriteMessageView = nameof(OverwriteMessageView);

        // Progress (ProgressMessageViewModel).
        public const string ProgressMessageView = ViewNames.ProgressMessageView;
        public const string ProgressMessageViewModel = nameof(ProgressMessageViewModel);
        public const string ProgressMessageDialog = nameof(ProgressMessageDialog);

        // Licence wizard (LicenseWizardViewModel), also ViewNames.LicenseWizardView.
        public const string LicenseWizardViewModel = nameof(LicenseWizardViewModel);

        // Other dialogs opened by a name that is not their view's.
        public const string EditFixedMaskWindow = nameof(EditFixedMaskWindow);
        public const string CompositeImageParameterEditViewModel = nameof(CompositeImageParameterEditViewModel);
        public const string CreateConfigFileNameDialogView = nameof(CreateConfigFileNameDialogView);

        // The task editor's settings dialogs (TaskDataEditor).
        public const string PartsPositioningNameEditorDialog = nameof(PartsPositioningNameEditorDialog);
        public const string SelectROISettingInspectBeforeDialog = nameof(SelectROISettingInspectBeforeDialog);
        public const string TaskDataProcessingSettingEditDialog = nameof(TaskDataProcessingSettingEditDialog);
        public const string TaskDataSettingDialog = nameof(TaskDataSettingDialog);
        public const string DifferenceTaskInspectionEditDialog = nameof(DifferenceTaskInspectionEditDialog);
        public const string TaskInspectionSettingDialog = nameof(TaskInspectionSettingDialog);
    }

    /// <summary>
    /// Dialog parameter keys shared by a dialog and its callers.
    /// </summary>
    public static class DialogParameter
    {
        /// <summary>
        /// The colour handed to the colour picker and read back from its result.
        /// </summary>
        public const string Color = ViewModels.PaintColorChangeDialogViewModel.ParameterNameColor;
    }

    /// <summary>
    /// Dialog parameter keys of the message dialog.
    /// </summary>
    public static class ViewModelConstant
    {
        public const string MessageDialogParameterKey = Prism.ViewModels.MessageParameter.Key;
    }

    /// <summary>
    /// Full class names of the views the dialog service opens.
    /// </summary>
    public static class ViewServiceFullClassName
    {
        public const string MessageView = "Belsarel.VI.App.Common.Components.Prism.Views.MessageView";
    }

    /// <summary>
    /// Dialog names kept beside the region names by their callers.
    /// </summary>
    public static class PrismRegionNames
    {
        public const string ProgressMessageDialog = DialogNames.ProgressMessageDialog;
    }
}
