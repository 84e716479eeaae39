using Components = Belsarel.VI.App.Common.Components;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    // The one table of the names the screens of this program navigate to, open dialogs by, and hand
    // parameters under. Callers spell the same name in several ways; each spelling stands here next
    // to the name App.RegisterTypes (or 015's PrismModule) registers, so they all reach one view.
    // Being in this namespace, these classes are found before the like-named ones of
    // Belsarel.VI.App.Common (004) and Belsarel.VI.App.Common.Components (015).

    /// <summary>
    /// Names of the views and dialogs.
    /// </summary>
    public static class ViewNames
    {
        // 015 dialogs.
        public const string MessageView = Components.ViewNames.MessageView;
        public const string ProgressMessageView = Components.ViewNames.ProgressMessageView;
        public const string LicenseWizardView = Components.ViewNames.LicenseWizardView;

        // Main content.
        public const string WorkspaceView = Common.ViewNames.WorkspaceView;
        public const string ProjectEditorView = NavigationNames.EditProject;

        // Right-hand side of the workspace. The parameters of a new project and the copy of a
        // project go back to the project creation view that hosts them.
        public const string CreateProjectFromTaskView = nameof(Views.CreateProjectView);
        public const string ProjectView = nameof(Views.CreateProjectView);
        public const string DatasetListView = nameof(DatasetListView);
        public const string DatasetView = nameof(Views.EditDatasetView);
        public const string ProjectListView = nameof(ProjectListView);
        public const string DataSetManagerView = nameof(DataSetManagerView); // the dataset editor, as the project editor opens it
    }

    /// <summary>
    /// Names the screens navigate to that are not view class names.
    /// </summary>
    public static class NavigationNames
    {
        public const string EditProject = nameof(EditProject);
        public const string CloneProject = nameof(CloneProject);
        public const string WorkspaceViewModel = nameof(WorkspaceViewModel);
    }

    /// <summary>
    /// Names of the dialogs.
    /// </summary>
    public static class DialogNames
    {
        public const string MessageView = Components.ViewNames.MessageView;
        public const string MessageDialog = Components.DialogNames.MessageDialog;
        public const string ProgressMessageView = Components.ViewNames.ProgressMessageView;
        public const string ProgressMessageDialog = Components.DialogNames.ProgressMessageDialog;
        public const string OverwriteMessageView = nameof(OverwriteMessageView);
        public const string InstallPackagesDialog = nameof(InstallPackagesDialog);
        public const string SelectWorkspaceDialog = nameof(SelectWorkspaceDialog);
        public const string RenameProjectView = nameof(Views.RenameProjectView);

        // Names the screens open their own dialogs by.
        public const string ConfirmDialogView = nameof(ConfirmDialogView);
        public const string WorkspaceRenameView = nameof(WorkspaceRenameView);
        public const string RenameImageView = nameof(RenameImageView);
        public const string EditGroupNameView = nameof(EditGroupNameView);
        public const string EditCommentDialog = nameof(EditCommentDialog);
        public const string NavigationViewModel = nameof(NavigationViewModel);
        public const string ConfigNameInputViewModel = nameof(ConfigNameInputViewModel);
        public const string ProgressDialog = nameof(ProgressDialog);
        public const string MessageDialogWindow = nameof(ViewModels.MessageDialogWindow);
        public const string EvaluateRuntimeView = nameof(Views.EvaluateRuntimeView);

        // The message dialog as the project editor opens it.
        public const string WarningDialogView = nameof(WarningDialogView);
        public const string OkInputMessageDialog = nameof(OkInputMessageDialog);
        public const string SelectProjectMessageDialog = nameof(SelectProjectMessageDialog);
    }

    /// <summary>
    /// Dialog names by view model.
    /// </summary>
    public static class DialogIds
    {
        public const string MessageViewModel = Components.DialogNames.MessageViewModel;
        public const string ApplyAnnotationViewModel = nameof(ApplyAnnotationViewModel);
    }

    /// <summary>
    /// Keys of dialog parameters.
    /// </summary>
    public static class DialogParameterNames
    {
        public const string MessageParameter = Components.ViewModelConstant.MessageDialogParameterKey;
        public const string ProgressMessageParameter = Components.Prism.ViewModels.ProgressMessageParameter.Key;
        public const string OverwriteMessageParameter = "OverwriteMessageParameter";
        public const string OverwriteMessageResult = nameof(OverwriteMessageResult);
        public const string DatasetParameter = NavigationParameterNames.Dataset;
        public const string LockFileParameter = NavigationParameterNames.LockFile;
        public const string ImportDirectoryPathParameter = ImportImageDirectoryViewModel.SampleFilePathParameter;
    }

    public static class DialogConsts
    {
        public const string MessageParameter = DialogParameterNames.MessageParameter;
    }

    public static class MessageDialogConsts
    {
        public const string MessageParameter = DialogParameterNames.MessageParameter;
    }

    public static class TextInputDialogConsts
    {
        public const string TextInputParameter = RenameProjectViewModel.ProjectNameParameter;
    }

    /// <summary>
    /// Keys of navigation parameters.
    /// </summary>
    public static class NavigationParameterNames
    {
        public const string Dataset = "SelectedDataset"; // as the runtime evaluation hands it to the dataset editor
        public const string LockFile = "LockFileParameter";
        public const string Mode = nameof(Mode);
        public const string ProjectName = nameof(ProjectName);
        public const string TaskType = nameof(TaskType);
    }

    public static class NavigationParameterConstant
    {
        public const string CreateProjectFromTask_Mode = nameof(CreateProjectFromTask_Mode);
    }

    public static class NavigateKeys
    {
        public const string NavigateViewModelParameter = WorkspaceViewModel.NavigateViewModelParameter;
    }

    public static class ProjectParameters
    {
        public const string FromProjectListViewParameter = nameof(FromProjectListViewParameter);
    }

    public static class CloneProjectViewModelParameter
    {
        // As the project creation view hands them over (nameof(Project), nameof(LockFile)).
        public const string CloneProjectKey = nameof(Models.Project);
        public const string ProjectLockFileKey = nameof(Common.LockFile);
    }

    public static class CloneDatasetViewModelParameter
    {
        public const string CloneDatasetKey = NavigationParameterNames.Dataset;
        public const string DatasetLockFileKey = NavigationParameterNames.LockFile;
    }

    /// <summary>
    /// The names the dataset screens use.
    /// </summary>
    public static class Literals
    {
        public static class ViewNames
        {
            public const string MessageView = ModelingTool.ViewModels.ViewNames.MessageView;
            public const string RenameDatasetView = nameof(Views.RenameDatasetView);
            public const string EditModelDatasetView = ModelingTool.ViewModels.ViewNames.DatasetView;
            public const string CloneModelDatasetView = nameof(Views.CloneDatasetView);
        }

        public static class DialogParameterNames
        {
            public const string Message = ModelingTool.ViewModels.DialogParameterNames.MessageParameter;
            public const string DatasetName = RenameDatasetViewModel.DatasetNameParameter;
        }

        public static class NavigationParameterNames
        {
            public const string ModelDataset = ModelingTool.ViewModels.NavigationParameterNames.Dataset;
            public const string ModelDatasetLock = ModelingTool.ViewModels.NavigationParameterNames.LockFile;
        }
    }

    /// <summary>
    /// Keys of the string resources (App.xaml) read by key constant.
    /// </summary>
    public static class ResourceKeys
    {
        public const string ApplyAnnotationClassificationClassMessageKey = nameof(ApplyAnnotationClassificationClassMessageKey);
        public const string ApplyAnnotationDectectStatusMessageKey = nameof(ApplyAnnotationDectectStatusMessageKey);
        public const string ApplyAnnotationTitleKey = nameof(ApplyAnnotationTitleKey);
        public const string ApplyAnnotationTrainMessageKey = nameof(ApplyAnnotationTrainMessageKey);
        public const string CloneDatasetDefaultNameKey = nameof(CloneDatasetDefaultNameKey);
        public const string CloneProjectDefaultNameKey = nameof(CloneProjectDefaultNameKey);
        public const string ExistsDatasetNameMessageKey = nameof(ExistsDatasetNameMessageKey);
        public const string ExistsProjectNameMessageKey = nameof(ExistsProjectNameMessageKey);
        public const string ProgressDatasetCloneMessageKey = nameof(ProgressDatasetCloneMessageKey);
        public const string ProgressProjectCloneMessageKey = nameof(ProgressProjectCloneMessageKey);
        public const string TrainAnnotationTextKey = nameof(Properties.Resources.VALUE_IS_TRAIN); // the train text the status dialog offers
    }

    /// <summary>
    /// Keys of the strings the runtime evaluation reads.
    /// </summary>
    public static class StringTable
    {
        public const string EvaluateRuntimeDialogMessage = nameof(EvaluateRuntimeDialogMessage);
        public const string RuntimeRestoreError = nameof(RuntimeRestoreError);
        public const string ViewTitleKeyEvaluateRuntime = nameof(ViewTitleKeyEvaluateRuntime);
    }

    /// <summary>
    /// The message dialog as the runtime evaluation opens it (registered under its name).
    /// </summary>
    public static class MessageDialogWindow
    {
        public const string MessageParameterKey = DialogParameterNames.MessageParameter;
    }

    /// <summary>
    /// Texts of the exceptions the constructors throw for a missing service.
    /// </summary>
    public static class Resource
    {
        public const string AppConfigIsNull = "appConfig";
        public const string DialogServiceIsNull = "dialogService";
        public const string RegionManagerIsNull = "regionManager";
        public const string ResourceReaderIsNull = "resourceReader";
    }

    public static class GlobalConstant
    {
        public const string WorkspaceFileExtension = Models.Workspace.WorkspaceFileExtension;
    }
}
