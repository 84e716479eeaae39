// Stand-in for Belsarel.VI.Core.Licensing.License: a plain stand-in holding the request fields callers set.
using System;

namespace Belsarel.VI.Core.Licensing
{
    public class License
    {
        public Guid Code { get; set; }

        public string FamilyName { get; set; }

        public string GivenName { get; set; }

        public string Email { get; set; }

        public string Company { get; set; }

        public Onlines Online { get; set; }

        public static License CreateLocalRequest()
        {
            return new License { Online = Onlines.Online };
        }
    }
}
