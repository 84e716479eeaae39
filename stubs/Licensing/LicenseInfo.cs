// Stand-in for Belsarel.VI.Core.Licensing.LicenseInfo: a plain stand-in that reads no expiry date.
using System.IO;

namespace Belsarel.VI.Core.Licensing
{
    public static class LicenseInfo
    {
        private const string RuntimeLicenseFileName = "runtimeLicense.lic";

        public static string GetRuntimeLicenseFilePath(string directoryPath)
        {
            return Path.Combine(directoryPath, RuntimeLicenseFileName);
        }

        public static System.DateTime? GetLicenseExpirationDate(string licenseFilePath, bool checkOnline)
        {
            return null;
        }
    }
}
