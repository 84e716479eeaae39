// Stand-in for Prism.Logging (Prism 7): plain stand-in, writes navigation failures to the trace output.
using System;
using System.Diagnostics;

namespace Prism.Logging
{
    internal static class NavigationLog
    {
        public static void Failed(string regionName, string target, Exception error)
        {
            Trace.WriteLine("Navigation of region " + regionName + " to " + target + " failed: " + error);
        }
    }
}
