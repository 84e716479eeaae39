/*
 * Holds the shared native library name for the P/Invoke declarations and the calling convention
 * for the log callback.
 */
using System.Runtime.InteropServices;

namespace Belsarel.VI.Core.Imaging.Basler
{
    internal static class Constants
    {
        public const string FilePath_Native = "Belsarel.VI.Core.Imaging.Basler.Native";
        public const CallingConvention CallingConvention_Native = CallingConvention.Cdecl;
    }
}
