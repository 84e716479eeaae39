/*
 * Registers the services, views and dialogs the container hands out for the modeling tool.
 * RegisterTypes saves the registry, passes the loaded configuration to RegisterConfig, then
 * registers single shared instances. It then registers each navigation view and dialog through two
 * helpers. Each helper takes a list of names and registers the same view and view model pair once
 * per name, so one screen can be reached under several names. Views from the common components
 * assembly are registered here under this program's own dialog names.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.ViewModels;
using Belsarel.VI.App.ModelingTool.Views;
using Prism.Ioc;
using Prism.Services.Dialogs;
using System.Windows.Threading;
using DialogNames = Belsarel.VI.App.ModelingTool.ViewModels.DialogNames;
using ViewNames = Belsarel.VI.App.ModelingTool.ViewModels.ViewNames;
using ComponentViews = Belsarel.VI.App.Common.Components.Prism.Views;
using ComponentViewModels = Belsarel.VI.App.Common.Components.Prism.ViewModels;

namespace Belsarel.VI.App.ModelingTool
{
    public partial class App
    {
        /// <summary>
        /// Keeps the registry for RegisterConfig, registers what the view models are handed (the
        /// configuration, this registry, the closing event, the dispatcher, the resource reader),
        /// and every view under the names in ViewModels/Names.cs that its callers use.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Stored before RegisterConfig is called on the next line, so RegisterConfig can rely
            // on the field holding this registry.
            this._containerRegistry = containerRegistry;

            // The configuration is loaded once here, and that one loaded object is what
            // RegisterConfig receives.
            this.RegisterConfig(AppConfig.Load());
            // The App itself is registered as the instance, so every consumer of
            // IAppConfigRegistry gets this same App object, not a new one.
            containerRegistry.RegisterInstance<IAppConfigRegistry>(this);
            // The registered type is inferred from the field's declared type, and every resolve of
            // that type returns this one handler object.
            containerRegistry.RegisterInstance(this._appEventHandler);
            // The type is given explicitly, so consumers asking for Dispatcher get the
            // application's UI dispatcher.
            containerRegistry.RegisterInstance<Dispatcher>(this.Dispatcher);
            // One reader is created here and shared by every consumer of IResourceReader, such as
            // the colour picker dialogs' view models.
            containerRegistry.RegisterInstance<IResourceReader>(new ResourceDictionaryReader());

            // Main content.
            Navigation<WorkspaceView, WorkspaceViewModel>(containerRegistry, ViewNames.WorkspaceView, NavigationNames.WorkspaceViewModel);
            // Registers EditProjectView under two names, so navigating by either one opens the
            // editor.
            RegisterEditProject(containerRegistry);

            // Right-hand side of the workspace.
            Navigation<CreateDatasetView, CreateDatasetViewModel>(containerRegistry, nameof(CreateDatasetView));
            Navigation<DatasetListView, DatasetListViewModel>(containerRegistry, ViewNames.DatasetListView);
            // Registered under two names; navigating by either one resolves the same view and view
            // model pair.
            Navigation<EditDatasetView, EditDatasetViewModel>(containerRegistry, ViewNames.DatasetView, ViewNames.DataSetManagerView);
            Navigation<CloneDatasetView, CloneDatasetViewModel>(containerRegistry, Literals.ViewNames.CloneModelDatasetView);
            Navigation<CreateProjectView, CreateProjectViewModel>(containerRegistry, nameof(CreateProjectView));
            Navigation<ProjectListView, ProjectListViewModel>(containerRegistry, ViewNames.ProjectListView);
            Navigation<CreateProjectFromTaskView, CreateProjectFromTaskViewModel>(containerRegistry, nameof(CreateProjectFromTaskView));

            // Parameters of a new project, and the copy of a project.
            Navigation<CreateClassificationProjectView, CreateProjectFromTaskViewModel>(containerRegistry, nameof(CreateClassificationProjectView));
            // CreateProjectFromTaskViewModel also backs CreateProjectFromTaskView and the other
            // two project-parameter views, so a change to it affects all four views.
            Navigation<CreateSegmentationProjectView, CreateProjectFromTaskViewModel>(containerRegistry, nameof(CreateSegmentationProjectView));
            Navigation<CreateAnomalyDetectionProjectView, CreateProjectFromTaskViewModel>(containerRegistry, nameof(CreateAnomalyDetectionProjectView));
            // Reachable both by its type name and by NavigationNames.CloneProject.
            Navigation<CloneProjectView, CloneProjectViewModel>(containerRegistry, nameof(CloneProjectView), NavigationNames.CloneProject);
            Navigation<EvaluateRuntimeContentView, EvaluateRuntimeContentViewModel>(containerRegistry, nameof(EvaluateRuntimeContentView), nameof(EvaluateRuntimeContentViewModel));

            // Dialogs of this program.
            Dialog<SelectWorkspaceView, SelectWorkspaceViewModel>(containerRegistry, DialogNames.SelectWorkspaceDialog, nameof(SelectWorkspaceView));
            Dialog<RenameWorkspaceView, RenameWorkspaceViewModel>(containerRegistry, DialogNames.WorkspaceRenameView, nameof(RenameWorkspaceView));
            // Only one name is given, so this dialog opens only under
            // DialogNames.RenameProjectView.
            Dialog<RenameProjectView, RenameProjectViewModel>(containerRegistry, DialogNames.RenameProjectView);
            Dialog<RenameDatasetView, RenameDatasetViewModel>(containerRegistry, Literals.ViewNames.RenameDatasetView);
            Dialog<EditFileNameView, EditFileNameViewModel>(containerRegistry, DialogNames.RenameImageView, nameof(EditFileNameView));
            Dialog<EditImageGroupView, EditImageGroupViewModel>(containerRegistry, DialogNames.EditGroupNameView, nameof(EditImageGroupView));
            Dialog<EditCommentView, EditCommentViewModel>(containerRegistry, DialogNames.EditCommentDialog, nameof(EditCommentView));
            Dialog<ImportImageDirectoryView, ImportImageDirectoryViewModel>(containerRegistry, nameof(ImportImageDirectoryView));
            Dialog<ApplyAnnotationView, ApplyAnnotationViewModel>(containerRegistry, DialogIds.ApplyAnnotationViewModel, nameof(ApplyAnnotationView));
            Dialog<EditSubImageView, EditSubImageViewModel>(containerRegistry, nameof(EditSubImageView));
            Dialog<NavigationExplanationView, NavigationExplanationViewModel>(containerRegistry, DialogNames.NavigationViewModel, nameof(NavigationExplanationView));
            Dialog<AppendRuntimeDeviceConfigView, AppendRuntimeDeviceConfigViewModel>(containerRegistry, DialogNames.ConfigNameInputViewModel, nameof(AppendRuntimeDeviceConfigView));
            Dialog<RenameRuntimeDeviceConfigView, RenameRuntimeDeviceConfigViewModel>(containerRegistry, nameof(RenameRuntimeDeviceConfigView));
            Dialog<EvaluateRuntimeView, EvaluateRuntimeViewModel>(containerRegistry, DialogNames.EvaluateRuntimeView);

            // 015 dialogs under the other names this program opens them by.
            Dialog<ComponentViews.AppInstallerView, ComponentViewModels.AppInstallerViewModel>(containerRegistry, DialogNames.InstallPackagesDialog);
            // Four dialog names resolve to the one message view and view model, so callers pick
            // the wording through the dialog parameters rather than by the type.
            Dialog<ComponentViews.MessageView, ComponentViewModels.MessageViewModel>(containerRegistry, DialogNames.ConfirmDialogView,
                DialogNames.WarningDialogView, DialogNames.OkInputMessageDialog, DialogNames.SelectProjectMessageDialog);
            // The progress dialog from the common components assembly, opened under this program's
            // ProgressDialog name.
            Dialog<ComponentViews.ProgressMessageView, ComponentViewModels.ProgressMessageViewModel>(containerRegistry, DialogNames.ProgressDialog);
            // Adds a fifth name for the same message view and view model as the four names
            // registered above.
            Dialog<ComponentViews.MessageView, ComponentViewModels.MessageViewModel>(containerRegistry, DialogNames.MessageDialogWindow);
        }

        /// <summary>
        /// The project editor, under the names the project list, the project creation and the
        /// editor itself navigate to.
        /// </summary>
        private static void RegisterEditProject(IContainerRegistry containerRegistry)
        {
            // Two names, one for the project list and creation pages and one for the editor
            // itself, both resolve to the same pair.
            Navigation<EditProjectView, EditProjectViewModel>(containerRegistry, NavigationNames.EditProject, nameof(EditProjectView));
        }


        /// <summary>
        /// Registers the view and view model pair for region navigation once per name. With no
        /// names given, nothing is registered.
        /// </summary>
        private static void Navigation<TView, TViewModel>(IContainerRegistry containerRegistry, params string[] names)
        {
            foreach (var name in names)
            {
                // Each call registers the same view type and view model type; only the key
                // differs.
                containerRegistry.RegisterForNavigation<TView, TViewModel>(name);
            }
        }

        /// <summary>
        /// The IDialogAware constraint is there because RegisterDialog requires it of the view
        /// model type.
        /// </summary>
        private static void Dialog<TView, TViewModel>(IContainerRegistry containerRegistry, params string[] names)
            where TViewModel : IDialogAware
        {
            foreach (var name in names)
            {
                // One dialog registration per name, so each name opens the same view and view
                // model pair.
                containerRegistry.RegisterDialog<TView, TViewModel>(name);
            }
        }
    }
}
