/*
 * Holds license settings and registration details as plain get/set properties with no validation
 * or logic of its own, so each value is exactly what a caller last assigned; the Action, SKU and
 * Online types come from the core licensing namespace.
 */
using System;
using Belsarel.VI.Core.Licensing;

namespace Belsarel.VI.App.Common.Components.Model.Licensing
{
    public class LicenseConfig
    {
        public LicenseAction Action { get; set; }

        public bool AllowTrial { get; set; }

        public bool IsValid { get; set; }

        public string Code { get; set; }

        public Skus SKU { get; set; }

        public string Identity { get; set; }

        public string ProductVersion { get; set; }

        public string HW { get; set; }

        public string OS { get; set; }

        public string User { get; set; }

        public string Machine { get; set; }

        public string FamilyName { get; set; }

        public string GivenName { get; set; }

        public string Email { get; set; }

        public string Company { get; set; }

        public Onlines Online { get; set; }
    }
}
