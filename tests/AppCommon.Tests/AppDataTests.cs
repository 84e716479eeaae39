/*
 * Checks that resolving the real location of a folder under the user's local application data
 * returns the path unchanged.
 */
using System;
using System.IO;

namespace Belsarel.VI.App.Common.Tests
{
    public class AppDataTests
    {
        [Fact]
        public void RealPathOfAFolderWithNoRedirectedCopyIsThePathItself()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belsarel", "python");

            Assert.Equal(path, AppData.GetRealAppDataDirectoryPath(path));
        }
    }
}
