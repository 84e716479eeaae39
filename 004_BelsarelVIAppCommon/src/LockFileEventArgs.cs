/*
 * Carries the LockFileInfo that a LockFileWatcher reports in its Locked and Unlocked handlers; a
 * null info throws ArgumentNullException.
 */
using System;

namespace Belsarel.VI.App.Common
{
    public class LockFileEventArgs : EventArgs
    {
        public LockFileInfo FileInfo { get; private set; }



        public LockFileEventArgs(LockFileInfo fileInfo)
        {
            FileInfo = fileInfo ?? throw new ArgumentNullException(nameof(fileInfo));
        }
    }
}
