/*
 * Finds the cameras on the network and wraps each one as a KeyenceImagingDevice. Initialize first
 * runs a helper executable and waits for it to exit, then starts the Kgl library and builds a new
 * KglSystem. It enumerates devices and adds a device object only when the model name contains
 * "VJ-". Dispose runs Free and then disposes the system; Free stops and disposes every device and
 * empties Devices.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Keyence.NET;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging.Keyence
{
    public class KeyenceImagingDeviceManager : IImagingDeviceManager, IDisposable
    {
        /// <summary>
        /// Resolved once, against the folder that holds the running assembly. Backslashes in the
        /// relative part become the platform's directory separator.
        /// </summary>
        private static readonly string KeyenceMachinePath = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
            @"KEYENCEMachine_exe\KEYENCEMachine.exe".Replace('\\', Path.DirectorySeparatorChar));
        private KglSystem _system;

        public IList<IImagingDevice> Devices { get; private set; } = new List<IImagingDevice>();

        private bool _disposed;

        public KeyenceImagingDeviceManager()
        {

        }

        public void Initialize()
        {
            try
            {
                LaunchCameraMachine();

                KglSystem.initialize();
                // Any earlier system is disposed before a new one is made, so a repeated
                // Initialize does not keep the old handle open.
                _system?.Dispose();
                _system = new KglSystem();
                var result = _system.find();

                // A failed find or a count of zero is only logged. The loop then runs over
                // whatever count getDeviceCount reports, so zero devices simply adds nothing.
                if(result != KglResult.SUCCESS)
                {
                    LogManager.Logger.Error("Find Device Failed", null);
                }
                uint numberOfDevices = _system.getDeviceCount();
                if (numberOfDevices == 0)
                {
                    LogManager.Logger.Error("numberOfDevices < 1", null);
                }

                for (uint i = 0; i < numberOfDevices; i++)
                {
                    KglDeviceInfo deviceInfo = _system.getDeviceInfo(i);
                    if (deviceInfo.getModelName().Contains("VJ-"))
                    {
                        // DeviceId records the enumeration index i, for example 0 for the first
                        // device found.
                        var device = new KeyenceImagingDevice(new KeyenceImagingDeviceConfig(ModelType.VJ)
                        {
                            DeviceId = i
                        }, deviceInfo);
                        Devices.Add(device);
                    }
                    else
                    {
                        LogManager.Logger.Warning("This Type is not Support now, modelName：" + deviceInfo.getModelName(), null);
                        // Device info for unsupported models is disposed at once. Info for
                        // accepted models is handed to the device, which disposes it in its own
                        // Dispose.
                        deviceInfo.Dispose();
                    }

                }
            }
            catch(Exception e)
            {
                LogManager.Logger.Error("Initialize Failed", e);
                throw;
            }          
        }

        /// <summary>
        /// Blocks the caller until the helper process exits. A non-zero exit code throws, and
        /// Initialize logs it and rethrows before the library is touched.
        /// </summary>
        private void LaunchCameraMachine()
        {
            using (var process = new Process())
            {
                process.StartInfo.FileName = KeyenceMachinePath;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.Start();
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    throw new ApplicationException("can not run keyence machane，please check ");
                }
            }
        }
        private void Free()
        {
            foreach (var camera in Devices)
            {
                // The cast throws InvalidCastException for any device that does not implement
                // IDisposable.
                var disposable = (IDisposable)camera;
                var keyenceCamera = disposable as KeyenceImagingDevice;
                if (keyenceCamera != null)
                {
                    // StopCapturing disconnects the stream and the device before the wrappers are
                    // disposed. It logs errors and does not throw them.
                    keyenceCamera.StopCapturing();
                }
                disposable.Dispose();
            }
            Devices.Clear();
        }

        protected virtual void Dispose(bool disposing)
        {
            // The _disposed guard makes repeated Dispose calls do nothing after the first.
            if (!_disposed)
            {
                Free();

                _system?.Dispose();
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
