using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Logging;
using Sentech.StApiDotNET;

namespace Belsarel.VI.Core.Imaging.Omron
{
    /// <summary>
    /// Manages the connected Omron imaging devices
    /// </summary>
    public class OmronImagingDeviceManager : IImagingDeviceManager, IDisposable
    {
        private readonly CStApiAutoInit _stApi;
        private bool _disposed;
        /// <summary>
        /// List of devices specific to Omron
        /// </summary>
        public IList<IImagingDevice> Devices { get; private set; } = new List<IImagingDevice>();

        /// <summary>
        /// initial value.
        /// </summary>
        public OmronImagingDeviceManager()
        {
            // Held for the manager's lifetime and released in Dispose.
            _stApi = new CStApiAutoInit();
        }
        /// <summary>
        /// Acquire the connected sensor groups and add as a list.
        /// </summary>
        public void Initialize()
        {
            // Opens devices until CreateFirstStDevice throws, which marks the end of the list.
            // Each call appends to Devices and never removes existing entries.
            var devices = new List<CStDevice>();
            using (var system = new CStSystem())
            {
                while (true)
                {
                    try
                    {
                        devices.Add(system.CreateFirstStDevice());
                    }
                    catch
                    {
                        break;
                    }
                }
                try
                {
                    foreach (var (device, index) in devices.Select((device, index) => (device, index)))
                    {
                        // The handle is used only to read the display name and is then disposed.
                        // OmronImagingDevice reopens the camera by this name in StartCapturing.
                        var name = device.GetIStDeviceInfo().DisplayName;
                        // The enumeration index, so it depends on the order in which devices are
                        // opened.
                        var deviceId = index;
                        // Every camera is registered as STC; colour or mono is decided from the
                        // name by OmronImagingDevice.
                        var imagingDevice = new OmronImagingDevice(
                            new OmronImagingDeviceConfig(ModelType.STC, name) { DeviceId = (ulong)deviceId });
                        Devices.Add(imagingDevice);
                        device.Dispose();
                    }
                   
                }
                catch (Exception e)
                {
                    LogManager.Logger.Warning("Failed search about connection imaging device: ", e);
                    throw;
                }
            }
        }
        /// <summary>
        /// Dispose of all registered devices at once.
        /// </summary>
        private void Clear()
        {
            foreach (var imagingDevice in Devices)
            {
                var disposable = (IDisposable) imagingDevice;
                if (disposable is OmronImagingDevice omron)
                {
                    // Streaming is stopped and the camera released before the device is disposed.
                    omron.StopCapturing();
                }

                disposable.Dispose();
            }

            Devices.Clear();
        }
        /// <summary>
        /// Handling Main Dispose Events
        /// 
        /// Stops and disposes of all registered devices, then releases the camera API.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            Clear();
            _stApi.Dispose();

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
