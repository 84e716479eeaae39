/*
 * Installs an MSIX package through the Windows PackageManager on a thread-pool task. ExtractAsync
 * raises the started event, registers the process for restart, and resolves the source path,
 * falling back to the packaged app's LocalCache copy of an AppData path when the plain path cannot
 * be confirmed. It then starts AddPackageAsync with forced shutdown and blocks until the
 * completion handler signals. A finally block withdraws the restart registration and optionally
 * deletes the source file. IsInstalled separately scans the current user's packages for a name and
 * version match.
 */
using Belsarel.VI.Core.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.VI.Core.Package
{
    /// <summary>
    /// MSIX 用パッケージインストーラ。
    /// </summary>
    public class MsixAppPackageInstaller
		: AppPackageInstaller
	{
        /// <summary>
        /// アプリインストール。
        /// </summary>
        /// <param name="srcFilePath"></param>
        /// <param name="removeSrcFile"></param>
        /// <returns></returns>
        public override async Task ExtractAsync(IAppPackage appPackage, String srcFilePath, String dstDirPath, CancellationToken token, Boolean removeSrcFile = true)
        {
            LogManager.Logger.Information($@"MSIX パッケージ展開開始。Package={appPackage.Name}");

            // The started event fires on the caller's thread before any work, so it is raised even
            // if the task is later cancelled or fails.
            this.OnExtractPackageStarted(new PackageInstallationEventArgs(appPackage));

            // 同期を解除
            await Task.Run(() =>
            {
                // The token only keeps the task from starting; once it runs, nothing here observes
                // the token, so the update cannot be cancelled midway.
                try
                {
#pragma warning disable CA1416 // プラットフォームの互換性を検証
                    // 再起動要求設定
                    LogManager.Logger.Information($@"MSIX パッケージ更新完了時の再起動要求設定。");
                    // Registering first lets Windows relaunch the application if
                    // ForceApplicationShutdown closes it during the update; the returned result is
                    // ignored.
                    AppRelaunchHelper.RegisterApplicationRestart(
                        String.Empty,
                        AppRelaunchHelper.RestartFlags.NONE
                    );

                    LogManager.Logger.Information($@"MSIX パッケージ更新開始。");
                    var pkgMgr = new Windows.Management.Deployment.PackageManager();

                    // シャドウディレクトリかどうか
                    var result = false;
                    // cmd.exe serves only as a path probe: IF EXIST makes the exit code 0 when the
                    // path exists, with output redirected and no window shown.
                    var proc = new System.Diagnostics.Process()
                    {
                        StartInfo = new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = @"cmd.exe",
                            Arguments = @"",
                            RedirectStandardInput = true,
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            CreateNoWindow = true
                        }
                    };
                    using (proc)
                    {
                        // コマンドとして解釈される文字を含むパスは確認しない
                        if ((srcFilePath ?? String.Empty).IndexOfAny(new[] { '"', '%' }) < 0)
                        {
                            // Paths containing a double quote or percent sign are never probed,
                            // since cmd would read them as syntax; result then stays false and the
                            // LocalCache lookup runs.
                            proc.StartInfo.Arguments = @"/c ";
                            proc.StartInfo.Arguments += $@"IF EXIST ""{srcFilePath}"" (EXIT 0) ELSE (EXIT 1)";
                            proc.Start();
                            proc.WaitForExit();
                            if (proc.ExitCode == 0)
                            {
                                result = true;
                            }
                        }
                    }
                    if (!result)
                    {
                        // シャドウディレクトリのチェック
                        var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        LogManager.Logger.Debug($@"AppData ディレクトリパス={appDataPath}");

                        // The match is ordinal and may occur anywhere in the path, but Remove
                        // always strips appDataPath.Length characters from the start.
                        if (srcFilePath.IndexOf(appDataPath, StringComparison.Ordinal) >= 0)
                        {
                            var dstPath = srcFilePath.Remove(0, appDataPath.Length);
                            if (dstPath.StartsWith($@"{System.IO.Path.DirectorySeparatorChar}", StringComparison.Ordinal))
                            {
                                // Dropping the leading separator keeps Path.Combine from treating
                                // the remainder as rooted and discarding cachePath.
                                dstPath = dstPath.Remove(0, 1);
                            }

                            var cachePath = Windows.Storage.ApplicationData
                                .Current
                                .LocalCacheFolder
                                .Path;
                            LogManager.Logger.Debug($@"LocalCache ディレクトリパス={cachePath}");

                            // シャドウディレクトリに含まれる場合はシャドウディレクトリを除外
                            var location = System.IO.Path.Combine(cachePath, @"Local", $@"{dstPath}");
                            LogManager.Logger.Debug($@"実ディレクトリパス={location}");
                            // The mapped location replaces the source only if it exists as a
                            // directory or file; otherwise the original path is passed on.
                            if (System.IO.Directory.Exists(location)
                                || System.IO.File.Exists(location)
                                )
                            {
                                srcFilePath = location;
                            }
                            else
                            {
                                LogManager.Logger.Debug($@"実ディレクトリパスが存在しないため、元ファイルパスを利用。元ファイルパス={srcFilePath}");
                            }
                        }
                    }

                    // アップデート
                    var deploymentOperation = pkgMgr.AddPackageAsync(
                        new Uri(srcFilePath),
                        null,
                        Windows.Management.Deployment.DeploymentOptions.ForceApplicationShutdown
                    );

                    // The event turns the WinRT operation into a blocking wait on this thread-pool
                    // thread; isErrorOccurred is written by the completion handler and read only
                    // after WaitOne returns.
                    using (var resetEvent = new ManualResetEvent(false))
                    {
                        Boolean isErrorOccurred = false;
                        deploymentOperation.Completed = new Windows.Foundation.AsyncOperationWithProgressCompletedHandler<Windows.Management.Deployment.DeploymentResult, Windows.Management.Deployment.DeploymentProgress>(
                            (progress, status) =>
                            {
                                // Only the Error status counts as failure; any other final status
                                // simply releases the wait.
                                if (deploymentOperation.Status == Windows.Foundation.AsyncStatus.Error)
                                {
                                    LogManager.Logger.Warning($@"自動アップデートエラー。Error={deploymentOperation.GetResults().ErrorText}");

                                    isErrorOccurred = true;
                                }

                                // Set the event state to signaled one.
                                resetEvent.Set();
                                return;
                            }
                        );

                        LogManager.Logger.Information($@"MSIX パッケージ更新待機。");
                        // WaitOne has no timeout, so the task runs until the deployment reports
                        // completion.
                        resetEvent.WaitOne();

                        if (isErrorOccurred)
                        {
                            // Throwing still runs the finally block, and the exception surfaces
                            // from the awaited task, so the completion log below is skipped.
                            throw new ApplicationException("パッケージの更新に失敗しました");
                        }
                    }
                }
                finally
                {
                    // 再起動要求設定解除
                    LogManager.Logger.Information($@"MSIX パッケージ更新完了時の再起動要求設定解除。");
                    // The restart registration is withdrawn on every exit path, success or
                    // failure, so it lasts only for the update.
                    AppRelaunchHelper.UnregisterApplicationRestart();
#pragma warning restore CA1416 // プラットフォームの互換性を検証

                    // ファイル削除
                    if (removeSrcFile)
                    {
                        LogManager.Logger.Information($@"ダウンロード済みファイル削除。");
                        // srcFilePath may by now hold the LocalCache location, and that is the
                        // file deleted; a missing file is skipped.
                        if (System.IO.File.Exists(srcFilePath))
                        {
                            System.IO.File.Delete(srcFilePath);
                        }
                    }
                }
            }, token);

            LogManager.Logger.Information($@"MSIX パッケージ展開完了。Package={appPackage.Name}");
        }

        /// <summary>
        /// インストール済みかどうかを返す。
        /// </summary>
        /// <returns></returns>
        public override Boolean IsInstalled(IAppPackage appPackage, String packageDirPath)
        {
            if (appPackage is null) { throw new ArgumentNullException(nameof(appPackage)); }

            // FindPackagesForUser with an empty user identifier searches the current user's
            // packages; packageDirPath is not consulted.
            var pm = new Windows.Management.Deployment.PackageManager();

#pragma warning disable CA1416 // プラットフォームの互換性を検証
            // ReSharper disable once PossibleMultipleEnumeration
            foreach (var package in pm.FindPackagesForUser(string.Empty))
            {
                var pkgId = package.Id.Name;
                var version = new Version(
                    package.Id.Version.Major,
                    package.Id.Version.Minor,
                    package.Id.Version.Build,
                    package.Id.Version.Revision
                ).ToString();

                if (pkgId.Contains(appPackage.Name)
                    && (version == appPackage.Version)
                    )
                {
                    return true;
                }
            }
#pragma warning restore CA1416 // プラットフォームの互換性を検証

            // False means no package of the current user passed both checks, including when the
            // user has no packages.
            return false;
        }
    }
}
