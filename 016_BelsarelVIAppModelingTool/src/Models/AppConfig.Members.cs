using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// The editing session's mode and the DLL search directories of the engines and Python.
    /// </summary>
    public partial class AppConfig
    {
        /// <summary>
        /// The mode the project editor was opened in; not saved.
        /// </summary>
        [IgnoreDataMember]
        public EditProjectMode EditProjectMode { get; set; } = EditProjectMode.All;

        /// <summary>
        /// True for the modes in which only annotations are worked on (EditProjectModeManager's flag).
        /// </summary>
        [IgnoreDataMember]
        public bool IsAnnotationOnly => new EditProjectModeManager(EditProjectMode).IsAnnotationOnly;

        private const uint LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;

        /// <summary>
        /// Adds the directory of a DLL path (or the path itself when it is a directory) to the DLL
        /// search path, removing the directory added before under <paramref name="previous"/>.
        /// Returns the handle of the added directory, or IntPtr.Zero when none was added. Only
        /// Windows has these search directories; elsewhere nothing is added.
        /// </summary>
        private IntPtr SetupDllDirectory(string path, IntPtr previous)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return IntPtr.Zero;
            }
            if (previous != IntPtr.Zero)
            {
                NativeMethods.RemoveDllDirectory(previous);
            }
            if (string.IsNullOrEmpty(path))
            {
                return IntPtr.Zero;
            }
            var directory = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            if (!Directory.Exists(directory))
            {
                return IntPtr.Zero;
            }
            NativeMethods.SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);
            var cookie = NativeMethods.AddDllDirectory(Path.GetFullPath(directory));
            if (cookie == IntPtr.Zero)
            {
                LogManager.Logger.Warning($"[SetupDllDirectory] add failed : {directory}", null);
            }
            return cookie;
        }
    }
}
