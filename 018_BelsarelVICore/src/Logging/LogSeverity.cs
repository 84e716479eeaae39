namespace Belsarel.VI.Core.Logging
{
    /// <summary>Severity of a <see cref="LogEntry"/>; the native bridges pass the same numbers.</summary>
    public enum LogSeverity
    {
        Debug = 0,
        Information = 1,
        Warning = 2,
        Error = 3
    }
}
