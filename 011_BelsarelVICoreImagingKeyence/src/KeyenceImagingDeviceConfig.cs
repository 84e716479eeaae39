/*
 * Holds the serializable settings for one camera on top of the file-based device config. These are
 * its model type, its enumeration index and whether the parameter-set sequence is used. It also
 * supplies the file dialog filter for its backup files and looks for the editor program in the
 * install folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging.Keyence
{
    [DataContract]
    public class KeyenceImagingDeviceConfig : FileBaseImagingDeviceConfig
    {
        private const string machineName = @"C:\Program Files\KEYENCE";
        private const string softwareName = "VJ Editor";

        private static List<string> SupportedFileTypes = new List<string>
        {
            "VJ_conf",
            "TXT_conf"
        };


        public override string Name { get; set; }

        [DataMember(Name = "modelType")]
        public ModelType ModelType { get; set; }   
        public ulong DeviceId { get; set; }

        [DataMember(Name = "parameterSetSequenceEnable")]
        public bool ParameterSetSequenceEnable { get; set; } = false;

        
        /// <summary>
        /// With the two listed types this yields "Keyence Backup File|*.VJ_conf;*.TXT_conf".
        /// </summary>
        public override string SupportedFileTypeFilter
        {
            get
            {
                var filter = "";
                foreach (var fileType in SupportedFileTypes)
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter += ";";
                    }
                    filter += "*." + fileType;
                }
                return "Keyence Backup File|" + filter;
            }
        }

        public override string DefaultSettingConfigApplication
        {
            get
            {
                // Searches the files that GetAllFiles returns for the install folder. It gives the
                // first whose file name contains softwareName, or null when none matches.
                var allFiles = GetAllFiles(machineName);
                var softwareFiles = allFiles.Where(file => Path.GetFileName(file).Contains(softwareName));   // "VJ Editor"
                if (softwareFiles.Any())
                {
                    return softwareFiles.First();
                }
                else
                {
                    return null;
                }
            }
        }

        public KeyenceImagingDeviceConfig()
        {

        }

        public KeyenceImagingDeviceConfig(ModelType modelType)
        {
            this.ModelType = modelType;
        }

        /// <summary>
        /// DeviceId has no DataMember, so it is never read from data. Clearing it before
        /// deserialization leaves it at 0 until the manager assigns an index.
        /// </summary>
        [OnDeserializing]
        void OnDeserializing(StreamingContext sc)
        {
            this.DeviceId = 0;
        }
    }
}
