/*
 * Backs the dataset list page: it holds the current workspace's datasets, narrows them by name,
 * comment and creation-date filters, and routes per-dataset commands for editing, cloning,
 * renaming, removing and opening a dataset's folder. Each filter setter recomputes Datasets
 * through ConditionDatasets, so the shown list reflects all four filters together. OnNavigatedTo
 * reloads the datasets, clears the filters and starts two watchers on the dataset root: create and
 * delete events reload the list on the dispatcher, and lock events mark matching entries as being
 * edited. OnNavigatedFrom and Dispose tear both watchers down. Edit, clone, rename and remove
 * first take a per-dataset LockFile and do nothing when it can't be taken.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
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
    /// Implements INavigationAware so that Prism calls OnNavigatedTo and OnNavigatedFrom as the
    /// page is entered and left, and IDisposable so the watchers can also be released when the view
    /// model itself is discarded.
    /// </summary>
    public class DatasetListViewModel : BindableBase, INavigationAware, IDisposable
    {
        private bool _showTitleEx;
        /// <summary>
        /// Set to Forward each time the page is navigated to, and not changed anywhere else in this
        /// class.
        /// </summary>
        private NavigationType _navigationType;
        /// <summary>
        /// Holds the filtered result of ConditionDatasets, not the full workspace list; lock events
        /// look up and mutate entries in this sequence.
        /// </summary>
        private IEnumerable<Dataset> _datasets;
        private string _datasetNameFilter;
        private string _datasetCommentFilter;
        /// <summary>
        /// Suggestion lists drawn from the saved filter history and narrowed by the text currently
        /// typed into the matching filter box.
        /// </summary>
        private IEnumerable<string> _filteredDatasetNameFilters;
        private IEnumerable<string> _filteredDatasetCommentFilters;
        private DateTime? _createdDateStartFilter;
        private DateTime? _createdDateEndFilter;
        private AppConfig AppConfig;
        private IRegionManager _regionManager;
        private IResourceReader _resourceReader;
        private IDialogService _dialogService;
        /// <summary>
        /// Used to marshal directory-change handling onto the dispatcher's thread, where the bound
        /// Datasets property may be replaced.
        /// </summary>
        private System.Windows.Threading.Dispatcher _dispatcher;
        /// <summary>
        /// Watches the dataset root for created and deleted entries; exists only between
        /// OnNavigatedTo and OnNavigatedFrom, and is paused by rename and remove while they change
        /// the workspace.
        /// </summary>
        private DirectoryWatcher _datasetChangesWatcher;
        /// <summary>
        /// Reports lock files appearing and disappearing under the dataset root so that list
        /// entries can show who is editing them.
        /// </summary>
        private LockFileWatcher _datasetLockWatcher;
        /// <summary>
        /// Delay before reloading after a directory change, applied on the dispatcher thread in
        /// OnDirectoryChanged.
        /// </summary>
        private const int DirectoryChangedWaitMilliseconds = 1000;
        /// <summary>
        /// Makes Dispose idempotent: a second call returns at once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Filter情報をサマリーするかどうか。
        /// </summary>
        public bool ShowTitleEx
        {
            // True while this page is the navigated view, false after leaving it.
            get { return _showTitleEx; }
            set { SetProperty(ref _showTitleEx, value); }
        }

        /// <summary>
        /// 画面ナビゲーションタイプ。
        /// </summary>
        public NavigationType NavigationType
        {
            get { return _navigationType; }
            set { SetProperty(ref _navigationType, value); }
        }

        /// <summary>
        /// データセット一覧取得、設定を行います。
        /// </summary>
        public IEnumerable<Dataset> Datasets
        {
            get { return _datasets; }
            set { SetProperty(ref _datasets, value); }
        }

        /// <summary>
        /// データセット名用のフィルタを取得、設定を行います。
        /// </summary>
        public string DatasetNameFilter
        {
            get { return _datasetNameFilter; }
            set
            {
                SetProperty(ref _datasetNameFilter, value);
                // Empty text offers the whole history; the new List gives the binding a fresh
                // collection instance even when the history is unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    FilteredDatasetNameFilters = new List<string>(AppConfig.DatasetNameFilterHistory.Items);
                }
                else
                {
                    // A deferred query, re-evaluated against the history each time the binding
                    // enumerates it; matching is a case-insensitive substring test in the current
                    // culture, so typing "ab" keeps both "Abc" and "xAB".
                    FilteredDatasetNameFilters = AppConfig.DatasetNameFilterHistory.Items.Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
                }
                // The backing field is already updated by SetProperty, so ConditionDatasets sees
                // the new filter text.
                Datasets = ConditionDatasets();
            }
        }

        /// <summary>
        /// データセットコメント用のフィルタを取得、設定を行います。
        /// </summary>
        public string DatasetCommentFilter
        {
            get { return _datasetCommentFilter; }
            set
            {
                SetProperty(ref _datasetCommentFilter, value);
                // Same pattern as the name filter, but over the comment history.
                if (string.IsNullOrEmpty(value))
                {
                    FilteredDatasetCommentFilters = new List<string>(AppConfig.DatasetCommentFilterHistory.Items);
                }
                else
                {
                    FilteredDatasetCommentFilters = AppConfig.DatasetCommentFilterHistory.Items.Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
                }
                Datasets = ConditionDatasets();
            }
        }

        /// <summary>
        /// 履歴のデータセット名前フィルタの配列を設定と取得を行います。
        /// </summary>
        public IEnumerable<string> FilteredDatasetNameFilters
        {
            get { return _filteredDatasetNameFilters; }
            set { SetProperty(ref _filteredDatasetNameFilters, value); }
        }

        /// <summary>
        /// 履歴のデータセットコメントフィルタの配列を設定と取得を行います。
        /// </summary>
        public IEnumerable<string> FilteredDatasetCommentFilters
        {
            get { return _filteredDatasetCommentFilters; }
            set { SetProperty(ref _filteredDatasetCommentFilters, value); }
        }

        /// <summary>
        /// データセット作成日付開始用のフィルタを取得、設定を行います。
        /// </summary>
        public DateTime? CreatedDateStartFilter
        {
            get { return _createdDateStartFilter; }
            set
            {
                SetProperty(ref _createdDateStartFilter, value);
                // Keeps the range ordered: if the end is the 5th and the start is set to the 8th,
                // the end is cleared to null, its own setter refilters, and then this setter
                // refilters again with the new start.
                if (value != null && CreatedDateEndFilter != null && value > CreatedDateEndFilter)
                {
                    CreatedDateEndFilter = null;
                }
                Datasets = ConditionDatasets();
            }
        }

        /// <summary>
        /// データセット作成日付終了用のフィルタを取得、設定を行います。
        /// </summary>
        public DateTime? CreatedDateEndFilter
        {
            get { return _createdDateEndFilter; }
            set
            {
                SetProperty(ref _createdDateEndFilter, value);
                // Mirror of the start rule: an end earlier than the start clears the start;
                // clearing to null never cascades because null values skip this check.
                if (value != null && CreatedDateStartFilter != null && value < CreatedDateStartFilter)
                {
                    CreatedDateStartFilter = null;
                }
                Datasets = ConditionDatasets();
            }
        }

        /// <summary>
        /// データセット選択コマンドを取得します。
        /// </summary>
        public DelegateCommand<Dataset> SelectDatasetCommand { get; }

        /// <summary>
        /// データセットを複製して新規データセットを作成するコマンドを取得します。
        /// </summary>
        public DelegateCommand<Dataset> CloneDatasetCommand { get; }

        /// <summary>
        /// データセット名を変更するコマンドを取得します。
        /// </summary>
        public DelegateCommand<Dataset> RenameDatasetCommand { get; }

        /// <summary>
        /// データセットを削除するコマンドを取得します。
        /// </summary>
        public DelegateCommand<Dataset> RemoveDatasetCommand { get; }

        /// <summary>
        /// データセットの格納先フォルダを開くコマンドを取得します。
        /// </summary>
        public DelegateCommand<Dataset> OpenDatasetCommand { get; }

        /// <summary>
        /// データセット名フィルタを確定するコマンドを取得します。
        /// </summary>
        public DelegateCommand DatasetNameFilterConfirmedCommand { get; }

        /// <summary>
        /// データセットコメントフィルタを確定するコマンドを取得します。
        /// </summary>
        public DelegateCommand DatasetCommentFilterConfirmedCommand { get; }
        
        /// <summary>
        /// データセットリストページのビューモデルを初期化します。
        /// </summary>
        public DatasetListViewModel(AppConfig appConfig, IRegionManager regionManager, IResourceReader resourceReader,
                                    IDialogService dialogService, System.Windows.Threading.Dispatcher dispatcher)
        {
            // All five dependencies are required; a null argument throws before any command is
            // created.
            AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            _resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

            SelectDatasetCommand = new DelegateCommand<Dataset>(
                OnSelectDataset);
            CloneDatasetCommand = new DelegateCommand<Dataset>(
                OnCloneDataset);
            RenameDatasetCommand = new DelegateCommand<Dataset>(
                OnRenameDataset);
            RemoveDatasetCommand = new DelegateCommand<Dataset>(
                OnRemoveDataset);
            OpenDatasetCommand = new DelegateCommand<Dataset>(
                OnOpenDataset);
            // The confirmed commands record a filter into the persisted history only when it is
            // non-empty, so clearing a box never adds a blank entry.
            DatasetNameFilterConfirmedCommand = new DelegateCommand(()=>
            {
                if (!string.IsNullOrEmpty(DatasetNameFilter))
                {
                    AppConfig.DatasetNameFilterHistory.Register(DatasetNameFilter);
                }
            });
            DatasetCommentFilterConfirmedCommand = new DelegateCommand(() =>
            {
                if (!string.IsNullOrEmpty(DatasetCommentFilter))
                {
                    AppConfig.DatasetCommentFilterHistory.Register(DatasetCommentFilter);
                }
            });
        }

        /// <summary>
        /// Order matters here: datasets are reloaded and Datasets is set before the lock watcher
        /// starts, so DatasetLocked and DatasetUnlocked always have a list to search.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ShowTitleEx = true;

            NavigationType = NavigationType.Forward;

            OnAccessNotExistDataset();

            // Each of these four setters re-runs ConditionDatasets; after the last one the list is
            // the full reloaded workspace list with no filtering.
            DatasetNameFilter = "";
            DatasetCommentFilter = "";
            CreatedDateStartFilter = null;
            CreatedDateEndFilter = null;

            // Any watcher left from a previous visit is disposed before a new one is created, so
            // repeated navigation to this page never leaves two watchers running.
            _datasetLockWatcher?.Dispose();
            _datasetLockWatcher = new LockFileWatcher(AppConfig.CurrentWorkspace.DatasetRootDirectoryPath, true);
            _datasetLockWatcher.Locked += DatasetLocked;
            _datasetLockWatcher.Unlocked += DatasetUnlocked;
            _datasetLockWatcher.Start();

            _datasetChangesWatcher?.Dispose();
            _datasetChangesWatcher = new DirectoryWatcher(AppConfig.CurrentWorkspace.DatasetRootDirectoryPath);
            _datasetChangesWatcher.Created += OnDirectoryChanged;
            _datasetChangesWatcher.Deleted += OnDirectoryChanged;
            _datasetChangesWatcher.Start();
        }

        /// <summary>
        /// Returning true lets Prism reuse this existing instance for every navigation to this view
        /// instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            ShowTitleEx = false;

            // The fields are cleared after disposal so the null-conditional calls in
            // OnDirectoryChanged and Dispose skip them.
            _datasetChangesWatcher?.Dispose();
            _datasetChangesWatcher = null;

            _datasetLockWatcher?.Dispose();
            _datasetLockWatcher = null;
        }

        /// <summary>
        /// Takes the dataset lock and hands it to the clone view through the navigation parameters;
        /// if the lock can't be taken, nothing is shown and the unused lock is disposed.
        /// </summary>
        private void OnCloneDataset(Dataset selectedDataset)
        {
            var datasetLock = new LockFile(AppConfig.CurrentWorkspace.DatasetRootDirectoryPath, selectedDataset.Name);
            try
            {
                // Navigation is requested only when the lock succeeds.
                if (datasetLock.Lock(false))
                {
                    var parameters = new NavigationParameters();
                    parameters.Add(Literals.NavigationParameterNames.ModelDataset, selectedDataset);
                    parameters.Add(Literals.NavigationParameterNames.ModelDatasetLock, datasetLock);
                    _regionManager.RequestNavigate(RegionNames.WorkspaceViewRightContent, Literals.ViewNames.CloneModelDatasetView, parameters);

                    datasetLock = null; // we took ownership, so clear our reference
                }
            }
            finally
            {
                // Runs only when the lock was not handed over or navigation threw, since a
                // successful hand-off leaves the local null.
                datasetLock?.Dispose();
            }
        }

        /// <summary>
        /// Same lock hand-off as OnCloneDataset, but opens the edit view; the receiving view
        /// becomes responsible for releasing the lock.
        /// </summary>
        private void OnSelectDataset(Dataset selectedDataset)
        {
            var datasetLock = new LockFile(AppConfig.CurrentWorkspace.DatasetRootDirectoryPath, selectedDataset.Name);
            try
            {
                if (datasetLock.Lock(false))
                {
                    var parameters = new NavigationParameters();
                    parameters.Add(Literals.NavigationParameterNames.ModelDataset, selectedDataset);
                    parameters.Add(Literals.NavigationParameterNames.ModelDatasetLock, datasetLock);
                    _regionManager.RequestNavigate(RegionNames.WorkspaceViewRightContent, Literals.ViewNames.EditModelDatasetView, parameters);

                    datasetLock = null; // we took ownership, so clear our reference
                }
            }
            finally
            {
                datasetLock?.Dispose();
            }
        }

        /// <summary>
        /// Unlike clone and edit, the lock is scoped by using and held for the whole dialog
        /// sequence, including the rename itself, then released.
        /// </summary>
        private void OnRenameDataset(Dataset selectedDataset)
        {
            using (var datasetLock = new LockFile(AppConfig.CurrentWorkspace.DatasetRootDirectoryPath, selectedDataset.Name))
            {
                if (datasetLock.Lock(false))
                {
                    // 既存データセット名を使用しているプロジェクトの存在確認
                    var projectNames = AppConfig.CurrentWorkspace.FindUseDatasetProjectNames(selectedDataset);
                    // For each project name that uses the dataset, finds the projects with that
                    // name; exists is true when some such group has a project whose CheckVersion
                    // fails. A name with no matching project gives an empty group, for which All
                    // returns true, so it never raises the warning.
                    var exists = projectNames.Select(projectName=>AppConfig.CurrentWorkspace.Projects.Where(project=>project.Name == projectName)).Any(
                        (projects) =>
                        {
                            return projects.All(project => { return project.CheckVersion(); }) == false;
                        });
                    if (exists)
                    {
                        var isCancel = false;
                        var parameters = new DialogParameters
                        {
                            { Literals.DialogParameterNames.Message, new MessageParameter { Message = _resourceReader.GetValue<string>("HasNotRenameMessage"), MessageStyle = MessageStyle.OkCancel } },
                        };
                        // The callback sets isCancel before the next line reads it, which depends
                        // on Prism's ShowDialog running modally and invoking the callback before
                        // it returns.
                        _dialogService.ShowDialog(Literals.ViewNames.MessageView, parameters, result =>
                        {
                            if (result.Result != ButtonResult.OK) isCancel = true;
                        });

                        if (isCancel) return;
                    }

                    // 名前入力ダイアログの表示
                    var inputParameters = new DialogParameters
                    {
                        { Literals.DialogParameterNames.DatasetName, selectedDataset.Name },
                    };
                    // The rename dialog is seeded with the current name and returns the new one
                    // under the same parameter key when OK is pressed; any other result does
                    // nothing.
                    _dialogService.ShowDialog(Literals.ViewNames.RenameDatasetView, inputParameters, result =>
                    {
                        if (result.Result == ButtonResult.OK)
                        {
                            var datasetName = result.Parameters.GetValue<string>(Literals.DialogParameterNames.DatasetName);
                            // A name that already exists in the workspace is rejected with a
                            // message and nothing is renamed; the finally block below is not
                            // reached on this path.
                            if (AppConfig.CurrentWorkspace.IsExistsDataset(datasetName))
                            {
                                var parameters = new DialogParameters
                                {
                                    { Literals.DialogParameterNames.Message, new MessageParameter { Message = _resourceReader.GetValue<string>("DuplicateDatasetMessage") } },
                                };
                                _dialogService.ShowDialog(Literals.ViewNames.MessageView, parameters, result => { });

                                return;
                            }


                            try
                            {
                                // Pauses the directory watcher while the workspace is changed, so
                                // the rename's own directory changes do not queue a reload
                                // mid-operation; finally restarts it on every path through the
                                // try.
                                _datasetChangesWatcher.Stop();
                                // Projects are reloaded from disk first; on failure OnAccessReload
                                // has already shown a message, and returning here still runs the
                                // finally block.
                                if (!OnAccessReload())
                                {
                                    return;
                                }

                                // The list of projects that use the dataset is recomputed after
                                // the reload, since the earlier result came from the project set
                                // before it.
                                projectNames = AppConfig.CurrentWorkspace.FindUseDatasetProjectNames(selectedDataset);
                                // The dataset is renamed first, then every project that referenced
                                // it is updated to the new name and saved one by one.
                                selectedDataset.Rename(datasetName);
                                foreach (var projectName in projectNames)
                                {
                                    var projects = AppConfig.CurrentWorkspace.Projects.Where(project => project.Name == projectName);
                                    foreach (var project in projects)
                                    {
                                        project.RenameDataset(datasetName);
                                        project.Save();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure in reload, rename or save is logged and reported in
                                // a dialog; work already completed before the exception is not
                                // rolled back here.
                                LogManager.Logger.Error("データセット名変更異常。", ex);
                                var parameters = new DialogParameters
                                {
                                    { Literals.DialogParameterNames.Message, new MessageParameter { Message = _resourceReader.GetValue<string>("RenameDatasetErrorMessage") } },
                                };
                                _dialogService.ShowDialog(Literals.ViewNames.MessageView, parameters, result => { });
                            }
                            finally
                            {
                                // Shows the filtered workspace list whether the rename succeeded,
                                // failed or was aborted.
                                Datasets = ConditionDatasets();
                                _datasetChangesWatcher.Start();
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Asks for confirmation with the dataset's name inserted into the message format, then
        /// removes it only when OK is chosen and no project uses it.
        /// </summary>
        private void OnRemoveDataset(Dataset selectedDataset)
        {
            using (var datasetLock = new LockFile(AppConfig.CurrentWorkspace.DatasetRootDirectoryPath, selectedDataset.Name))
            {
                if (datasetLock.Lock(false))
                {
                    var parameters = new DialogParameters
                    {
                        { Literals.DialogParameterNames.Message, new MessageParameter { Message = string.Format(
                            CultureInfo.CurrentCulture,
                            _resourceReader.GetValue<string>("ConfirmRemoveDatasetMessageFormat"),
                            selectedDataset.Name), MessageStyle = MessageStyle.OkCancel }
                        },
                    };
                    _dialogService.ShowDialog(Literals.ViewNames.MessageView, parameters, result =>
                    {
                        if (result.Result == ButtonResult.OK)
                        {
                            try
                            {
                                // Same pause-and-restart of the directory watcher as in rename, so
                                // the removal's own deletion does not trigger a reload while it
                                // runs.
                                _datasetChangesWatcher.Stop();
                                if (!OnAccessReload())
                                {
                                    return;
                                }

                                // 使用しているプロジェクトが存在するかの確認。
                                var projectNames = AppConfig.CurrentWorkspace.FindUseDatasetProjectNames(selectedDataset);
                                // A dataset still referenced by any project is never removed; the
                                // blocking project names are listed one per line in the dialog's
                                // detail text.
                                if (projectNames.Any())
                                {
                                    var projectNameList = string.Join("\n", projectNames);
                                    var messageParameter = new MessageParameter
                                    {
                                        Message = _resourceReader.GetValue<string>("CannotRemoveDatasetMessage"),
                                        MessageDetail = projectNameList
                                    };
                                    var parameters = new DialogParameters
                                    {
                                        { Literals.DialogParameterNames.Message, messageParameter },
                                    };
                                    _dialogService.ShowDialog(Literals.ViewNames.MessageView, parameters, result => { });
                                    return;
                                }


                                // Reached only after a successful project reload and an empty
                                // usage list.
                                AppConfig.CurrentWorkspace.RemoveDataset(selectedDataset);
                            }
                            catch (Exception ex)
                            {
                                LogManager.Logger.Error("データセット削除異常。", ex);
                                var messageParameter = new MessageParameter
                                {
                                    Message = _resourceReader.GetValue<string>("RemoveDatasetErrorMessage")
                                };
                                var parameters = new DialogParameters
                                {
                                    { Literals.DialogParameterNames.Message, messageParameter },
                                };
                                _dialogService.ShowDialog(Literals.ViewNames.MessageView, parameters, result => { });
                            }
                            finally
                            {
                                // Shows the filtered workspace list whether the removal succeeded,
                                // failed or was aborted.
                                Datasets = ConditionDatasets();
                                _datasetChangesWatcher.Start();
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Needs no lock because it only opens the folder in the shell and does not touch the
        /// dataset.
        /// </summary>
        private void OnOpenDataset(Dataset dataset)
        {
            try
            {
                // UseShellExecute set to true lets the operating system shell open a folder path;
                // without it the path would be started as an executable and fail.
                var processStartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = dataset.Location,
                    UseShellExecute = true,
                };

                System.Diagnostics.Process.Start(processStartInfo);
            }
            catch (Exception ex)
            {
                // Any failure to start the shell is logged and shown as a message; the list is
                // left as is.
                LogManager.Logger.Error("データセットフォルダを開く処理中にエラーが発生しました。", ex);

                var parameters = new DialogParameters
                {
                    { Literals.DialogParameterNames.Message, new MessageParameter { Message = _resourceReader.GetValue<string>("CannotOpenDatasetDirectoryMessage") } },
                };
                _dialogService.ShowDialog(Literals.ViewNames.MessageView, parameters, result => { });
            }
        }

        /// <summary>
        /// データセット条件一覧を取得します。
        /// </summary>
        private IEnumerable<Dataset> ConditionDatasets()
        {
            // Starts from a snapshot of the workspace list, then narrows it by each filter in
            // turn; a null or empty text filter and a null date filter are skipped, so all filters
            // empty returns every dataset.
            var datasets = AppConfig.CurrentWorkspace.Datasets.ToList();
            if (!string.IsNullOrEmpty(DatasetNameFilter))
            {
                datasets = datasets.Where(item => item.Name.Contains(DatasetNameFilter, StringComparison.CurrentCultureIgnoreCase)).ToList();
            }

            if (!string.IsNullOrEmpty(DatasetCommentFilter))
            {
                datasets = datasets.Where(item => item.Comment.Contains(DatasetCommentFilter, StringComparison.CurrentCultureIgnoreCase)).ToList();
            }

            if (CreatedDateStartFilter != null)
            {
                // The start bound is compared with its full value, time of day included.
                datasets = datasets.Where(item => item.CreateDate >= CreatedDateStartFilter.Value).ToList();
            }

            if (CreatedDateEndFilter != null)
            {
                // The end bound is widened to the last second of its day: an end filter of 14:30
                // on some day becomes 23:59:59 of that day, so datasets created later that same
                // day are still included.
                var endDate = CreatedDateEndFilter.Value.Date;
                endDate = endDate.AddHours(23);
                endDate = endDate.AddMinutes(59);
                endDate = endDate.AddSeconds(59);

                datasets = datasets.Where(item => item.CreateDate <= endDate).ToList();
            }

            return datasets;
        }

        /// <summary>
        /// Rereads the workspace's datasets from disk and refilters; on failure it logs and shows a
        /// message, and Datasets keeps its previous value.
        /// </summary>
        private void OnAccessNotExistDataset()
        {
            try
            {
                AppConfig.CurrentWorkspace.ReloadDatasets();
                Datasets = ConditionDatasets();
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("対象ファイル探査中に異常が発生しました。", ex);
                var parameters = new DialogParameters
                {
                    { Literals.DialogParameterNames.Message, new MessageParameter { Message = _resourceReader.GetValue<string>("CannotReloadDatasetsMessage") } },
                };
                _dialogService.ShowDialog(Literals.ViewNames.MessageView, parameters, result => { });
            }
        }

        /// <summary>
        /// Reloads the workspace's projects and returns true on success; on failure it shows a
        /// message and returns false, and callers abort the operation.
        /// </summary>
        private bool OnAccessReload()
        {
            try
            {
                AppConfig.CurrentWorkspace.ReloadProjects();
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("対象ファイル探査中に異常が発生しました。", ex);
                var parameters = new DialogParameters
                {
                    { Literals.DialogParameterNames.Message, new MessageParameter { Message = _resourceReader.GetValue<string>("CannotReloadMessage") } },
                };
                _dialogService.ShowDialog(Literals.ViewNames.MessageView, parameters, result => { });
            }
            return false;
        }

        /// <summary>
        /// Whatever thread raises the event, the reload is queued onto the dispatcher, so Datasets
        /// is replaced on the thread that owns the bound view.
        /// </summary>
        private void OnDirectoryChanged(object sender, FileSystemEventArgs e)
        {
            _dispatcher.BeginInvoke(() =>
            {
                try
                {
                    // The lock watcher is paused while the list is rebuilt, so lock events do not
                    // look up entries in a list that is being replaced; finally restarts it even
                    // if the reload throws.
                    _datasetLockWatcher?.Stop();
                    // Blocks the dispatcher thread for the fixed delay before reloading.
                    Thread.Sleep(DirectoryChangedWaitMilliseconds);

                    OnAccessNotExistDataset();
                }
                finally
                {
                    _datasetLockWatcher?.Start();
                }
            });
        }

        /// <summary>
        /// Matches a lock to a list entry by name and takes the first match; locks on datasets
        /// hidden by the current filters are ignored.
        /// </summary>
        private void DatasetLocked(object sender, LockFileEventArgs e)
        {
            var target = Datasets.FirstOrDefault(dataset => dataset.Name == e.FileInfo.Name);
            if (target != null)
            {
                // Records who holds the lock, from where and in which process, then marks the
                // entry as locked.
                target.Editor = e.FileInfo.Owner;
                target.EditorMachineName = e.FileInfo.MachineName;
                target.EditorProcessId = e.FileInfo.ProcessId;
                target.IsLocked = true;

                // The entry is mutated in place, so the Datasets reference does not change;
                // OnRepaint forces bindings to reread it.
                OnRepaint();
            }
        }

        /// <summary>
        /// Reverses DatasetLocked: clears the editor details to empty strings and zero and marks
        /// the entry as unlocked.
        /// </summary>
        private void DatasetUnlocked(object sender, LockFileEventArgs e)
        {
            var target = Datasets.FirstOrDefault(dataset => dataset.Name == e.FileInfo.Name);
            if (target != null)
            {
                target.IsLocked = false;
                target.Editor = "";
                target.EditorMachineName = "";
                target.EditorProcessId = 0;

                OnRepaint();
            }
        }

        /// <summary>
        /// Raises a change notification for Datasets without assigning it, which SetProperty would
        /// not do for an unchanged reference.
        /// </summary>
        private void OnRepaint()
        {
            RaisePropertyChanged(nameof(Datasets));
        }

        /// <summary>
        /// With disposing false nothing is released; only the flag is set. With true both watchers
        /// are disposed and cleared, as in OnNavigatedFrom.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _datasetChangesWatcher?.Dispose();
                _datasetChangesWatcher = null;

                _datasetLockWatcher?.Dispose();
                _datasetLockWatcher = null;
            }

            _disposed = true;
        }

        /// <summary>
        /// Standard dispose pattern: releases the watchers and tells the garbage collector no
        /// finalization is needed for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
