/*
 * Each level method wraps its message and exception in a LogEntry of the matching severity and
 * passes it to the single abstract Log, so a subclass only decides where entries go.
 */
using System;

namespace Belsarel.VI.Core.Logging
{
    /// <summary>Maps the level methods onto <see cref="Log(LogEntry)"/>.</summary>
    public abstract class LoggerBase : ILogger
    {
        /// <summary>
        /// No log directory by default; a logger that writes files overrides it.
        /// </summary>
        public virtual string OutputDirectoryPath => null;

        public void Debug(string message, Exception ex = null) => Log(new LogEntry(LogSeverity.Debug, message, ex));

        public void Information(string message, Exception ex = null) => Log(new LogEntry(LogSeverity.Information, message, ex));

        public void Warning(string message, Exception ex = null) => Log(new LogEntry(LogSeverity.Warning, message, ex));

        public void Error(string message, Exception ex = null) => Log(new LogEntry(LogSeverity.Error, message, ex));

        /// <summary>
        /// The enum name becomes the message text, e.g. E305001 logs as "E305001", not the bare
        /// number.
        /// </summary>
        public void Error(VILogMessageCode code, Exception ex) => Log(new LogEntry(LogSeverity.Error, code.ToString(), ex));

        public abstract void Log(LogEntry entry);
    }

    /// <summary>The default logger until the program sets its own: writes to standard error.</summary>
    public class ConsoleLogger : LoggerBase
    {
        public override void Log(LogEntry entry)
        {
            // The exception's ToString (type, message, stack) follows after a space, or nothing is
            // appended; e.g. "[Warning] text".
            Console.Error.WriteLine($"[{entry.Severity}] {entry.Message}{(entry.Exception == null ? "" : " " + entry.Exception)}");
        }
    }
}
