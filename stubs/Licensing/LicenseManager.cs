// Stand-in for Belsarel.VI.Core.Licensing.LicenseManager and the licence server: a plain stand-in that
// always refuses. No licence file is ever valid and every online call answers 403 Forbidden.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Belsarel.VI.Core.Licensing
{
    public static class LicenseManager
    {
        public static Guid Code { get; private set; }

        public static DateTime? To { get; private set; }

        public static Types Type { get; private set; }

        public static Statuses Status { get; private set; }

        public static bool RequireShutdown { get; set; }

        /// <summary>Finds no valid licence, whatever the folder holds.</summary>
        public static void LoadFile(string directory, string fileName = null, string backupFileName = null, bool localOnly = false)
        {
            Code = Guid.Empty;
            To = null;
            Type = Types.Undefined;
        }

        public static FileStatuses Validate()
        {
            return FileStatuses.Error;
        }

        public static void DeactivateFile()
        {
            Code = Guid.Empty;
            To = null;
        }

        public static Task<HttpResponseMessage> OnlineActivate(License license) => Forbidden();

        public static Task<HttpResponseMessage> OnlineDeactivate(License license) => Forbidden();

        public static Task<HttpResponseMessage> RequestCreate(License license) => Forbidden();

        public static Task<HttpResponseMessage> Reload(License license) => Forbidden();

        private static Task<HttpResponseMessage> Forbidden()
        {
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.Forbidden) { ReasonPhrase = "Forbidden" });
        }
    }
}
