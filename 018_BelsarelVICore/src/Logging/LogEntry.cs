using System;

namespace Belsarel.VI.Core.Logging
{
    /// <summary>
    /// One log message. The native log bridges pass their own severity enums (same numbers as
    /// <see cref="LogSeverity"/>), so the severity is taken from any enum value.
    /// </summary>
    public class LogEntry
    {
        public LogEntry(Enum severity, string message, Exception exception = null)
        {
            Severity = (LogSeverity)Convert.ToInt32(severity);
            Message = message;
            Exception = exception;
        }

        public LogSeverity Severity { get; }

        public string Message { get; }

        public Exception Exception { get; }
    }
}
