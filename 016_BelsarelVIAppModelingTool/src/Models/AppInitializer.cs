/*
 * Prepares the application's local data and package settings before startup. Migrate looks for the
 * two older Windows app packages for the current user. For each one found, it takes over its
 * settings file and license file, then uninstalls it. Initialize holds a file lock under the app
 * data directory so that only one process runs the setup at a time. While holding it, it sets
 * engine and Python paths on the config, deletes leftover data, extracts Licenses.zip when its
 * timestamp changed, and points the config at installed packages. The static constructor builds
 * the shared paths under AppData.AppDataDirectoryPath that these steps use.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Package;
using Belsarel.VI.Core.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using Windows.Management.Deployment;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public static class AppInitializer
    {
        #region Field
        private static readonly string _dataLicensesPath;

        private static readonly string _appConfigFilePath;

        private const string licensesZipFileName = "Licenses.zip";

        private const string licensesDirectoryName = "Licenses";

        private const string licensesExtractedDirectoryName = ".Licenses";

        private const string pyendDirectoryName = "PyEnv";

        private const string pyendEnvVersionFileName = "PyEnvVersion.txt";

        private const string appDependencyFileName = "BELSAREL.Belsarel-TE.mapack.dep.json";

        private const string packagesDirectoryName = "Packages";

        private static readonly string _packagesDirectoryPath;

        private const string winappPackEngine = "BELSAREL.Belsarel-TE.Engine.Pack";

        private const string winAppPackEngineCore = "BELSAREL.Belsarel-TE.Engine.Core.Pack";

        private const string winAppPackPyEnv = "BELSAREL.Belsarel-TE.PyEnv.Pack";

        private const string winAppPackPyEnvCore = "BELSAREL.Belsarel-TE.PyEnv.Core.Pack";

        /// <summary>
        /// Total time Initialize keeps retrying the lock before giving up: 300000 ms, which is five
        /// minutes at one attempt per second.
        /// </summary>
        private const int lockTimeoutMilliseconds = 300000;

        private const string win91PackageName = "BELSAREL.Belsarel-TE_qgms9a9f2rdee";
        private const string win7PackageName = "BELSAREL.Belsarel-TE_55ah20jrc7cc8";
        /// <summary>
        /// Package family names searched by Migrate, filled by the static constructor in the order
        /// win7PackageName then win91PackageName.
        /// </summary>
        private static readonly List<string> oldWindowsPackageName;
        #endregion

        /// <summary>
        /// 以前のアプリケーションバージョンからマイグレートする
        /// </summary>
        /// <param name="appConfig"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static AppConfig Migrate(AppConfig appConfig)
        {
            if (appConfig is null)
                throw new ArgumentNullException(nameof(appConfig));

            LogManager.Logger.Information("マイグレートを開始しました", null);

            PackageManager packageManager = new PackageManager();
            string usrDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var winAppDataDir = Path.Combine(usrDir, @"AppData\Local\Packages");
            string appConfigFileName = BaseAppConfig<AppConfig>.RuntimeName + BaseAppConfig<AppConfig>.ConfigFileExtension;
            string licensesFileName = "License.mel";
            AppConfig migratedAppConfig = null;

            foreach(var winAppName in oldWindowsPackageName)
            {
                // The empty first argument searches packages of the current user by package family
                // name, so each entry in the list is matched as a family name.
                var packages = packageManager.FindPackagesForUser(string.Empty, winAppName);
                if (packages.Any())
                {
                    LogManager.Logger.Information("参考:設定ファイルを引き継ぎます:" + winAppName, null);
                    string winAppDirPath = Path.Combine(winAppDataDir, winAppName, "LocalState");
                    var configFilePath = Path.Combine(winAppDirPath, appConfigFileName);
                    if (File.Exists(configFilePath))
                    {
                        LogManager.Logger.Information("Win以前のアプリケーション設定(appConfig.json)を読み込みます:" + configFilePath, null);
                        // The loaded settings keep their values, but FilePath is replaced with
                        // that of the current config, so a later Save writes to the current
                        // location and not into the old package's LocalState.
                        migratedAppConfig = BaseAppConfig<AppConfig>.Load(winAppDirPath);
                        migratedAppConfig.FilePath = appConfig.FilePath;
                    }

                    var licenseFilePath = Path.Combine(winAppDirPath, licensesFileName);
                    // An existing license for the current app is never overwritten; the old one is
                    // copied only when none is present yet.
                    if (File.Exists(licenseFilePath) && !File.Exists(AppConfig.AppLicenseFilePath))
                    {
                        LogManager.Logger.Information("Win以前のアプリケーションのライセンスファイル(License.mel)を爆上げします:" + licenseFilePath, null);
                        File.Copy(licenseFilePath, AppConfig.AppLicenseFilePath, true);
                    }

                    foreach (var oldWin7App in packages)
                    {
                        LogManager.Logger.Information("参考:パッケージを削除します:" + oldWin7App.Id.FullName, null);
                        var op = packageManager.RemovePackageAsync(oldWin7App.Id.FullName);
                        // RemovePackageAsync returns a WinRT operation; the event is set from its
                        // Completed callback so the loop blocks until each removal ends. Removals
                        // therefore run one at a time.
                        using (var opCompletedEvent = new ManualResetEvent(false))
                        {
                            op.Completed = (depProgress, status) =>
                            {
                                opCompletedEvent.Set();
                            };
                            opCompletedEvent.WaitOne();
                            // Canceled or Error statuses only log a warning; migration continues
                            // with the next package.
                            if (op.Status != Windows.Foundation.AsyncStatus.Completed)
                            {
                                LogManager.Logger.Warning("警告:パッケージ拡張が失敗しました", null);
                            }
                        }
                    }

                    // Skips the "not found" log below, which is reached only when no package
                    // matched this family name.
                    continue;
                }
                LogManager.Logger.Information("参考:旧バージョンパッケージ正在いません。Win版をそのまま使用します。", null);
            }

            return migratedAppConfig;
        }

        /// <summary>
        /// アプリケーションの初期化を行う
        /// </summary>
        /// <param name="appConfig">アプリケーションコンフィグ情報</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ApplicationException">初期化が失敗している場合にスローする</exception>
        public static void Initialize(AppConfig appConfig)
        {
            if (appConfig is null)
                throw new ArgumentNullException(nameof(appConfig));

            LogManager.Logger.Information("アプリケーションの初期化を開始しました", null);

            LockFile appDataLockFile = null;

            try
            {
                appDataLockFile = new LockFile(AppData.AppDataDirectoryPath, "opration.lock");

                // 他アプリケーションの初期化が終わるまで待機する
                DateTime dt = DateTime.Now;
                // Lock(false) is polled once a second. With the 300000 ms limit the loop tries
                // about 300 times before throwing.
                while (!appDataLockFile.Lock(false))
                {
                    if ((DateTime.Now - dt).TotalMilliseconds > lockTimeoutMilliseconds)
                    {
                        throw new ApplicationException("アプリケーションの初期化が失敗しました");
                    }

                    Thread.Sleep(1000);
                }

                // Engine DLL and Python paths are set first. InitializePackages below may then
                // overwrite them with folders of installed packages.
                appConfig.SetPathToEngineDllDir();
                appConfig.SetupPythonEnvironment();

                // The deletions run before extraction, so a removed .Licenses directory can be
                // recreated by ExtractLicensesZip in the same call.
                DeleteAppDataDirectory();
                DeleteDataDirectory();
                ExtractLicensesZip();

                InitializePackages(appConfig);
            }
            finally
            {
                // 他の処理と並立しない操作が終わったので、ロックを開放
                appDataLockFile?.Dispose();
            }

            LogManager.Logger.Information("アプリケーションの初期化に成功しました", null);
        }

        /// <summary>
        /// AppDataディレクトリを削除する
        /// </summary>
        private static void DeleteAppDataDirectory()
        {
            if (Directory.Exists(AppData.ProgramDataDirectoryPath))
            {
                try
                {
                    LogManager.Logger.Information("AppDataディレクトリを削除します path : " + AppData.ProgramDataDirectoryPath, null);
                    Directory.Delete(AppData.ProgramDataDirectoryPath, true);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error("AppDataディレクトリの削除に失敗しました", ex);
                }
            }
        }

        /// <summary>
        /// Dataディレクトリを削除する
        /// </summary>
        private static void DeleteDataDirectory()
        {
            if (Directory.Exists(_dataLicensesPath))
            {
                try
                {
                    LogManager.Logger.Information("Licensesディレクトリを削除します path : " + _dataLicensesPath, null);
                    Directory.Delete(_dataLicensesPath, true);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error("Dataディレクトリの削除に失敗しました", ex);
                }
            }

            if (File.Exists(_appConfigFilePath))
            {
                try
                {
                    LogManager.Logger.Information("appConfig.jsonを削除します path : " + _appConfigFilePath, null);
                    File.Delete(_appConfigFilePath);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error("appConfig.jsonの削除に失敗しました", ex);
                }
            }
        }

        /// <summary>
        /// Licenses.zipファイルをExtractする
        /// </summary>
        private static void ExtractLicensesZip()
        {
            string zipFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), licensesZipFileName);
            // The stamp is formatted with CurrentCulture, so the saved text and the comparison
            // depend on the same culture being used on every run.
            string updatedVersion = new FileInfo(zipFilePath).LastWriteTime.ToString("yyyyMMdd_HHmmss", CultureInfo.CurrentCulture);

            string currentVersion = updatedVersion;
            string versionFilePath = Path.Combine(AppData.AppDataDirectoryPath, pyendEnvVersionFileName);
            if (File.Exists(versionFilePath))
            {
                string cv = File.ReadAllText(versionFilePath);
                if (updatedVersion == cv)
                {
                    return;
                }
            }

            LogManager.Logger.Information("Licenses.zipを展開します", null);

            // 展開用ディレクトリが存在していたら削除する
            string appLicensesFilePath = Path.Combine(AppData.AppDataDirectoryPath, licensesExtractedDirectoryName);
            if (Directory.Exists(appLicensesFilePath))
            {
                Directory.Delete(appLicensesFilePath, true);
            }

            // This ZipFile.ExtractToDirectory overload throws IOException if any target file
            // already exists. Clearing the extraction directory first lets repeated extractions
            // succeed. An exception here leaves the version file unchanged, so extraction is
            // retried on the next start.
            ZipFile.ExtractToDirectory(zipFilePath, AppData.AppDataDirectoryPath);

            // Written only after extraction succeeds, so the stamp never claims an extraction that
            // failed.
            File.WriteAllText(versionFilePath, currentVersion);
        }

        /// <summary>
        /// アプリケーション依存パッケージ情報を初期化する
        /// </summary>
        /// <param name="appConfig"></param>
        private static void InitializePackages(AppConfig appConfig)
        {
            string assemblyDirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            LogManager.Logger.Information("参考: AppDataに存在するVersion情報(%AppData%BELSAREL/BELSAREL.Belsarel-TE/BELSAREL.Belsarel-TE.mapack.dep.json)を参照し、Pacakge情報を構築します" + assemblyDirPath, null);
            // The shipped dependency file is the reference for the bundled package set. It is
            // compared with the stored BasePackages to detect an upgraded installation.
            var defaultPackages = JsonSerializer.Deserialize<AppDependencyPackages>(Path.Combine(assemblyDirPath, appDependencyFileName));
            if (appConfig.BasePackages == null)
            {
                LogManager.Logger.Information("参考: 設定ファイルからMENOU.Belsarel-TE.mapack.dep.jsonファイルを読み取る前にデフォルト値を設定する", null);
                // BasePackages and CurrentPackages are assigned the same deserialized object here
                // and in the branch below, so changes made through one are seen through the other.
                appConfig.BasePackages = defaultPackages;
                appConfig.CurrentPackages = defaultPackages;

            }
            else if (appConfig.BasePackages.ComparePackages(defaultPackages) == false)
            {
                LogManager.Logger.Information("参考: ソフトバージョンアップを検知したので、デフォルト値をバージョンアップする", null);
                appConfig.BasePackages = defaultPackages;
                appConfig.CurrentPackages = defaultPackages;
            }
            // Covers a config whose BasePackages matches the shipped file but which has no
            // CurrentPackages stored.
            if (appConfig.CurrentPackages == null)
            {
                appConfig.CurrentPackages = defaultPackages;
            }
            // Every package folder path below is built from this, so it must be set before the
            // loop.
            appConfig.CurrentPackages.PackageDirPath = _packagesDirectoryPath;

            if (Directory.Exists(_packagesDirectoryPath) == false)
            {
                Directory.CreateDirectory(_packagesDirectoryPath);
            }

            // For each installed package whose folder Packages\<Name>_<Version> (PackageDirName, where
            // 017 installs it) exists, point the matching config path at it. The config is saved
            // only when that path changed, and packages with other names are ignored.
            foreach (var package in appConfig.CurrentPackages.Packages)
            {
                if (appConfig.CurrentPackages.IsInstalled(package))
                {
                    var downloadedFilePath = Path.Combine(appConfig.CurrentPackages.PackageDirPath, package.PackageDirName);
                    if (Directory.Exists(downloadedFilePath))
                    {
                        // Only these four package names map to config paths; each updates a
                        // different property.
                        if (package.Name == winappPackEngine)
                        {
                            if (appConfig.EngineDllPath != downloadedFilePath)
                            {
                                LogManager.Logger.Information("参考: EngineDllPathをAppDataに引継ぎます" + appConfig.EngineDllPath, null);
                                appConfig.EngineDllPath = downloadedFilePath;
                                appConfig.Save();
                            }
                        }
                        else if (package.Name == winAppPackEngineCore)
                        {
                            if (appConfig.EngineCoreDllPath != downloadedFilePath)
                            {
                                LogManager.Logger.Information("参考: EngineDllPathをAppDataに引継ぎます" + appConfig.EngineDllPath, null);
                                appConfig.EngineCoreDllPath = downloadedFilePath;
                                appConfig.Save();
                            }
                        }
                        else if (package.Name == winAppPackPyEnv)
                        {
                            if (appConfig.PythonScriptsPath != downloadedFilePath)
                            {
                                LogManager.Logger.Information("参考: EngineDllPathをAppDataに引継ぎます" + appConfig.EngineDllPath, null);
                                appConfig.PythonScriptsPath = downloadedFilePath;
                                appConfig.Save();
                            }
                        }
                        else if (package.Name == winAppPackPyEnvCore)
                        {
                            if (appConfig.PythonPath != downloadedFilePath)
                            {
                                LogManager.Logger.Information("参考: EngineDllPathをAppDataに引継ぎます" + appConfig.EngineDllPath, null);
                                appConfig.PythonPath = downloadedFilePath;
                                appConfig.Save();
                            }
                        }
                    }
                }
            }

            // CurrentPackage作成時に構築したパスでは、必要なアセンブリが見つからない場合もあるので、再展開された時のパスで設定
            appConfig.CurrentPackages.ExtractPackageCompleted += (object sender, ExtractPackageCompletedEventArgs e) =>
            {
                if (e.Package.Name == winappPackEngine)
                {
                    appConfig.EngineDllPath = e.ExtractedPath;
                    appConfig.Save();
                }
                else if (e.Package.Name == winAppPackEngineCore)
                {
                    appConfig.EngineCoreDllPath = e.ExtractedPath;
                    appConfig.Save();
                }
                else if (e.Package.Name == winAppPackPyEnv)
                {
                    appConfig.PythonScriptsPath = e.ExtractedPath;
                    appConfig.Save();
                }
                else if (e.Package.Name == winAppPackPyEnvCore)
                {
                    appConfig.PythonPath = e.ExtractedPath;
                    appConfig.Save();
                }
            };

            // Saves even when the loop changed nothing, so defaults assigned above are persisted.
            appConfig.Save();
        }

        /// <summary>
        /// Runs before first use of the class, so every path field is ready when Migrate or
        /// Initialize starts.
        /// </summary>
        static AppInitializer()
        {
            _appConfigFilePath = Path.Combine(AppData.AppDataDirectoryPath, "appConfig.json");

            // This is the same .Licenses path that ExtractLicensesZip deletes and extracts into.
            _dataLicensesPath = Path.Combine(AppData.AppDataDirectoryPath, licensesExtractedDirectoryName);

            _packagesDirectoryPath = Path.Combine(AppData.AppDataDirectoryPath, "Packages");

            oldWindowsPackageName = new List<string>()
            {
                win7PackageName, win91PackageName
            };
        }
    }
}
