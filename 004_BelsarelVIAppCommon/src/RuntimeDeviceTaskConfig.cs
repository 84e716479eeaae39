/*
 * Names the device and batch size for one task. A new instance defaults to the first available
 * device whose name contains GPU, otherwise the first containing CPU. The constructor throws
 * InvalidOperationException if neither exists.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common
{
    [DataContract()]
    public class RuntimeDeviceTaskConfig
    {
        [DataMember(Name = "taskName")]
        public string TaskName { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        [DataMember(Name = "batchSize")]
        public uint BatchSize { get; set; } = 1u;


        public RuntimeDeviceTaskConfig()
        {
            if (GPUDeviceInformation.AvailableDevices.Any(device => device.Contains(DeviceType.GPU.ToString())))
            {
                DeviceName = GPUDeviceInformation.AvailableDevices.First(device => device.Contains(DeviceType.GPU.ToString()));
            }
            else
            {
                DeviceName = GPUDeviceInformation.AvailableDevices.First(device => device.Contains(DeviceType.CPU.ToString()));
            }
        }
    }
}
