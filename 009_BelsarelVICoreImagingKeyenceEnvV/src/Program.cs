/*
 * Calls KglSystem.initialize once, then exits with code zero.
 */
using Keyence.NET;

namespace Belsarel.VI.Core.Imaging.Keyence.EnvValidator
{
    class Program
    {
        static int Main()
        {
            KglSystem.initialize();

            // Reached only if initialization did not throw.
            return 0;
        }
    }
}
