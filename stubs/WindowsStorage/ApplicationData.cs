// Stand-in for WinRT Windows.Storage.ApplicationData and StorageFolder: a plain stand-in.
// The process has no MSIX package here, so the local cache folder is a folder under the
// user's local application data that holds nothing the packaged app would have redirected.
using System;
using System.IO;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalCacheFolder { get; } = new StorageFolder(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LocalCache"));
    }

    public sealed class StorageFolder
    {
        public StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
