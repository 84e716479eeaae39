/*
 * Drives the wizard page that chooses online or offline handling for the action picked on the
 * first page, and it performs an online release itself. On arrival it takes the LicenseConfig and
 * the local License request from the navigation parameters; for trial registration it forces
 * online and disables the offline choice. Next records the choice in LicenseConfig and routes to
 * P05ViewModel for offline, P03ViewModel for online trial or activation, and P08ViewModel for
 * online release. Before leaving, ConfirmNavigationRequest forwards both objects. For an online
 * release it lets navigation proceed only once the server reports success, and the _DeactivationOk
 * flag keeps Next disabled while that request runs.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Windows;

using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

using Belsarel.VI.App.Common.Components.Model.Licensing;
using Belsarel.VI.Core.Licensing;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Package;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Licensing
{
    public class P02ViewModel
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

        // オンライン
        private bool _IsOnline;
        public bool IsOnline
        {
            get { return _IsOnline; }
            set { SetProperty(ref _IsOnline, value); }
        }

        // オフライン
        private bool _IsOffline;
        public bool IsOffline
        {
            get { return _IsOffline; }
            set { SetProperty(ref _IsOffline, value); }
        }

        // オプション制御
        private bool _OfflineEnabled;
        public bool OfflineEnabled
        {
            get { return _OfflineEnabled; }
            set { SetProperty(ref _OfflineEnabled, value); }
        }

        // エラーメッセージ
        private string _ErrorMessage;
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set { SetProperty(ref _ErrorMessage, value); }
        }

        // リソース
        private IResourceReader Resource;

        // リージョンナビゲーション
        IRegionNavigationService NavigationService;

        // ダイアログパラメタ
        LicenseConfig LicenseConfig;

        // 試用版登録要求
        License LicenseRequest;

        // 解除可否
        private bool _DeactivationOk = true;

        // コンストラクタ
        public P02ViewModel(IResourceReader resourceReader)
        {
            // 戻るボタン有効判定と(View側のボタンにイベントハンドラ)
            // RelayCommand(object o)型のコマンド処理を関連付け
            BackCommand = new DelegateCommand(
                () => { NavigationService.Journal.GoBack(); },
                () => NavigationService?.Journal?.CanGoBack == true);

            // 次へボタン有効判定と(View側のボタンにイベントハンドラ)
            // RelayCommand(object o)型のコマンド処理を関連付け
            NextCommand = new DelegateCommand(
                () =>
                {
                    // Offline is chosen whenever IsOnline is false, even if IsOffline is also
                    // false; for example, with neither option checked an activation goes to
                    // P05ViewModel.
                    LicenseConfig.Online = IsOnline ? Onlines.Online : Onlines.Offline;
                    if (LicenseConfig.Online == Onlines.Offline)
                    {
                        // P05ViewModel へ移行
                        NavigationService.RequestNavigate(nameof(P05ViewModel));
                        return;
                    }
                    // An online action other than trial, activation or release matches no branch,
                    // so Next then does nothing.
                    if (LicenseConfig.Action == LicenseAction.Trial || LicenseConfig.Action == LicenseAction.Activation)
                    {
                        // P03ViewModel へ移行
                        NavigationService.RequestNavigate(nameof(P03ViewModel));
                        return;
                    }
                    if (LicenseConfig.Action == LicenseAction.Deactivation)
                    {
                        // P08ViewModel へ移行
                        NavigationService.RequestNavigate(nameof(P08ViewModel));
                    }
                },
                () => _DeactivationOk);

            // ウィンドウクローズ
            CancelCommand = new DelegateCommand<Window>((Window window) => { window?.Close(); });

            // リソース
            Resource = resourceReader;
        }

        // P02ViewModel へ移行後の処理
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // As on the first page, every failure here, including a null context, is only logged,
            // and the page keeps its earlier state.
            try
            {
                // ロガー
                LogManager.Logger.Information($"{GetType().Name}.Enter", null);

                if (navigationContext is null)
                {
                    // ERROR: 指定なし
                    var errorMessage = $"{GetType().Name}.OnNavigatedTo.navigationContext";
                    throw new ArgumentNullException(errorMessage);
                }

                // ナビゲーションサービス判定更新
                NavigationService = navigationContext.NavigationService;
                BackCommand.RaiseCanExecuteChanged();
                NextCommand.RaiseCanExecuteChanged();

                // ナビゲーションパラメタ
                LicenseConfig = navigationContext.Parameters.GetValue<LicenseConfig>("LicenseConfig");
                // The License request is the result of the worker task created on the first page;
                // this page forwards it and uses it for an online release.
                LicenseRequest = navigationContext.Parameters.GetValue<License>("License");

                // オフライン認証を使用できるかどうか
                OfflineEnabled = LicenseConfig.Action != LicenseAction.Trial ? true : false;
                // Trial registration is always online, so the stored choice is overwritten for it.
                // Other actions keep whatever Online value LicenseConfig already holds, such as
                // one set by Next on an earlier visit, and the radio buttons are restored from
                // that value.
                LicenseConfig.Online = LicenseConfig.Action == LicenseAction.Trial ? Onlines.Online : LicenseConfig.Online;
                IsOnline = LicenseConfig.Online == Onlines.Online;
                IsOffline = LicenseConfig.Online == Onlines.Offline;

                // Clears any error left from a failed release when the page is shown again.
                ErrorMessage = "";
            }
            catch (Exception ex)
            {
                // ERROR: 想定外のエラー
                LogManager.Logger.Error(ex.ToString());
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            LogManager.Logger.Information($"{GetType().Name}.Leave", null);
        }

        // P03ViewModel　への移動確定
        public async void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // ロガー
            var logger = LogManager.Logger;
            // The method is async void, so its caller does not wait for it. Navigation stays
            // pending until continuationCallback is called, and the outer catch keeps exceptions
            // from escaping to the synchronization context.
            logger.Information($"{GetType()}.ConfirmNavigationRequest", null);
            try
            {
                if (navigationContext is null)
                {
                    // ERROR: 指定なし
                    throw new ArgumentNullException(nameof(navigationContext));
                }
                if (continuationCallback is null)
                {
                    // ERROR: 指定なし
                    throw new ArgumentNullException(nameof(continuationCallback));
                }

                // The parameters are added for every target, including the Back navigation to the
                // first page.
                navigationContext.Parameters.Add("LicenseConfig", LicenseConfig);
                navigationContext.Parameters.Add("License", LicenseRequest);

                // Going back to P01ViewModel is let through at once, so Back never starts a
                // release; the check compares the whole target Uri text with the bare page name.
                if (navigationContext.Uri.ToString() == "P01ViewModel")
                {
                    // 要求元がP01ページならPrismのデフォルトの処理を行う
                    continuationCallback(true);
                    return;
                }

                // Only an online release needs work here; offline release and online trial or
                // activation are confirmed directly at the end of the method.
                if(LicenseConfig.Action == LicenseAction.Deactivation && LicenseConfig.Online == Onlines.Online)
                {
                    // ライセンス登録解除の場合
                    _DeactivationOk = false;
                    NextCommand.RaiseCanExecuteChanged();
                    ErrorMessage = "";
                    try
                    {
                        // 非アクティベーションをリクエストをする
                        var response = await LicenseManager.OnlineDeactivate(LicenseRequest).ConfigureAwait(true);
                        // On success, the local license file is removed and the application is
                        // flagged to shut down before navigation is allowed to continue.
                        if (response.IsSuccessStatusCode)
                        {
                            // 非アクティベーションが成功したのでライセンスファイルを削除する
                            LicenseManager.DeactivateFile();
                            // アプリのシャットダウンは行う
                            LicenseManager.RequireShutdown = true;
                            continuationCallback(true);
                        }
                        else
                        {
                            // Any non-success status refuses the navigation; Forbidden and
                            // NotFound each show their own message from the resources.
                            continuationCallback(false);
                            switch(response.StatusCode)
                            {
                                case HttpStatusCode.Forbidden:
                                    // エラー表示
                                    ErrorMessage = Resource.GetValue<string>("LicenseWizardForbiddenMessageText");
                                    continuationCallback(false);
                                    break;
                                case HttpStatusCode.NotFound:
                                    // エラー表示
                                    ErrorMessage = Resource.GetValue<string>("LicenseWizardNotFoundMessageText");
                                    continuationCallback(false);
                                    break;
                                default:
                                    // For any other failure code, EnsureSuccessStatusCode throws
                                    // HttpRequestException, which the handler below turns into the
                                    // connection-problem message.
                                    response.EnsureSuccessStatusCode(); // 500系エラー
                                    break;
                            }
                        }
                    }
                    catch (HttpRequestException ex)
                    {
                        // Network failures are logged as information only and shown as a
                        // connection problem, keeping the user on this page.
                        logger.Information(ex.Message, null);
                        ErrorMessage = Resource.GetValue<string>("LicenseWizardConnectionProblemMessageText");
                        continuationCallback(false);
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged as an error and reported with the general
                        // message, and navigation is refused.
                        logger.Error(ex.ToString());
                        ErrorMessage = Resource.GetValue<string>("LicenseWizardGeneralErrorMessageText");
                        continuationCallback(false);
                    }
                    // Next is re-enabled after every outcome of the release attempt, so a failed
                    // attempt can be retried.
                    _DeactivationOk = true;
                    NextCommand.RaiseCanExecuteChanged();
                    return;
                }
                // ライセンスの取得が失敗することのあるトライアルと
                // ライセンス登録解除時以外はPrismのデフォルトの処理を行う
                continuationCallback(true);
            }
            catch (Exception ex)
            {
                // ERROR: 想定外のエラー
                logger.Error(ex.ToString());
            }
        }
    }
}
