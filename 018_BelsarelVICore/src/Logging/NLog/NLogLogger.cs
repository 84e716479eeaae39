/*
 * Builds a private NLog factory whose only rule sends every level to one file target in the given
 * directory, then translates each LogEntry severity to an NLog level when logging.
 */
using System;
using System.IO;
using NLog.Config;
using NLog.Targets;

namespace Belsarel.VI.Core.Logging.NLog
{
    /// <summary>
    /// Logger over NLog writing one log file a day into <see cref="OutputDirectoryPath"/>.
    /// </summary>
    public class NLogLogger : LoggerBase
    {
        private readonly global::NLog.Logger _logger;

        /// <param name="name">Logger name; null gives the default name.</param>
        /// <param name="outputDirectoryPath">Directory of the log files.</param>
        public NLogLogger(string name, string outputDirectoryPath)
        {
            OutputDirectoryPath = outputDirectoryPath;
            // Creates the directory and any missing parents; an existing one is left as is.
            Directory.CreateDirectory(OutputDirectoryPath);
            var config = new LoggingConfiguration();
            // ${shortdate} in the name starts a new file each day; KeepFileOpen false opens and
            // closes the file for each write.
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(OutputDirectoryPath, "${shortdate}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${message}${onexception: ${exception:format=tostring}}",
                KeepFileOpen = false
            };
            config.AddRuleForAllLevels(file);
            // A separate factory instead of NLog's global one, so this configuration changes no
            // other NLog logger.
            var factory = new global::NLog.LogFactory { Configuration = config };
            // A null name becomes "Belsarel".
            _logger = factory.GetLogger(name ?? "Belsarel");
        }

        public override string OutputDirectoryPath { get; }

        public override void Log(LogEntry entry)
        {
            // Error and any number outside the three named severities log at Error.
            var level = entry.Severity switch
            {
                LogSeverity.Debug => global::NLog.LogLevel.Debug,
                LogSeverity.Information => global::NLog.LogLevel.Info,
                LogSeverity.Warning => global::NLog.LogLevel.Warn,
                _ => global::NLog.LogLevel.Error
            };
            _logger.Log(level, entry.Exception, entry.Message);
        }
    }
}
