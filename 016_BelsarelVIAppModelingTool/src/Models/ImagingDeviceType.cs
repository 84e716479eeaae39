namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// Types of imaging devices.
    /// </summary>
    public enum ImagingDeviceType
    {
        /// <summary>
        /// Windows Capture Device.
        /// </summary>
        WindowsCaptureDevice,

        /// <summary>
        /// Nikon devices.
        /// </summary>
        Nikon
    }
}
