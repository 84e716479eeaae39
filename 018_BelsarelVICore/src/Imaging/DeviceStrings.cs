/*
 * Fixed English texts, one for each vendor's camera manager, logged when that vendor's cameras
 * fail to be initialised or searched; the two Nikon texts each name a single camera model, D810 or
 * D5200.
 */
namespace Belsarel.VI.Core.Imaging
{
    /// <summary>Messages logged when a vendor's cameras cannot be searched.</summary>
    public static class DeviceStrings
    {
        public static string NikonDeviceManagerDefaultInitFailed => "The Nikon D810 camera could not be initialized.";

        public static string NikonDeviceManagerAltInitFailed => "The Nikon D5200 camera could not be initialized.";

        public static string OmronDeviceManagerInitFailed => "The Omron Sentech cameras could not be searched.";

        public static string KeyenceDeviceManagerInitFailed => "The Keyence cameras could not be searched.";

        public static string BaslerDeviceManagerInitFailed => "The Basler cameras could not be searched.";
    }
}
