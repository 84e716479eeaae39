/*
 * Downloads and extracts one package at a time. Every call is told the repository, file name and
 * directories, instead of holding them. Its six events have the same names and argument types as
 * the first six events of IAppDependencyPackages.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.VI.Core.Package
{
    /// <summary>
    /// パッケージのダウンロードと展開を行うインストーラを表します。
    /// </summary>
    public interface IAppPackageInstaller
    {
        event EventHandler<PackageInstallationEventArgs> DownloadPackageStarted;
        event EventHandler<DownloadPackageProgressChangedEventArgs> DownloadPackageProgressChanged;
        event EventHandler<PackageInstallationEventArgs> DownloadPackageCompleted;
        event EventHandler<PackageInstallationEventArgs> ExtractPackageStarted;
        event EventHandler<ExtractPackageProgressChangedEventArgs> ExtractPackageProgressChanged;
        event EventHandler<ExtractPackageCompletedEventArgs> ExtractPackageCompleted;

        Task<bool> IsDownloadedAsync(IAppPackage appPackage, string repository, string srcFileName, string dstDirPath);

        Task<bool> IsDownloadableAsync(IAppPackage appPackage, string repository, string srcFileName);

        /// <summary>
        /// Downloads srcFileName from repository into dstDirPath; the token stops the transfer.
        /// </summary>
        Task DownloadAsync(IAppPackage appPackage, string repository, string srcFileName, string dstDirPath, CancellationToken token);

        /// <summary>
        /// By default the downloaded file is removed after extraction; pass false for removeSrcFile
        /// to keep it.
        /// </summary>
        Task ExtractAsync(IAppPackage appPackage, string srcFilePath, string dstDirPath, CancellationToken token, bool removeSrcFile = true);

        bool IsInstalled(IAppPackage appPackage, string packageDirPath);

        /// <summary>
        /// Unlike the other methods, this takes a directory and a package name, not an IAppPackage.
        /// </summary>
        string GetInstalledVersion(string packageDirPath, string packageName);
    }
}
