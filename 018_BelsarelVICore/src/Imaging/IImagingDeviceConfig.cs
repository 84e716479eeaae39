/*
 * Settings every camera config carries: a display name and capture timeout.
 */
namespace Belsarel.VI.Core.Imaging
{
    public interface IImagingDeviceConfig
    {
        string Name { get; set; }

        /// <summary>Milliseconds.</summary>
        int Timeout { get; set; }
    }
}
