/*
 * Starts the modeling tool's main window and keeps its application settings in step with the
 * user's choices. When the window finishes rendering, it first migrates the settings inside a
 * progress dialog and ends the process if that fails. It then checks the license, asking the
 * license server to reload it and opening the license wizard when needed, and shows the workspace
 * view only if the check passes. The settings instance, which migration may replace, is shared by
 * the close handler and the version dialog. The close handler saves it, and the version dialog can
 * change the user level and the update-check flag.
 */
namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    using Belsarel.VI.App.Common;
    using Belsarel.VI.App.Common.Components;
    using Belsarel.VI.App.Common.Components.Model.Licensing;
    using Belsarel.VI.App.Common.Components.Prism;
    using Belsarel.VI.App.Common.Components.Prism.ViewModels;
    using Belsarel.VI.App.ModelingTool.Models;
    using Belsarel.VI.Core.Licensing;
    using License = Belsarel.VI.Core.Licensing.License;
    using LicenseManager = Belsarel.VI.Core.Licensing.LicenseManager;
    using Belsarel.VI.Core.Logging;
    using Prism.Commands;
    using Prism.Mvvm;
    using Prism.Regions;
    using Prism.Services.Dialogs;
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using System.Windows.Input;

    /// <summary>
    /// ビュー モデルクラス.
    /// </summary>
    public class MainWindowViewModel : BindableBase
    {
        /// <summary>
        /// Current settings. Migration in e_ContentRendered may replace this instance, so the close
        /// handler and the version dialog always use whichever instance is current.
        /// </summary>
        private AppConfig AppConfig = null;

        private IRegionManager regionManager = null;

        private IDialogService dialogService = null;

        private IResourceReader resourceReader = null;

        /// <summary>
        /// Runs the startup sequence on the UI thread, because that sequence opens modal dialogs.
        /// </summary>
        private Dispatcher dispatcher = null;

        /// <summary>
        /// Holds the registered settings. After a migration it is given the new instance so that
        /// the registry and this field do not diverge.
        /// </summary>
        private IAppConfigRegistry appConfigRegistry = null;

        /// <summary>
        /// ウィンドウ閉じるコマンドを取得します.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// ウィンドウ読み込み完了コマンドを取得します.
        /// </summary>
        public ICommand ContentRenderedCommand { get; private set; }

        /// <summary>
        /// アプリケーション バージョン情報コマンドを取得します.
        /// </summary>
        public DelegateCommand ShowVersionCommand { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindowViewModel"/> class.
        /// </summary>
        /// <param name="appConfig">アプリケーション設定.</param>
        /// <param name="regionManager">依存性注入された IRegionManager.</param>
        /// <param name="dialogService">依存性注入された IDialogService.</param>
        /// <param name="resourceReader">依存性注入された IResourceReader.</param>
        /// <param name="dispatcher">依存性注入された Dispacher.</param>
        /// <param name="appConfigRegistry">依存性注入された IAppConfigRegistry.</param>
        public MainWindowViewModel(AppConfig appConfig, IRegionManager regionManager, IDialogService dialogService, IResourceReader resourceReader, Dispatcher dispatcher, IAppConfigRegistry appConfigRegistry)
        {
            // All six dependencies are required. A null argument fails here rather than later
            // inside a dialog callback.
            this.AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            this.regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            this.appConfigRegistry = appConfigRegistry ?? throw new ArgumentNullException(nameof(appConfigRegistry));

            // ウィンドウ閉じるイベント設定
            this.CloseCommand = new DelegateCommand<CancelEventArgs>(this.e_Closing);

            // Window読み込み完了
            this.ContentRenderedCommand = new DelegateCommand(this.e_ContentRendered);

            // アプリケーション バージョン情報
            this.ShowVersionCommand = new DelegateCommand(this.OnShowVersionCommandExecuting);
        }

        /// <summary>
        /// ウィンドウ読み込み完了.
        /// </summary>
        private async void e_ContentRendered()
        {
            // アプリケーション初期化とライセンス認証とデータベースマイグレーション
            var isMigrated = true;
            // The inner lambda sets both flags, which are read after it finishes. isLicenseValid
            // only becomes false through ValidateLicenseAsync; it starts as true.
            var isLicenseValid = true;
            // Invoke with an async lambda returns that lambda's Task. Awaiting it waits through
            // migration and the whole license check, so navigation below never runs before the
            // license result is known.
            await this.dispatcher.Invoke(async () =>
            {
                // The progress dialog calls Worker after it is shown, so migration runs while the
                // indeterminate, non-cancellable progress window is visible. The migration is
                // synchronous, so the worker returns an already completed task.
                var param = new ProgressMessageParameter()
                {
                   Message = this.resourceReader.GetValue<string>(Common.MessageIds.InitializingAppMessage),
                   MessageDetail = string.Empty,
                   IsIndeterminate = true,
                   Cancellable = false,
                   Worker = (token, update) =>
                   {
                       // 再マイグレーション
                       // リソース解放のため、ProgressMessageWindow 表示後にマイグレーション
                       var appConfig = AppInitializer.Migrate(this.AppConfig);
                       // A null result means migration produced no new settings, and the existing
                       // instance is kept as it is.
                       if (appConfig != null)
                       {
                           this.AppConfig = appConfig;
                           // The migrated settings are re-registered so the registry holds the
                           // same instance this view model will save on close.
                           this.appConfigRegistry.RegisterConfig(this.AppConfig);
                       }

                       return Task.CompletedTask;
                   },
                };

                var da = new DialogParameters();
                da.Add(nameof(ProgressMessageParameter), param);

                // ShowDialog is modal and its callback runs when the dialog closes. Any result
                // other than OK counts as a failed migration: the flag is cleared and an error
                // message is shown before execution continues.
                this.dialogService?.ShowDialog(ViewNames.ProgressMessageView, da, (result) =>
                {
                   // ダイアログクローズ
                   if (result.Result != ButtonResult.OK)
                   {
                       isMigrated = false;

                       // エラーメッセージ表示
                       var daMessage = new DialogParameters();
                       daMessage.Add(nameof(MessageParameter), new MessageParameter()
                       {
                           Message = this.resourceReader.GetValue<string>(MessageIds.InitializeAppErrorMessage),
                       });
                       this.dialogService.ShowDialog(ViewNames.MessageView, daMessage, dialogResult =>
                       {
                       });
                   }
                });

                // マイグレーション失敗で終了
                if (!isMigrated)
                {
                   // Environment.Exit ends the process at once, so license checking and navigation
                   // never run after a failed migration.
                   Environment.Exit(0);
                   return;
                }

                // ライセンス認証
                isLicenseValid = await this.ValidateLicenseAsync().ConfigureAwait(true);
            }).ConfigureAwait(true);

            // ライセンス認証OKで起動
            if (isLicenseValid)
            {
                // The main content region gets the workspace view only when the license check
                // returned true. Every false path has already requested application shutdown.
                this.regionManager.RequestNavigate(RegionNames.MainContent, ViewNames.WorkspaceView);
            }
        }

        /// <summary>
        /// ライセンス認証を行います.
        /// </summary>
        /// <returns>ライセンス認証に成功したかどうか [true: 成功 / false: 失敗].</returns>
        private async Task<bool> ValidateLicenseAsync()
        {
            // ライセンスファイルロード
            LicenseManager.LoadFile(AppData.AppDataDirectoryPath, "AppLicense.malic", "AppLicense.malic2", localOnly: true);

            // ライセンス有効判定
            var validation = LicenseManager.Validate();

            // ライセンス有効期間
            if (validation == FileStatuses.Valid
                || validation == FileStatuses.Expired)
            {
                // ライセンス解除要求
                try
                {
                    // リロード要求
                    var request = License.CreateLocalRequest();
                    // The server reload is tried only when the local file validates as Valid or
                    // Expired. Any other status skips the server and goes straight to the re-check
                    // below.
                    var response = await LicenseManager.Reload(request).ConfigureAwait(true);

                    // エラーチェック
                    if (!response.IsSuccessStatusCode)
                    {
                        // A non-success reply is handled by status code. Forbidden and NotFound
                        // show a message and then fall through to the shutdown after the switch.
                        var daMessage = new DialogParameters();

                        // リロード失敗
                        switch (response.StatusCode)
                        {
                            // Forbidden is split on the local status. NotResumed means the license
                            // was released, so the user is told and the local license file is
                            // deactivated. Any other status is reported as disabled on the server.
                            case HttpStatusCode.Forbidden:
                            {
                                if (LicenseManager.Status == Statuses.NotResumed)
                                {
                                    LogManager.Logger.Information($"Reload API : Forbidden (NotResumed). Code = {LicenseManager.Code} Reason : {response.ReasonPhrase}");

                                    // ライセンスが解除されている旨表示
                                    daMessage.Add(nameof(MessageParameter), new MessageParameter()
                                    {
                                        Message = this.resourceReader.GetValue<string>(MessageIds.NotResumedMessage),
                                    });
                                    this.dialogService.ShowDialog(ViewNames.MessageView, daMessage, (result) =>
                                    {
                                    });

                                    // ライセンスファイル削除
                                    LicenseManager.DeactivateFile();
                                }
                                else
                                {
                                    LogManager.Logger.Information($"Reload API : Forbidden (Others). Code = {LicenseManager.Code} Reason : {response.ReasonPhrase}");

                                    // サーバ上でライセンスが無効化されている旨表示
                                    daMessage.Add(nameof(MessageParameter), new MessageParameter()
                                    {
                                        Message = this.resourceReader.GetValue<string>(MessageIds.LicenseDisabledOnServerErrorMessage),
                                    });
                                    this.dialogService.ShowDialog(ViewNames.MessageView, daMessage, (result) =>
                                    {
                                    });
                                }

                                break;
                            }

                            // NotFound is treated as an error: it is logged, sent as a crash
                            // report, and shown with the same disabled-on-server message.
                            case HttpStatusCode.NotFound:
                            {
                                var error = $"Reload API : NotFound. Code = {LicenseManager.Code} Reason : {response.ReasonPhrase}";
                                LogManager.Logger.Error(error);
                                AppCrashReportSender.SendErrorReport(error);

                                // サーバ上でライセンスが見つからない旨表示
                                daMessage.Add(nameof(MessageParameter), new MessageParameter()
                                {
                                    Message = this.resourceReader.GetValue<string>(MessageIds.LicenseDisabledOnServerErrorMessage),
                                });
                                this.dialogService.ShowDialog(ViewNames.MessageView, daMessage, (result) =>
                                {
                                });

                                break;
                            }

                            // Any other non-success code makes EnsureSuccessStatusCode throw
                            // HttpRequestException inside this try. For example, a 500 reply lands
                            // in the HttpRequestException handler and is treated like a failed
                            // connection, so the shutdown below is skipped.
                            default:
                            {
                                response.EnsureSuccessStatusCode();
                                break;
                            }
                        }

                        // アプリケーションの実行を終了する
                        Application.Current.Shutdown();
                        // Shutdown only requests that the application close. Returning false is
                        // what stops the caller from navigating.
                        return false;
                    }
                }
                catch (HttpRequestException hre)
                {
                    // When the server cannot be reached, an Undefined or Local license type cannot
                    // be used offline, so the user is told the server is unreachable and the
                    // application shuts down.
                    if (LicenseManager.Type == Types.Undefined
                        || LicenseManager.Type == Types.Local)
                    {
                        // サーバ未接続メッセージ
                        var da = new DialogParameters();

                        // サーバ未接続
                        da.Add(nameof(MessageParameter), new MessageParameter()
                        {
                            Message = this.resourceReader.GetValue<string>(MessageIds.CannotConnectToLicenseServerMessage),
                        });
                        this.dialogService.ShowDialog(ViewNames.MessageView, da, (result) =>
                        {
                        });

                        // アプリケーションの実行を終了する
                        Application.Current.Shutdown();
                        return false;
                    }
                    else if (LicenseManager.Status == Statuses.NotResumed)
                    {
                        // サーバ未接続メッセージ
                        var da = new DialogParameters();

                        // サーバ未接続
                        // ライセンスが解除されている旨表示
                        da.Add(nameof(MessageParameter), new MessageParameter()
                        {
                            Message = this.resourceReader.GetValue<string>(MessageIds.NotResumedMessage),
                        });
                        this.dialogService.ShowDialog(ViewNames.MessageView, da, (result) =>
                        {
                        });

                        // ライセンスファイル削除
                        LicenseManager.DeactivateFile();

                        // アプリケーションの実行を終了する
                        Application.Current.Shutdown();
                        return false;
                    }
                    else
                    {
                        // Any other license type whose status is not NotResumed keeps running
                        // offline. Execution falls through to the re-check with the file as
                        // loaded.
                        LogManager.Logger.Information($"Reload API : HttpRequestException (using valid license in offline). Code = {LicenseManager.Code} Reason : {hre.Message}");
                    }
                }
                catch (TaskCanceledException tce)
                {
                    // クライアント通信エラー
                    var error = $"Reload API : TaskCanceledException (request timeout). Code = {LicenseManager.Code} Reason : {tce.Message}";
                    // A timeout is always logged and sent as a crash report. Only Undefined or
                    // Local license types shut down here; other types fall through to the
                    // re-check, as in the offline case above.
                    LogManager.Logger.Error(error);
                    AppCrashReportSender.SendErrorReport(error);

                    if (LicenseManager.Type == Types.Undefined
                        || LicenseManager.Type == Types.Local)
                    {
                        // サーバ未接続メッセージ
                        var da = new DialogParameters();

                        // サーバ未接続
                        da.Add(nameof(MessageParameter), new MessageParameter()
                        {
                            Message = this.resourceReader.GetValue<string>(MessageIds.CannotConnectToLicenseServerMessage),
                        });
                        this.dialogService.ShowDialog(ViewNames.MessageView, da, (result) =>
                        {
                        });

                        // アプリケーションの実行を終了する
                        Application.Current.Shutdown();
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Any other exception from the reload ends startup with an
                    // unknown-license-error message. This handler comes after the specific ones,
                    // so it catches only what they do not.
                    LogManager.Logger.Error($"Reload API : Exception. Code = {LicenseManager.Code} Reason : {e.Message}");

                    var daMessage = new DialogParameters();

                    // リロード失敗
                    daMessage.Add(nameof(MessageParameter), new MessageParameter()
                    {
                        Message = this.resourceReader.GetValue<string>(MessageIds.UnknowLicenseErrorMessage),
                    });
                    this.dialogService.ShowDialog(ViewNames.MessageView, daMessage, (result) =>
                    {
                    });

                    // アプリケーションの実行を終了する
                    Application.Current.Shutdown();
                    return false;
                }
            }

            // ライセンス再判定
            validation = LicenseManager.Validate();

            // 無効なライセンスが設定されている。
            if (validation == FileStatuses.Invalid
                || validation == FileStatuses.Expired)
            {
                // The file is validated again because the reload or deactivation above may have
                // changed it. Only Invalid or Expired leads to the wizard; any other status goes
                // straight to return true.
                var dam = new DialogParameters();

                // 無効か初回起動
                if (LicenseManager.Validate() == FileStatuses.Expired)
                {
                    dam.Add(nameof(MessageParameter), new MessageParameter()
                    {
                        Message = this.resourceReader.GetValue<string>(MessageIds.ExpiredMessage),
                        MessageDetail = this.resourceReader.GetValue<string>(MessageIds.PleaseContinueMessage),
                    });
                }
                else
                {
                    dam.Add(nameof(MessageParameter), new MessageParameter()
                    {
                        Message = this.resourceReader.GetValue<string>(MessageIds.WelcomeMessage),
                        MessageDetail = this.resourceReader.GetValue<string>(MessageIds.RequireAppLicenseMessage),
                    });
                }

                // This message is modal, so the user dismisses it before the license wizard opens.
                this.dialogService.ShowDialog(ViewNames.MessageView, dam, (result) =>
                {
                });

                try
                {
                    // ライセンス管理ウィザード起動
                    var licenseConfig = new LicenseConfig()
                    {
                        AllowTrial = true,
                        IsValid = false,
                        Action = LicenseAction.Resume,
                        Online = Onlines.Online,
                    };

                    // The wizard is opened in online resume mode with trial allowed and the
                    // license marked as not yet valid.
                    var param = new DialogParameters();
                    param.Add(nameof(LicenseConfig), licenseConfig);

                    // The wizard is shown through the static DialogServices rather than the
                    // injected dialogService. When it returns, the license state is read back from
                    // LicenseManager.
                    DialogServices.ShowDialog(ViewNames.LicenseWizardView, param);

                    // ライセンスが認証されていない、状態がアプリケーション利用不可（期限切れなど）アプリ終了
                    if (LicenseManager.Validate() != FileStatuses.Valid
                        || LicenseManager.Status == Statuses.NotResumed)
                    {
                        // 無効なライセンスが設定されている旨表示
                        dam = new DialogParameters();
                        // Startup continues only if the wizard left a Valid license whose status
                        // is not NotResumed. Otherwise an invalid-license message is shown and the
                        // application shuts down.
                        dam.Add(nameof(MessageParameter), new MessageParameter()
                        {
                            Message = this.resourceReader.GetValue<string>(MessageIds.InvalidAppLicenseMessage),
                        });
                        this.dialogService.ShowDialog(ViewNames.MessageView, dam, (result) =>
                        {
                        });

                        // アプリケーションの実行を終了する
                        Application.Current.Shutdown();
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // A failure while running the wizard is logged and ends the application
                    // without a message dialog.
                    LogManager.Logger.Error("ライセンス管理ウィザード起動失敗 : ", e);

                    // アプリケーションの実行を終了する
                    Application.Current.Shutdown();
                    return false;
                }
            }

            // Reached when the license was valid after reload or usable offline, when the timeout
            // path fell through, or when the wizard produced a valid license.
            return true;
        }

        /// <summary>
        /// ウィンドウ閉じる直前.
        /// </summary>
        /// <param name="a">キャンセルイベント引数.</param>
        private void e_Closing(CancelEventArgs a)
        {
            // Saves the current settings instance, including any instance that replaced the
            // injected one after migration.
            this.AppConfig.Save();
        }

        /// <summary>
        /// アプリケーションバージョン情報表示.
        /// </summary>
        private void OnShowVersionCommandExecuting()
        {
            // The command path is never the initial one, so a user-level change made here can
            // trigger the change notice and the workspace reload.
            this.OnShowVersionCommandExecuting(false);
        }

        /// <summary>
        /// アプリケーションバージョン情報表示.
        /// </summary>
        /// <param name="isInitializing">初期化処理かどうか.</param>
        private void OnShowVersionCommandExecuting(bool isInitializing)
        {
            // The version text comes from the package version, not from the assembly.
            var version = AppData.MsixPackageVersion;
            var param = new AppVersionParameter
            {
                AppName = this.resourceReader.GetValue<string>(MessageIds.AppName),
                AppIconImage = this.resourceReader.GetValue<System.Windows.Media.Imaging.BitmapSource>(MessageIds.AppIcon),
                VersionText = version.ToString(),
                LicenseInformationVisibility = Visibility.Visible,
                AllowTrial = true,
                ContactUsLink = this.resourceReader.GetValue<string>(MessageIds.UrlBelsarelVisionHowToSendInquires),
                ForumLink = this.resourceReader.GetValue<string>(MessageIds.UrlBelsarelVisionForums),
                LogDirectoryPath = LogManager.Logger.OutputDirectoryPath,
            };

            DialogParameters dialogParam = new DialogParameters();
            dialogParam.Add(nameof(AppVersionParameter), param);
            // The current user level and update-check flag are passed under keys. The dialog
            // returns the chosen values under the same keys in result.Parameters.
            dialogParam.Add("UserLevelKey", this.AppConfig.UserLevel);
            dialogParam.Add(nameof(Common.Components.Model.AppConfigKeys.IsCheckPackageUpdated), this.AppConfig.IsCheckPackageUpdated);

            this.dialogService.ShowDialog(Common.Components.ViewNames.AppVersionDialogView, dialogParam, (result) =>
            {
                var isUserLevelChanged = false;

                // A new user level is accepted only when the dialog closes with OK and the license
                // is Valid; otherwise any level chosen in the dialog is discarded.
                if (result.Result == ButtonResult.OK)
                {
                    if (LicenseManager.Validate() == FileStatuses.Valid)
                    {
                        var userLevel = result.Parameters.GetValue<UserLevel>("UserLevelKey");

                        if (this.AppConfig.UserLevel != userLevel)
                        {
                            // アプリケーション設定再生成
                            this.AppConfig.UserLevel = result.Parameters.GetValue<UserLevel>("UserLevelKey");
                            isUserLevelChanged = true;
                        }
                    }
                }

                // The update-check flag is taken from the result whatever button closed the
                // dialog, unlike the user level.
                this.AppConfig.IsCheckPackageUpdated = result.Parameters.GetValue<bool>(nameof(Common.Components.Model.AppConfigKeys.IsCheckPackageUpdated));

                // The notice and workspace reload happen only outside initialization and only
                // after a real level change. For example, OK with a Valid license and a different
                // level shows the notice, then navigates.
                if (!isInitializing && isUserLevelChanged)
                {
                    // アプリケーション設定が変更されたことを通知
                    var daConfigChanged = new DialogParameters();
                    daConfigChanged.Add(nameof(MessageParameter), new MessageParameter()
                    {
                        Message = this.resourceReader.GetValue<string>(MessageIds.ApplicationConfigurationChangedMessage),
                    });
                    this.dialogService.ShowDialog(ViewNames.MessageView, daConfigChanged, dialogResult =>
                    {
                    });

                    // ユーザーレベル切り替え効果とするため
                    var navigeParams = new NavigationParameters();
                    // The workspace view is requested again with the target view-model name, so
                    // the new user level takes effect without a restart.
                    navigeParams.Add(NavigateKeys.NavigateViewModelParameter, nameof(SelectWorkspaceViewModel));

                    // 画面遷移
                    this.regionManager.RequestNavigate(RegionNames.MainContent, Common.ViewNames.WorkspaceView, navigeParams);
                }
            });
        }
    }
}
