using System.Runtime.CompilerServices;
using System.Text;

namespace Belsarel.VI.Core.Imaging.Omron
{
    internal static class EncodingRegistration
    {
        /// <summary>Settings files are read as Shift_JIS, a code page encoding.</summary>
        [ModuleInitializer]
        internal static void RegisterCodePages()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
