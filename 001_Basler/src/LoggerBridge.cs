/*
 * Routes log messages emitted by the native library into LogManager. RegisterLogger hands the
 * native side a callback, and that callback wraps each severity and text in a LogEntry.
 */
using System.Runtime.InteropServices;
using Belsarel.VI.Core.Imaging.Basler;
using Belsarel.VI.Core.Logging;

internal static class LoggerBridge
{
    public static void RegisterLogger()
    {
        NativeLogging.Logger_SetLogger(Logger);
    }

    /// <summary>
    /// Held in a static field so the delegate stays reachable for as long as native code may call
    /// the function pointer made from it.
    /// </summary>
    private static NativeLogging.LogCallback Logger = ForwardLog;

    private static void ForwardLog(NativeLogging.LogSeverity logType, string message)
    {
        LogManager.Logger.Log(new LogEntry(logType, message));
    }

    private static class NativeLogging
    {
        [DllImport(Constants.FilePath_Native, CharSet = CharSet.Ansi)]
        internal static extern void Logger_SetLogger(
            [MarshalAs(UnmanagedType.FunctionPtr)] LogCallback logger);

        internal enum LogSeverity
        {
            Debug = 0,
            Information = 1,
            Warning = 2,
            Error = 3
        }

        [UnmanagedFunctionPointer(Constants.CallingConvention_Native, CharSet = CharSet.Ansi)]
        internal delegate void LogCallback(LogSeverity logType, [MarshalAs(UnmanagedType.LPStr)] string message);
    }
}
