/*
 * Keeps the project list screen of a workspace in sync with disk, with the lock state of each
 * project, and with the user's name, comment and creation-date filters. It also routes each
 * project action (open, read-only open, clone, rename, delete, show folder) to the view or dialog
 * that handles it. OnNavigatedTo reloads the workspace, clears every filter and starts a lock-file
 * watcher and a directory watcher on the project root. OnNavigatedFrom clears Projects and
 * disposes both watchers. Filter setters, watcher callbacks and the rename and delete handlers all
 * rebuild the list through GetFilteredProjects and publish it through the Projects setter. That
 * setter moves the task-update subscriptions from the old list to the new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// プロジェクトリストビューモデルクラス。
    /// </summary>
    public class ProjectListViewModel : BindableBase, INavigationAware, IDisposable
    {
        #region private

        /// <summary>
        /// メニューバー表示
        /// </summary>
        private bool ShowTitleEx_ = false;

        /// <summary>
        /// ナビゲーションタイプ
        /// </summary>
        private NavigationType NavigationType_;

        /// <summary>
        /// プロジェクトリスト
        /// </summary>
        private IEnumerable<Project> Projects_;

        /// <summary>
        /// プロジェクト名称絞り込み条件
        /// </summary>
        private string ProjectNameFilter_;

        /// <summary>
        /// プロジェクトコメント絞り込み条件
        /// </summary>
        private string ProjectCommentFilter_;

        /// <summary>
        /// プロジェクト名絞り込み条件リスト
        /// </summary>
        private IEnumerable<string> FilteredProjectNameFilters_;

        /// <summary>
        /// プロジェクトコメント絞り込み条件リスト
        /// </summary>
        private IEnumerable<string> FilteredProjectCommentFilters_;

        /// <summary>
        /// 作成日(開始)絞り込み条件
        /// </summary>
        private DateTime? CreatedDateStartFilter_ = null;

        /// <summary>
        /// 作成日(終了)絞り込み条件
        /// </summary>
        private DateTime? CreatedDateEndFilter_ = null;

        /// <summary>
        /// プロジェクト一覧表示
        /// </summary>
        private Visibility ProjectListVisibility_ = Visibility.Visible;

        /// <summary>
        /// プロジェクト複製表示用
        /// </summary>
        private Visibility CloneProjectVisibility_;

        /// <summary>
        /// 選択プロジェクト名称画面パラメータ
        /// </summary>
        public const string SelectProjectNameParameter = "SelectProjectNameParameter";

        /// <summary>
        /// Delay in milliseconds passed to Thread.Sleep in DirectoryWatcher__Changed before the
        /// workspace is rescanned after a folder is created or deleted.
        /// </summary>
        private const int DirectoryWatcherWaitTime = 1000;

        /// <summary>
        /// Source of the current workspace (project and dataset root paths, project list, reload
        /// and remove operations) and of the two filter histories that feed the suggestion lists.
        /// </summary>
        private AppConfig AppConfig;

        private IRegionManager RegionManager_;

        private IResourceReader ResourceReader_;

        private IDialogService DialogService_;

        /// <summary>
        /// Dispatcher that directory watcher events are queued on, so the rescan and the Projects
        /// update run on its thread and not on the thread that raised the event.
        /// </summary>
        private Dispatcher Dispatcher_;

        /// <summary>
        /// Created anew on every OnNavigatedTo and disposed and set to null in OnNavigatedFrom and
        /// Dispose. Rename and delete stop it around their own folder changes.
        /// </summary>
        private DirectoryWatcher DirectoryWatcher_ = null;

        /// <summary>
        /// Watches lock files under the project root and raises Locked and Unlocked, which update
        /// the editor fields of the matching listed project. Its lifetime follows the same
        /// navigation as DirectoryWatcher_.
        /// </summary>
        private LockFileWatcher LockFileWatcher_ = null;

        /// <summary>
        /// Set once by Dispose(bool) so a second Dispose call does nothing.
        /// </summary>
        private bool disposed = false;

        #endregion

        #region public プロパティ

        /// <summary>
        /// メニューバー表示
        /// </summary>
        public bool ShowTitleEx
        {
            get { return ShowTitleEx_; }
            set { SetProperty(ref ShowTitleEx_, value); }
        }

        /// <summary>
        /// ナビゲーションタイプ
        /// </summary>
        public NavigationType NavigationType
        {
            get { return NavigationType_; }
            set { SetProperty(ref NavigationType_, value); }
        }

        /// <summary>
        /// プロジェクトリスト
        /// </summary>
        public IEnumerable<Project> Projects
        {
            get { return Projects_; }
            set
            {
                // Handlers are detached from every project of the outgoing list before the new
                // list is stored. Rebuilding the list with the same project objects therefore
                // never leaves two OnTasksChanged subscriptions on one TaskDataSet.
                if (Projects_ != null)
                {
                    foreach (var item in Projects_)
                    {
                        // TrainingTask更新時イベントから切り離す。
                        if (item.TaskDataSet != null)
                        {
                            item.TaskDataSet.TasksUpdated -= OnTasksChanged;
                        }
                    }
                }

                // Raises PropertyChanged for Projects only when the reference differs. The
                // subscription steps around it run in either case, so assigning the same list
                // detaches and reattaches, leaving one handler per task set.
                SetProperty(ref Projects_, value);

                // Only projects that have a TaskDataSet get a handler. The rest never trigger
                // OnTasksChanged.
                if (Projects_ != null)
                {
                    foreach (var item in Projects_)
                    {
                        // TrainingTask更新時イベントに接続する。
                        if (item.TaskDataSet != null)
                        {
                            item.TaskDataSet.TasksUpdated += OnTasksChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// プロジェクト名称絞り込み条件
        /// </summary>
        public string ProjectNameFilter
        {
            get { return ProjectNameFilter_; }
            set
            {
                SetProperty(ref ProjectNameFilter_, value);

                // 絞り込み後の候補
                if (string.IsNullOrEmpty(value))
                {
                    // An empty or null filter shows the whole name history as suggestions, copied
                    // into a new list.
                    FilteredProjectNameFilters = new List<string>(AppConfig.ProjectNameFilterHistory.Items);
                }
                else
                {
                    // Deferred LINQ query over the history items, evaluated each time the view
                    // enumerates it. For example, with history "alpha" and "Beta", typing "b"
                    // leaves only "Beta", because the match is a case-insensitive substring test
                    // in the current culture.
                    FilteredProjectNameFilters = AppConfig.ProjectNameFilterHistory.Items.
                        Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
                }

                // Every change of the name text immediately refilters the list. The text is added
                // to the history only when ProjectNameFilterConfirmedCommand runs.
                Projects = GetFilteredProjects();
            }
        }

        /// <summary>
        /// プロジェクトコメント絞り込み条件
        /// </summary>
        public string ProjectCommentFilter
        {
            get { return ProjectCommentFilter_; }
            set
            {
                SetProperty(ref ProjectCommentFilter_, value);

                // 絞り込み後の候補
                if (string.IsNullOrEmpty(value))
                {
                    // Same suggestion rule as the name filter, applied to the comment history.
                    FilteredProjectCommentFilters = new List<string>(AppConfig.ProjectCommentFilterHistory.Items);
                }
                else
                {
                    FilteredProjectCommentFilters = AppConfig.ProjectCommentFilterHistory.Items.
                        Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
                }

                // The comment filter is combined with the other three conditions inside
                // GetFilteredProjects.
                Projects = GetFilteredProjects();
            }
        }

        /// <summary>
        /// プロジェクト名絞り込み条件リスト
        /// </summary>
        public IEnumerable<string> FilteredProjectNameFilters
        {
            get { return FilteredProjectNameFilters_; }
            set { SetProperty(ref FilteredProjectNameFilters_, value); }
        }

        /// <summary>
        /// プロジェクトコメント絞り込み条件リスト
        /// </summary>
        public IEnumerable<string> FilteredProjectCommentFilters
        {
            get { return FilteredProjectCommentFilters_; }
            set { SetProperty(ref FilteredProjectCommentFilters_, value); }
        }

        /// <summary>
        /// 作成日(開始)絞り込み条件
        /// </summary>
        public DateTime? CreatedDateStartFilter
        {
            get { return CreatedDateStartFilter_; }
            set
            {
                SetProperty(ref CreatedDateStartFilter_, value);
                // Keeps start no later than end by dropping the end bound. Setting a start two
                // days after the current end clears the end, and that nested setter also refilters
                // once before the refilter below.
                if (value.HasValue && CreatedDateEndFilter.HasValue && value > CreatedDateEndFilter)
                {
                    CreatedDateEndFilter = null;
                }
                // Rebuilds the list after any change, including setting the filter to null, which
                // removes the lower date bound.
                Projects = GetFilteredProjects();
            }
        }

        /// <summary>
        /// 作成日(終了)絞り込み条件
        /// </summary>
        public DateTime? CreatedDateEndFilter
        {
            get { return CreatedDateEndFilter_; }
            set
            {
                SetProperty(ref CreatedDateEndFilter_, value);
                // Mirror of the start setter: an end earlier than the current start clears the
                // start instead of rejecting the new end.
                if (value.HasValue && CreatedDateStartFilter.HasValue && value < CreatedDateStartFilter)
                {
                    CreatedDateStartFilter = null;
                }
                // The end value compared here is the raw date. The filter itself extends it to the
                // end of that day.
                Projects = GetFilteredProjects();
            }
        }

        /// <summary>
        /// プロジェクト一覧表示
        /// </summary>
        public Visibility ProjectListVisibility
        {
            get { return ProjectListVisibility_; }
            set { SetProperty(ref ProjectListVisibility_, value); }
        }

        /// <summary>
        /// プロジェクト複製表示用
        /// </summary>
        public Visibility CloneProjectVisibility
        {
            get { return CloneProjectVisibility_; }
            set { SetProperty(ref CloneProjectVisibility_, value); }
        }

        /// <summary>
        /// プロジェクト選択表示(Open)
        /// </summary>
        public DelegateCommand<Project> SelectProjectCommand { get; }

        /// <summary>
        /// プロジェクト複製表示(Copy)
        /// </summary>
        public DelegateCommand<Project> CloneProjectCommand { get; }

        /// <summary>
        /// プロジェクト名称変更
        /// </summary>
        public DelegateCommand<Project> RenameProjectCommand { get; }

        /// <summary>
        /// プロジェクト削除
        /// </summary>
        public DelegateCommand<Project> RemoveProjectCommand { get; }

        /// <summary>
        /// プロジェクト開く
        /// </summary>
        public DelegateCommand<Project> OpenProjectCommand { get; }

        /// <summary>
        /// プロジェクト読み取り専用で開く
        /// </summary>
        public DelegateCommand<Project> OpenReadOnlyProjectCommand { get; }

        /// <summary>
        /// プロジェクト名絞り込み条件入力確定
        /// </summary>
        public DelegateCommand ProjectNameFilterConfirmedCommand { get; }

        /// <summary>
        /// プロジェクトコメント絞り込み条件入力確定
        /// </summary>
        public DelegateCommand ProjectCommentFilterConfirmedCommand { get; }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// プロジェクトリストビューモデルクラスのコンストラクタ。
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// いずれかのパラメタがnullの場合。
        /// </exception>
        public ProjectListViewModel(
            AppConfig appConfig,
            IRegionManager regionManager,
            IResourceReader resourceReader,
            IDialogService dialogService,
            Dispatcher dispatcher)
        {
            // Each dependency is checked at construction, so the command handlers and navigation
            // callbacks can use these fields without null checks.
            AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            RegionManager_ = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            ResourceReader_ = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            DialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            Dispatcher_ = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

            // プロジェクト選択
            SelectProjectCommand = new DelegateCommand<Project>(item =>
            {
                // SelectProjectCommand is the path into the project editor, with lock and version
                // checks.
                OpenProject(item);
            });

            // プロジェクト複製
            CloneProjectCommand = new DelegateCommand<Project>(item =>
            {
                CloneProject(item);
            });

            // プロジェクト名称変更
            RenameProjectCommand = new DelegateCommand<Project>(item =>
            {
                RenameProject(item);
            });

            // プロジェクト削除
            RemoveProjectCommand = new DelegateCommand<Project>(item =>
            {
                RemoveProject(item);
            });

            // プロジェクト開く
            OpenProjectCommand = new DelegateCommand<Project>(item =>
            {
                // This command opens the project's location through the shell. It does not start
                // the editor.
                OpenFolder(item);
            });

            // プロジェクト(読み取り専用)開く
            OpenReadOnlyProjectCommand = new DelegateCommand<Project>(item =>
            {
                // Opens the editor in read-only mode without the lock-held prompt or the version
                // prompt that OpenProject shows.
                OpenReadOnlyProject(item);
            });

            // プロジェクト名絞り込み条件確定
            ProjectNameFilterConfirmedCommand = new DelegateCommand(() =>
            {
                // Both confirm commands only record the current filter text in the history.
                // Filtering has already happened in the property setters.
                OnProjectNameFilterConfirmed();
            });

            // プロジェクトコメント絞り込み条件確定
            ProjectCommentFilterConfirmedCommand = new DelegateCommand(() =>
            {
                OnProjectCommentFilterConfirmed();
            });
        }

        #endregion

        #region INavigationAware Members

        /// <inheritdoc/>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // メニューバー表示
            ShowTitleEx = true;

            // ナビゲーションタイプ設定
            NavigationType = NavigationType.Project;

            // 画面表示設定
            ProjectListVisibility = Visibility.Visible;
            // Resets the visibility pair so that a clone view shown earlier is hidden when the
            // screen is entered again.
            CloneProjectVisibility = Visibility.Collapsed;

            // プロジェクトリスト再スキャン
            ReloadProjects();

            // プロジェクトリスト設定
            Projects = AppConfig.CurrentWorkspace.Projects.ToList();
            // ReloadProjects has already assigned a filtered list. Assigning the full list and
            // then clearing each filter (each setter refilters) leaves an unfiltered list and
            // history suggestions rebuilt from the complete histories.
            ProjectNameFilter = "";
            ProjectCommentFilter = "";
            CreatedDateStartFilter = null;
            CreatedDateEndFilter = null;

            // ロックファイル監視開始
            LockFileWatcher_?.Dispose();
            // The previous watcher is disposed first, so repeated navigations to this view keep a
            // single lock-file watcher and a single set of Locked and Unlocked handlers.
            LockFileWatcher_ = new LockFileWatcher(AppConfig.CurrentWorkspace.ProjectRootDirectoryPath, true);
            LockFileWatcher_.Locked += OnLocked;
            LockFileWatcher_.Unlocked += OnUnlocked;
            LockFileWatcher_.Start();

            // プロジェクトリスト再読み込み
            DirectoryWatcher_?.Dispose();
            // Only Created and Deleted are handled. Either one schedules a delayed rescan through
            // DirectoryWatcher__Changed.
            DirectoryWatcher_ = new DirectoryWatcher(AppConfig.CurrentWorkspace.ProjectRootDirectoryPath);
            DirectoryWatcher_.Created += DirectoryWatcher__Changed;
            DirectoryWatcher_.Deleted += DirectoryWatcher__Changed;
            DirectoryWatcher_.Start();
            
            // 指定プロジェクトがあれば開く。
            if (navigationContext?.Parameters.ContainsKey(SelectProjectNameParameter) == true)
            {
                // The parameter is optional. A missing key, a null value or a name that matches no
                // project leaves the list shown without opening anything.
                var selectProjectName = navigationContext.Parameters.GetValue<string>(SelectProjectNameParameter);
                if (selectProjectName != null)
                {
                    // Exact, case-sensitive name match against the list that was just reset to
                    // unfiltered. Any project in the workspace can therefore be selected.
                    var selectedProject = Projects?.FirstOrDefault(
                        data => data.Name == selectProjectName);
                    if (selectedProject != null)
                    {
                        OpenProject(selectedProject);

                        // OpenProject requests navigation to the editor, so nothing after this
                        // point should run for this screen.
                        return;
                    }
                }
            }
        }

        /// <inheritdoc/>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes the region reuse this view model instance on every navigation,
            // so OnNavigatedTo must reset all screen state itself, which it does.
            return true;
        }

        /// <inheritdoc/>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // メニューバー表示
            ShowTitleEx = false;

            // プロジェクトリスト破棄
            Projects = null;

            // プロジェクトリスト再読み込み停止
            DirectoryWatcher_?.Dispose();
            // Fields are set to null after disposal so later watcher-dependent code (the `?.`
            // calls in the event handlers) sees no watcher. Just above, assigning Projects = null
            // detaches every TasksUpdated handler through the setter.
            DirectoryWatcher_ = null;

            // ロックファイル監視停止
            LockFileWatcher_?.Dispose();
            LockFileWatcher_ = null;
        }

        #endregion

        /// <summary>
        /// プロジェクトを開く。
        /// </summary>
        /// <param name="project">プロジェクト</param>
        private void OpenProject(Project project)
        {
            // 読書き可能チェック
            bool isLocked = false;
            // Both flags are set inside ShowDialog callbacks and read right after ShowDialog
            // returns. The code relies on the dialog having completed before that call returns.
            bool isCanceled = false;
            // A short-lived lock attempt only probes whether the project can be locked. The using
            // block releases it at once, and the real lock is taken again further down.
            using (var projectLockFile = new LockFile(AppConfig.CurrentWorkspace.ProjectRootDirectoryPath, project.Name))
            {
                // isLocked is true when the probe cannot obtain the lock. That value both triggers
                // the warning and is passed on to choose the edit mode.
                isLocked = !projectLockFile.Lock(false);
            }
            if (isLocked)
            {
                var parameters = new DialogParameters();
                parameters.Add(MessageDialogConsts.MessageParameter, new MessageParameter()
                {
                    Message = ResourceReader_.GetValue<string>("ReadOnlyMessage1"),
                    MessageDetail = ResourceReader_.GetValue<string>("ReadOnlyMessage2"),
                    MessageStyle = MessageStyle.Warning | MessageStyle.YesNo,
                });
                // Any answer other than Yes, including closing the dialog, cancels the open. Yes
                // continues with the project marked as locked.
                DialogService_.ShowDialog(RegionNames.Dialog, parameters, result =>
                        {
                            if (result.Result != ButtonResult.Yes)
                            {
                                // キャンセルされたら終了
                                isCanceled = true;
                            }
                        });
            }
            // キャンセルなら終了
            if (isCanceled)
            {
                // Cancelling returns before any lock object for the real open has been created.
                return;
            }

            // From here on the method owns this lock until it is handed to the editor, and the
            // finally block below disposes whatever was not handed over.
            var projectLockFile_ = new LockFile(AppConfig.CurrentWorkspace.ProjectRootDirectoryPath, project.Name);
            LockFile datasetLockFile = null;
            try
            {
                // The dataset lock is only tried when the project itself was free and its dataset
                // exists in the workspace. Otherwise the editor receives null for it.
                if (!isLocked && AppConfig.CurrentWorkspace.IsExistsDataset(project.DatasetName))
                {
                    // データセットロックチェック
                    datasetLockFile = new LockFile(AppConfig.CurrentWorkspace.DatasetRootDirectoryPath, project.DatasetName);
                    // Failing to lock the dataset does not stop the open. The attempt is disposed
                    // and null is passed to the editor in its place.
                    if (!datasetLockFile.Lock(false))
                    {
                        // ロックできなかったらデータセットロックなし
                        datasetLockFile.Dispose();
                        datasetLockFile = null;
                    }
                }

                // ロック取得
                if (projectLockFile_.Lock(true))
                {
                    bool isReadOnly = false;

                    // プロジェクトバージョンのチェック
                    var isVersionChanged = !project.CheckVersion();
                    if (isVersionChanged)
                    {
                        var parameters = new DialogParameters();
                        parameters.Add(MessageDialogConsts.MessageParameter, new MessageParameter()
                        {
                            Message = ResourceReader_.GetValue<string>("VersionOldMessage1"),
                            MessageDetail = ResourceReader_.GetValue<string>("VersionOldMessage2"),
                            MessageStyle = MessageStyle.Warning | MessageStyle.YesNo,
                        });
                        // Declining the outdated-version prompt does not cancel the open. It
                        // switches the editor to read-only through the isReadOnly flag.
                        DialogService_.ShowDialog(RegionNames.Dialog, parameters, result =>
                                {
                                    if (result.Result != ButtonResult.Yes)
                                    {
                                        // キャンセルされたら読み込みのみモードにする
                                        isReadOnly = true;
                                    }
                                });
                    }

                    // プロジェクト編集ページナビゲーション
                    var editProjectMode = EditProjectModeManager.GetEditProjectMode(isReadOnly, isLocked);
                    // Mode chosen from both flags, so an outdated version and an already locked
                    // project each affect how the editor opens.
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Add(EditProjectViewModel.ProjectParameter, project);
                    navigationParameters.Add(EditProjectViewModel.LockFileParameter, projectLockFile_);
                    navigationParameters.Add(EditProjectViewModel.DatasetLockFileParameter, datasetLockFile);
                    navigationParameters.Add(EditProjectViewModel.EditProjectModeParameter, editProjectMode);
                    RegionManager_.RequestNavigate(RegionNames.MainContent, NavigationType.EditProject.ToString(), navigationParameters);
                    // After navigation the editor owns both locks. Nulling the locals keeps the
                    // finally block from releasing locks that the editor still relies on.
                    projectLockFile_ = null;
                    datasetLockFile = null;
                }
            }
            finally
            {
                // Disposes only the lock objects that were not handed over, which happens when
                // Lock(true) failed or an exception was thrown before navigation.
                projectLockFile_?.Dispose();
                datasetLockFile?.Dispose();
            }
        }

        /// <summary>
        /// プロジェクトを複製する。
        /// </summary>
        /// <param name="project">プロジェクト。</param>
        private void CloneProject(Project project)
        {
            // プロジェクトバージョンのチェック
            var isVersionChanged = !project.CheckVersion();
            // The outdated-version prompt here uses a single message, and anything but Yes stops
            // the clone before any lock is taken.
            if (isVersionChanged)
            {
                bool isCancel = false;
                var parameters = new DialogParameters();
                parameters.Add(MessageDialogConsts.MessageParameter, new MessageParameter()
                {
                    Message = ResourceReader_.GetValue<string>("VersionOldMessage"),
                    MessageStyle = MessageStyle.Warning | MessageStyle.YesNo,
                });
                DialogService_.ShowDialog(RegionNames.Dialog, parameters, result =>
                        {
                            if (result.Result != ButtonResult.Yes)
                            {
                                // キャンセルされたら終了
                                isCancel = true;
                            }
                        });
                if (isCancel)
                {
                    return;
                }
            }

            // ロック取得
            var lockFile = new LockFile(AppConfig.CurrentWorkspace.ProjectRootDirectoryPath, project.Name);
            // The lock is taken with Lock(false) and, on success, passed to the clone view. When
            // the lock cannot be obtained, the method ends without any message.
            try
            {
                if (lockFile.Lock(false))
                {
                    // プロジェクト複製ページナビゲーション
                    ProjectListVisibility = Visibility.Collapsed;
                    // Hides the list and shows the clone region in the same view. OnNavigatedTo
                    // switches the two back.
                    CloneProjectVisibility = Visibility.Visible;
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Add(CloneProjectViewModel.CloneProjectParameter, project);
                    navigationParameters.Add(CloneProjectViewModel.LockFileParameter, lockFile);
                    navigationParameters.Add(CloneProjectViewModel.IsProjectCloneParameter, true);
                    RegionManager_.RequestNavigate(RegionNames.CloneProjectContent, NavigationType.CloneProject.ToString(), navigationParameters);
                    // The clone view now owns the lock. Nulling the local keeps the finally block
                    // from disposing it.
                    lockFile = null;
                }
            }
            finally
            {
                // Reached with a non-null lock only when locking failed or navigation threw.
                lockFile?.Dispose();
            }
        }

        /// <summary>
        /// プロジェクト名称変更を行います。
        /// </summary>
        /// <param name="selectedProject">選択プロジェクト。</param>
        private void RenameProject(Project selectedProject)
        {
            // 選択プロジェクトの Version をチェック
            if (!selectedProject.CheckVersion())
            {
                // Same version gate as CloneProject: anything but Yes aborts the rename.
                bool isCancel = false;
                var parameters = new DialogParameters();
                parameters.Add(MessageDialogConsts.MessageParameter, new MessageParameter()
                {
                    Message = ResourceReader_.GetValue<string>("VersionOldMessage"),
                    MessageStyle = MessageStyle.Warning | MessageStyle.YesNo,
                });
                DialogService_.ShowDialog(RegionNames.Dialog, parameters, result =>
                        {
                            if (result.Result != ButtonResult.Yes)
                            {
                                // キャンセルされたら終了
                                isCancel = true;
                            }
                        });
                // Cancel returns before the lock is attempted.
                if (isCancel)
                {
                    return;
                }
            }

            // ロック取得
            using (var lockFile = new LockFile(AppConfig.CurrentWorkspace.ProjectRootDirectoryPath, selectedProject.Name))
            {
                // The lock is held for the whole rename dialog and the rename, and released when
                // the using block ends. A project that cannot be locked is left untouched, without
                // a message.
                if (!lockFile.Lock(false))
                {
                    return;
                }
                var parameters = new DialogParameters();
                parameters.Add(TextInputDialogConsts.TextInputParameter, selectedProject.Name);
                // The current name is passed as the dialog's initial text. Only an OK result with
                // a new name goes on to rename.
                DialogService_.ShowDialog(DialogNames.RenameProjectView, parameters, result =>
                        {
                            if (result.Result == ButtonResult.OK)
                            {
                                // The new name is read from the dialog result under the key
                                // "ProjectNameParameter".
                                var name = result.Parameters.GetValue<string>("ProjectNameParameter");
                                // A name that already exists in the workspace is refused with a
                                // message and nothing on disk changes.
                                if (AppConfig.CurrentWorkspace.IsExistsProject(name))
                                {
                                    var parameters = new DialogParameters();
                                    parameters.Add(MessageDialogConsts.MessageParameter, new MessageParameter()
                                    {
                                        Message = ResourceReader_.GetValue<string>("DuplicateProjectMessage"),
                                    });
                                    DialogService_.ShowDialog(RegionNames.Dialog, parameters, result => { });
                                }
                                else
                                {
                                    try
                                    {
                                        // The directory watcher is stopped so the folder rename
                                        // does not schedule its own delayed rescan. The finally
                                        // block restarts it whether the rename succeeds or fails.
                                        DirectoryWatcher_.Stop();
                                        // プロジェクト名称変更
                                        selectedProject.Rename(name);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogManager.Logger.Error("プロジェクト名変更異常。", ex);

                                        var parameters = new DialogParameters();
                                        var messageParameter = new MessageParameter() { Message = ResourceReader_.GetValue<string>("RenameProjectErrorMessage") };
                                        parameters.Add(MessageDialogConsts.MessageParameter, messageParameter);
                                        DialogService_.ShowDialog(RegionNames.Dialog, parameters, result =>
                                        {
                                        });
                                    }
                                    finally
                                    {
                                        // The list is refiltered after success and after failure,
                                        // so the shown names always reflect the workspace state
                                        // after the attempt.
                                        Projects = GetFilteredProjects();
                                        DirectoryWatcher_.Start();
                                    }
                                }
                            }
                        });
            }
        }

        /// <summary>
        /// プロジェクトを削除する。
        /// </summary>
        /// <param name="selectedProject">選択プロジェクト。</param>
        private void RemoveProject(Project selectedProject)
        {
            MessageParameter messageParameter;
            // Projects that are training are refused with a message, before any lock or
            // confirmation.
            if (selectedProject.IsTraining)
            {
                messageParameter = new MessageParameter() { Message = ResourceReader_.GetValue<string>("PrjDltMessage2") };
                var parameters = new DialogParameters();
                parameters.Add(MessageDialogConsts.MessageParameter, messageParameter);
                DialogService_.ShowDialog(RegionNames.Dialog, parameters, result => { });
                return;
            }
            // ロック取得
            using (var lockFile = new LockFile(AppConfig.CurrentWorkspace.ProjectRootDirectoryPath, selectedProject.Name))
            {
                // A project that cannot be locked is silently skipped. The lock stays held through
                // the confirmation and the removal.
                if (!lockFile.Lock(false))
                {
                    return;
                }
                // The confirmation text is a format string filled with the project name in the
                // current culture.
                messageParameter = new MessageParameter()
                {
                    Message = string.Format(CultureInfo.CurrentCulture, ResourceReader_.GetValue<string>("PrjDltMessage1"),
                                        selectedProject.Name),
                    MessageStyle = MessageStyle.Warning | MessageStyle.YesNo,
                };
                var parameters = new DialogParameters();
                parameters.Add(MessageDialogConsts.MessageParameter, messageParameter);
                DialogService_.ShowDialog(RegionNames.Dialog, parameters, result =>
                        {
                            // Only Yes deletes. Any other answer leaves the project as is.
                            if (result.Result == ButtonResult.Yes)
                            {
                                try
                                {
                                    // Stops the watcher so the removed folder does not trigger
                                    // DirectoryWatcher__Changed. The finally block restarts it and
                                    // refreshes the list whether or not the removal threw.
                                    DirectoryWatcher_.Stop();
                                    // プロジェクト削除
                                    AppConfig.CurrentWorkspace.RemoveProject(selectedProject);
                                }
                                catch (Exception ex)
                                {
                                    LogManager.Logger.Error("プロジェクト削除異常。", ex);

                                    messageParameter = new MessageParameter() { Message = ResourceReader_.GetValue<string>("RemoveProjectErrorMessage") };
                                    var parameters = new DialogParameters();
                                    parameters.Add(MessageDialogConsts.MessageParameter, messageParameter);
                                    DialogService_.ShowDialog(RegionNames.Dialog, parameters, result =>
                                    {
                                    });
                                }
                                finally
                                {
                                    // Refilters from the workspace list, so a removed project
                                    // disappears from the view.
                                    Projects = GetFilteredProjects();
                                    DirectoryWatcher_.Start();
                                }
                            }
                        });
            }
        }

        /// <summary>
        /// プロジェクトのフォルダを開く。
        /// </summary>
        /// <param name="project">プロジェクト。</param>
        private void OpenFolder(Project project)
        {
            try
            {
                // UseShellExecute lets the operating system open the location with its default
                // handler. Any exception, such as a missing path, is logged and reported in a
                // dialog instead of propagating.
                Process.Start(new ProcessStartInfo()
                {
                    FileName = project.Location,
                    UseShellExecute = true,
                });
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("フォルダを開く際に異常が発生しました。", ex);

                var parameters = new DialogParameters();
                var messageParameter = new MessageParameter() { Message = ResourceReader_.GetValue<string>("OpenFolderErrorMessage") };
                parameters.Add(MessageDialogConsts.MessageParameter, messageParameter);
                DialogService_.ShowDialog(RegionNames.Dialog, parameters, result =>
                {
                });
            }
        }

        /// <summary>
        /// Opens the editor in read-only mode using the project's lock under the project root.
        /// There is no prompt, no version check and no dataset lock.
        /// </summary>
        private void OpenReadOnlyProject(Project project)
        {
            var datasetLockFile = new LockFile(AppConfig.CurrentWorkspace.ProjectRootDirectoryPath, project.Name);
            try
            {
                // ロック取得
                var isReadyOnly = datasetLockFile.Lock(true);
                // The editor is only opened when Lock(true) succeeds. Otherwise the finally block
                // disposes the lock object and nothing else happens.
                if (isReadyOnly)
                {
                    // プロジェクト編集ページナビゲーション
                    var editProjectMode = EditProjectMode.ReadOnly;
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Add(EditProjectViewModel.ProjectParameter, project);
                    navigationParameters.Add(EditProjectViewModel.LockFileParameter, datasetLockFile);
                    // null is passed explicitly so the editor receives the dataset lock key with
                    // no lock.
                    navigationParameters.Add(EditProjectViewModel.DatasetLockFileParameter, null);
                    navigationParameters.Add(EditProjectViewModel.EditProjectModeParameter, editProjectMode);
                    RegionManager_.RequestNavigate(RegionNames.MainContent, NavigationType.EditProject.ToString(), navigationParameters);
                    // Ownership of the lock moves to the editor. Nulling the local keeps finally
                    // from releasing it.
                    datasetLockFile = null;
                }
            }
            finally
            {
                datasetLockFile?.Dispose();
            }
        }

        /// <summary>
        /// プロジェクト名絞り込み条件の確定文字列を履歴に登録する。
        /// </summary>
        private void OnProjectNameFilterConfirmed()
        {
            // 絞り込み文字列を履歴に登録する。
            if (!string.IsNullOrEmpty(ProjectNameFilter))
            {
                // Empty text is never added to the history, so clearing the box does not add an
                // empty suggestion.
                AppConfig.ProjectNameFilterHistory.Register(ProjectNameFilter);
            }
        }

        /// <summary>
        /// プロジェクトコメント絞り込み条件の確定文字列を履歴に登録する。
        /// </summary>
        private void OnProjectCommentFilterConfirmed()
        {
            // 絞り込み文字列を履歴に登録する。
            if (!string.IsNullOrEmpty(ProjectCommentFilter))
            {
                // Same rule for comment text: only non-empty text is registered.
                AppConfig.ProjectCommentFilterHistory.Register(ProjectCommentFilter);
            }
        }

        /// <summary>
        /// プロジェクト名称、コメント、作成日で絞り込まれた一覧を取得する。
        /// </summary>
        /// <returns>絞り込まれた一覧</returns>
        private IEnumerable<Project> GetFilteredProjects()
        {
            // Always starts from the workspace's full project list, so each call is independent of
            // the previous filtering. The conditions applied below are combined with AND.
            var filteredProjects = AppConfig.CurrentWorkspace.Projects.ToList();
            if (!string.IsNullOrEmpty(ProjectNameFilter))
            {
                // Case-insensitive substring match in the current culture. A null or empty filter
                // skips the step.
                filteredProjects = filteredProjects.
                        Where(item => item.Name.Contains(ProjectNameFilter, StringComparison.CurrentCultureIgnoreCase)).ToList();
            }
            if (!string.IsNullOrEmpty(ProjectCommentFilter))
            {
                // Comment uses the same substring rule as the name.
                filteredProjects = filteredProjects.
                        Where(item => item.Comment.Contains(ProjectCommentFilter, StringComparison.CurrentCultureIgnoreCase)).ToList();
            }
            // Inclusive lower bound compared with the full value of the start filter, including
            // any time part it carries.
            if (CreatedDateStartFilter != null)
            {
                filteredProjects = filteredProjects.
                        Where(item => item.CreateDate >= CreatedDateStartFilter.Value).ToList();
            }

            if (CreatedDateEndFilter != null)
            {
                var endDate = CreatedDateEndFilter.Value;
                // Moves the bound to 23:59:59 of the chosen day. An end filter for a day at
                // midnight still admits a project created at 15:30 that day.
                endDate = endDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59); ;
                filteredProjects = filteredProjects.
                        Where(item => item.CreateDate <= endDate).ToList();
            }
            // The result is a new list object on every call, so assigning it to Projects always
            // raises PropertyChanged.
            return filteredProjects;
        }

        /// <summary>
        /// Taskが変更された際の処理
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">Taskが変更された際のイベント引数</param>
        private void OnTasksChanged(object sender, UpdateTaskEventArgs e)
        {
            // Only Rename updates rebuild the list. Other task update types leave Projects
            // unchanged.
            if (e.UpdateType == UpdateTaskEventArgs.UpdateTypes.Rename)
            {
                // プロジェクトリストのプロパティを更新する。
                Projects = GetFilteredProjects();
            }
        }

        private void DirectoryWatcher__Changed(object sender, FileSystemEventArgs e)
        {
            // BeginInvoke queues the work and returns at once. The rescan and the Projects
            // assignment then run on the dispatcher's thread.
            Dispatcher_.BeginInvoke(() =>
            {
                try
                {
                    // Lock events are suspended during the wait and the rescan. The finally block
                    // restarts the watcher even if the rescan throws.
                    LockFileWatcher_?.Stop();
                    // ロックファイル作成後、リストを表示するため少し待つ。
                    Thread.Sleep(DirectoryWatcherWaitTime);

                    // プロジェクトリスト再スキャン
                    ReloadProjects();
                }
                finally
                {
                    // Uses the current field, so if navigation away has already cleared the
                    // watcher, nothing is restarted.
                    LockFileWatcher_?.Start();
                }
            });
        }

        private void ReloadProjects()
        {
            try
            {
                // Rescans the workspace before refiltering. If the rescan throws, Projects keeps
                // its previous list and only the error dialog is shown.
                AppConfig.CurrentWorkspace.ReloadProjects();
                Projects = GetFilteredProjects();
            }
            catch (Exception ex)
            {
                // Failures are logged and shown in a dialog rather than propagated. This matters
                // because the method also runs from dispatcher callbacks.
                LogManager.Logger.Error("プロジェクトの読み込みに失敗しました。", ex);

                var parameters = new DialogParameters();
                var messageParameter = new MessageParameter() { Message = ResourceReader_.GetValue<string>("ReloadProjectsErrorMessage") };
                parameters.Add(MessageDialogConsts.MessageParameter, messageParameter);
                DialogService_.ShowDialog(RegionNames.Dialog, parameters, result =>
                {
                });
            }
        }

        private void OnLocked(object sender, LockFileEventArgs e)
        {
            // The lock file name is matched exactly against project names in the currently shown
            // list. A project hidden by the filters is not updated here.
            var locked = Projects?.FirstOrDefault((project) => project.Name == e.FileInfo.Name);
            if (locked != null)
            {
                locked.Editor = e.FileInfo.Owner;
                locked.EditorMachineName = e.FileInfo.MachineName;
                locked.EditorProcessId = e.FileInfo.ProcessId;
                locked.IsLocked = true;
                // The list reference has not changed, so the property change is raised explicitly
                // to make bound views re-read the edited lock fields.
                RaiseProjectsChanged();
            }
        }

        private void OnUnlocked(object sender, LockFileEventArgs e)
        {
            var locked = Projects?.FirstOrDefault((project) => project.Name == e.FileInfo.Name);
            if (locked != null)
            {
                // Clears the lock owner fields back to empty strings and process id 0 before
                // notifying the view.
                locked.IsLocked = false;
                locked.Editor = "";
                locked.EditorMachineName = "";
                locked.EditorProcessId = 0;
                RaiseProjectsChanged();
            }
        }

        private void RaiseProjectsChanged()
        {
            // Raises the property change without replacing the list, so the TasksUpdated
            // subscriptions stay as they are.
            RaisePropertyChanged(nameof(Projects));
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls harmless.
            if (!disposed)
            {
                // Watchers are released only when called from Dispose(). The class declares no
                // finalizer, so the false path has nothing to release.
                if (disposing)
                {
                    DirectoryWatcher_?.Dispose();
                    DirectoryWatcher_ = null;
                    LockFileWatcher_?.Dispose();
                    LockFileWatcher_ = null;
                }
                // Set even when disposing is false, so a later Dispose() call does not dispose the
                // watchers.
                disposed = true;
            }
        }

        public void Dispose()
        {
            // Releases both watchers, then suppresses finalization because the managed cleanup has
            // already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
