/*
 * Checks that a watcher on one file raises Changed with that file's full path when text is
 * appended. The handler sets an event that the test waits on for up to five seconds.
 */
using System.IO;
using System.Threading;

namespace Belsarel.VI.App.Common.Tests
{
    public class WatcherTests
    {
        [Fact]
        public void FileEditWatcherReportsAChange()
        {
            using var temp = new TempFolder();
            var path = temp.File("project.json");
            File.WriteAllText(path, "{}");
            using var changed = new ManualResetEventSlim();
            using var watcher = new FileEditWatcher(path);
            watcher.Changed += (sender, e) => { if (e.FullPath == path) changed.Set(); };
            watcher.Start();

            File.AppendAllText(path, " ");

            // Wait returns false on timeout, so a missing event fails the test and does not hang
            // it.
            Assert.True(changed.Wait(5000));
        }
    }
}
