/*
 * Serializable settings for one camera device that limit settings files to the .pfs extension and
 * report a default settings application path shared by all instances.
 */
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging.Basler
{
    [DataContract]
    public class BaslerImagingDeviceConfig : FileBaseImagingDeviceConfig
    {
        public override string Name { get; set; }
        public override string SupportedFileTypeFilter => "Basler Settings files (*.pfs)|*.pfs";

        public override string DefaultSettingConfigApplication => DefaultSettingConfigPath;

        internal static string DefaultSettingConfigPath
        {
            get => _defaultSupportedFileSettingApplication;
            set => _defaultSupportedFileSettingApplication = value;
        }

        /// <summary>
        /// Empty until the device manager's static constructor finds an existing file.
        /// </summary>
        private static string _defaultSupportedFileSettingApplication = "";
    }
}
