/*
 * Checks that two lock objects with the same folder and name exclude each other until the static
 * Cleanup deletes the lock files, after which the second one can lock.
 */
using System.IO;

namespace Belsarel.VI.App.Common.Tests
{
    public class LockFileTests
    {
        [Fact]
        public void LockHeldByOneOwnerRefusesASecondUntilCleanup()
        {
            using var temp = new TempFolder();
            var first = new LockFile(temp.Path, "project");
            var second = new LockFile(temp.Path, "project");

            Assert.True(first.Lock());
            Assert.False(second.Lock());
            // The lock file's name is the given name plus ".0" and the extension, and the info
            // stored in it gives back the name.
            Assert.Equal("project", LockFile.GetFileInfo(temp.File("project.0" + LockFile.LockFileExtension)).Name);

            LockFile.Cleanup();

            Assert.Empty(Directory.GetFiles(temp.Path));
            Assert.True(second.Lock());
            second.Dispose();
        }
    }
}
