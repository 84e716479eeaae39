/*
 * Contract of a video capture manager: device list and initialisation.
 */
using System.Collections.Generic;

namespace Belsarel.VI.Core.Imaging.VideoCapture
{
    public interface IDeviceManager
    {
        IList<IDevice> Devices { get; }

        void Initialize();
    }
}
