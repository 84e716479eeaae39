/*
 * Routes log messages from native code into the managed logger and echoes each one to standard
 * error with a severity prefix.
 */
using Belsarel.VI.Core.Logging;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// .net logger interface for native
/// </summary>
internal static class NativeLogBridge
{
    public static void Initialize()
    {
        // Registers the callback with the native library; NativeInitializer.EnsureInitialized
        // calls this.
        NativeLogging.Logger_SetLogger(DotNetLogger);
    }

    /// <summary>
    /// Held in a static field so the delegate stays reachable for as long as native code may call
    /// it through the marshalled function pointer.
    /// </summary>
    private static NativeLogging.LogCallback DotNetLogger =
        (logType, message) =>
        {
            LogManager.Logger.Log(new LogEntry(logType, message, null));

            switch (logType)
            {
                case NativeLogging.LogSeverity.Information:
                    Console.Error.WriteLine($"[Info] {message}");
                    break;
                case NativeLogging.LogSeverity.Warning:
                    Console.Error.WriteLine($"[Warning] {message}");
                    break;
                case NativeLogging.LogSeverity.Error:
                    Console.Error.WriteLine($"[Error] {message}");
                    break;
                // Debug and any unrecognized severity value both print with the Debug prefix.
                case NativeLogging.LogSeverity.Debug:
                default:
                    Console.Error.WriteLine($"[Debug] {message}");
                    break;
            }
        };

    private static class NativeLogging
    {
        [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "Logger_SetLogger", CharSet = CharSet.Ansi)]
        internal static extern void Logger_SetLogger(
            [MarshalAs(UnmanagedType.FunctionPtr)] LogCallback logger);

        internal enum LogSeverity : int
        {
            Debug = 0,
            Information = 1,
            Warning = 2,
            Error = 3,
        }

        /// <summary>
        /// Cdecl with an ANSI string, so the native side must call back using the same convention
        /// and pass a narrow character string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal delegate void LogCallback(LogSeverity logType, [MarshalAs(UnmanagedType.LPStr)] string message);
    }
}
