using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging
{
    /// <summary>
    /// A config whose device settings come from a vendor settings file. The file's content travels
    /// with the config, and <see cref="GetDeviceConfigFilePath"/> writes it to a temporary file
    /// that the caller deletes after use.
    /// </summary>
    [DataContract]
    public abstract class FileBaseImagingDeviceConfig : ImagingDeviceConfig
    {
        public abstract override string Name { get; set; }

        public abstract string SupportedFileTypeFilter { get; }

        /// <summary>The vendor's settings program, or null when it is not installed.</summary>
        public abstract string DefaultSettingConfigApplication { get; }

        [DataMember(Name = "deviceConfigFileName")]
        public string DeviceConfigFileName { get; set; }

        [DataMember(Name = "deviceConfigFileContent")]
        private byte[] DeviceConfigFileContent { get; set; }

        [DataMember(Name = "deviceSettingAppFilePath")]
        private string _deviceSettingAppFilePath;

        public string DeviceSettingAppFilePath
        {
            get => _deviceSettingAppFilePath ?? DefaultSettingConfigApplication;
            set => _deviceSettingAppFilePath = value;
        }

        /// <summary>Takes the file's name and content; null clears them.</summary>
        public void SetDeviceConfigFile(string filePath)
        {
            DeviceConfigFileName = filePath == null ? null : Path.GetFileName(filePath);
            DeviceConfigFileContent = filePath == null ? null : File.ReadAllBytes(filePath);
        }

        /// <summary>A new temporary file with the settings (same extension), or null when there are none.</summary>
        public string GetDeviceConfigFilePath()
        {
            if (DeviceConfigFileContent == null)
            {
                return null;
            }
            var filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(DeviceConfigFileName));
            File.WriteAllBytes(filePath, DeviceConfigFileContent);
            return filePath;
        }

        /// <summary>Every file under the directory, or none when it does not exist.</summary>
        protected static IEnumerable<string> GetAllFiles(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                return Enumerable.Empty<string>();
            }
            return Directory.EnumerateFiles(directoryPath, "*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true });
        }
    }
}
