using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging.Nikon
{
    /// <summary>
    /// Config of a Nikon camera of one model. Its settings file holds "Name=Value" lines.
    /// </summary>
    [DataContract]
    public class NikonImagingDeviceConfig : FileBaseImagingDeviceConfig
    {
        public override string Name { get; set; }

        [DataMember(Name = "modelType")]
        public ModelType ModelType { get; set; }

        public override string SupportedFileTypeFilter => "Nikon Settings files (*.txt)|*.txt";

        public override string DefaultSettingConfigApplication => null;

        public NikonImagingDeviceConfig()
        {
        }

        public NikonImagingDeviceConfig(ModelType modelType)
        {
            ModelType = modelType;
        }
    }
}
