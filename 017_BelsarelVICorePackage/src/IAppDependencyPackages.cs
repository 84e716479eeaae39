/*
 * Describes the set of packages the application depends on: where they are stored, which of them
 * exist, and how to check and install them. The query methods decide what needs installing.
 * InstallPackagesAsync does the work and reports each download, extraction and cleanup through the
 * events. Apply takes another set of the same kind.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.VI.Core.Package
{
    /// <summary>
    /// アプリケーションが依存するパッケージ群の情報を表します。
    /// </summary>
    public interface IAppDependencyPackages
    {
        /// <summary>
        /// パッケージ格納先パスを取得します。
        /// </summary>
        string Repository { get; }

        /// <summary>
        /// パッケージ群を取得します。
        /// </summary>
        IEnumerable<IAppPackage> Packages { get; }

        event EventHandler<PackageInstallationEventArgs> DownloadPackageStarted;
        event EventHandler<DownloadPackageProgressChangedEventArgs> DownloadPackageProgressChanged;
        event EventHandler<PackageInstallationEventArgs> DownloadPackageCompleted;
        event EventHandler<PackageInstallationEventArgs> ExtractPackageStarted;
        event EventHandler<ExtractPackageProgressChangedEventArgs> ExtractPackageProgressChanged;
        event EventHandler<ExtractPackageCompletedEventArgs> ExtractPackageCompleted;
        event EventHandler CleanupPackagesStarted;
        event EventHandler CleanupPackagesCompleted;

        /// <summary>
        /// Returns the packages still to be installed, judged by the same kind of checks
        /// IsInstalled and GetInstalledVersion make.
        /// </summary>
        IEnumerable<IAppPackage> GetRequiredInstallationPackages();

        bool IsInstalled(IAppPackage appPackage);

        string GetInstalledVersion(IAppPackage appPackage);

        Task<bool> IsDowalodedPackageAsync(IAppPackage appPackage);

        Task<bool> IsDowalodablePackageAsync(IAppPackage appPackage);

        Task<IAppDependencyPackages> GetLatestDependencyPackagesAsync();

        /// <summary>
        /// srcFilePathList is optional. When given, it maps a package to a source file path; the
        /// token cancels the whole install.
        /// </summary>
        Task InstallPackagesAsync(IEnumerable<IAppPackage> appPackages, CancellationToken token, IReadOnlyDictionary<IAppPackage, string> srcFilePathList = null);

        void CleanupPackageDir();

        /// <summary>
        /// Its argument has the same interface, for example the set that
        /// GetLatestDependencyPackagesAsync returns.
        /// </summary>
        void Apply(IAppDependencyPackages appDependencyPackages);
    }
}
