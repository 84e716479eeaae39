/*
 * Wraps the kernel32 RegisterApplicationRestart and UnregisterApplicationRestart functions so
 * callers can ask Windows to relaunch the process and later withdraw that request. The public
 * methods pass their arguments straight through to the private P/Invoke declarations and return
 * the native result unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace Belsarel.VI.Core.Package
{
    /// <summary>
    /// アプリケーション再起動ヘルパー。
    /// </summary>
    public static class AppRelaunchHelper
    {
        /// <summary>
        /// アプリケーション再起動要求設定。
        /// </summary>
        /// <param name="pwzCommandLine"></param>
        /// <param name="dwFlags"></param>
        /// <returns></returns>
        public static UInt32 RegisterApplicationRestart(String pwzCommandLine, RestartFlags dwFlags)
        {
            return NativeMethods.RegisterApplicationRestart2(pwzCommandLine, dwFlags);
        }

        /// <summary>
        /// アプリケーション再起動要求設定レジストリからのキー削除。
        /// </summary>
        /// <returns></returns>
        public static Int32 UnregisterApplicationRestart()
        {
            return NativeMethods.UnregisterApplicationRestart2();
        }

        [Flags]
        public enum RestartFlags : int
        {
            /// <summary>
            /// Each set bit excludes one case from automatic restart, so NONE allows restart after
            /// a crash, hang, update or reboot.
            /// </summary>
            NONE = 0,
            RESTART_NO_CRASH = 0x1,
            RESTART_NO_HANG = 0x2,
            RESTART_NO_PATCH = 0x4,
            RESTART_NO_REBOOT = 0x8
        }

        private class NativeMethods
        {
            /// <summary>
            /// CharSet.Unicode marshals the command line as UTF-16 to match the native wide-string
            /// parameter.
            /// </summary>
            [DllImport(@"kernel32.dll", EntryPoint = @"RegisterApplicationRestart", CharSet = CharSet.Unicode)]
            internal static extern UInt32 RegisterApplicationRestart2(String p0, RestartFlags p1);

            [DllImport(@"kernel32.dll", EntryPoint = @"UnregisterApplicationRestart")]
            internal static extern Int32 UnregisterApplicationRestart2();
        }
    }
}
