using System.Runtime.CompilerServices;
using System.Text;

namespace Belsarel.VI.Core
{
    internal static class EncodingRegistration
    {
        /// <summary>
        /// Omron settings files and the report's result list are read as Shift_JIS, a code page
        /// encoding; every part loads this assembly first, so it is registered once here.
        /// </summary>
        [ModuleInitializer]
        internal static void RegisterCodePages()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
