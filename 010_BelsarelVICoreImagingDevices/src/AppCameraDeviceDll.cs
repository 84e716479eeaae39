/*
 * Walks each entry of the PATH environment variable and passes the matching directories to
 * DeviceEnvironment.AddDllSearchPath so the camera driver DLLs can be found.
 */
using System.IO;
using System;

namespace Belsarel.VI.Core.Imaging.Devices
{

    public class AppCameraDeviceDll
    {

        /// <summary>
        /// 相機驅動程式搜尋路徑
        /// </summary>
        public static void SetCameraDeviceDLLDir()
        {
            // Empty entries kept by StringSplitOptions.None match neither name and are skipped.
            string[] targetPaths = Environment.GetEnvironmentVariable("PATH").Split(';', StringSplitOptions.None);
            foreach (string d in targetPaths)
            {
                string targetDirPath = d;
                // This is a plain substring match on the whole entry, and this branch wins, so an
                // entry matching both names only goes through it.
                if (targetDirPath.Contains(DeviceEnvironment.NikonDLLName) == true)
                {
                    // The added path sits beside the matched entry: for C:\a\b it is C:\a joined
                    // with NikonBodyAdditionalDir.
                    string dir = Path.GetDirectoryName(targetDirPath);
                    if (Directory.Exists(dir) == true)
                    {
                        string path = Path.Combine(dir, DeviceEnvironment.NikonBodyAdditionalDir);
                        DeviceEnvironment.AddDllSearchPath(path);
                    }
                }
                else if (targetDirPath.Contains(string.Format("{0}.dll", DeviceEnvironment.DuvlDLLName)) == true)
                {
                    DeviceEnvironment.AddDllSearchPath(targetDirPath);
                }
            }
        }
    }
}
