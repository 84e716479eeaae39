using System;

namespace Belsarel.VI.Core.Logging
{
    /// <summary>
    /// Logger used by every part through <see cref="LogManager.Logger"/>.
    /// </summary>
    public interface ILogger
    {
        /// <summary>Directory the log files are written to (null when the logger writes no file).</summary>
        string OutputDirectoryPath { get; }

        void Debug(string message, Exception ex = null);

        void Information(string message, Exception ex = null);

        void Warning(string message, Exception ex = null);

        void Error(string message, Exception ex = null);

        void Error(VILogMessageCode code, Exception ex);

        void Log(LogEntry entry);
    }
}
