/*
 * Contract of a vendor camera manager: device list and initialisation.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Imaging
{
    public interface IImagingDeviceManager
    {
        IList<IImagingDevice> Devices { get; }

        void Initialize();
    }
}
