/*
 * Drives the page that clones a project inside the current workspace and then returns to where the
 * user came from. On arrival it takes the source project, its lock file and an optional flag
 * saying the page was opened from the project list, then clears the inputs and proposes the first
 * unused name. Create checks the name again and clones under a non-cancellable progress dialog,
 * whose worker also records the name in the history through the injected Dispatcher. It then
 * releases the lock; on OK it opens the workspace's project list with the new project selected,
 * and otherwise it logs and shows an error. Back releases the lock and picks its target from the
 * flag.
 */
using System;
using System.Threading.Tasks;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Commands;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using System.Globalization;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.App.ModelingTool.Views;
using System.Windows;
using System.Windows.Threading;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public class CloneProjectViewModel : BindableBase, INavigationAware, IDisposable
    {
        // Keys the project list hands the project, its lock and where it comes from under.
        public const string CloneProjectParameter = CloneProjectViewModelParameter.CloneProjectKey, LockFileParameter = CloneProjectViewModelParameter.ProjectLockFileKey, IsProjectCloneParameter = ProjectParameters.FromProjectListViewParameter;

        /// <summary>
        /// 他画面から遷移されてきたかを判別するパラメータキー
        /// true:プロジェクト一覧画面
        /// </summary>
        public const string FromProjectListViewParameter = nameof(FromProjectListViewParameter);

        /// <summary>
        /// 複製元プロジェクト名
        /// </summary>
        private string _SourceProjectName;
        public string SourceProjectName
        {
            get { return _SourceProjectName; }
            set { SetProperty(ref _SourceProjectName, value); }
        }

        /// <summary>
        /// プロジェクト名
        /// </summary>
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { SetProperty(ref _Name, value); }
        }

        /// <summary>
        /// 説明
        /// </summary>
        private string _Comment;
        public string Comment
        {
            get { return _Comment; }
            set { SetProperty(ref _Comment, value); }
        }

        // コマンド
        public DelegateCommand BackCommand { get; private set; }
        public DelegateCommand CreateCommand { get; private set; }

        private AppConfig AppConfig;
        private IRegionManager RegionManager;
        private IDialogService DialogService;
        private IResourceReader AppResource;
        /// <summary>
        /// Used by the clone worker to run the history update on this dispatcher's thread.
        /// </summary>
        private Dispatcher Dispatcher;

        private Project CloneSourceProject; // 複製元のプロジェクト
        private LockFile ProjectLockFile;   // プロジェクトのロックファイル
        /// <summary>
        /// Decides Back's target and is reset on every arrival.
        /// </summary>
        private bool FromProjectListView = false;   // プロジェクト一覧から遷移したか
        private bool disposedValue; // Dispose済み判定

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="appConfig"></param>
        /// <param name="regionManager"></param>
        /// <param name="dialogService"></param>
        /// <param name="resourceReader"></param>
        public CloneProjectViewModel(AppConfig appConfig, IRegionManager regionManager, IDialogService dialogService, IResourceReader resourceReader, Dispatcher dispatcher)
        {
            AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            RegionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            AppResource = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

            BackCommand = new DelegateCommand(ExecuteBack);
            CreateCommand = new DelegateCommand(ExecuteCreate, CanExecuteProjectRun).ObservesProperty(() => Name);
        }

        /// <summary>
        /// 移動可能か問い合わせる
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns>移動可能か</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so the same instance serves each visit, and OnNavigatedTo resets its
            // inputs.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Releases any lock still held on leaving the page. After Back or a finished clone it
            // is already null.
            ProjectLockFile?.Dispose();
            ProjectLockFile = null;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext == null) { throw new ArgumentNullException(nameof(navigationContext)); }

            // 変数初期化
            Name = "";
            Comment = "";

            CloneSourceProject = navigationContext.Parameters.GetValue<Project>(CloneProjectViewModelParameter.CloneProjectKey);

            // An earlier lock still held is released before the new one replaces it.
            ProjectLockFile?.Dispose();
            ProjectLockFile = navigationContext.Parameters.GetValue<LockFile>(CloneProjectViewModelParameter.ProjectLockFileKey);

            // The flag is optional. Without the key the page counts as opened from elsewhere, and
            // Back goes to the project view. This key has the same value as
            // IsProjectCloneParameter above.
            if (navigationContext.Parameters.ContainsKey(ProjectParameters.FromProjectListViewParameter))
            {
                FromProjectListView = navigationContext.Parameters.GetValue<bool>(ProjectParameters.FromProjectListViewParameter);
            }
            else
            {
                FromProjectListView = false;
            }

            SourceProjectName = CloneSourceProject.Name; // 複製元プロジェクト名

            // 初期状態の名前を作成
            var copyNumber = 1;
            string name;
            // The first try uses number 1, and each name that already exists moves on to the next
            // number, so the first free one wins. For example, 2 is proposed when only the name
            // with 1 is taken.
            do
            {
                name = string.Format(CultureInfo.CurrentCulture, AppResource.GetValue<string>(ResourceKeys.CloneProjectDefaultNameKey), CloneSourceProject.Name, copyNumber++);
            } while (AppConfig.CurrentWorkspace.IsExistsProject(name));
            Name = name;
        }

        /// <summary>
        /// [←]ボタンの処理
        /// 戻る
        /// </summary>
        private void ExecuteBack()
        {
            // Released before either navigation. Both targets below are in the workspace's
            // right-hand region and differ only in the view.
            ProjectLockFile?.Dispose();
            ProjectLockFile = null;

            // 他画面から遷移されてきた場合
            if (FromProjectListView)
            {
                // ワークスペース画面 右コンテンツへ遷移
                RegionManager.RequestNavigate(RegionNames.WorkspaceViewRightContent, ViewNames.ProjectListView);
                return;
            }
            // メインコンテンツ領域へ遷移
            RegionManager.RequestNavigate(RegionNames.WorkspaceViewRightContent, ViewNames.ProjectView);
        }

        /// <summary>
        /// 複製ボタンの実行状態
        /// プロジェクト実行できるか
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteProjectRun()
        {
            //  プロジェクト名が設定されているか
            if (string.IsNullOrEmpty(Name)) { return false; }
            // Only a null or empty name disables the button; whether the name is unique is checked
            // on click.
            return true;
        }
        /// <summary>
        /// 複製ボタンの処理
        /// プロジェクト複製
        /// </summary>
        private void ExecuteCreate()
        {
            DialogParameters parameters = null;

            // プロジェクト名が既存にあるならエラー
            if (AppConfig.CurrentWorkspace.IsExistsProject(Name))
            {
                // Reached when the typed name already exists. The message is shown and no clone
                // starts.
                parameters = new DialogParameters()
                {
                    {
                        DialogParameterKeys.MessageParameterKey, new MessageParameter
                        {
                            Message = AppResource.GetValue<string>(ResourceKeys.ExistsProjectNameMessageKey),
                        }
                    }
                };
                DialogService.ShowDialog(DialogNames.MessageDialog, parameters, result => { });
                return;
            }

            // Worker runs synchronously and returns a completed task. The progress display is
            // indeterminate and cannot be cancelled.
            var progressMessageParameter = new ProgressMessageParameter()
            {
                Message = AppResource.GetValue<string>(ResourceKeys.ProgressProjectCloneMessageKey),
                MessageDetail = "",
                IsIndeterminate = true,
                Cancellable = false,
                Worker = (token, update) =>
                {
                    // The history call below is reached only after CloneProject returns without
                    // throwing.
                    AppConfig.CurrentWorkspace.CloneProject(CloneSourceProject, Name, Comment);

                    // プロジェクト名の設定履歴
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Dispatcher.Invoke runs Register on the dispatcher's thread and waits for
                        // it, whatever thread the worker runs on.
                        AppConfig.ProjectNameHistory.Register(Name);
                    }));
                    return Task.CompletedTask;
                },
            };
            parameters = new DialogParameters()
            {
                {
                    DialogParameterKeys.ProgressMessageParameterKey, progressMessageParameter
                }
            };
            DialogService.ShowDialog(DialogNames.ProgressMessageDialog, parameters, result =>
            {
                // Released before the result is checked, so the lock is freed after success and
                // failure alike.
                ProjectLockFile?.Dispose();
                ProjectLockFile = null;

                if (result.Result == ButtonResult.OK)
                {
                    // ワークスペース画面
                    var navigationParameters = new NavigationParameters();
                    // Asks the workspace to show its project list and, through the next parameter,
                    // to select the new project by name.
                    navigationParameters.Add("NavigateViewModelParameter", "ProjectListViewModel");
                    // 作成したプロジェクトを初めいいるプロジェクトにする
                    navigationParameters.Add("SelectProjectNameParameter", Name);
                    RegionManager.RequestNavigate(RegionNames.MainContent, "WorkspaceViewModel", navigationParameters);

                }
                else
                {
                    // ログ出力
                    LogManager.Logger.Error($"プロジェクト複製異常。", null);

                    // メッセージダイアログで表示
                    parameters = new DialogParameters()
                    {
                        {
                            "MessageParameter", new MessageParameter
                            {
                                Message = AppResource.GetValue<string>("CreateProjectErrorMessage"),
                            }
                        }
                    };
                    // Any result other than OK is logged and then shown as the create-project
                    // error message. The page stays open.
                    DialogService.ShowDialog("MessageViewModel", parameters, r => { });
                }
            });
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guarded so a second call does nothing. The lock file is the only managed state
            // released here.
            if (!disposedValue)
            {
                if (disposing)
                {
                    ProjectLockFile?.Dispose();
                    ProjectLockFile = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
            // Completes the usual dispose pattern after releasing the lock.
            GC.SuppressFinalize(this);
        }
    }
}
