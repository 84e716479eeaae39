/*
 * Backs the create-project screen. On navigation in, it reloads the workspace's projects and sets
 * which panel sections are visible. It then starts two watchers on the project root: a lock-file
 * watcher marks projects as being edited, and a directory watcher reloads the list when entries
 * are created or deleted. Choosing a task type or a project to clone first requires at least one
 * dataset in the workspace; it then collapses the chooser sections and navigates the parameters
 * region to the matching view. The Projects setter moves TasksUpdated subscriptions with the list,
 * and navigating away or disposing stops both watchers.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.Views;
using Belsarel.VI.App.ModelingTool.Helpers;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.Views;
using Belsarel.VI.Core.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public class CreateProjectViewModel : BindableBase, INavigationAware, IDisposable
    {
        private readonly IRegionManager regionManager;
        private readonly IResourceReader resourceReader;
        private readonly IDialogService dialogService;
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// The watcher and projectLockWatcher fields are created in OnNavigatedTo and are disposed
        /// and nulled in OnNavigatedFrom and Dispose. While the view is not shown they are null,
        /// which is why the handlers use null-conditional calls.
        /// </summary>
        private DirectoryWatcher? watcher;
        private LockFileWatcher? projectLockWatcher;
        /// <summary>
        /// Watcher_Changed sleeps for this many milliseconds on the dispatcher thread for every
        /// created or deleted event. Three quick events therefore block that thread for about three
        /// seconds in total.
        /// </summary>
        private const int LockFileWaitMilliseconds = 1000;
        /// <summary>
        /// Set by Dispose(bool) so that repeated Dispose calls do nothing.
        /// </summary>
        private bool disposed;

        private bool showTitleEx = false;
        public bool ShowTitleEx
        {
            get { return showTitleEx; }
            set { SetProperty(ref showTitleEx, value); }
        }

        private NavigationType navigationType;
        public NavigationType NavigationType
        {
            get { return navigationType; }
            set { SetProperty(ref navigationType, value); }
        }

        /// <summary>
        /// These five Visibility properties choose which sections the view shows. OnNavigatedTo
        /// resets them, and the selection handlers collapse the chooser sections and reveal the
        /// parameters area.
        /// </summary>
        private Visibility createProjectFromTaskTitileVisibility;
        public Visibility CreateProjectFromTaskTitileVisibility
        {
            get { return createProjectFromTaskTitileVisibility; }
            set { SetProperty(ref createProjectFromTaskTitileVisibility, value); }
        }

        private Visibility createProjectFromTaskContentsVisibility;
        public Visibility CreateProjectFromTaskContentsVisibility
        {
            get { return createProjectFromTaskContentsVisibility; }
            set { SetProperty(ref createProjectFromTaskContentsVisibility, value); }
        }

        private Visibility cloneProjectTitleVisibility;
        public Visibility CloneProjectTitleVisibility
        {
            get { return cloneProjectTitleVisibility; }
            set { SetProperty(ref cloneProjectTitleVisibility, value); }
        }

        private Visibility cloneProjectContentVisibility;
        public Visibility CloneProjectContentVisibility
        {
            get { return cloneProjectContentVisibility; }
            set { SetProperty(ref cloneProjectContentVisibility, value); }
        }

        private Visibility createProjectParametersVisibility;
        public Visibility CreateProjectParametersVisibility
        {
            get { return createProjectParametersVisibility; }
            set { SetProperty(ref createProjectParametersVisibility, value); }
        }

        public DelegateCommand ClassificationProjectSelectedCommand { get; }
        public DelegateCommand SegmentationProjectSelectedCommand { get; }
        public DelegateCommand AnomalyDetectionProjectSelectedCommand { get; }

        private IEnumerable<Project>? projects;
        public IEnumerable<Project>? Projects
        {
            get { return projects; }
            set
            {
                // Detaches from the old list's task datasets before replacing it, so discarded
                // projects stop calling TaskDataSet_TasksUpdated. Projects whose TaskDataSet is
                // null are skipped, and assigning null only detaches.
                if (projects != null) foreach (var p in projects) if (p.TaskDataSet != null) p.TaskDataSet.TasksUpdated -= TaskDataSet_TasksUpdated;
                SetProperty(ref projects, value);
                if (projects != null) foreach (var p in projects) if (p.TaskDataSet != null) p.TaskDataSet.TasksUpdated += TaskDataSet_TasksUpdated;
            }
        }

        public DelegateCommand<Project>? CloneProjectSelectedCommand { get; }

        private AppConfig appConfig;
        public AppConfig AppConfig
        {
            get { return appConfig; }
            set { SetProperty(ref appConfig, value); }
        }

        public CreateProjectViewModel(AppConfig appConfig, IRegionManager regionManager, IResourceReader resourceReader, IDialogService dialogService, Dispatcher dispatcher)
        {
            this.AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            this.regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            ClassificationProjectSelectedCommand = new DelegateCommand(OnClassificationProjectSelected);
            SegmentationProjectSelectedCommand = new DelegateCommand(OnSegmentationProjectSelected);
            AnomalyDetectionProjectSelectedCommand = new DelegateCommand(OnAnomalyDetectionProjectSelected);
            CloneProjectSelectedCommand = new DelegateCommand<Project>(OnCloneProjectSelectedCommand);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ShowTitleEx = true;
            NavigationType = NavigationType.Create;
            // Reloads from disk first so the list reflects the current project folders. If the
            // reload fails, it logs and shows a dialog, and the in-memory list is still taken
            // below.
            UpdateProjectFiles();
            Projects = AppConfig.CurrentWorkspace.Projects.ToList();
            CreateProjectFromTaskTitileVisibility = Visibility.Visible;
            CreateProjectFromTaskContentsVisibility = Visibility.Visible;
            // Projects was just assigned from ToList, so it is non-null here. An empty workspace
            // shows only the create-from-task sections, with the clone sections collapsed.
            if (Projects.Any() == false)
            {
                CloneProjectTitleVisibility = Visibility.Collapsed;
                CloneProjectContentVisibility = Visibility.Collapsed;
            }
            else
            {
                CloneProjectTitleVisibility = Visibility.Visible;
                CloneProjectContentVisibility = Visibility.Visible;
            }
            CreateProjectParametersVisibility = Visibility.Collapsed;

            // Disposing any existing watcher first stops repeated navigation from leaving a second
            // watcher running with this instance's handlers attached.
            projectLockWatcher?.Dispose();
            projectLockWatcher = new LockFileWatcher(AppConfig.CurrentWorkspace.ProjectRootDirectoryPath, true);
            // Handlers are attached before Start so events raised once watching begins reach them.
            projectLockWatcher.Locked += ProjectLockWatcher_Locked;
            projectLockWatcher.Unlocked += ProjectLockWatcher_Unlocked;
            projectLockWatcher.Start();

            watcher?.Dispose();
            watcher = new DirectoryWatcher(AppConfig.CurrentWorkspace.ProjectRootDirectoryPath);
            // Only Created and Deleted are handled, and both lead to a full reload through
            // Watcher_Changed.
            watcher.Created += Watcher_Changed;
            watcher.Deleted += Watcher_Changed;
            watcher.Start();

            // Notifies bindings again after both watchers are set up, so the view re-reads project
            // state, such as lock flags, that may have changed on the same objects.
            RaisePropertyChanged(nameof(Projects));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets the region reuse this one instance, so OnNavigatedTo and
            // OnNavigatedFrom always pair up on the same object and its watchers.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            ShowTitleEx = false;
            // Assigning null detaches from every project's TasksUpdated and makes the lock
            // handlers return early.
            Projects = null;
            watcher?.Dispose();
            watcher = null;
            projectLockWatcher?.Dispose();
            projectLockWatcher = null;
        }

        private void OnClassificationProjectSelected()
        {
            // Every creation path first requires a dataset in the workspace. CloneProjectSelected
            // then switches the sections before navigation. The three task-type handlers differ
            // only in the TaskType passed and the target view name.
            if (!CheckCreateable()) return;
            CloneProjectSelected();

            NavigationParameters? navigationParameters = new NavigationParameters();
            navigationParameters.Add(NavigationParameterNames.TaskType, TaskType.Classification);
            regionManager.RequestNavigate(RegionNames.CreateProjectParametersContent, nameof(CreateClassificationProjectView), navigationParameters);
        }

        private void OnSegmentationProjectSelected()
        {
            if (!CheckCreateable()) return;
            CloneProjectSelected();

            NavigationParameters? navigationParameters = new NavigationParameters();
            navigationParameters.Add(NavigationParameterNames.TaskType, TaskType.Segmentation);
            regionManager.RequestNavigate(RegionNames.CreateProjectParametersContent, nameof(CreateSegmentationProjectView), navigationParameters);
        }

        private void OnAnomalyDetectionProjectSelected()
        {
            if (!CheckCreateable()) return;
            CloneProjectSelected();

            NavigationParameters? navigationParameters = new NavigationParameters();
            navigationParameters.Add(NavigationParameterNames.TaskType, TaskType.AnomalyDetection);
            regionManager.RequestNavigate(RegionNames.CreateProjectParametersContent, nameof(CreateAnomalyDetectionProjectView), navigationParameters);
        }

        /// <summary>
        /// Called by the three task-type handlers. It hides the create contents and both clone
        /// sections but leaves the create-from-task title visible. The clone path does the
        /// opposite: it collapses that title and leaves the clone title shown.
        /// </summary>
        private void CloneProjectSelected()
        {
            CreateProjectFromTaskContentsVisibility = Visibility.Collapsed;
            CloneProjectTitleVisibility = Visibility.Collapsed;
            CloneProjectContentVisibility = Visibility.Collapsed;
            CreateProjectParametersVisibility = Visibility.Visible;
        }

        private void OnCloneProjectSelectedCommand(Project project)
        {
            if (!CheckCreateable()) return;

            // A project that is training cannot be cloned; an info dialog is shown and no section
            // changes.
            if (project.IsTraining)
            {
                MessageParameter messageParameter = new MessageParameter
                {
                    Message = resourceReader.GetValue<string>("Messages.Info.TrainingProject")
                };
                DialogParameters dialogParameters = new DialogParameters();
                dialogParameters.Add(DialogConsts.MessageParameter, messageParameter);
                dialogService.ShowDialog(nameof(MessageView), dialogParameters, result => { });
                return;
            }

            if (project.CheckVersion() == false)
            {
                bool isCancel = false;
                DialogParameters dialogParameters = new DialogParameters();
                dialogParameters.Add(DialogConsts.MessageParameter, new MessageParameter
                {
                    Message = resourceReader.GetValue<string>("Messages.Info.UpdateToLatestVersion"),
                    MessageStyle = MessageStyle.YesNo
                });
                // isCancel is read right after ShowDialog, so this relies on the modal dialog
                // running its callback before returning. Any result other than Yes, including
                // closing the dialog, cancels the clone.
                dialogService.ShowDialog(nameof(MessageView), dialogParameters, result =>
                {
                    if (result.Result != ButtonResult.Yes)
                    {
                        isCancel = true;
                    }
                });
                if (isCancel) return;
            }

            // The lock is handed to the clone view through the navigation parameters. If Lock
            // returns false or anything throws before the hand-off, the finally block disposes it,
            // and a failed Lock shows no message.
            LockFile? file = new LockFile(AppConfig.CurrentWorkspace.ProjectRootDirectoryPath, project.Name);
            try
            {
                if (file.Lock(false))
                {
                    CreateProjectFromTaskTitileVisibility = Visibility.Collapsed;
                    CreateProjectFromTaskContentsVisibility = Visibility.Collapsed;
                    CloneProjectContentVisibility = Visibility.Collapsed;
                    CreateProjectParametersVisibility = Visibility.Visible;
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Add(nameof(Project), project);
                    navigationParameters.Add(nameof(LockFile), file);
                    regionManager.RequestNavigate(RegionNames.CreateProjectParametersContent, nameof(CloneProjectView), navigationParameters);
                    // Clearing the local reference passes ownership to the receiving view. Without
                    // it, the finally block would release a lock the clone view still holds.
                    file = null;
                }
            }
            finally
            {
                file?.Dispose();
            }
        }

        private bool CheckCreateable()
        {
            // With no datasets, a dialog is shown and false is returned, and every caller stops
            // before changing sections or navigating.
            if (AppConfig.CurrentWorkspace.Datasets.Any() == false)
            {
                MessageParameter messageParameter = new MessageParameter
                {
                    Message = resourceReader.GetValue<string>("Messages.Alart.NeedCreateDataset")
                };
                DialogParameters dialogParameters = new DialogParameters();
                dialogParameters.Add(DialogConsts.MessageParameter, messageParameter);
                dialogService.ShowDialog(nameof(MessageView), dialogParameters, rresult => { });
                return false;
            }
            return true;
        }

        private void TaskDataSet_TasksUpdated(object? sender, UpdateTaskEventArgs e)
        {
            // Only Rename updates rebuild the list, and they copy the in-memory workspace projects
            // without reloading from disk. Other update types leave the list as it is.
            if (e.UpdateType == UpdateTaskEventArgs.UpdateTypes.Rename)
            {
                Projects = AppConfig.CurrentWorkspace.Projects.ToList();
            }
        }

        private void Watcher_Changed(object? sender, System.IO.FileSystemEventArgs e)
        {
            // The work is queued on the dispatcher, so the reload and the Projects change happen
            // on its thread whatever thread raised the event.
            dispatcher.BeginInvoke(new Action(() => {
                try
                {
                    // Lock events are paused while the list is rebuilt. The finally block restarts
                    // the lock watcher even if the wait or the reload throws.
                    projectLockWatcher?.Stop();
                    Thread.Sleep(LockFileWaitMilliseconds);//ファイルロック生成を待つ
                    UpdateProjectFiles();
                }
                finally
                {
                    projectLockWatcher?.Start();
                }
            }));
        }

        private void UpdateProjectFiles()
        {
            try
            {
                // If ReloadProjects or the copy throws, the exception is logged and a dialog is
                // shown, and Projects keeps its previous value.
                AppConfig.CurrentWorkspace.ReloadProjects();
                Projects = AppConfig.CurrentWorkspace.Projects.ToList();
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("UpdateProjectFiles", ex);
                DialogParameters dialogParameters = new DialogParameters();
                MessageParameter messageParameter = new MessageParameter
                {
                    Message = resourceReader.GetValue<string>("Messages.Alart.FailedToReadWorkspaceFile")
                };
                dialogParameters.Add(DialogConsts.MessageParameter, messageParameter);
                dialogService.ShowDialog(nameof(MessageView), dialogParameters, result => { });
            }
        }

        #region LockFileWatcher用

        private void ProjectLockWatcher_Locked(object? sender, LockFileEventArgs e)
        {
            // Projects is null while the view is not navigated to. A lock event is matched to the
            // first project with the same name, and events for names not in the list are ignored.
            if (Projects == null) return;
            if (Projects.FirstOrDefault(project => project.Name == e.FileInfo.Name) is Project project)
            {
                project.Editor = e.FileInfo.Owner;
                project.EditorMachineName = e.FileInfo.MachineName;
                project.EditorProcessId = e.FileInfo.ProcessId;
                project.IsLocked = true;
                RaisePropertyChangedLockFileProperty();
            }
        }
        private void ProjectLockWatcher_Unlocked(object? sender, LockFileEventArgs e)
        {
            if (Projects == null) return;
            if (Projects.FirstOrDefault(project => project.Name == e.FileInfo.Name) is Project project)
            {
                project.IsLocked = false;
                // Clearing uses empty strings and zero rather than null, so bindings never see
                // null editor values.
                project.Editor = "";
                project.EditorMachineName = "";
                project.EditorProcessId = 0;
                RaisePropertyChangedLockFileProperty();
            }
        }
        /// <summary>
        /// Lock handlers change Project objects in place, so the list reference is unchanged.
        /// Raising Projects explicitly makes bindings re-read it.
        /// </summary>
        private void RaisePropertyChangedLockFileProperty()
        {
            RaisePropertyChanged(nameof(Projects));
        }

        #endregion

        #region Dispose

        protected virtual void Dispose(bool disposing)
        {
            // A second call returns at once. When disposing is false, only the flag is set and the
            // watchers are left alone.
            if (disposed) return;

            if (disposing)
            {
                watcher?.Dispose();
                watcher = null;
                projectLockWatcher?.Dispose();
                projectLockWatcher = null;
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
