// Stand-in for Windows.Devices.Enumeration (WinRT): a plain stand-in that finds one video capture
// device.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Devices.Enumeration
{
    public enum DeviceClass { All, AudioCapture, AudioRender, PortableStorageDevice, VideoCapture }

    public class DeviceInformation
    {
        public string Id { get; internal set; }

        public string Name { get; internal set; }

        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(DeviceClass deviceClass)
        {
            IReadOnlyList<DeviceInformation> devices = deviceClass == DeviceClass.VideoCapture || deviceClass == DeviceClass.All
                ? new[] { new DeviceInformation { Id = Media.Capture.Frames.MediaFrameSourceGroup.CameraId, Name = Media.Capture.Frames.MediaFrameSourceGroup.CameraName } }
                : new DeviceInformation[0];
            return Task.FromResult(devices);
        }
    }
}
