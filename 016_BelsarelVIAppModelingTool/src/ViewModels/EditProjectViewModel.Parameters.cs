namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public partial class EditProjectViewModel
    {
        // Keys the project list hands the project, its lock and the edit mode under (read in
        // OnNavigatedTo under ParameterKeys; the dataset lock under DatasetLockFileParameter).
        public const string ProjectParameter = ParameterKeys.Project;
        public const string LockFileParameter = ParameterKeys.ProjectUserInputLock;
        public const string EditProjectModeParameter = ParameterKeys.EditProjectMode;
    }

    /// <summary>
    /// Keys of the parameters the project editor reads and hands on.
    /// </summary>
    public static class ParameterKeys
    {
        public const string Project = "ProjectParameter";
        public const string ProjectUserInputLock = NavigationParameterNames.LockFile;
        public const string ProjectSaveProjectLock = EditProjectViewModel.DatasetLockFileParameter;
        public const string EditProjectMode = "EditProjectModeParameter";
        public const string ApplyAnnotationType = ApplyAnnotationViewModel.ApplyAnnotationTypeKey;
        public const string StatusItems = ApplyAnnotationViewModel.AnnotationStatusTextListKey;
        public const string UseRandom = ApplyAnnotationViewModel.UseRandomKey;
        public const string SelectedStatus = ApplyAnnotationViewModel.SelectedAnnotationStatusTextKey;
        public const string MessageParameter = DialogParameterNames.MessageParameter;
    }
}

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// Keys of the dialog parameters the project editor hands its message and progress dialogs.
    /// </summary>
    public static class ParameterNames
    {
        public const string Message = DialogParameterNames.MessageParameter;
        public const string Progress = DialogParameterNames.ProgressMessageParameter;
    }

    /// <summary>
    /// Keys of the parameters the project editor's event handlers hand the dialogs they open.
    /// </summary>
    public static class CommandParameters
    {
        public const string MessageQueryKey = DialogParameterNames.MessageParameter;
        public const string ProgressMessageQueryKey = DialogParameterNames.ProgressMessageParameter;
        public const string ProjectQueryKey = ParameterKeys.Project;
        public const string CanCopyTaskQueryKey = nameof(CanCopyTaskQueryKey);
        public const string IsEditableQueryKey = nameof(IsEditableQueryKey);
    }

    /// <summary>
    /// Names of the data the editor hands the dataset views (as ToString()).
    /// </summary>
    public enum DataName
    {
        DatasetSelected,
    }
}
