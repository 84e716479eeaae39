/*
 * Global logger holder; output goes to standard error until Logger is replaced.
 */
namespace Belsarel.VI.Core.Logging
{
    public static class LogManager
    {
        public static ILogger Logger { get; set; } = new ConsoleLogger();
    }
}
