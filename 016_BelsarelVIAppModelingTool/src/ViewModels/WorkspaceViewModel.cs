/*
 * Runs the workspace screen. On first load it may ask the user to agree to the terms of use, runs
 * app initialization inside a progress dialog, and runs the package-install dialog while holding a
 * short-lived lock on the package directory. It then loads the current workspace through
 * CreateWorkspaceViewModels, the shared path also used after workspace selection and renaming.
 * That method replaces the held lockFile and lockFileWatcher, loads the workspace, and picks the
 * right-hand view from the dataset and project counts. Four IsShow flags mirror which view was
 * last requested in WorkspaceViewRightContent. Navigation into this view can redirect to a
 * sub-view through NavigateViewModelParameter, and Dispose releases the workspace lock and
 * watcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Belsarel.VI.App.Common;
using static Belsarel.VI.App.Common.Components.Prism.DialogServices;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.App.ModelingTool.Views;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// Implements INavigationAware so the region manager calls OnNavigatedTo and OnNavigatedFrom on
    /// it. Implements IDisposable so the workspace lock file and watcher it holds between loads can
    /// be released.
    /// </summary>
    public class WorkspaceViewModel
        : BindableBase, INavigationAware, IDisposable
    {
        /// <summary>
        /// True while this view is the current navigation target; OnNavigatedTo sets it and
        /// OnNavigatedFrom clears it.
        /// </summary>
        private bool showTitleEx = false;
        public bool ShowTitleEx
        {
            get => this.showTitleEx;
            set => SetProperty(ref this.showTitleEx, value);
        }

        /// <summary>
        /// Set on every OnNavigatedTo: None for the first navigation into this instance and
        /// CreateProject for every later one.
        /// </summary>
        private NavigationType navigationType;
        public NavigationType NavigationType
        {
            get => this.navigationType;
            set => SetProperty(ref this.navigationType, value);
        }

        /// <summary>
        /// Keys read from the navigation parameters in OnNavigatedTo; nameof makes each key's text
        /// equal to the constant's own name.
        /// </summary>
        public const string NavigateViewModelParameter = nameof(NavigateViewModelParameter);
        public const string SelectProjectNameParameter = nameof(SelectProjectNameParameter);

        /// <summary>
        /// Updated after each successful workspace load and after a rename, and passed to the
        /// rename dialog as the starting text.
        /// </summary>
        private string currentWorkspaceName = "";
        public string CurrentWorkspaceName
        {
            get => this.currentWorkspaceName;
            set => SetProperty(ref this.currentWorkspaceName, value);
        }

        /// <summary>
        /// Can run only while IsLoaded is false; ObservesProperty re-evaluates that whenever
        /// IsLoaded changes, so a completed load disables the command.
        /// </summary>
        public DelegateCommand LoadedCommand { get; private set; }
        public DelegateCommand ShowSelectWorkspaceWindowCommand { get; }
        public DelegateCommand ShowCreateProjectViewCommand { get; }
        public DelegateCommand ShowProjectListViewCommand { get; }
        public DelegateCommand ShowCreateDatasetViewCommand { get; }
        public DelegateCommand ShowDatasetListViewCommand { get; }
        public DelegateCommand RenameWorkspaceCommand { get; }

        /// <summary>
        /// After any show method or successful workspace load, exactly one of the four IsShow flags
        /// is true and the rest are false.
        /// </summary>
        private bool isShowCreateProjectView;
        public bool IsShowCreateProjectView
        {
            get => this.isShowCreateProjectView;
            set => SetProperty(ref this.isShowCreateProjectView, value);
        }

        private bool isShowProjectListView;
        public bool IsShowProjectListView
        {
            get => this.isShowProjectListView;
            set => SetProperty(ref this.isShowProjectListView, value);
        }

        private bool isShowCreateDatasetView;
        public bool IsShowCreateDatasetView
        {
            get => this.isShowCreateDatasetView;
            set => SetProperty(ref this.isShowCreateDatasetView, value);
        }

        private bool isShowDatasetListView;
        public bool IsShowDatasetListView
        {
            get => this.isShowDatasetListView;
            set => SetProperty(ref this.isShowDatasetListView, value);
        }

        /// <summary>
        /// Becomes true at the end of OnLoaded unless an earlier step returned or exited the
        /// process.
        /// </summary>
        private bool isLoaded = false;
        public bool IsLoaded
        {
            get => this.isLoaded;
            set => SetProperty(ref this.isLoaded, value);
        }

        /// <summary>
        /// Set by the watcher's Locked event and cleared by its Unlocked event and at the start of
        /// each workspace load; while true, OnRenameWorkspace does nothing.
        /// </summary>
        private bool isLocked;
        public bool IsLocked
        {
            get => this.isLocked;
            set => SetProperty(ref this.isLocked, value);
        }

        private string editor = "";
        public string Editor
        {
            get => this.editor;
            set => SetProperty(ref this.editor, value);
        }

        private string editorMachineName = "";
        public string EditorMachineName
        {
            get => this.editorMachineName;
            set => SetProperty(ref this.editorMachineName, value);
        }

        /// <summary>
        /// Filled from the lock info reported by the watcher, and reset to 0 whenever no lock is
        /// reported.
        /// </summary>
        private int editorProcessId = 0;
        public int EditorProcessId
        {
            get => this.editorProcessId;
            set => SetProperty(ref this.editorProcessId, value);
        }

        /// <summary>
        /// Shared configuration whose CurrentWorkspace this class reads, reloads, renames and may
        /// set to null when a load fails.
        /// </summary>
        private AppConfig AppConfig;
        private IRegionManager regionManager;
        private IDialogService dialogService;
        private IResourceReader resourceReader;
        /// <summary>
        /// Lock and watcher for the loaded workspace, owned by this instance. Both stay null until
        /// the first load, are replaced on each load, and are disposed before a rename and in
        /// Dispose.
        /// </summary>
        private LockFile? lockFile;
        private LockFileWatcher? lockFileWatcher;

        /// <summary>
        /// Lets OnNavigatedTo tell the first navigation into this instance from later ones.
        /// </summary>
        private bool isStart = true;

        public WorkspaceViewModel(
            AppConfig appConfig,
            IRegionManager regionManager,
            IDialogService dialogService,
            IResourceReader resourceReader)
        {
            // Each dependency is required; a null argument fails construction with
            // ArgumentNullException.
            this.AppConfig = appConfig
                ?? throw new ArgumentNullException(Resource.AppConfigIsNull);
            this.regionManager = regionManager
                ?? throw new ArgumentNullException(Resource.RegionManagerIsNull);
            this.dialogService = dialogService
                ?? throw new ArgumentNullException(Resource.DialogServiceIsNull);
            this.resourceReader = resourceReader
                ?? throw new ArgumentNullException(Resource.ResourceReaderIsNull);

            // Guarded so a second Loaded event after a finished load does not rerun
            // initialization.
            this.LoadedCommand = new DelegateCommand(
                this.OnLoaded,
                () => !this.IsLoaded)
                .ObservesProperty(() => this.IsLoaded);
            this.ShowSelectWorkspaceWindowCommand = new DelegateCommand(
                this.OnShowSelectWorkspaceWindow);
            this.ShowCreateProjectViewCommand = new DelegateCommand(
                this.OnShowCreateProjectView);
            // Wrapped in a lambda because a method with an optional parameter cannot be converted
            // to the parameterless delegate; this always calls it with no project name.
            this.ShowProjectListViewCommand = new DelegateCommand(
                () => this.OnShowProjectListView());
            this.ShowCreateDatasetViewCommand = new DelegateCommand(
                this.OnShowCreateDatasetView);
            this.ShowDatasetListViewCommand = new DelegateCommand(
                this.OnShowDatasetListView);
            this.RenameWorkspaceCommand = new DelegateCommand(
                this.OnRenameWorkspace);
        }

        /// <summary>
        /// Always true, so Prism reuses this existing instance for every navigation to the view
        /// instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            this.ShowTitleEx = false;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Navigation parameters are read below, so a null context is rejected up front.
            if (navigationContext is null)
                throw new ArgumentNullException(nameof(navigationContext));

            this.ShowTitleEx = true;

            // The first navigation leaves NavigationType at None, and every later one sets
            // CreateProject.
            if (this.isStart)
            {
                this.NavigationType = NavigationType.None;
                this.isStart = false;
            }
            else
            {
                this.NavigationType = NavigationType.CreateProject;
            }

            // Without the parameter, navigation only updates the title and NavigationType and
            // keeps the current right-hand view.
            if (navigationContext.Parameters.ContainsKey(NavigateViewModelParameter))
            {
                var navigateViewModelType = navigationContext.Parameters.GetValue<string>(NavigateViewModelParameter);

                // Dispatches on the view model's type name. For example, "ProjectListViewModel"
                // with SelectProjectNameParameter "A" calls OnShowProjectListView("A"); an
                // unmatched name does nothing.
                if (navigateViewModelType == nameof(CreateProjectViewModel))
                {
                    this.OnShowCreateProjectView();
                    return;
                }
                else if (navigateViewModelType == nameof(ProjectListViewModel))
                {
                    // Stays null when the caller gave no project name, and is still passed on to
                    // the list view.
                    string? selectdName = null;
                    if (navigationContext.Parameters.ContainsKey(SelectProjectNameParameter))
                    {
                        selectdName = navigationContext.Parameters.GetValue<string>(SelectProjectNameParameter);
                    }

                    this.OnShowProjectListView(selectdName);
                    return;
                }
                else if (navigateViewModelType == nameof(CreateDatasetViewModel))
                {
                    this.OnShowCreateDatasetView();
                    return;
                }
                else if (navigateViewModelType == nameof(DatasetListViewModel))
                {
                    this.OnShowDatasetListView();
                    return;
                }
                else if (navigateViewModelType == nameof(SelectWorkspaceViewModel))
                {
                    // Last branch, so it ends the method like the returns above without needing
                    // its own return.
                    this.OnShowSelectWorkspaceWindow();
                }
            }
        }

        /// <summary>
        /// Startup sequence: terms of use, app initialization, package installation under the
        /// package lock, then workspace load or selection. Each dialog below is modal, so the steps
        /// run strictly in order.
        /// </summary>
        private void OnLoaded()
        {
            // When agreement is required, any answer but Yes shuts the app down. Yes records the
            // agreement and saves the config so it is persisted.
            if (AppConfig.RequireAgreeTermsOfUse())
            {
                var result = ShowMessageDialog(
                    this.resourceReader.GetValue<string>("TermsOfUseMessage"),
                    this.resourceReader.GetValue<string>("AgreeTermsOfUseMessage"),
                    MessageStyle.YesNo,
                    yesText: this.resourceReader.GetValue<string>("TermsOfUseYesButton"),
                    noText: this.resourceReader.GetValue<string>("TermsOfUseNoButton"));
                if (result != ButtonResult.Yes)
                {
                    // Shutdown does not stop this method, so the return is needed to skip the rest
                    // of startup.
                    Application.Current.Shutdown();
                    return;
                }
                AppConfig.IsAgreeTermsOfuse = true;
                AppConfig.Save();
            }

            // Indeterminate and not cancellable; the worker runs AppInitializer.Initialize
            // synchronously, ignores its token and update arguments, and returns an already
            // completed task.
            var parameter = new ProgressMessageParameter()
            {
                Message = resourceReader.GetValue<string>("InitializeAppMessage"),
                MessageDetail = "",
                IsIndeterminate = true,
                Cancellable = false,
                Worker = (token, update) =>
                {
                    AppInitializer.Initialize(this.AppConfig);
                    return Task.CompletedTask;
                },
            };
            DialogParameters param = new()
            {
                { "ProgressMessageParameter", parameter },
            };
            this.dialogService.ShowDialog(
                "ProgressMessageView",
                param,
                (result) =>
                {
                    // A non-OK result only shows an error message; OnLoaded then goes on to the
                    // package step.
                    if (result.Result != ButtonResult.OK)
                    {
                        DialogParameters param = new()
                        {
                            { "MessageParameter", new MessageParameter()
                                {
                                    Message = resourceReader.GetValue<string>("InitializeAppErrorMessage"),
                                }
                            },
                        };
                        this.dialogService.ShowDialog("MessageViewModel", param, (result) => { });
                    }
                });

            // A local lock on the package directory with an empty name, separate from the
            // workspace lock field. It is held only while the install dialog runs.
            LockFile? lockFile = null;
            try
            {
                lockFile = new LockFile(
                    this.AppConfig.CurrentPackages.PackageDirPath,
                    "");
                // If the package lock cannot be taken, a message is shown and the process ends at
                // once through Environment.Exit.
                if (lockFile.Lock(false) == false)
                {
                    ShowMessageDialog(
                        this.resourceReader.GetValue<string>("InitializeSkipPackageMessage"),
                        "");
                    Environment.Exit(0);
                    return;
                }

                // Reuses param. IgnoreUpdate is the inverse of IsCheckPackageUpdated; for example,
                // true for IsCheckPackageUpdated gives false for IgnoreUpdate, so updates are
                // checked.
                param = new()
                {
                    { AppInstallerViewModel.DependencyPackagesParameter, this.AppConfig.CurrentPackages },
                    { AppInstallerViewModel.IgnoreUpdateParameter, !this.AppConfig.IsCheckPackageUpdated },
                };
                // Captured by the callback; since Shutdown does not end this method, the flag
                // makes it return instead of loading a workspace.
                bool doShutdown = false;

                this.dialogService.ShowDialog(
                    DialogNames.InstallPackagesDialog,
                    param,
                    (result) =>
                    {
                        // The config is saved for every dialog result, before the result is
                        // checked.
                        this.AppConfig.Save();

                        if (result.Result != ButtonResult.OK)
                        {
                            DialogParameters param = new()
                            {
                                { "MessageParameter", new MessageParameter()
                                    {
                                        Message = resourceReader.GetValue<string>("CannotInstallAppPackagesMessage"),
                                    }
                                },
                            };
                            this.dialogService.ShowDialog("MessageViewModel", param, (result) => { });

                            Application.Current.Shutdown();
                            doShutdown = true;
                        }
                    });
                if (doShutdown)
                    return;
            }
            finally
            {
                // Releases the package lock on normal completion, on the shutdown return, and when
                // an exception leaves the try block.
                lockFile?.Dispose();
            }

            // Attempt to load the configured workspace; false sends the user to workspace
            // selection, as does the config option below.
            bool createViewModels = this.CreateWorkspaceViewModels();

            if (this.AppConfig.ShowSelectWorkspaceWindow == true
                || createViewModels == false)
            {
                this.OnShowSelectWorkspaceWindow();
            }

            // Set even when selection failed and a shutdown was requested, because Shutdown does
            // not end this method.
            this.IsLoaded = true;
        }

        /// <summary>
        /// The dialog's result is ignored; the reload uses whatever AppConfig.CurrentWorkspace
        /// holds after the dialog closes, and a failed reload shuts the app down.
        /// </summary>
        private void OnShowSelectWorkspaceWindow()
        {
            this.dialogService.ShowDialog(
                DialogNames.SelectWorkspaceDialog,
                null,
                result => { });
            if (this.CreateWorkspaceViewModels() == false)
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Returns false when there is no current workspace, its directory is missing, its lock
        /// cannot be taken, or loading throws. Only the exception path also sets CurrentWorkspace
        /// to null.
        /// </summary>
        private bool CreateWorkspaceViewModels()
        {
            if (AppConfig.CurrentWorkspace == null)
                return false;
            if (!System.IO.Directory.Exists(AppConfig.CurrentWorkspace.Location))
                return false;

            try
            {
                // Editor info from the previous watcher is cleared, since that watcher is disposed
                // below and raises no further events.
                this.IsLocked = false;
                this.Editor = "";
                this.EditorMachineName = "";
                this.EditorProcessId = 0;

                // The previous lock and watcher are released before locking again, which also
                // covers reloading the same workspace after a rename.
                this.lockFile?.Dispose();
                this.lockFileWatcher?.Dispose();
                this.lockFile = new LockFile(
                    AppConfig.CurrentWorkspace.Location,
                    AppConfig.CurrentWorkspace.Name);
                // A failed lock logs an error and returns false; CurrentWorkspace is kept.
                if (this.lockFile.Lock(true) == false)
                {
                    LogManager.Logger.Error("ワークスペースはロック中のためロード出来ません。", null);
                    return false;
                }
                // Handlers are attached before Start, and they copy the lock owner's name, machine
                // and process id into the bound properties.
                this.lockFileWatcher = new LockFileWatcher(
                    AppConfig.CurrentWorkspace.Location,
                    true);
                this.lockFileWatcher.Locked += (s, e) =>
                {
                    this.IsLocked = true;
                    this.Editor = e.FileInfo.Owner;
                    this.EditorMachineName = e.FileInfo.MachineName;
                    this.EditorProcessId = e.FileInfo.ProcessId;
                };
                this.lockFileWatcher.Unlocked += (s, e) =>
                {
                    this.IsLocked = false;
                    this.Editor = "";
                    this.EditorMachineName = "";
                    this.EditorProcessId = 0;
                };
                this.lockFileWatcher.Start();

                // The workspace is loaded only after its lock is held; a throw from here or above
                // is caught below.
                AppConfig.CurrentWorkspace.Load();
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("ワークスペースのロード異常。", ex);
                // Clearing CurrentWorkspace makes the next CreateWorkspaceViewModels call return
                // false at the first check.
                AppConfig.CurrentWorkspace = null;
                return false;
            }

            // Reached only after a successful load, so CurrentWorkspace is not null here.
            this.CurrentWorkspaceName = this.AppConfig.CurrentWorkspace.Name;

            // Datasets come first. No datasets opens CreateDatasetView whatever the project count;
            // for example, 2 datasets and 0 projects opens CreateProjectView, and both non-zero
            // opens ProjectListView.
            if (AppConfig.CurrentWorkspace.Datasets.Count == 0)
            {
                this.IsShowCreateProjectView = false;
                this.IsShowProjectListView = false;
                this.IsShowCreateDatasetView = true;
                this.IsShowDatasetListView = false;
                this.regionManager.RequestNavigate(
                    RegionNames.WorkspaceViewRightContent,
                    nameof(CreateDatasetView));
            }
            else if (AppConfig.CurrentWorkspace.Projects.Count == 0)
            {
                this.IsShowCreateProjectView = true;
                this.IsShowProjectListView = false;
                this.IsShowCreateDatasetView = false;
                this.IsShowDatasetListView = false;
                this.regionManager.RequestNavigate(
                    RegionNames.WorkspaceViewRightContent,
                    nameof(CreateProjectView));
            }
            else
            {
                this.IsShowCreateProjectView = false;
                this.IsShowProjectListView = true;
                this.IsShowCreateDatasetView = false;
                this.IsShowDatasetListView = false;
                this.regionManager.RequestNavigate(
                    RegionNames.WorkspaceViewRightContent,
                    nameof(ProjectListView));
            }

            return true;
        }

        /// <summary>
        /// Marks the create-project view as shown and navigates the right region to it.
        /// </summary>
        private void OnShowCreateProjectView()
        {
            this.IsShowCreateProjectView = true;
            this.IsShowProjectListView = false;
            this.IsShowCreateDatasetView = false;
            this.IsShowDatasetListView = false;
            this.regionManager.RequestNavigate(
                RegionNames.WorkspaceViewRightContent,
                nameof(CreateProjectView));
        }

        /// <summary>
        /// The name key is always added, even with a null value, so ProjectListViewModel receives
        /// the parameter either way.
        /// </summary>
        private void OnShowProjectListView(string? selectProjectName = null)
        {
            this.IsShowCreateProjectView = false;
            this.IsShowProjectListView = true;
            this.IsShowCreateDatasetView = false;
            this.IsShowDatasetListView = false;

            var nvigationParameters = new NavigationParameters();
            nvigationParameters.Add(ProjectListViewModel.SelectProjectNameParameter, selectProjectName);
            this.regionManager.RequestNavigate(
                RegionNames.WorkspaceViewRightContent,
                nameof(ProjectListView),
                nvigationParameters);
        }

        /// <summary>
        /// Marks the create-dataset view as shown and navigates the right region to it.
        /// </summary>
        private void OnShowCreateDatasetView()
        {
            this.IsShowCreateProjectView = false;
            this.IsShowProjectListView = false;
            this.IsShowCreateDatasetView = true;
            this.IsShowDatasetListView = false;
            this.regionManager.RequestNavigate(
                RegionNames.WorkspaceViewRightContent,
                nameof(CreateDatasetView));
        }

        /// <summary>
        /// Marks the dataset list view as shown and navigates the right region to it.
        /// </summary>
        private void OnShowDatasetListView()
        {
            this.IsShowCreateProjectView = false;
            this.IsShowProjectListView = false;
            this.IsShowCreateDatasetView = false;
            this.IsShowDatasetListView = true;
            this.regionManager.RequestNavigate(
                RegionNames.WorkspaceViewRightContent,
                nameof(DatasetListView));
        }

        /// <summary>
        /// Renames the current workspace after a dialog. On success it reloads the workspace; on
        /// failure it logs, shows a message, and tries to reload the workspace as it is.
        /// </summary>
        private void OnRenameWorkspace()
        {
            // The rename is skipped without a message while the watcher reports the workspace as
            // locked.
            if (this.IsLocked)
            {
                return;
            }

            DialogParameters param = new()
            {
                { "WorkspaceNameParameter", CurrentWorkspaceName },
            };

            this.dialogService.ShowDialog(
                "WorkspaceRenameView",
                param,
                (result) =>
                {
                    // Only OK continues; the new name is read back under the same key that passed
                    // the current name in.
                    if (result.Result == ButtonResult.OK)
                    {
                        var workspceName = result.Parameters.GetValue<string>("WorkspaceNameParameter");
                        // A name that already exists only shows a message and changes nothing.
                        if (AppConfig.CurrentWorkspace.IsExistsWorkspcaeName(workspceName))
                        {
                            DialogParameters param = new()
                            {
                                { "MessageParameter", new MessageParameter()
                                    {
                                        Message = resourceReader.GetValue<string>("DuplicateWorkspaceMessage"),
                                    }
                                },
                            };
                            this.dialogService.ShowDialog("MessageViewModel", param, (result) => { });
                        }
                        else
                        {
                            // True only while the workspace is out of AppConfig's list, so the
                            // catch block knows whether to add it back.
                            bool isRemoved = false;
                            try
                            {
                                // Releases the lock and watcher and navigates the right region to
                                // an empty name before the workspace is changed.
                                this.lockFile?.Dispose();
                                this.lockFileWatcher?.Dispose();
                                this.regionManager.RequestNavigate(
                                    RegionNames.WorkspaceViewRightContent,
                                    "");

                                // Order: remove from the config, rename, update the bound name,
                                // add back. If RenameWorkspace throws, isRemoved is still true and
                                // the catch adds the same object back.
                                AppConfig.RemoveWorkspace(AppConfig.CurrentWorkspace);
                                isRemoved = true;
                                AppConfig.CurrentWorkspace.RenameWorkspace(
                                    workspceName);
                                this.CurrentWorkspaceName = AppConfig.CurrentWorkspace.Name;
                                AppConfig.AddWorkspace(AppConfig.CurrentWorkspace);
                                isRemoved = false;

                                // The new name is recorded in the name history only after the
                                // workspace is back in the config.
                                AppConfig.WorkspaceNameHistory.Register(AppConfig.CurrentWorkspace.Name);

                                // A failed reload is turned into an exception so it takes the same
                                // error path as the steps above.
                                if (this.CreateWorkspaceViewModels() == false)
                                {
                                    throw new ApplicationException("ワークスペースロード異常。");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs the error, restores the list entry if needed, shows an
                                // error message, and then tries the reload again; the result of
                                // that retry is not checked.
                                LogManager.Logger.Error("ワークスペース名変更異常。", ex);
                                if (isRemoved)
                                {
                                    AppConfig.AddWorkspace(AppConfig.CurrentWorkspace);
                                }
                                DialogParameters param = new()
                                {
                                    { "MessageParameter", new MessageParameter()
                                        {
                                            Message = resourceReader.GetValue<string>("RenameWorkspaceErrorMessage"),
                                        }
                                    },
                                };
                                this.dialogService.ShowDialog("MessageViewModel", param, (result) => { });
                                this.CreateWorkspaceViewModels();
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Lets Dispose run more than once while releasing resources only the first time.
        /// </summary>
        private bool isDisposed = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                // Managed resources are released only when called from Dispose(); either way the
                // instance is marked disposed.
                if (disposing)
                {
                    // The watcher is released before the lock, and both fields are set to null so
                    // later disposal calls skip them.
                    this.lockFileWatcher?.Dispose();
                    this.lockFileWatcher = null;
                    this.lockFile?.Dispose();
                    this.lockFile = null;
                }
                this.isDisposed = true;
            }
        }

        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
            // Cleanup is already done here, so finalization is suppressed for this object.
            GC.SuppressFinalize(this);
        }
    }
}
