/*
 * Prepares the process once for loading the native engine: it registers a dependency folder beside
 * this assembly as a DLL search directory and adds it to PATH, then hands the native side a
 * managed logging callback.
 */
using Belsarel.VI.Core.Logging;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

internal static class NativeInitializer
{
    private static bool IsInitialized;

    /// <summary>
    /// DLLの検索場所を設定し、ネイティブ側のロガーを登録します。
    /// </summary>
    public static void EnsureInitialized()
    {
        // The flag is set only after both steps succeed, so a failed attempt is retried on the
        // next call.
        if (!IsInitialized)
        {
            LoadNativeLibraryPath();
            NativeLogBridge.Initialize();

            IsInitialized = true;
        }
    }

    private static void LoadNativeLibraryPath()
    {
        // The base folder is NativeDependencies next to the executing assembly; if it does not
        // exist, nothing is changed.
        string dependDirectory =
            Path.Combine(
                Path.GetFullPath(
                    Path.GetDirectoryName(
                        Assembly.GetExecutingAssembly().Location)),
            "NativeDependencies");

        string pathString;
        // Every path through the body ends in break, so it runs at most once.
        while (Directory.Exists(dependDirectory))
        {
            LogManager.Logger.Information($"LibraryLoader: Native Dependency Directory, {dependDirectory}");

            string oldPathString = Environment.GetEnvironmentVariable("PATH");

            var dependentPaths =
                new string[] { dependDirectory, "Ocr.OpenCvSharp", "x64", "Contribs", "opencv_world341.dll" };
            // The last segment is a file name, so GetDirectoryName yields the folder that contains
            // it.
            pathString = Path.GetDirectoryName(Path.Combine(dependentPaths));

            // A plain substring test against PATH; if the folder already appears, neither the
            // search directories nor PATH are changed.
            if (!oldPathString.Contains(pathString))
                LogManager.Logger.Information($"LibraryLoader: Add DLL Import Search Directory, {pathString}");
            else
            {
                break;
            }

            NativeDllDirectories.AddDllDirectory(pathString);

            // Prepending puts the folder ahead of existing PATH entries for libraries resolved
            // through PATH.
            Environment.SetEnvironmentVariable("PATH", pathString + ";" + oldPathString);
            break;
        }
    }

    private static class NativeDllDirectories
    {
        [DllImport("kernel32", EntryPoint = "SetDefaultDllDirectories", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultDllDirectories(uint p0);

        [DllImport("kernel32", EntryPoint = "AddDllDirectory", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr AddDllDirectory(string p0);
    }
}
