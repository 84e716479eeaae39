using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Imaging
{
    /// <summary>
    /// Base of the vendor devices, holding their typed config.
    /// </summary>
    public abstract class ImagingDevice<T> : IImagingDevice where T : class, IImagingDeviceConfig
    {
        protected ImagingDevice(T config)
        {
            InnerConfig = config;
        }

        public string Name { get; protected set; }

        protected T InnerConfig { get; private set; }

        public T Config => InnerConfig;

        IImagingDeviceConfig IImagingDevice.Config => InnerConfig;

        public abstract bool IsStartedCapturing { get; }

        /// <summary>A device without several image types captures one, of the default type.</summary>
        public virtual IEnumerable<IImageType> MultiCaptureImageTypes { get; } = new List<IImageType> { new ImageType() };

        public abstract void StartCapturing();

        public abstract void StopCapturing();

        public abstract IImage Capture();

        /// <summary>One capture for each image type; null means every type of the device.</summary>
        public virtual Dictionary<IImageType, IImage> MultiCapture(IEnumerable<IImageType> imageTypes)
        {
            return (imageTypes ?? MultiCaptureImageTypes).ToDictionary(imageType => imageType, imageType => Capture());
        }

        /// <summary>A config of another type is ignored.</summary>
        public virtual void UpdateConfig(IImagingDeviceConfig config)
        {
            if (config is T deviceConfig)
            {
                InnerConfig = deviceConfig;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
