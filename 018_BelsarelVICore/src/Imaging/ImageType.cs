/*
 * Image type stored under the data-contract names "id" and "name", whichever serializer writes it.
 */
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging
{
    [DataContract]
    public class ImageType : IImageType
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
