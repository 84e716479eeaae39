/*
 * Base data-contract camera config; one built with new starts with a 5000 ms timeout.
 */
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging
{
    [DataContract]
    public class ImagingDeviceConfig : IImagingDeviceConfig
    {
        [DataMember(Name = "name")]
        public virtual string Name { get; set; }

        [DataMember(Name = "timeout")]
        public int Timeout { get; set; } = 5000;
    }
}
