/*
 * Wraps one camera, addressed by its index within a native device manager, behind the
 * ImagingDevice API. The native device handle is the only capture state. StartCapturing creates it
 * from the manager pointer and the text of an optional settings file. Capture grabs a frame
 * through it, and StopCapturing and Dispose release it. IsStartedCapturing reports whether the
 * handle is non-zero, and Capture returns null until StartCapturing has succeeded.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Imaging.Basler
{
    public class BaslerImagingDevice : ImagingDevice<BaslerImagingDeviceConfig>
    {
        public override bool IsStartedCapturing => _nativeDevice != IntPtr.Zero;
        /// <summary>
        /// Zero means no native device is open; every release path resets it to zero so that a
        /// second release is skipped.
        /// </summary>
        private IntPtr _nativeDevice = IntPtr.Zero;
        private readonly int _deviceIndex;
        /// <summary>
        /// This is the manager pointer supplied by the owner; the device only borrows it to create
        /// its handle and never releases it.
        /// </summary>
        private readonly IntPtr _nativeDeviceManager = IntPtr.Zero;
        private bool _isDisposed;

        public BaslerImagingDevice(BaslerImagingDeviceConfig config, int deviceIndex, IntPtr nativeDeviceManager)
            : base(config)
        {
            Name = config.Name;
            _deviceIndex = deviceIndex;
            _nativeDeviceManager = nativeDeviceManager;
        }

        /// <summary>
        /// The stored path is read by the next StartCapturing, which deletes that file once the
        /// device has been created.
        /// </summary>
        public void LoadFeatureStreamFile(string filePath)
        {
            InnerConfig.SetDeviceConfigFile(filePath);
        }

        public override void StartCapturing()
        {
            try
            {
                // Stop capturing first
                StopCapturingHard();
                LogManager.Logger.Information("Calling StopCapture first : " + Name);

                var configFilePath = InnerConfig.GetDeviceConfigFilePath();

                try
                {
                    // Stays empty when no path is configured, so the native side receives an empty
                    // settings string rather than a file name.
                    var fileContent = "";
                    if (!string.IsNullOrEmpty(configFilePath))
                    {
                        LogManager.Logger.Information("Loading config file = " + configFilePath, null);
                        fileContent = File.ReadAllText(configFilePath);
                    }
                    _nativeDevice = NativeMethods.DeviceManager_CreateDevice(_nativeDeviceManager, _deviceIndex, Config.Timeout,
                        fileContent);
                }
                finally
                {
                    // Runs whether or not device creation threw, so the settings file is removed
                    // after every attempt; File.Exists returns false for a null path, and a failed
                    // delete is only logged.
                    if (File.Exists(configFilePath))
                    {
                        try
                        {
                            File.Delete(configFilePath);
                        }
                        catch (Exception exception)
                        {
                            LogManager.Logger.Error("The delete of the config file is failed.", exception);
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                LogManager.Logger.Error("Error occurred at StartCapturing.", exception);
                // The error is logged here and still propagated; if creation failed, _nativeDevice
                // stays zero because the earlier release reset it.
                throw;
            }
        }

        private void StopCapturingHard()
        {
            if (_nativeDevice != IntPtr.Zero)
            {
                NativeMethods.DeviceManager_ReleaseDevice(_nativeDevice);
                _nativeDevice = IntPtr.Zero;
            }
        }

        public override void StopCapturing()
        {
            StopCapturingHard();
        }

        public override IImage Capture()
        {
            if (_nativeDevice == IntPtr.Zero)
            {
                return null;
            }

            var grabResult = IntPtr.Zero;

            try
            {
                grabResult = NativeMethods.Device_Grab(_nativeDevice);

                var isColor = NativeMethods.GrabbedImage_GetIsColor(grabResult);
                var height = NativeMethods.GrabbedImage_GetHeight(grabResult);
                var width = NativeMethods.GrabbedImage_GetWidth(grabResult);
                // A colour frame becomes a 3-channel image and any other frame a 1-channel image,
                // both 8 bits deep; for example, a colour 640 by 480 grab gives (buffer, 3, 640,
                // 480, 8).
                return new OpenCvImage(NativeMethods.GrabbedImage_GetBuffer(grabResult), isColor ? 3 : 1, (int)width,
                    (int)height, 8);
            }
            finally
            {
                // The grab result is released even when building the image throws.
                if (grabResult != IntPtr.Zero)
                {
                    NativeMethods.Device_ReleaseGrabbedImage(grabResult);
                }
            }
        }

        private static class NativeMethods
        {

            /// <summary>
            /// ThrowOnUnmappableChar makes marshalling the settings text to an ANSI string throw on
            /// a character with no ANSI mapping, instead of substituting a best-fit one.
            /// </summary>
            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr DeviceManager_CreateDevice(IntPtr pDeviceManager, int deviceIndex, int timeout, [MarshalAs(UnmanagedType.LPStr)] string fileContent);
            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern void DeviceManager_ReleaseDevice(IntPtr pDevice);

            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr Device_Grab(IntPtr pDevice);
            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern void Device_ReleaseGrabbedImage(IntPtr pGrabbedImage);

            /// <summary>
            /// The I1 return marshalling reads a one-byte boolean from the native side instead of
            /// the default four-byte BOOL.
            /// </summary>
            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool GrabbedImage_GetIsColor(IntPtr pGrabbedImage);
            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern uint GrabbedImage_GetHeight(IntPtr pGrabbedImage);
            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern uint GrabbedImage_GetWidth(IntPtr pGrabbedImage);
            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern ulong GrabbedImage_GetBufferSize(IntPtr pGrabbedImage);
            [DllImport(Constants.FilePath_Native, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr GrabbedImage_GetBuffer(IntPtr pGrabbedImage);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the first call releases the device, and the handle is released whether or not
            // disposing is true.
            if (!_isDisposed)
            {
                StopCapturingHard();
                _isDisposed = true;
            }
        }
    }
}
