/*
 * Drives an installer dialog for dependency packages. When the dialog opens, it reads a package
 * set and a skip-update flag from the dialog parameters. Initialize then lists either the packages
 * that must be installed now or, after fetching the latest package set, the packages newer than
 * the installed ones. Each listed item's PropertyChanged feeds one handler that derives the
 * overall file-selection status, the restart flag and IsInstallable, which also gates
 * InstallCommand. InstallCommand subscribes to the package set's download, extract and cleanup
 * events for one run and mirrors their progress into bindable properties through the UI
 * dispatcher. CancelCommand cancels a running install or closes the dialog, and Close settles the
 * final result on the UI thread.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Package;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// インストーラー ビュー制御クラス。
    /// </summary>
    public class AppInstallerViewModel : DialogWindowViewModel, IDisposable
    {
        #region 定数

        /// <summary>
        /// パラメーターキー(依存パッケージ)
        /// </summary>
        public const string DependencyPackagesParameter = "DependencyPackagesParameter";

        /// <summary>
        /// パラメーターキー(アップデート確認有無)
        /// </summary>
        public const string IgnoreUpdateParameter = "IgnoreUpdateParameter";

        #endregion

        #region プロパティ

        /// <summary>
        /// 更新パッケージ情報の取得中かどうかを設定・取得します。
        /// </summary>
        public bool IsInitializing
        {
            // True from the start of Initialize until its finally block. When Initialize closes
            // the dialog because of the skip-update flag, it stays true.
            get => this.isInitializing;
            set => this.SetProperty(ref this.isInitializing, value);
        }
        private bool isInitializing;

        /// <summary>
        /// 更新対象パッケージ有無を設定・取得します。
        /// </summary>
        public bool IsExistUpdatedPackages
        {
            // Kept in step by the UpdatedPackages setter: true only when a non-null list with at
            // least one item is assigned.
            get => this.isExistUpdatedPackages;
            set => this.SetProperty(ref this.isExistUpdatedPackages, value);
        }
        private bool isExistUpdatedPackages;

        /// <summary>
        /// 再起動必要かどうかを設定・取得します。
        /// </summary>
        public bool IsRequiredRestart
        {
            // Recomputed by UpdatedPackages_PropertyChanged: true when any listed package reports
            // IsRequiredRestart.
            get => this.isRequiredRestart;
            set => this.SetProperty(ref this.isRequiredRestart, value);
        }
        private bool isRequiredRestart;

        /// <summary>
        /// パッケージ準備状況を設定・取得します。
        /// </summary>
        public AppPackageDownloadStatus PackagesStatus
        {
            // Aggregate of all listed packages, computed in UpdatedPackages_PropertyChanged.
            // FileSelectionRequired outranks FileSelected, which outranks Downloadable. It is left
            // unchanged when the list is null or empty.
            get => this.packagesStatus;
            set => this.SetProperty(ref this.packagesStatus, value);
        }
        private AppPackageDownloadStatus packagesStatus;

        /// <summary>
        /// インストール対象の更新パッケージ一覧を設定・取得します。
        /// </summary>
        public IEnumerable<AppUpdatedPackageViewModel> UpdatedPackages
        {
            get => this.updatedPackages;
            set
            {
                // Handlers on the old items are detached first, so items from an earlier
                // Initialize no longer trigger the aggregate recomputation.
                if (this.updatedPackages != null)
                {
                    foreach (var updatedPackage in this.updatedPackages)
                    {
                        updatedPackage.PropertyChanged -= this.UpdatedPackages_PropertyChanged;
                    }
                }

                this.SetProperty(ref this.updatedPackages, value);

                if (this.updatedPackages != null)
                {
                    // An empty list counts as no updates, the same as null.
                    this.IsExistUpdatedPackages = this.updatedPackages.Any();
                    this.IsRequiredRestart = false;
                    foreach (var updatedPackage in this.updatedPackages)
                    {
                        updatedPackage.PropertyChanged += this.UpdatedPackages_PropertyChanged;
                    }
                    // Runs the aggregation once right away, so PackagesStatus, IsRequiredRestart
                    // and IsInstallable match the new list before any item changes. The handler
                    // ignores its arguments, so nulls are accepted.
                    this.UpdatedPackages_PropertyChanged(null, null);
                }
                else
                {
                    // IsInstallable and PackagesStatus are not touched on this path. Initialize
                    // resets IsInstallable itself.
                    this.IsExistUpdatedPackages = false;
                }
            }
        }
        /// <summary>
        /// Items are AppUpdatedPackageViewModel instances built in Initialize. Each one stays
        /// subscribed while it is part of this list.
        /// </summary>
        private IEnumerable<AppUpdatedPackageViewModel> updatedPackages;

        /// <summary>
        /// パッケージをダウンロード中かどうかを設定・取得します。
        /// </summary>
        public bool IsDownloadingPackage
        {
            get => this.isDownloadingPackage;
            set => this.SetProperty(ref this.isDownloadingPackage, value);
        }
        private bool isDownloadingPackage;

        /// <summary>
        /// ダウンロード中パッケージ名を設定・取得します。
        /// </summary>
        public string DownloadingPackageName
        {
            get => this.downloadingPackageName;
            set => this.SetProperty(ref this.downloadingPackageName, value);
        }
        private string downloadingPackageName;

        /// <summary>
        /// ダウンロード完了割合を設定・取得します。
        /// </summary>
        public int DownloadPercentage
        {
            // Set only from download progress events that carry a total size. Otherwise it keeps
            // its last value.
            get => this.downloadPercentage;
            set => this.SetProperty(ref this.downloadPercentage, value);
        }
        private int downloadPercentage;

        /// <summary>
        /// ダウンロード済みサイズを設定・取得します。
        /// </summary>
        public long DownloadedSize
        {
            get => this.downloadedSize;
            set => this.SetProperty(ref this.downloadedSize, value);
        }
        private long downloadedSize;

        /// <summary>
        /// ダウンロード予定総容量を設定・取得します。
        /// </summary>
        public long TotalDownloadSize
        {
            get => this.totalDownloadSize;
            set => this.SetProperty(ref this.totalDownloadSize, value);
        }
        private long totalDownloadSize;

        /// <summary>
        /// パッケージを展開中かどうかを設定・取得します。
        /// </summary>
        public bool IsExtractingPackage
        {
            get => this.isExtractingPackage;
            set => this.SetProperty(ref this.isExtractingPackage, value);
        }
        private bool isExtractingPackage;

        /// <summary>
        /// 展開中パッケージ名を設定・取得します。
        /// </summary>
        public string ExtractingPackageName
        {
            get => this.extractingPackageName;
            set => this.SetProperty(ref this.extractingPackageName, value);
        }
        private string extractingPackageName;

        /// <summary>
        /// 展開中パッケージの進捗を表示するかどうかを設定・取得します。
        /// </summary>
        public bool IsShowExtractingPackageProgress
        {
            // Hidden when extraction of a package starts or completes, and shown once a progress
            // event arrives.
            get => this.isShowExtractingPackageProgress;
            set => this.SetProperty(ref this.isShowExtractingPackageProgress, value);
        }
        private bool isShowExtractingPackageProgress;

        /// <summary>
        /// 展開済みファイル数を設定・取得します。
        /// </summary>
        public int ExtractedCount
        {
            get => this.extractedCount;
            set => this.SetProperty(ref this.extractedCount, value);
        }
        private int extractedCount;

        /// <summary>
        /// 展開予定総ファイル数を設定・取得します。
        /// </summary>
        public int TotalExtractCount
        {
            get => this.totalExtractCount;
            set => this.SetProperty(ref this.totalExtractCount, value);
        }
        private int totalExtractCount;

        /// <summary>
        /// 展開完了割合を設定・取得します。
        /// </summary>
        public int ExtractedPercentage
        {
            get => this.extractedPercentage;
            set => this.SetProperty(ref this.extractedPercentage, value);
        }
        private int extractedPercentage;

        /// <summary>
        /// クリーンアップ中かどうかを設定・取得します。
        /// </summary>
        public bool IsCleaning
        {
            get => this.isCleaning;
            set => this.SetProperty(ref this.isCleaning, value);
        }
        private bool isCleaning;

        /// <summary>
        /// インストール可能かどうかを設定・取得します。
        /// </summary>
        public bool IsInstallable
        {
            // Also the can-execute condition of InstallCommand through ObservesProperty, so
            // clearing it disables the install button.
            get => this.isInstallable;
            set => this.SetProperty(ref this.isInstallable, value);
        }
        private bool isInstallable;

        #endregion

        #region コマンド

        /// <summary>
        /// インストール コマンドを取得します。
        /// </summary>
        public DelegateCommand InstallCommand { get; }

        /// <summary>
        /// キャンセルコマンドを取得します。
        /// </summary>
        public DelegateCommand CancelCommand { get; }

        #endregion

        #region メンバ変数

        /// <summary>
        /// UI dispatcher. Every update to bound state, and every message dialog raised from a
        /// worker thread or package event, is routed through it.
        /// </summary>
        private Dispatcher mainDispatcher;
        private IResourceReader resourceReader;
        /// <summary>
        /// Package set received from the dialog parameters. Installation, version lookups and event
        /// subscriptions all act on it.
        /// </summary>
        private IAppDependencyPackages appPackages;
        /// <summary>
        /// アップデート確認有無
        /// </summary>
        private bool ignoreUpdateRequest;
        /// <summary>
        /// Latest package set fetched during the update check, or null when Initialize took the
        /// required-install or skip path. When non-null, InstallCommand applies it to appPackages
        /// before installing.
        /// </summary>
        private IAppDependencyPackages fileSelectPackages;
        /// <summary>
        /// Non-null only while an install is running. CancelCommand uses that to choose between
        /// cancelling and closing.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// When true, Close replaces any requested result with Abort. Initialize sets it only when
        /// required-installation packages exist, and it is cleared again after InstallPackagesAsync
        /// succeeds.
        /// </summary>
        private bool isInstalled;
        private bool disposed;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// <see cref="AppInstallerViewModel"/>クラスのコンストラクタ。
        /// </summary>
        public AppInstallerViewModel(Dispatcher dispatcher, IResourceReader resourceReader)
        {
            this.mainDispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

            // Install flow: disable the command, apply any fetched package set, resolve the
            // packages to install, subscribe progress events, install, clean up the package
            // directory, then report and close. Every outcome ends in the finally block, which
            // restores the UI state and detaches the events.
            this.InstallCommand = new DelegateCommand(
                async () =>
                {
                    this.IsInstallable = false;
                    // A fresh source is created for each run, because the finally block disposes
                    // the previous one.
                    this.cancellationTokenSource = new CancellationTokenSource();

                    // Only the update-check path fills fileSelectPackages. Applying it first makes
                    // GetRequiredInstallationPackages below see the newer packages.
                    if (this.fileSelectPackages != null)
                    {
                        //ダイアログでのファイル選択処理データ反映。
                        this.appPackages.Apply(this.fileSelectPackages);
                    }

                    //インストール対象パッケージ取得。
                    var requiredInstallPackages = this.appPackages.GetRequiredInstallationPackages();

                    // Handlers are attached per run and removed in the finally block, so a retry
                    // after an error or a cancel does not receive each event twice.
                    this.appPackages.DownloadPackageStarted += this.AppPackages_DownloadPackageStarted;
                    this.appPackages.DownloadPackageProgressChanged += this.AppPackages_DownloadPackageProgressChanged;
                    this.appPackages.DownloadPackageCompleted += this.AppPackages_DownloadPackageCompleted;
                    this.appPackages.ExtractPackageStarted += this.AppPackages_ExtractPackageStarted;
                    this.appPackages.ExtractPackageProgressChanged += this.AppPackages_ExtractPackageProgressChanged;
                    this.appPackages.ExtractPackageCompleted += this.AppPackages_ExtractPackageCompleted;
                    this.appPackages.CleanupPackagesStarted += this.AppPackages_CleanupPackagesStarted;
                    this.appPackages.CleanupPackagesCompleted += this.AppPackages_CleanupPackagesCompleted;

                    try
                    {
                        // Maps each package the user supplied a local file for to that file's
                        // path. Items are matched to required packages by Name, and items with no
                        // match are skipped. If two FileSelected items resolve to the same
                        // package, Add throws and the run ends in the general error branch.
                        var fileSelectPackageMap = new Dictionary<IAppPackage, string>();
                        foreach (var updatedPackage in this.UpdatedPackages)
                        {
                            if (updatedPackage.PackageStatus == AppPackageDownloadStatus.FileSelected)
                            {
                                var requiredPackage = requiredInstallPackages.FirstOrDefault(x => x.Name == updatedPackage.Name);
                                if(requiredPackage != null)
                                {
                                    fileSelectPackageMap.Add(
                                        requiredPackage,
                                        updatedPackage.SelectedPackageFilePath);
                                }
                            }
                        }

                        //インストール。
                        await this.appPackages.InstallPackagesAsync(
                            requiredInstallPackages,
                            this.cancellationTokenSource.Token,
                            fileSelectPackageMap).ConfigureAwait(false);
                        // Cleared so the Close call below reports OK, not Abort, even when the
                        // dialog was opened for required packages.
                        this.isInstalled = false;

                        //パッケージキャッシュをクリーンアップ
                        try
                        {
                            // Cleanup runs on a worker thread, and a failure there is only logged:
                            // the install has already finished and still counts as successful.
                            await Task.Run(() => this.appPackages.CleanupPackageDir()).ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            LogManager.Logger.Error("パッケージディレクトリクリーンアップ異常。", e);
                        }

                        // ConfigureAwait(false) may leave this code on a pool thread, so the
                        // message and Close are marshalled to the UI thread.
                        this.mainDispatcher.Invoke(() =>
                        {
                            DialogServices.ShowMessageDialog(
                                this.resourceReader.GetValue<string>("InstalledUpdatedPackagesMessage"), string.Empty, MessageStyle.OK, null, null, null, null, null);
                            this.Close(new DialogResult(ButtonResult.OK));
                        });
                    }
                    catch (TaskCanceledException e)
                    {
                        LogManager.Logger.Information("インストールキャンセル。", e);
                        this.mainDispatcher.Invoke(() =>
                        {
                            DialogServices.ShowMessageDialog(
                                this.resourceReader.GetValue<string>("CanceledInstallPackagesMessage"), string.Empty, MessageStyle.OK, null, null, null, null, null);
                        });
                        // Rebuilds the package list so the dialog stays usable after a cancel. The
                        // return still passes through the finally block below.
                        this.Initialize();
                        return;
                    }
                    catch (OperationCanceledException e)
                    {
                        LogManager.Logger.Information("インストールキャンセル。", e);
                        this.mainDispatcher.Invoke(() =>
                        {
                            DialogServices.ShowMessageDialog(
                                this.resourceReader.GetValue<string>("CanceledInstallPackagesMessage"), string.Empty, MessageStyle.OK, null, null, null, null, null);
                        });
                        this.Initialize();
                        return;
                    }
                    catch (Exception e)
                    {
                        // The dialog stays open after a failure. The finally block re-enables
                        // InstallCommand, so the user can try again.
                        LogManager.Logger.Error("インストール異常。", e);
                        this.mainDispatcher.Invoke(() =>
                        {
                            DialogServices.ShowMessageDialog(
                                this.resourceReader.GetValue<string>("InstallPackagesErrorMessage"), e.StackTrace, MessageStyle.OK, null, null, null, null, null);
                        });
                    }
                    finally
                    {
                        this.mainDispatcher.Invoke(() =>
                        {
                            // Disposing and clearing the source returns CancelCommand to its
                            // close-the-dialog behaviour.
                            this.cancellationTokenSource?.Dispose();
                            this.cancellationTokenSource = null;

                            this.IsInstallable = true;
                            this.IsDownloadingPackage = false;
                            this.DownloadingPackageName = string.Empty;
                            // Only the download and extracting-name fields are reset here. The
                            // extract counters keep their last values until the next Initialize.
                            this.DownloadPercentage = 0;
                            this.DownloadedSize = 0;
                            this.TotalDownloadSize = 0;
                            this.IsExtractingPackage = false;
                            this.ExtractingPackageName = string.Empty;
                        });

                        // Detaches the same eight handlers attached before the try block.
                        if(this.appPackages != null)
                        {
                            this.appPackages.DownloadPackageStarted -= this.AppPackages_DownloadPackageStarted;
                            this.appPackages.DownloadPackageProgressChanged -= this.AppPackages_DownloadPackageProgressChanged;
                            this.appPackages.DownloadPackageCompleted -= this.AppPackages_DownloadPackageCompleted;
                            this.appPackages.ExtractPackageStarted -= this.AppPackages_ExtractPackageStarted;
                            this.appPackages.ExtractPackageProgressChanged -= this.AppPackages_ExtractPackageProgressChanged;
                            this.appPackages.ExtractPackageCompleted -= this.AppPackages_ExtractPackageCompleted;
                            this.appPackages.CleanupPackagesStarted -= this.AppPackages_CleanupPackagesStarted;
                            this.appPackages.CleanupPackagesCompleted -= this.AppPackages_CleanupPackagesCompleted;
                        }
                    }
                },
                () => this.IsInstallable).ObservesProperty(() => this.IsInstallable);

            // While an install runs, CancelCommand asks for confirmation and cancels. Otherwise it
            // closes the dialog, and Close turns that into Abort when required packages were
            // listed.
            this.CancelCommand = new DelegateCommand(() =>
            {
                if(this.cancellationTokenSource != null)
                {
                    this.mainDispatcher.Invoke(() =>
                    {
                        // The source is re-checked with ?. because the install's finally block may
                        // clear it while the Yes/No dialog is open.
                        if(DialogServices.ShowMessageDialog(
                            this.resourceReader.GetValue<string>("ConfirmCancelInstallPackagesMessage"), string.Empty, MessageStyle.YesNo, null, null, null, null, null) == ButtonResult.Yes)
                        {
                            this.cancellationTokenSource?.Cancel();
                        }
                    });
                }
                else
                {
                    this.Close(new DialogResult(ButtonResult.OK));
                }
            });
        }

        #endregion

        #region ダイアログView制御処理

        /// <summary>
        /// ダイアログ表示完了時の制御処理。
        /// </summary>
        /// <param name="parameters">パラメーター</param>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters == null)
            {
                // Both parameter keys are read from this collection, so a null collection is
                // rejected before any state changes.
                throw new ArgumentNullException("parameters");
            }

            this.Title = this.resourceReader.GetValue<string>("ViewTitle");
            // The dialog is centred over its owner window.
            this.WindowStartupLocation = FramelessWindowStartupLocation.CenterOwner;

            //パッケージを取得。
            this.appPackages = parameters.GetValue<IAppDependencyPackages>(DependencyPackagesParameter);
            // When true, Initialize closes the dialog instead of checking for new versions, unless
            // required packages exist.
            this.ignoreUpdateRequest = parameters.GetValue<bool>(IgnoreUpdateParameter);

            //最初にパッケージ情報を更新。
            this.CanClose = false;
            // Initialize is async void, so OnDialogOpened returns at its first await, and later
            // failures of the update check are handled inside Initialize itself.
            this.Initialize();
        }

        #endregion

        #region ビュー制御

        /// <inheritdoc/>
        protected override void Close(IDialogResult result)
        {
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            // BeginInvoke queues the close on the UI thread, so callers on pool threads, such as
            // Initialize after ConfigureAwait(false), may call it.
            this.mainDispatcher.BeginInvoke(new Action(() =>
            {
                this.CanClose = true;

                // Required packages were listed and not installed through InstallCommand, so the
                // dialog reports Abort whatever result was requested.
                if(this.isInstalled)
                {
                    base.Close(new DialogResult(ButtonResult.Abort));
                    return;
                }

                base.Close(result);
            }));
        }

        #endregion

        #region 制御処理

        /// <summary>
        /// パッケージ情報を初期化する非同期処理。
        /// </summary>
        private async void Initialize()
        {
            // Set only on the skip-update path, so the finally block leaves IsInitializing true
            // while that close is pending.
            var isClosing = false;
            try
            {
                this.IsInitializing = true;
                this.isInstalled = false;

                //初期化処理。
                this.IsExistUpdatedPackages = false;
                // Assigning null detaches every old item handler and sets IsExistUpdatedPackages
                // to false.
                this.UpdatedPackages = null;
                this.IsDownloadingPackage = false;
                this.DownloadingPackageName = string.Empty;
                this.DownloadPercentage = 0;
                this.DownloadedSize = 0;
                this.TotalDownloadSize = 0;
                this.IsExtractingPackage = false;
                this.ExtractingPackageName = string.Empty;
                this.IsShowExtractingPackageProgress = false;
                this.ExtractedCount = 0;
                this.TotalExtractCount = 0;
                this.ExtractedPercentage = 0;
                this.IsCleaning = false;
                // InstallCommand stays disabled until the rebuilt list is aggregated by
                // UpdatedPackages_PropertyChanged.
                this.IsInstallable = false;
                // Cleared so that a later install does not apply a package set fetched by an
                // earlier run.
                this.fileSelectPackages = null;

                // Packages the current set requires right now take priority over any update check.
                // If there are any, the method lists them and returns without fetching newer
                // versions.
                var requiredInstallPackages = this.appPackages.GetRequiredInstallationPackages();

                //インストール必須パッケージがある場合
                if (requiredInstallPackages.Any())
                {
                    var viewModels = new List<AppUpdatedPackageViewModel>();

                    //インストール対象のパッケージの情報取得。
                    foreach (var requiredPackage in requiredInstallPackages)
                    {
                        // Each item takes its installed version from the current set and uses
                        // appPackages as its source. Status updates are awaited one package at a
                        // time, in list order.
                        var viewModel = new AppUpdatedPackageViewModel(
                            this.appPackages.GetInstalledVersion(requiredPackage), requiredPackage, this.appPackages, this.mainDispatcher);
                        await viewModel.UpdateStatusAsync().ConfigureAwait(false);

                        viewModels.Add(viewModel);
                    }
                    // The awaits above used ConfigureAwait(false), so the list assignment and
                    // message are marshalled back to the UI thread.
                    this.mainDispatcher.Invoke(() =>
                    {
                        // Marks this dialog so that closing it without installing yields Abort.
                        this.isInstalled = true;
                        this.UpdatedPackages = viewModels;
                        DialogServices.ShowMessageDialog(
                            this.resourceReader.GetValue<string>("RequiredInstallationPackageMessage"), string.Empty, MessageStyle.OK, null, null, null, null, null);
                    });
                    return;
                }

                //外部からのアップデート確認処理要求で確認不要の場合
                if (this.ignoreUpdateRequest)
                {
                    // The dialog closes with OK without any network check. Because isClosing is
                    // set, IsInitializing stays true while the close is pending.
                    isClosing = true;
                    this.Close(new DialogResult(ButtonResult.OK));
                    return;
                }

                //新要求の確認
                try
                {
                    //対象パッケージ情報を再取得する。
                    this.fileSelectPackages = await this.appPackages.
                        GetLatestDependencyPackagesAsync().ConfigureAwait(false);

                    // Starts from the packages the fetched set requires for installation, before
                    // the version filter below.
                    var updateRequestPackages = this.fileSelectPackages.GetRequiredInstallationPackages();

                    // When nothing is installed, every required package from the fetched set is
                    // offered unfiltered.
                    if (this.appPackages.Packages.Any())
                    {
                        // インストール済みのものより新しいバージョンのパッケージだけを対象にする。
                        updateRequestPackages = updateRequestPackages.Where(updatedPackage =>
                            this.appPackages.Packages.Any(currentPackage => currentPackage.Name == updatedPackage.Name
                                && new Version(currentPackage.Version) < new Version(updatedPackage.Version)));
                    }

                    //インストール対象のパッケージの情報取得。
                    if (updateRequestPackages.Any())
                    {
                        var viewModels = new List<AppUpdatedPackageViewModel>();

                        foreach (var updatedRequiredPackage in updateRequestPackages)
                        {
                            // Looks up the current entry with the same Name to show as the
                            // installed version.
                            var installedPackage = this.appPackages.Packages
                                .FirstOrDefault(package => package.Name == updatedRequiredPackage.Name);

                            // A package that is listed but not actually installed is passed with a
                            // null installed version.
                            if (installedPackage!=null && !this.appPackages.IsInstalled(installedPackage))
                            {
                                installedPackage = null;
                            }

                            // Unlike the required-install path, the item's source here is the
                            // fetched set, not the current one.
                            var viewModel = new AppUpdatedPackageViewModel(
                                installedPackage?.Version, updatedRequiredPackage, this.fileSelectPackages, this.mainDispatcher);
                            await viewModel.UpdateStatusAsync().ConfigureAwait(false);

                            viewModels.Add(viewModel);
                        }
                        // isInstalled stays false here, so closing the dialog without installing
                        // yields the requested result rather than Abort.
                        this.mainDispatcher.Invoke(() =>
                        {
                            this.UpdatedPackages = viewModels;

                            DialogServices.ShowMessageDialog(
                                this.resourceReader.GetValue<string>("NewUpdatesAvailableMessage"), string.Empty, MessageStyle.OK, null, null, null, null, null);
                        });
                    }
                    else
                    {
                        LogManager.Logger.Information("更新パッケージなし。", null);
                        // Nothing newer is available, so the dialog closes with OK without any
                        // message to the user.
                        this.Close(new DialogResult(ButtonResult.OK));
                    }
                }
                catch (Exception e)
                {
                    // Fetch, version-parse and status errors are all logged, and the dialog closes
                    // with OK, so a failed update check does not block the caller.
                    LogManager.Logger.Error("更新パッケージ取得異常。", e);
                    this.Close(new DialogResult(ButtonResult.OK));
                }
            }
            finally
            {
                if (!isClosing)
                {
                    this.IsInitializing = false;
                }
            }
        }

        #endregion

        #region アプリケーションパッケージイベント制御処理

        /// <summary>
        /// パッケージ状態変更時のイベント処理。
        /// </summary>
        /// <param name="sender">発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void UpdatedPackages_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.mainDispatcher.Invoke(() =>
            {
                this.IsRequiredRestart = false;
                // A null or empty list disables installation and leaves PackagesStatus and
                // IsRequiredRestart at their reset values.
                if (this.UpdatedPackages?.Any() != true)
                {
                    this.IsInstallable = false;
                }
                else
                {
                    var isInstallable = true;
                    // Status starts at Downloadable and can only move up in rank while the items
                    // are scanned.
                    this.PackagesStatus = AppPackageDownloadStatus.Downloadable;

                    foreach (var updatedPackage in this.UpdatedPackages)
                    {
                        // One item that still needs a file disables installation for the whole
                        // list.
                        if (updatedPackage.PackageStatus == AppPackageDownloadStatus.FileSelectionRequired)
                        {
                            isInstallable = false;
                            this.PackagesStatus = AppPackageDownloadStatus.FileSelectionRequired;
                        }
                        else if (updatedPackage.PackageStatus == AppPackageDownloadStatus.FileSelected
                            && this.PackagesStatus != AppPackageDownloadStatus.FileSelectionRequired)
                        {
                            this.PackagesStatus = AppPackageDownloadStatus.FileSelected;
                        }

                        // Restart is required when any single item requires it.
                        if (updatedPackage.IsRequiredRestart)
                        {
                            this.IsRequiredRestart = true;
                        }
                    }

                    this.IsInstallable = isInstallable;
                }
            });
        }

        /// <summary>
        /// パッケージダウンロード開始時のイベント処理。
        /// </summary>
        /// <param name="sender">発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void AppPackages_DownloadPackageStarted(object sender, PackageInstallationEventArgs e)
        {
        }

        /// <summary>
        /// パッケージダウンロード完了時のイベント処理。
        /// </summary>
        /// <param name="sender">発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void AppPackages_DownloadPackageCompleted(object sender, PackageInstallationEventArgs e)
        {
            // Only the downloading flag is cleared. The name and sizes remain visible until the
            // next progress event or the install's finally block.
            this.mainDispatcher.Invoke(() =>
            {
                this.IsDownloadingPackage = false;
            });
        }

        /// <summary>
        /// パッケージダウンロード状態変更時のイベント処理。
        /// </summary>
        /// <param name="sender">発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void AppPackages_DownloadPackageProgressChanged(object sender, DownloadPackageProgressChangedEventArgs e)
        {
            this.mainDispatcher.Invoke(() =>
            {
                this.DownloadingPackageName = e.PackageName;
                this.DownloadedSize = e.DownloadedSize;
                // The percentage is computed only when the total is known and is truncated by the
                // int cast. For example, 512 of 2048 bytes gives 25, and 2047 of 2048 gives 99.
                if (e.TotalSize.HasValue)
                {
                    this.DownloadPercentage = (int)((double)e.DownloadedSize / (double)e.TotalSize.Value * 100);
                    this.TotalDownloadSize = e.TotalSize.Value;
                }
                // Set on every progress event, so the download area is shown even though the
                // started event has an empty handler.
                this.IsDownloadingPackage = true;

                //ダウンロードエラー発生時。
                if (e.IsErrorOccurred)
                {
                    var message = this.resourceReader.GetValue<string>("DownloadPackageErrorMessage");
                    if (DialogServices.ShowMessageDialog(
                        message, string.Empty, MessageStyle.YesNo, null, null, null, null, null) == ButtonResult.Yes)
                    {
                        e.RetryOnError = true;
                    }
                    else
                    {
                        e.RetryOnError = false;
                    }
                }
            });
        }

        /// <summary>
        /// パッケージ展開開始時のイベント処理。
        /// </summary>
        /// <param name="sender">発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void AppPackages_ExtractPackageStarted(object sender, PackageInstallationEventArgs e)
        {
            // Progress stays hidden until the first progress event supplies file counts.
            this.mainDispatcher.Invoke(() =>
            {
                this.IsExtractingPackage = true;
                this.ExtractingPackageName = e.Package.Name;
                this.IsShowExtractingPackageProgress = false;
            });
        }

        /// <summary>
        /// パッケージ展開完了時のイベント処理。
        /// </summary>
        /// <param name="sender">発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void AppPackages_ExtractPackageCompleted(object sender, ExtractPackageCompletedEventArgs e)
        {
            this.mainDispatcher.Invoke(() =>
            {
                this.IsExtractingPackage = false;
                // The completed package's name stays in ExtractingPackageName after extraction
                // ends.
                this.ExtractingPackageName = e.Package.Name;
                this.IsShowExtractingPackageProgress = false;
            });
        }

        /// <summary>
        /// パッケージ展開状態変更時のイベント処理。
        /// </summary>
        /// <param name="sender">発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void AppPackages_ExtractPackageProgressChanged(object sender, ExtractPackageProgressChangedEventArgs e)
        {
            this.mainDispatcher.Invoke(() =>
            {
                this.IsShowExtractingPackageProgress = true;
                // The percentage is truncated. For example, 30 of 120 files gives 25, and 119 of
                // 120 gives 99.
                this.ExtractedPercentage = (int)((double)e.ExtractedFileCount / (double)e.TotalFileCount * 100);
                this.ExtractedCount = e.ExtractedFileCount;
                this.TotalExtractCount = e.TotalFileCount;
            });
        }

        /// <summary>
        /// 一時ディレクトリ削除開始時のイベント処理。
        /// </summary>
        /// <param name="sender">発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void AppPackages_CleanupPackagesStarted(object sender, EventArgs e)
        {
            this.mainDispatcher.Invoke(() =>
            {
                // Raised during the install run. The package-directory cleanup after a successful
                // install runs after the same handlers and may raise it as well.
                this.IsCleaning = true;
            });
        }

        /// <summary>
        /// 一時ディレクトリ削除完了時のイベント処理。
        /// </summary>
        /// <param name="sender">発生元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void AppPackages_CleanupPackagesCompleted(object sender, EventArgs e)
        {
            this.mainDispatcher.Invoke(() =>
            {
                this.IsCleaning = false;
            });
        }

        #endregion

        #region Disposable実装

        /// <summary>
        /// 破棄処理。
        /// </summary>
        /// <param name="disposing">マネージリソース破棄要求かどうか</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls are ignored once the disposed flag is set.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Cancellation sources are disposed only on an explicit Dispose, not from a
                    // finalizer path.
                    this.cancellationTokenSource?.Dispose();
                    this.cancellationTokenSource = null;
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// リソースの破棄処理。
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The class declares no finalizer of its own. SuppressFinalize follows the standard
            // dispose pattern so a subclass with one is covered.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
