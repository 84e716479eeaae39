using System;
using System.IO;
using System.Linq;

namespace Belsarel.VI.Core.Imaging
{
    /// <summary>
    /// The process search path for the vendors' native libraries.
    /// </summary>
    public static class DeviceEnvironment
    {
        /// <summary>Part of the PATH entry of the Nikon SDK.</summary>
        public const string NikonDLLName = "NikonSdk";

        /// <summary>Folder of the camera body modules, beside the Nikon SDK folder.</summary>
        public const string NikonBodyAdditionalDir = "Body";

        /// <summary>Library name (without .dll) whose PATH entry is searched too.</summary>
        public const string DuvlDLLName = "Duvl";

        /// <summary>Puts the directory first on PATH, once.</summary>
        public static void AddDllSearchPath(string directoryPath)
        {
            var path = Environment.GetEnvironmentVariable("PATH") ?? "";
            if (!path.Split(Path.PathSeparator).Contains(directoryPath))
            {
                Environment.SetEnvironmentVariable("PATH", directoryPath + Path.PathSeparator + path);
            }
        }

        /// <summary>
        /// Sets PATH to the entries of the later value followed by those of the earlier value it
        /// lost (a vendor's initialisation may rewrite PATH).
        /// </summary>
        public static void MergeEnvironmentPath(string before, string after)
        {
            var entries = (after ?? "").Split(Path.PathSeparator).Concat((before ?? "").Split(Path.PathSeparator))
                .Where(entry => entry.Length > 0).Distinct();
            Environment.SetEnvironmentVariable("PATH", string.Join(Path.PathSeparator, entries));
        }
    }
}
