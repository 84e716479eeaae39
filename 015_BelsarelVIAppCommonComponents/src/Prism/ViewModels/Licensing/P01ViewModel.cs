/*
 * Drives the first license wizard page, where the user chooses between trial registration,
 * activating a new license and releasing the current one. On arrival it takes the LicenseConfig
 * passed by the wizard and decides which choices are shown or enabled and which one is
 * preselected. It also starts building a local license request on a worker thread. Before leaving,
 * it writes the chosen action back into LicenseConfig and hands that object and the finished
 * request to the next page. Next always leads to P02ViewModel, and Cancel closes the window given
 * as the command parameter.
 */
using System;
using System.Windows;

using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

using Belsarel.VI.App.Common.Components.Model.Licensing;
using Belsarel.VI.Core.Licensing;
using System.Threading.Tasks;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Licensing
{
    public class P01ViewModel
        : BindableBase
        , IConfirmNavigationRequest
        , INavigationAware
    {
        // [戻る]ボタンイベントコマンド
        public DelegateCommand BackCommand { get; set; }

        // [次へ]ボタンイベントコマンド
        public DelegateCommand NextCommand { get; set; }

        // [キャンセル]ボタンイベントコマンド
        public DelegateCommand<Window> CancelCommand { get; set; }

        // [試用版登録]の表示
        private Visibility _TrialVisibility;
        public Visibility TrialVisibility
        {
            get { return _TrialVisibility; }
            set { SetProperty(ref _TrialVisibility, value); }
        }

        // [試用版登録]の有効
        private bool _TrialEnabled;
        public bool TrialEnabled
        {
            get { return _TrialEnabled; }
            set { SetProperty(ref _TrialEnabled, value); }
        }

        // [非アクティベーション]の有効
        private bool _DeactivationEnabled;
        public bool DeactivationEnabled
        {
            get { return _DeactivationEnabled; }
            set { SetProperty(ref _DeactivationEnabled, value); }
        }

        // 「試用版登録」選択の有無
        private bool _IsTrial;
        public bool IsTrial
        {
            get { return _IsTrial; }
            set { SetProperty(ref _IsTrial, value); }
        }

        // 「新規ライセンスの登録」選択の有無
        private bool _IsActivation;
        public bool IsActivation
        {
            get { return _IsActivation; }
            set { SetProperty(ref _IsActivation, value); }
        }

        // 「ライセンスの登録解除」選択の有無
        private bool _IsDeactivation;
        public bool IsDeactivation
        {
            get { return _IsDeactivation; }
            set { SetProperty(ref _IsDeactivation, value); }
        }

        // リソース
        private IResourceReader Resource;

        // リージョンナビゲーション
        IRegionNavigationService NavigationService;

        // ダイアログパラメタ
        LicenseConfig LicenseConfig;

        // ライセンス
        Task<License> LicenseTask;

        // コンストラクタ
        public P01ViewModel(IResourceReader resourceReader)
        {
            // 戻るボタン有効判定と(View側のボタンにイベントハンドラ)
            // RelayCommand(object o)型のコマンド処理を関連付け
            BackCommand = new DelegateCommand(
                () => { NavigationService.Journal.GoBack(); }, 
                () => NavigationService?.Journal?.CanGoBack == true);

            // 次へボタン有効判定と(View側のボタンにイベントハンドラ)
            // RelayCommand(object o)型のコマンド処理を関連付け
            NextCommand = new DelegateCommand(
                () => { NavigationService.RequestNavigate(nameof(P02ViewModel)); }, 
                () => true);

            // ウィンドウクローズ
            CancelCommand = new DelegateCommand<Window>((Window window) => { window?.Close(); });

            // リソース
            Resource = resourceReader;
        }

        // P01ViewModel へ移行後の処理
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Every failure in this method, including the null-context exception below, is only
            // logged, and the page keeps whatever state it had; a failure before the request task
            // is created means no request is started.
            try
            {
                LogManager.Logger.Information($"{GetType().Name}.Enter", null);

                if (navigationContext is null)
                {
                    // ERROR: 指定なし
                    var errorMessage = $"{GetType().Name}.OnNavigatedTo.navigationContext";
                    throw new ArgumentNullException(errorMessage);
                }

                // ナビゲーションサービス判定更新
                NavigationService = navigationContext.NavigationService;
                // BackCommand's can-execute reads NavigationService, which was null until the line
                // above, so the buttons must re-query their enabled state now that it is set.
                BackCommand.RaiseCanExecuteChanged();
                NextCommand.RaiseCanExecuteChanged();

                // ナビゲーションパラメタ
                LicenseConfig = navigationContext.Parameters.GetValue<LicenseConfig>("LicenseConfig");

                // トライアル登録が可能かどうか
                TrialVisibility = LicenseConfig.AllowTrial ? Visibility.Visible : Visibility.Collapsed;
                // TrialEnabled and DeactivationEnabled are always opposites: with no valid license
                // only trial can be enabled, and with a valid one only release can. The trial
                // choice is hidden entirely when AllowTrial is false.
                TrialEnabled = !LicenseConfig.IsValid;
                DeactivationEnabled = LicenseConfig.IsValid;

                // アクション
                IsTrial = LicenseConfig.Action == LicenseAction.Trial;
                // At most one of the three flags becomes true; an Action other than these three
                // leaves all of them false.
                IsActivation = LicenseConfig.Action == LicenseAction.Activation;
                IsDeactivation = LicenseConfig.Action == LicenseAction.Deactivation;

                // ライセンスのローカルリクエストを作成する
                LicenseTask = Task.Run(
                    // ライセンスローカルリクエスト
                    () => { return License.CreateLocalRequest(); }
                );
            }
            catch (Exception ex)
            {
                // ERROR: 想定外のエラー
                LogManager.Logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance whenever the region navigates to
        /// P01ViewModel again, so OnNavigatedTo runs on it again and starts a fresh request.
        /// </summary>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            LogManager.Logger.Information($"{GetType().Name}.Leave", null);
        }

        // P02ViewModel　への移動確定
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            var logger = LogManager.Logger;
            var me = $"{GetType()}.ConfirmNavigationRequest";
            logger.Information($"{me}.Enter", null);
            // Unlike OnNavigatedTo, argument failures here are thrown to the caller rather than
            // logged.
            if (navigationContext is null)
            {
                // ERROR: 指定なし
                var message = $"{me}.navigationContext IS null";
                throw new ArgumentNullException(message);
            }

            if (continuationCallback is null)
            {
                // ERROR: 指定なし
                var message = $"{me}.continuationCallback IS null";
                throw new ArgumentNullException(message);
            }
            // The radio flags are tested in order: trial wins, then activation. Anything else,
            // including no selection at all, becomes Deactivation.
            var rqAgt = IsTrial ? LicenseAction.Trial
                : IsActivation ? LicenseAction.Activation
                : LicenseAction.Deactivation;
            // The action is written into LicenseConfig before it is passed on, so later pages
            // branch on the user's choice rather than on the initial one.
            LicenseConfig.Action = rqAgt;
            navigationContext.Parameters.Add("LicenseConfig", LicenseConfig);
            // Result waits for the request started in OnNavigatedTo to finish, so leaving the page
            // can pause until License.CreateLocalRequest returns.
            navigationContext.Parameters.Add("License", LicenseTask.Result);
            // Passing true lets Prism complete the navigation with the parameters added above.
            continuationCallback(true);
        }
    }
}
