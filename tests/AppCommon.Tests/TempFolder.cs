/*
 * Gives each test a new folder with a unique name under the system temp folder, builds paths
 * inside it, and deletes the folder with its contents on dispose.
 */
using System;
using System.IO;

namespace Belsarel.VI.App.Common.Tests
{
    /// <summary>A folder under the system temp folder, deleted on dispose.</summary>
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "appcommon-" + Guid.NewGuid().ToString("N"));

        public TempFolder() => Directory.CreateDirectory(Path);

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            // Only an IOException is caught, so disposing doesn't fail the test for it.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
