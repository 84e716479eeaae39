using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging.Omron
{
    /// <summary>
    /// Parameter for initializing <see cref="OmronImagingDevice"/>
    /// 
    /// Implements <see cref="FileBaseImagingDeviceConfig"/>
    /// </summary>
    [DataContract]
    public class OmronImagingDeviceConfig : FileBaseImagingDeviceConfig
    {
        /// <summary>
        /// Fixed install folder that is searched for the vendor's settings tool.
        /// </summary>
        private const string SentechPath = @"C:\Program Files\OMRON_SENTECH";
        private const string DefaultConfigApplication = "StViewer";
        
        public override string Name { get; set; }

        /// <summary>
        /// Device Model
        /// </summary>
        [DataMember(Name = "modelType")]
        public ModelType ModelType { get; set; }

        /// <summary>
        /// Device Id
        /// </summary>
        public ulong DeviceId { get; set; } = 0;

        private static List<string> defaultSupportedFileExtensionList = new List<string> { "exe", "bat" };
        /// <summary>
        /// Builds a file dialog filter from the extension list: "Executable Files|*.exe;*.bat".
        /// </summary>
        public override string SupportedFileTypeFilter
        {
            get
            {
                var extensionsFilterStr = "";
                foreach (var fileExtension in defaultSupportedFileExtensionList)
                {
                    if (!string.IsNullOrEmpty(extensionsFilterStr)) extensionsFilterStr += ";";
                    extensionsFilterStr += "*." + fileExtension;
                }
                return "Executable Files|" + extensionsFilterStr;
            }
        }

        /// <summary>
        /// Returns the first file under the install folder whose name contains "StViewer", or null
        /// when no file matches.
        /// </summary>
        public override string DefaultSettingConfigApplication
        {
            get
            {
                var allFiles = GetAllFiles(SentechPath);
                var filtered = allFiles.Where(file => Path.GetFileName(file).Contains(DefaultConfigApplication));
                return filtered.Any() ? filtered.First() : null;
            }
        }

        /// <summary>
        /// Called when <see cref="OmronImagingDeviceConfig"/> is deserialized.
        /// <see cref="OmronImagingDeviceConfig.DeviceId"/> is reset because it must be refreshed each time.
        /// </summary>
        /// <param name="context"></param>
        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            // DataContract deserialization runs no constructor or property initializer, so this is
            // what gives DeviceId its zero after loading.
            DeviceId = 0;
        }

        /// <summary>
        /// Initialize a new instance of <see cref="OmronImagingDeviceConfig"/>
        /// </summary>
        public OmronImagingDeviceConfig()
        {

        }

        /// <summary>
        /// Initialize a new instance of <see cref="OmronImagingDeviceConfig"/>
        /// </summary>
        public OmronImagingDeviceConfig(ModelType modelType, string deviceName)
        {
            ModelType = modelType;
            Name = deviceName;
        }
    }
}
