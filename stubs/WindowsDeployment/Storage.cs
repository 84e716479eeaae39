// Stand-in for Windows.Storage (ApplicationData.Current.LocalCacheFolder): a plain stand-in, called members only.
// This machine runs no packaged app, so the local cache folder is a LocalCache folder under the
// user's local application data.
using System;
using System.IO;

namespace Windows.Storage
{
    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalCacheFolder { get; } = new StorageFolder(
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LocalCache"));
    }
}
