/*
 * Presents one update package in an update dialog. The constructor copies name, version, file name
 * and the MSIX flag from the IAppPackage. UpdateStatusAsync asks IAppDependencyPackages whether
 * that package is already downloaded or can be downloaded. When neither holds, the status depends
 * on a file the user picks: assigning SelectedPackageFiles passes its first entry to
 * SelectedPackageFilePath, whose setter sets FileSelected or FileSelectionRequired depending on
 * whether the file exists. Both paths write PackageStatus, and UpdateStatusAsync keeps
 * FileSelected instead of overwriting it, so a chosen file survives a later status refresh. Status
 * writes from the async path go through the dispatcher given to the constructor.
 */
using Belsarel.VI.Core.Package;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// アプリケーションアップデートパッケージのビューモデルを示します。
    /// </summary>
    public class AppUpdatedPackageViewModel : BindableBase
    {
        /*
         *プロパティ
         */
        #region Name
        /// <summary>
        /// パッケージ名を示します。
        /// </summary>
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }
        private string name;
        #endregion

        #region CurrentVersion
        /// <summary>
        /// 現在のパッケージバーションを示します。
        /// </summary>
        public string CurrentVersion
        {
            get { return currentVersion; }
            set { SetProperty(ref currentVersion, value); }
        }
        private string currentVersion;
        #endregion

        #region UpdatedVersion
        /// <summary>
        /// 更新後パッケージバーションを示します。
        /// </summary>
        public string UpdatedVersion
        {
            get { return updatedVersion; }
            set { SetProperty(ref updatedVersion, value); }
        }
        private string updatedVersion = "";
        #endregion

        #region IsRequiredRestart
        /// <summary>
        /// アプリケーションまたはパッケージの再起動が必要であることを示す値を示します。
        /// </summary>
        public bool IsRequiredRestart
        {
            get { return isRequiredRestart; }
            set { SetProperty(ref isRequiredRestart, value); }
        }
        private bool isRequiredRestart;
        #endregion

        #region PackageStatus
        /// <summary>
        /// 更新パッケージの適用状態を示します。
        /// </summary>
        public AppPackageDownloadStatus PackageStatus
        {
            get { return packageStatus; }
            set { SetProperty(ref packageStatus, value); }
        }
        /// <summary>
        /// Holds the enum's default value (zero) until UpdateStatusAsync or a file selection
        /// assigns it.
        /// </summary>
        private AppPackageDownloadStatus packageStatus;
        #endregion

        #region UpdateStatusCommand
        /// <summary>
        /// 更新パッケージのダウンロード状態を更新する処理を表すコマンドを取得します。
        /// </summary>
        public DelegateCommand UpdateStatusCommand { get; }

        /// <summary>
        /// 更新パッケージのダウンロード状態を更新する処理を実行します。
        /// </summary>
        public async Task UpdateStatusAsync()
        {
            // Filled by the async checks and read inside the dispatcher call, so the checks run
            // off the dispatcher thread and only the assignment runs on it.
            bool isDownloadable = false;

            // ConfigureAwait(false) lets the continuation run on a pool thread, which is why every
            // PackageStatus write here goes through dispatcher.Invoke. Downloaded takes priority:
            // when it holds, the downloadable check is never made.
            if (await dependencyPackages.IsDowalodedPackageAsync(updatedAppPackage).ConfigureAwait(false))
            {
                dispatcher.Invoke(() => PackageStatus = AppPackageDownloadStatus.Downloaded);
                return;
            }
            else if (await dependencyPackages.IsDowalodablePackageAsync(updatedAppPackage).ConfigureAwait(false))
            {
                isDownloadable = true;
            }

            // Outcomes: downloadable gives Downloadable. Not downloadable keeps FileSelected if
            // the user already picked an existing file, and otherwise gives FileSelectionRequired.
            // The current PackageStatus is read inside this call, on the dispatcher thread.
            dispatcher.Invoke(() =>
            {
                if (isDownloadable)
                {
                    PackageStatus = AppPackageDownloadStatus.Downloadable;
                }
                else
                {
                    if (PackageStatus != AppPackageDownloadStatus.FileSelected)
                    {
                        PackageStatus = AppPackageDownloadStatus.FileSelectionRequired;
                    }
                }
            });
        }
        #endregion

        #region SelectedPackageFileDirPath
        /// <summary>
        /// アップデート用のパッケージファイルの保存フォルダのパスを示します。
        /// </summary>
        public string SelectedPackageFileDirPath
        {
            get { return selectedPackageFileDirPath; }
            set { SetProperty(ref selectedPackageFileDirPath, value); }
        }
        private string selectedPackageFileDirPath = "";
        #endregion

        #region DefaultPackageFileName
        /// <summary>
        /// アップデート用のパッケージファイルのデフォルトファイル名を示す値を示します。
        /// </summary>
        public string DefaultPackageFileName
        {
            get { return defaultPackageFileName; }
            set { SetProperty(ref defaultPackageFileName, value); }
        }
        private string defaultPackageFileName = "";
        #endregion

        #region SelectedPackageFiles
        /// <summary>
        /// 選択されたダウンロードパッケージ一覧を示します。
        /// </summary>
        public IReadOnlyList<string> SelectedPackageFiles
        {
            get { return selectedPackageFiles; }
            set
            {
                // Only a changed, non-empty list picks a file, and only its first entry is used.
                // Null or an empty list leaves SelectedPackageFilePath and the status as they
                // were.
                if (SetProperty(ref selectedPackageFiles, value))
                {
                    if (value != null && value.Any())
                    {
                        SelectedPackageFilePath = value[0];
                    }
                }
            }
        }
        private IReadOnlyList<string> selectedPackageFiles;
        #endregion

        #region SelectedPackageFilePath
        /// <summary>
        /// パッケージ更新用に選択されたファイルパスを示します。
        /// </summary>
        public string SelectedPackageFilePath
        {
            get { return selectedPackageFilePath; }
            private set
            {
                // Existence is checked only when the path changes, so assigning the same path
                // again does not re-evaluate the status. File.Exists returns false for a null or
                // empty path, which gives FileSelectionRequired.
                if (SetProperty(ref selectedPackageFilePath, value))
                {
                    if (File.Exists(value))
                    {
                        PackageStatus = AppPackageDownloadStatus.FileSelected;
                    }
                    else
                    {
                        PackageStatus = AppPackageDownloadStatus.FileSelectionRequired;
                    }
                }
            }
        }
        private string selectedPackageFilePath = "";
        #endregion



        /*
         *メンバ変数
         */
        private IAppDependencyPackages dependencyPackages;
        /// <summary>
        /// Package whose download state UpdateStatusAsync queries; the constructor also copies the
        /// display values from it.
        /// </summary>
        private IAppPackage updatedAppPackage;
        /// <summary>
        /// Dispatcher of the dialog; UpdateStatusAsync uses it so that PackageStatus changes run on
        /// the dialog's thread.
        /// </summary>
        private Dispatcher dispatcher;



        /*
         *コンストラクタ
         */
        #region コンストラクタ
        /// <summary>
        /// <see cref="AppUpdatedPackageViewModel"/>のインスタンスを初期化します。
        /// </summary>
        /// <param name="currentVersion">現在のバージョンを示す値。</param>
        /// <param name="updatedAppPackage">アップデートのアプリケーションパッケージインスタンス。</param>
        /// <param name="updatedAppDependencyPackages">アップデート後の依存パッケージインスタンス。</param>
        /// <param name="dispatcher">ダイアログのディスパッチャインスタンス。</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="updatedAppPackage"/>が null です。</para>
        /// <para>-又は-</para>
        /// <para><paramref name="updatedAppDependencyPackages"/>が null です。</para>
        /// <para>-又は-</para>
        /// <para><paramref name="dispatcher"/>が null です。</para>
        /// </exception>
        public AppUpdatedPackageViewModel(string currentVersion, IAppPackage updatedAppPackage,IAppDependencyPackages updatedAppDependencyPackages, Dispatcher dispatcher)
        {
            // The three references are required, while currentVersion is only displayed and may be
            // null.
            this.updatedAppPackage = updatedAppPackage ?? throw new ArgumentNullException(nameof(updatedAppPackage));
            this.dependencyPackages = updatedAppDependencyPackages ?? throw new ArgumentNullException(nameof(updatedAppDependencyPackages));
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

            Name = this.updatedAppPackage.Name;
            CurrentVersion = currentVersion;
            UpdatedVersion = this.updatedAppPackage.Version;
            DefaultPackageFileName = this.updatedAppPackage.FileName;
            // A restart is flagged exactly when the update is an MSIX package.
            IsRequiredRestart = this.updatedAppPackage.IsMsixPackage;

            // DelegateCommand takes a synchronous action, so this lambda starts UpdateStatusAsync
            // and returns at its first await. Whoever executes the command does not wait for the
            // status to settle.
            UpdateStatusCommand = new DelegateCommand(async () => await UpdateStatusAsync().ConfigureAwait(false));
        }
        #endregion
    }
}
