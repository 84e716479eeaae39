/*
 * Drives the page that clones a dataset inside the current workspace. On arrival it takes the
 * source dataset and its lock file from the navigation parameters, clears the inputs and proposes
 * the first name not yet used in the workspace. Create checks the name again and runs the clone
 * under a non-cancellable progress dialog. On success it records the name in the history and
 * returns to the workspace's dataset list, while Back goes to the dataset list at once. The view
 * model owns the lock file it receives and releases it on leaving the page, on Back, on Dispose,
 * or before taking a new one.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public class CloneDatasetViewModel : BindableBase, INavigationAware, IDisposable
    {
        /// <summary>
        /// 複製ボタン付近のエクストラタイトルの表示
        /// </summary>
        private bool _ShowTitleEx = false;
        /// <summary>
        /// Stays false until the first arrival and becomes true at the end of OnNavigatedTo.
        /// OnNavigatedFrom turns it back off.
        /// </summary>
        public bool ShowTitleEx
        {
            get { return _ShowTitleEx; }
            set { SetProperty(ref _ShowTitleEx, value); }
        }

        /// <summary>
        /// 画面起動処理の区分
        /// </summary>
        private NavigationType _NavigationType;
        public NavigationType NavigationType
        {
            get { return _NavigationType; }
            set { SetProperty(ref _NavigationType, value); }
        }

        /// <summary>
        /// 複製元データセット名
        /// </summary>
        private string _SourceDatasetName;
        public string SourceDatasetName
        {
            get { return _SourceDatasetName; }
            set { SetProperty(ref _SourceDatasetName, value); }
        }

        /// <summary>
        /// データセット名
        /// </summary>
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { SetProperty(ref _Name, value); }
        }

        /// <summary>
        /// コメント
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

        private Dataset CloneSourceDataset; // 複製元のデータセット
        private LockFile DatasetLockFile;   // データセットのロックファイル
        private bool disposedValue; // Dispose済み判定

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="appConfig"></param>
        /// <param name="regionManager"></param>
        /// <param name="dialogService"></param>
        /// <param name="resourceReader"></param>
        public CloneDatasetViewModel(AppConfig appConfig, IRegionManager regionManager, IDialogService dialogService, IResourceReader resourceReader)
        {
            AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            RegionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            AppResource = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

            BackCommand = new DelegateCommand(ExecuteBack);
            // ObservesProperty re-evaluates CanExecuteProjectRun on every Name change, so the
            // button's enabled state follows the typed name.
            CreateCommand = new DelegateCommand(ExecuteCreate, CanExecuteProjectRun).ObservesProperty(() => Name);
        }

        /// <summary>
        /// 移動可能か問い合わせる
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns>移動可能か</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses this one instance for every visit, and OnNavigatedTo
            // must reset the inputs each time.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            ShowTitleEx = false;
            // Releases the lock whichever way the page is left. After a successful clone this is
            // where it is released, because the create callback leaves it held.
            DatasetLockFile?.Dispose();
            DatasetLockFile = null;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext == null) { throw new ArgumentNullException(nameof(navigationContext)); }

            // 変数初期化
            Name = "";
            Comment = "";

            CloneSourceDataset = navigationContext.Parameters.GetValue<Dataset>(CloneDatasetViewModelParameter.CloneDatasetKey);

            // Any lock still held from an earlier visit is released before the new one replaces
            // it, so at most one is held at a time.
            DatasetLockFile?.Dispose();
            DatasetLockFile = navigationContext.Parameters.GetValue<LockFile>(CloneDatasetViewModelParameter.DatasetLockFileKey);

            SourceDatasetName = CloneSourceDataset.Name; // 複製元プロジェクト名

            // 初期状態の名前を作成
            var copyNumber = 1;
            string name;
            // The format string comes from resources, with the source name as argument 0 and the
            // copy number as argument 1. copyNumber++ passes the current value before
            // incrementing, so the first try uses 1. If the names made with 1 and 2 both exist,
            // the third try, with 3, is kept.
            do
            {
                name = string.Format(CultureInfo.CurrentCulture, AppResource.GetValue<string>(ResourceKeys.CloneDatasetDefaultNameKey), CloneSourceDataset.Name, copyNumber++);
            } while (AppConfig.CurrentWorkspace.IsExistsDataset(name));
            Name = name;

            ShowTitleEx = true; // 一度、画面遷移したらtrue
            NavigationType = NavigationType.FromDatasetList; // データセット一覧から画面遷移
        }

        /// <summary>
        /// [←]ボタンの処理
        /// 戻る
        /// </summary>
        private void ExecuteBack()
        {
            // Back drops the lock before navigating, so OnNavigatedFrom then finds it null.
            DatasetLockFile?.Dispose();
            DatasetLockFile = null;

            // ワークスペース画面 右コンテンツへ遷移
            RegionManager.RequestNavigate(RegionNames.WorkspaceViewRightContent, ViewNames.DatasetListView);
        }

        /// <summary>
        /// 複製ボタンの実行状態
        /// プロジェクト実行できるか
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteProjectRun()
        {
            //  データセット名が設定されているか
            if (string.IsNullOrEmpty(Name)) { return false; }
            // Only a null or empty name disables the button. A name made only of spaces still
            // enables it.
            return true;
        }

        /// <summary>
        /// 複製ボタンの処理
        /// プロジェクト複製
        /// </summary>
        private void ExecuteCreate()
        {
            DialogParameters parameters = null;

            // データセット名が既存にあるならエラー
            if (AppConfig.CurrentWorkspace.IsExistsDataset(Name))
            {
                parameters = new DialogParameters()
                {
                    {
                        DialogParameterKeys.MessageParameterKey, new MessageParameter
                        {
                            Message = AppResource.GetValue<string>(ResourceKeys.ExistsDatasetNameMessageKey),
                        }
                    }
                };
                DialogService.ShowDialog(DialogNames.MessageDialog, parameters, result => { });
                return;
            }

            // The dialog runs Worker under an indeterminate, non-cancellable progress display. The
            // clone runs synchronously inside it, and the returned task is already complete.
            var progressMessageParameter = new ProgressMessageParameter()
            {
                Message = AppResource.GetValue<string>(ResourceKeys.ProgressDatasetCloneMessageKey),
                MessageDetail = "",
                IsIndeterminate = true,
                Cancellable = false,
                Worker = (token, update) =>
                {
                    AppConfig.CurrentWorkspace.CloneDataset(CloneSourceDataset, Name, Comment);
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
               // Name is read again here, after the dialog closes. The history entry and the
               // return to the workspace happen only on OK.
               if (result.Result == ButtonResult.OK)
               {
                   // データセット名の設定履歴
                   AppConfig.DatasetNameHistory.Register(Name);

                   var navigationParameters = new NavigationParameters();
                   // Tells the workspace which inner page to show, here the dataset list.
                   navigationParameters.Add("NavigateViewModelParameter", "DatasetListViewModel");
                   RegionManager.RequestNavigate(RegionNames.MainContent, "WorkspaceViewModel", navigationParameters);
               }
               else
               {
                   // Any result other than OK shows the create-dataset error message. The page
                   // stays open and the lock stays held until the page is left.
                   parameters = new DialogParameters()
                    {
                        {
                            "MessageParameter", new MessageParameter
                            {
                                Message = AppResource.GetValue<string>("CreateDatasetErrorMessage"),
                            }
                        }
                    };
                   DialogService.ShowDialog("MessageViewModel", parameters, r => { });
               }
           });
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated calls do nothing. It is set even when disposing is
            // false, a path that touches no managed state.
            if (!disposedValue)
            {
                if (disposing)
                {
                    DatasetLockFile?.Dispose();
                    DatasetLockFile = null;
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
