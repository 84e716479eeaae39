/*
 * Gives application-wide paths and versions from the entry assembly and the process environment,
 * and maps paths under the local application data folder to their per-package location. The
 * directory and version properties are recomputed on each read. GetRealAppDataDirectoryPath first
 * asks wsl whether the path converts and returns it unchanged if so. Otherwise it tries the
 * package's LocalCache copy and falls back to the given path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.Common
{
    public static class AppData
    {
        /// <summary>
        /// The folder is LocalApplicationData plus the entry assembly's company and title
        /// attributes; if either attribute is absent, the null cast result makes the member access
        /// throw NullReferenceException.
        /// </summary>
        public static string AppDataDirectoryPath => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyCompanyAttribute))).Company, ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyTitleAttribute))).Title);
        public static string ProgramDataDirectoryPath => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyCompanyAttribute))).Company, ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyTitleAttribute))).Title);

        public static char LocalSystemPathDelimiter => Path.DirectorySeparatorChar;

        public static Version AppVersion => Assembly.GetEntryAssembly().GetName().Version;

        public static Version MsixPackageVersion
        {
            get
            {
                try
                {
                    var execDirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    LogManager.Logger.Information("execDirPath: " + execDirPath, null);
                    // The manifest is looked for one folder above the executing assembly's folder.
                    var manifestFileName = Path.Combine(execDirPath, "..", "AppxManifest.xml");
                    LogManager.Logger.Information("manifestFileName: " + manifestFileName, null);
                    if (File.Exists(manifestFileName))
                    {
                        // Element and attribute are matched by local name, so the XML namespace is
                        // ignored; the first Identity element's Version value must parse as a
                        // Version.
                        return new Version(XDocument.Load(manifestFileName).Descendants().First(e => e.Name.LocalName == "Identity").Attributes().First(a => a.Name.LocalName == "Version").Value);
                    }
                    else
                    {
                        return new Version(0, 0, 0, 0);
                    }
                }
                catch (Exception e)
                {
                    // A missing manifest and any failure, such as no Identity element or an
                    // unparsable version, both give 0.0.0.0.
                    LogManager.Logger.Error("Failed on get Version.", e);
                    return new Version(0, 0, 0, 0);
                }
            }
        }

        public static string GetRealAppDataDirectoryPath(string targetPath)
        {
            if (string.IsNullOrEmpty(targetPath))
            {
                return targetPath;
            }

            bool isVirtual = false;

            // The command is wsl -e wslpath -u, with the path passed as its own argument. The call
            // blocks until the process exits, and only its exit code is used.
            using (Process convertVirtualPathProc = new Process())
            {
                convertVirtualPathProc.StartInfo = new ProcessStartInfo("wsl")
                {
                    Arguments = "",
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                };

                convertVirtualPathProc.StartInfo.ArgumentList.Add("-e");
                convertVirtualPathProc.StartInfo.ArgumentList.Add("wslpath");
                convertVirtualPathProc.StartInfo.ArgumentList.Add("-u");
                convertVirtualPathProc.StartInfo.ArgumentList.Add(targetPath);

                try
                {
                convertVirtualPathProc.Start();
                convertVirtualPathProc.WaitForExit();

                if (convertVirtualPathProc.ExitCode == 0)
                {
                    isVirtual = true;
                }
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    // wsl is Windows-only: where it cannot start, the path goes on as when wsl fails.
                    LogManager.Logger.Debug("wsl not started: " + e.Message);
                }

            }

            // Exit code 0 sends the path back unchanged; a non-zero code, or a wsl that cannot
            // start, goes on to the mapping below.
            if (isVirtual)
            {
                LogManager.Logger.Debug("not virtual:" + targetPath);
                return targetPath;
            }

            var localdataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            LogManager.Logger.Debug("localdataPath:" + localdataPath);

            // The match is ordinal and case-sensitive and may be anywhere in targetPath, while the
            // removal always drops the first localdataPath.Length characters.
            if (targetPath.IndexOf(localdataPath, StringComparison.Ordinal) >= 0)
            {
                // For example, with local data at C:\Data\Local, the path
                // C:\Data\Local\Co\App\log.txt leaves Co\App\log.txt once the separator is
                // stripped, and is mapped to LocalCache\Local\Co\App\log.txt.
                string afterPath = targetPath.Remove(0, localdataPath.Length);

                if (afterPath.StartsWith(Path.DirectorySeparatorChar.ToString() ?? "", StringComparison.Ordinal))
                {
                    afterPath = afterPath.Remove(0, 1);
                }

                string virtualPath = Windows.Storage.ApplicationData.Current.LocalCacheFolder.Path;
                LogManager.Logger.Debug("virtualPath:" + virtualPath);
                string convertPath = Path.Combine(virtualPath, "Local", afterPath);
                LogManager.Logger.Debug("convertPath:" + convertPath);
                // The mapped path is used only if a file or folder exists there; otherwise the
                // given path comes back.
                if (Directory.Exists(convertPath) || File.Exists(convertPath))
                {
                    return convertPath;
                }
                else
                {
                    LogManager.Logger.Debug("virtual not exist: " + targetPath);
                }
            }

            return targetPath;
        }

    }
}
