/*
 * Discovers cameras through a native device manager and exposes one BaslerImagingDevice per
 * camera. The static constructor runs once before first use. It adds matching directories from
 * PYLON_ROOT to the DLL search path, looks for a default settings application and registers the
 * native log callback. Initialize must be called before Devices is filled, since it creates and
 * initializes the native manager and then rebuilds the list. Dispose disposes the devices before
 * releasing the manager they were created from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging.Basler
{
    public class BaslerImagingDeviceManager : IDisposable
    {
        static BaslerImagingDeviceManager()
        {
            LogManager.Logger.Information("Seek Basler Environment Variables.");
            try
            {
                // If PYLON_ROOT is unset, Split throws on null, the catch below logs it, and
                // RegisterLogger is skipped as well. Only entries whose text contains both pylon
                // and ProgramData, ignoring case, are used.
                foreach (var baslerSearchPath in Environment.GetEnvironmentVariable("PYLON_ROOT").Split(';'))
                {
                    if (baslerSearchPath.IndexOf("pylon", StringComparison.OrdinalIgnoreCase) != -1 &&
                        baslerSearchPath.IndexOf("ProgramData", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        LogManager.Logger.Information("Looking for the directory: " + baslerSearchPath);
                        DeviceEnvironment.AddDllSearchPath(baslerSearchPath);
                        // The two .. parts climb from the entry, so GetFullPath turns an entry
                        // A\B\C into A\Runtime\ProgramData\x64\Basler; File.Exists then requires
                        // that path to be a file, not a directory.
                        var basePath = Path.Combine(baslerSearchPath, "..", "..", "Runtime", "ProgramData", "x64", "Basler");
                        basePath = Path.GetFullPath(basePath);
                        if (File.Exists(basePath))
                        {
                            LogManager.Logger.Information("Path of Export Settings Application is found = " + basePath);
                            BaslerImagingDeviceConfig.DefaultSettingConfigPath = basePath;
                        }
                    }
                }

                LoggerBridge.RegisterLogger();
            }
            catch (Exception exception)
            {
                LogManager.Logger.Information("Environment variable does not set or in the correct value.", exception);
            }
        }

        public IList<BaslerImagingDevice> Devices { get; private set; } = new List<BaslerImagingDevice>();
        private IntPtr _pDeviceManager = IntPtr.Zero;
        private bool _isDisposed;

        public void Initialize()
        {
            // Calling Initialize again releases the previous native manager before a new one is
            // created.
            DisposeUnmanagedObjects();

            _pDeviceManager = NativeDeviceManagerMethods.DeviceManager_Create();
            // PATH is read just before and just after the native Initialize, so the two snapshots
            // bracket that call alone.
            var path1 = Environment.GetEnvironmentVariable("PATH");
            NativeDeviceManagerMethods.DeviceManager_Initialize(_pDeviceManager);
            var path2 = Environment.GetEnvironmentVariable("PATH");
            DeviceEnvironment.MergeEnvironmentPath(path1, path2);
            RefreshDevices();
        }

        private void DisposeUnmanagedObjects()
        {
            if (_pDeviceManager != IntPtr.Zero)
            {
                NativeDeviceManagerMethods.DeviceManager_Release(_pDeviceManager);
                _pDeviceManager = IntPtr.Zero;
            }
        }

        private void RefreshDevices()
        {
            // The list is rebuilt from scratch, and each device's index is its position in the
            // native enumeration, from 0 to deviceNum - 1; a zero or negative count leaves the
            // list empty.
            Devices.Clear();
            var deviceNum = NativeDeviceManagerMethods.DeviceManager_GetDeviceNum(_pDeviceManager);
            for (int deviceIndex = 0; deviceIndex < deviceNum; deviceIndex++)
            {
                var sizeOfBuffer = NativeDeviceManagerMethods.DeviceManager_GetDeviceNameBufferLength(_pDeviceManager, deviceIndex);
                var deviceNameBuffer = new byte[sizeOfBuffer];
                NativeDeviceManagerMethods.DeviceManager_GetDeviceName(_pDeviceManager, deviceIndex, deviceNameBuffer);

                // The buffer is decoded as ASCII and trailing NUL bytes are trimmed, so an 8-byte
                // buffer holding Cam1 followed by four NULs yields Cam1.
                var deviceName = Encoding.ASCII.GetString(deviceNameBuffer);
                deviceName = deviceName.TrimEnd('\0');
                Devices.Add(new BaslerImagingDevice(new BaslerImagingDeviceConfig { Name = deviceName }, deviceIndex, _pDeviceManager));
            }
        }

        private static class NativeDeviceManagerMethods
        {
            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr DeviceManager_Create();

            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern void DeviceManager_Release(IntPtr pDeviceManager);

            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern void DeviceManager_Initialize(IntPtr pDeviceManager);

            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern int DeviceManager_GetDeviceNum(IntPtr pDeviceManager);

            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern int DeviceManager_GetDeviceNameBufferLength(IntPtr pDeviceManager, int deviceIndex);

            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern void DeviceManager_GetDeviceName(IntPtr pDeviceManager, int deviceIndex, byte[] deviceNameBuffer);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Devices are disposed first because their native handles were created from
                    // the manager that is released below.
                    foreach (var imagingDevice in Devices)
                    {
                        imagingDevice?.Dispose();
                    }
                    Devices.Clear();
                }

                // Runs even when disposing is false, since the manager pointer is unmanaged.
                DisposeUnmanagedObjects();

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
