/*
 * Models one application's dependency package set read from JSON (application name, repository,
 * local package directory and the package list) and drives installing that set. Each package is
 * paired with an installer: one registered for its name, otherwise a new MSIX or default
 * installer. The class checks install and download state, loads the latest manifest from a local
 * folder or over HTTP, installs by downloading every package before extracting any, and re-raises
 * the installers' events as its own. It also deletes directories and files in the package
 * directory that no listed package uses. The installer registry, Repository and PackageDirPath are
 * read by nearly every operation.
 */
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.VI.Core.Package
{
    /// <summary>
    /// パッケージ群情報保持モデルクラス。
    /// </summary>
    [DataContract]
    public class AppDependencyPackages : IAppDependencyPackages
    {
        /// <summary>
        /// パッケージ群管理JSONファイル拡張子。
        /// </summary>
        public const string DependencyPackagesFileExtension = ".mapack.dep.json";


        /// <summary>
        /// アプリケーション名を取得もしくは設定します。
        /// </summary>
        [DataMember(Name = "appName")]
        public string AppName { get; set; }

        /// <summary>
        /// パッケージ格納先パスを取得もしくは設定します。
        /// </summary>
        [DataMember(Name = "repository")]
        public string Repository { get; set; }

        /// <summary>
        /// パッケージ保存先ローカルディレクトリを取得もしくは設定します。
        /// </summary>
        [DataMember(Name = "packageDirPath")]
        public string PackageDirPath { get; set; }

        /// <summary>
        /// パッケージ群を取得します。
        /// </summary>
        public IEnumerable<IAppPackage> Packages => InnerPackages;


        /// <summary>
        /// <see cref="AppDependencyPackages"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public AppDependencyPackages()
        {
        }


        /// <summary>
        /// パッケージインストールタスク開始時に発生するイベント。
        /// </summary>
        public event EventHandler<PackageInstallationEventArgs> DownloadPackageStarted;

        /// <summary>
        /// パッケージ進捗更新時に発生するイベント。
        /// </summary>
        public event EventHandler<DownloadPackageProgressChangedEventArgs> DownloadPackageProgressChanged;

        /// <summary>
        /// パッケージインストールタスク終了時に発生するイベント。
        /// </summary>
        public event EventHandler<PackageInstallationEventArgs> DownloadPackageCompleted;

        /// <summary>
        /// パッケージ展開タスク開始時に発生するイベント。
        /// </summary>
        public event EventHandler<PackageInstallationEventArgs> ExtractPackageStarted;

        /// <summary>
        /// パッケージ展開進捗更新時に発生するイベント。
        /// </summary>
        public event EventHandler<ExtractPackageProgressChangedEventArgs> ExtractPackageProgressChanged;

        /// <summary>
        /// パッケージ展開タスク終了時に発生するイベント。
        /// </summary>
        public event EventHandler<ExtractPackageCompletedEventArgs> ExtractPackageCompleted;

        /// <summary>
        /// パッケージディレクトリの掃除開始時に発生するイベント。
        /// </summary>
        public event EventHandler CleanupPackagesStarted;

        /// <summary>
        /// パッケージディレクトリの掃除終了時に発生するイベント。
        /// </summary>
        public event EventHandler CleanupPackagesCompleted;


        /// <summary>
        /// インストーラを登録します。
        /// </summary>
        /// <param name="packageName">パッケージ名。（拡張子なし）。</param>
        /// <param name="appPackageInstaller">パッケージインストーラ。</param>
        public virtual void RegisterInstaller(string packageName, IAppPackageInstaller appPackageInstaller)
        {
            if (packageName is null)
            {
                throw new ArgumentNullException(nameof(packageName));
            }

            if (appPackageInstaller is null)
            {
                throw new ArgumentNullException(nameof(appPackageInstaller));
            }

            // Dictionary.Add throws ArgumentException if this name was already registered, and
            // keys compare ordinally with case. A registered installer takes priority over the
            // MSIX/default choice for every package whose Name matches, and the same instance is
            // reused on every call.
            appPackageInstallers.Add(packageName, appPackageInstaller);
        }

        /// <summary>
        /// パッケージ群管理JSONファイル名を取得します。
        /// </summary>
        protected string DependencyPackagesFileName
        {
            // For example, AppName "Viewer" gives "Viewer.mapack.dep.json"; a null AppName
            // concatenates as empty and gives ".mapack.dep.json".
            get { return AppName + DependencyPackagesFileExtension; }
        }

        /// <summary>
        /// 対象パッケージのうち、インストールが必須のパッケージを取得します。
        /// </summary>
        /// <returns>インストールが必須のパッケージ一覧。</returns>
        public virtual IEnumerable<IAppPackage> GetRequiredInstallationPackages()
        {
            var packages = new List<IAppPackage>();
            // Builds the package-to-installer map from the current Packages; the same package
            // object appearing twice makes this throw ArgumentException.
            var installers = GetPackagesAndInstallers(Packages);

            foreach (IAppPackage package in installers.Keys)
            {
                // Each installer checks the package's own folder under PackageDirPath, for example
                // "<PackageDirPath>/Core_1.2.0" for an AppPackage named "Core" at version "1.2.0".
                if (!installers[package].IsInstalled(package, Path.Combine(PackageDirPath, package.PackageDirName)))
                {
                    packages.Add(package);
                }
            }

            return packages;
        }

        /// <summary>
        /// パッケージがインストール済みかどうかを判定します。
        /// </summary>
        /// <param name="appPackage">判定するパッケージ情報。</param>
        /// <returns>インストール済みの場合は <c>true</c> そうでない場合は <c>false</c>。</returns>
        public virtual bool IsInstalled(IAppPackage appPackage)
        {
            // No null check here: a null appPackage fails with NullReferenceException when
            // SelectInstaller reads its Name.
            return SelectInstaller(appPackage).IsInstalled(appPackage, Path.Combine(PackageDirPath, appPackage.PackageDirName));
        }

        /// <summary>
        /// パッケージのインストール済みバージョンを取得します。
        /// </summary>
        /// <param name="appPackage">查定するパッケージ。</param>
        /// <returns>インストール済みの場合はバージョン。そうでない場合は空文字。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="appPackage"/> が null です。</exception>
        public virtual string GetInstalledVersion(IAppPackage appPackage)
        {
            if (appPackage == null)
            {
                throw new ArgumentNullException(nameof(appPackage));
            }
            // Unlike IsInstalled, this passes the package directory root and the package name
            // rather than the package's own versioned folder.
            return SelectInstaller(appPackage).GetInstalledVersion(PackageDirPath, appPackage.Name);
        }

        /// <summary>
        /// ダウンロード済みかどうかを判定します。
        /// </summary>
        /// <param name="appPackage">判定するパッケージ情報。</param>
        /// <returns>ダウンロード済みの場合は <c>true</c> そうでない場合は <c>false</c>。</returns>
        public virtual Task<bool> IsDowalodedPackageAsync(IAppPackage appPackage)
        {
            // Checks the repository copy named FileName against the local package directory.
            return SelectInstaller(appPackage).IsDownloadedAsync(appPackage, Repository, appPackage.FileName, PackageDirPath);
        }

        /// <summary>
        /// ダウンロード可能かどうかを判定します。
        /// </summary>
        /// <param name="appPackage">判定するパッケージ情報。</param>
        /// <returns>ダウンロード可能な場合は <c>true</c> そうでない場合は <c>false</c>。</returns>
        public virtual Task<bool> IsDowalodablePackageAsync(IAppPackage appPackage)
        {
            return SelectInstaller(appPackage).IsDownloadableAsync(appPackage, Repository, appPackage.FileName);
        }

        /// <summary>
        /// 最新のパッケージ群情報を取得します。
        /// </summary>
        /// <returns>最新のパッケージ群情報。</returns>
        public virtual async Task<IAppDependencyPackages> GetLatestDependencyPackagesAsync()
        {
            // Stays null and is returned only if the lambda runs to completion; every read, HTTP
            // or parse failure propagates out of the await instead.
            AppDependencyPackages latestDependencyPackages = null;

            // Task.Run moves the synchronous local file read off the caller's thread; the HTTP
            // branch is asynchronous anyway.
            await Task.Run(async () =>
            {
                // An existing local folder is read directly; anything else, including a local path
                // that does not exist, is treated as a URI.
                if (Directory.Exists(Repository))
                {
                    var json = File.ReadAllText(Path.Combine(Repository, DependencyPackagesFileName));
                    latestDependencyPackages = JsonSerializer.FromJsonString<AppDependencyPackages>(json);
                }
                else
                {
                    var uri = new Uri(new Uri(Repository), DependencyPackagesFileName);

                    using var httpClient = new HttpClient();
                    var response = await httpClient.GetAsync(uri).ConfigureAwait(false);
                    // A non-success status throws HttpRequestException, which reaches the caller
                    // through the awaits.
                    response.EnsureSuccessStatusCode();

                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    latestDependencyPackages = JsonSerializer.FromJsonString<AppDependencyPackages>(json);
                }

                // The local package directory is a setting of this machine, so it replaces
                // whatever the fetched manifest carries; AppName and Repository come from the
                // fetched JSON.
                latestDependencyPackages.PackageDirPath = PackageDirPath;
            }).ConfigureAwait(false);

            return latestDependencyPackages;
        }

        /// <summary>
        /// 対象パッケージのインストールを実行します。
        /// </summary>
        /// <param name="appPackages">対象パッケージ群。</param>
        /// <param name="token">タスクキャンセル用トークン。</param>
        /// <param name="srcFilePathList">パッケージごとの取得元ファイルパス。</param>
        /// <returns>インストールタスク。</returns>
        public virtual async Task InstallPackagesAsync(IEnumerable<IAppPackage> appPackages, CancellationToken token, IReadOnlyDictionary<IAppPackage, string> srcFilePathList = null)
        {
            if (appPackages is null)
            {
                throw new ArgumentNullException(nameof(appPackages));
            }
            // Throws ArgumentException before any work if the same package object is listed twice.
            var installers = GetPackagesAndInstallers(appPackages);

            // 保存先パスの確認
            foreach (IAppPackage package in installers.Keys)
            {
                // Validates both target paths of every package before anything is downloaded, so
                // one package whose FileName or PackageDirName leaves the package directory aborts
                // the whole install with InvalidDataException. The returned paths are discarded.
                GetPathInPackageDir(package.FileName);
                GetPathInPackageDir(package.PackageDirName);
            }

            // ダウンロード
            LogManager.Logger.Information("対象パッケージダウンロード開始。");

            foreach (IAppPackage package in installers.Keys)
            {
                // A package that is already downloaded skips only the download; it is still
                // extracted in the loop below.
                if (await installers[package].IsDownloadedAsync(package, Repository, package.FileName, PackageDirPath))
                {
                    LogManager.Logger.Information("パッケージダウンロード済み。Name=" + package.FileName);
                    continue;
                }

                try
                {
                    // Handlers are attached per package and removed in finally, because a
                    // registered installer is shared across calls and would otherwise accumulate
                    // handlers and forward each event several times. A download exception
                    // propagates after unsubscribing, and later packages are not processed.
                    installers[package].DownloadPackageStarted += OnDownloadPackageStarted;
                    installers[package].DownloadPackageProgressChanged += OnDownloadPackageProgressChanged;
                    installers[package].DownloadPackageCompleted += OnDownloadPackageCompleted;

                    // A caller-supplied source path overrides the repository for that package; for
                    // example "D:\cache\Core.mapack" is split into directory "D:\cache" and file
                    // name "Core.mapack". A null map or a missing key falls back to the repository
                    // and the manifest's file name.
                    if (srcFilePathList?.ContainsKey(package) ?? false)
                    {
                        await installers[package].DownloadAsync(
                                        package,
                                        Path.GetDirectoryName(srcFilePathList[package]),
                                        Path.GetFileName(srcFilePathList[package]),
                                        PackageDirPath,
                                        token).ConfigureAwait(false);
                    }
                    else
                    {
                        await installers[package].DownloadAsync(
                                        package,
                                        Repository,
                                        package.FileName,
                                        PackageDirPath,
                                        token).ConfigureAwait(false);
                    }
                }
                finally
                {
                    installers[package].DownloadPackageStarted -= OnDownloadPackageStarted;
                    installers[package].DownloadPackageProgressChanged -= OnDownloadPackageProgressChanged;
                    installers[package].DownloadPackageCompleted -= OnDownloadPackageCompleted;
                }
            }

            LogManager.Logger.Information("対象パッケージダウンロード完了。");

            // 解凍
            LogManager.Logger.Information("対象パッケージ展開開始。");

            // Extraction starts only after every download has finished. Each archive at
            // PackageDirPath/FileName is unpacked into PackageDirPath/PackageDirName.
            foreach (IAppPackage package in installers.Keys)
            {
                try
                {
                    installers[package].ExtractPackageStarted += OnExtractPackageStarted;
                    installers[package].ExtractPackageProgressChanged += OnExtractPackageProgressChanged;
                    installers[package].ExtractPackageCompleted += OnExtractPackageCompleted;

                    await installers[package].ExtractAsync(
                                package,
                                GetPathInPackageDir(package.FileName),
                                GetPathInPackageDir(package.PackageDirName),
                                token,
                                true).ConfigureAwait(false);
                }
                finally
                {
                    installers[package].ExtractPackageStarted -= OnExtractPackageStarted;
                    installers[package].ExtractPackageProgressChanged -= OnExtractPackageProgressChanged;
                    installers[package].ExtractPackageCompleted -= OnExtractPackageCompleted;
                }
            }

            LogManager.Logger.Information("対象パッケージ展開完了。");
        }

        /// <summary>
        /// パッケージディレクトリを掃除します。
        /// </summary>
        /// <remarks>インストールが完了したタイミングで行ってください。</remarks>
        public virtual void CleanupPackageDir()
        {
            LogManager.Logger.Information("古いパッケージを削除します。");
            OnCleanupPackagesStarted();

            // Throws DirectoryNotFoundException if PackageDirPath does not exist. A subdirectory
            // is kept when its full path contains any listed PackageDirName as an ordinal,
            // case-sensitive substring; for example "Core_1.2" also keeps a directory named
            // "Core_1.20", and a match in the parent part of the path keeps every subdirectory.
            foreach (var subDirectory in Directory.GetDirectories(PackageDirPath))
            {
                if (!Packages.Any(package => subDirectory.Contains(package.PackageDirName)))
                {
                    try
                    {
                        // Deletes recursively; a failure is logged as an error and the loop moves
                        // on to the next directory.
                        Directory.Delete(subDirectory, true);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("パッケージディレクトリの掃除中に例外発生。", ex);
                    }
                }
            }

            // Every top-level file is deleted whether or not it belongs to a listed package, which
            // includes downloaded archives; failures are logged as warnings and skipped.
            foreach (var file in Directory.GetFiles(PackageDirPath))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Warning("パッケージファイルの掃除中に例外発生。", ex);
                }
            }

            OnCleanupPackagesCompleted();
            LogManager.Logger.Information("古いパッケージを削除しました。");
        }

        /// <summary>
        /// 対象のパッケージ群情報と等しいかどうかを判定します。
        /// </summary>
        /// <param name="appDependencyPackages">判定するパッケージ群情報。</param>
        /// <returns>等しい場合は <c>true</c> そうでない場合は <c>false</c>。</returns>
        public bool ComparePackages(IAppDependencyPackages appDependencyPackages)
        {
            if (appDependencyPackages is null)
            {
                throw new ArgumentNullException(nameof(appDependencyPackages));
            }

            // Counts must match first, because the loop below only looks for this set's packages
            // in the other set and would miss extra packages there.
            if (Packages.Count() != appDependencyPackages.Packages.Count())
            {
                return false;
            }

            foreach (var currentPackage in Packages)
            {
                // Names are matched by ordinal string equality and the first match wins.
                // Duplicates can therefore pass: {A 1, A 1} against {A 1, B 2} has equal counts
                // and finds A both times, so the result is true.
                var targetPackage = appDependencyPackages.Packages.FirstOrDefault(package => package.Name == currentPackage.Name);
                if (targetPackage is null)
                {
                    return false;
                }
                else if (targetPackage.Version != currentPackage.Version)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 対象の依存パッケージ群情報を適用し、発行済みのパッケージ群情報を復元します。
        /// </summary>
        /// <param name="appDependencyPackages">適用する依存パッケージ群情報。</param>
        public void Apply(IAppDependencyPackages appDependencyPackages)
        {
            if (appDependencyPackages is null)
            {
                throw new ArgumentNullException(nameof(appDependencyPackages));
            }

            // Only Repository and the package list are taken over; AppName and PackageDirPath keep
            // their current values.
            Repository = appDependencyPackages.Repository;

            var packages = new List<AppPackage>();
            foreach (var package in appDependencyPackages.Packages)
            {
                // Each package is copied into a new AppPackage, so later changes to the source
                // objects do not affect this set. The AppPackage constructor throws
                // ArgumentNullException on a null name, version or file name.
                packages.Add(new AppPackage(package.Name, package.Version, package.FileName, package.IsMsixPackage));
            }

            // The list is replaced only after every copy succeeded, so a failing package leaves
            // the old list in place, although Repository has already been overwritten above.
            InnerPackages = packages;
        }


        /// <summary>
        /// パッケージインストールタスク開始時に発生するイベントを呼びます。
        /// </summary>
        /// <param name="sender">発生元。</param>
        /// <param name="eventArgs">イベントパラメータ。</param>
        protected virtual void OnDownloadPackageStarted(object sender, PackageInstallationEventArgs eventArgs)
        {
            // The download and extract raisers forward the installer as sender, so subscribers see
            // which installer reported the event rather than this object.
            DownloadPackageStarted?.Invoke(sender, eventArgs);
        }

        /// <summary>
        /// パッケージ進捗更新時に発生するイベント。
        /// </summary>
        /// <param name="sender">発生元。</param>
        /// <param name="eventArgs">イベントパラメータ。</param>
        protected virtual void OnDownloadPackageProgressChanged(object sender, DownloadPackageProgressChangedEventArgs eventArgs)
        {
            DownloadPackageProgressChanged?.Invoke(sender, eventArgs);
        }

        /// <summary>
        /// パッケージインストールタスク終了時に発生するイベント。
        /// </summary>
        /// <param name="sender">発生元。</param>
        /// <param name="eventArgs">イベントパラメータ。</param>
        protected virtual void OnDownloadPackageCompleted(object sender, PackageInstallationEventArgs eventArgs)
        {
            DownloadPackageCompleted?.Invoke(sender, eventArgs);
        }

        /// <summary>
        /// パッケージ展開タスク開始時に発生するイベント。
        /// </summary>
        /// <param name="sender">発生元。</param>
        /// <param name="eventArgs">イベントパラメータ。</param>
        protected virtual void OnExtractPackageStarted(object sender, PackageInstallationEventArgs eventArgs)
        {
            ExtractPackageStarted?.Invoke(sender, eventArgs);
        }

        /// <summary>
        /// パッケージ展開進捗更新時に発生するイベント。
        /// </summary>
        /// <param name="sender">発生元。</param>
        /// <param name="eventArgs">イベントパラメータ。</param>
        protected virtual void OnExtractPackageProgressChanged(object sender, ExtractPackageProgressChangedEventArgs eventArgs)
        {
            ExtractPackageProgressChanged?.Invoke(sender, eventArgs);
        }

        /// <summary>
        /// パッケージ展開タスク終了時に発生するイベント。
        /// </summary>
        /// <param name="sender">発生元。</param>
        /// <param name="eventArgs">イベントパラメータ。</param>
        protected virtual void OnExtractPackageCompleted(object sender, ExtractPackageCompletedEventArgs eventArgs)
        {
            ExtractPackageCompleted?.Invoke(sender, eventArgs);
        }

        /// <summary>
        /// パッケージディレクトリの掃除開始時に発生するイベントを呼びます。
        /// </summary>
        protected virtual void OnCleanupPackagesStarted()
        {
            // The cleanup events have no installer behind them, so this object is the sender.
            CleanupPackagesStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// パッケージディレクトリの掃除終了時に発生するイベントを呼びます。
        /// </summary>
        protected virtual void OnCleanupPackagesCompleted()
        {
            CleanupPackagesCompleted?.Invoke(this, EventArgs.Empty);
        }

        private string GetPathInPackageDir(string name)
        {
            // An empty or null PackageDirPath means the current directory.
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(PackageDirPath) ? "." : PackageDirPath);
            // Appending a separator keeps a sibling such as "C:\pkg2\x" from passing the prefix
            // check for base "C:\pkg".
            var basePrefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                ? baseDir
                : baseDir + Path.DirectorySeparatorChar;
            // Path.GetFullPath resolves ".." segments, so a name like "..\other" ends outside the
            // base; a rooted name replaces the base in Path.Combine and is checked the same way.
            var fullPath = Path.GetFullPath(Path.Combine(baseDir, name ?? string.Empty));
            // The prefix check is case-insensitive. A null, empty or "." name resolves to the base
            // itself, which lacks the trailing separator, so it also throws.
            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("パッケージのパスがパッケージ保存先ディレクトリの外を指しています。Name=" + name);
            }

            // Returns the combination with the original PackageDirPath, not the normalized full
            // path, so the result stays relative when PackageDirPath is relative.
            return Path.Combine(PackageDirPath, name);
        }

        private IAppPackageInstaller SelectInstaller(IAppPackage appPackage)
        {
            IAppPackageInstaller appPackageInstaller = null;

            // A registered installer is looked up by package Name. The MSIX and default installers
            // below are created anew on each call, so they hold no state between calls.
            if (appPackageInstallers.ContainsKey(appPackage.Name))
            {
                appPackageInstaller = appPackageInstallers[appPackage.Name];
            }
            else if (appPackage.IsMsixPackage)
            {
                appPackageInstaller = new MsixAppPackageInstaller();
            }
            else
            {
                appPackageInstaller = new AppPackageInstaller();
            }

            return appPackageInstaller;
        }

        private Dictionary<IAppPackage, IAppPackageInstaller> GetPackagesAndInstallers(IEnumerable<IAppPackage> packages)
        {
            var installers = new Dictionary<IAppPackage, IAppPackageInstaller>();
            foreach (var package in packages)
            {
                // Default dictionary equality decides duplicates, so the same package object given
                // twice throws ArgumentException.
                installers.Add(package, SelectInstaller(package));
            }

            return installers;
        }

        [OnDeserializing]
        protected void OnDeserializing(StreamingContext context)
        {
            // Serializers that honor [OnDeserializing] and skip constructors, as the DataContract
            // serializers do, never run the field initializer. Without this line the registry
            // would be null on deserialized instances, and RegisterInstaller or SelectInstaller
            // would throw NullReferenceException.
            appPackageInstallers = new Dictionary<string, IAppPackageInstaller>();
        }


        /// <summary>
        /// パッケージ情報保持モデルのリストを取得もしくは設定します。
        /// </summary>
        [DataMember(Name = "packages")]
        protected List<AppPackage> InnerPackages { get; set; } = new List<AppPackage>();


        /// <summary>
        /// Filled only by RegisterInstaller and keyed by package name; it is not a data member, so
        /// it is never serialized, and GetLatestDependencyPackagesAsync returns an instance with an
        /// empty registry.
        /// </summary>
        private Dictionary<string, IAppPackageInstaller> appPackageInstallers = new Dictionary<string, IAppPackageInstaller>();
    }
}
