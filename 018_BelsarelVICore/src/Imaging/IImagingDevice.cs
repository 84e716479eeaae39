using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Imaging
{
    /// <summary>
    /// A camera: started, captured from and stopped by the parts that use it.
    /// </summary>
    public interface IImagingDevice : IDisposable
    {
        string Name { get; }

        IImagingDeviceConfig Config { get; }

        bool IsStartedCapturing { get; }

        IEnumerable<IImageType> MultiCaptureImageTypes { get; }

        void StartCapturing();

        void StopCapturing();

        IImage Capture();

        Dictionary<IImageType, IImage> MultiCapture(IEnumerable<IImageType> imageTypes);

        /// <summary>Captures with the device's current parameters (no image types given).</summary>
        Dictionary<IImageType, IImage> MultiCapture() => MultiCapture(null);

        void UpdateConfig(IImagingDeviceConfig config);
    }
}
