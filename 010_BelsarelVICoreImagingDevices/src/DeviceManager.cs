/*
 * Collects imaging devices from several managers into one list and owns those managers until
 * disposal. Each call to Initialize disposes and recreates every manager. It then gathers devices
 * from WindowsDeviceManager, two NikonImagingDevice configurations, and the Omron, Keyence and
 * Basler managers, and publishes the list only at the end. Disconnect and Reconnect act only on
 * Omron devices: they tear down and rebuild the Omron manager and swap its devices in the list.
 * Devices is null until Initialize completes, and Dispose releases every manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Imaging.VideoCapture;
using Belsarel.VI.Core.Imaging.VideoCapture.Windows;
using Belsarel.VI.Core.Imaging.Nikon;
using Belsarel.VI.Core.Imaging.Omron;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Imaging.Keyence;
using Belsarel.VI.Core.Imaging.Basler;

namespace Belsarel.VI.Core.Imaging.Devices
{
    /// <summary>
    /// 所有裝置統一由此處理
    /// </summary>
    public class DeviceManager : System.IDisposable
    {
        /// <summary>
        /// 影像擷取裝置
        /// </summary>
        private List<IImagingDevice> devices;
        /// <summary>
        /// Returns a new copy on each read, so callers cannot change the internal list; it is null
        /// until the first Initialize completes.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<Belsarel.VI.Core.Imaging.IImagingDevice> Devices => this.devices?.ToList();

        #region DeviceEntity
        /// <summary>
        /// automatic camera config tool for windows.
        /// </summary>
        private WindowsDeviceManager windowsDeviceManager;
        /// <summary>
        /// Because this is static, the PATH scan in AppCameraDeviceDll runs once per process,
        /// however many DeviceManager instances call Initialize.
        /// </summary>
        public static bool FirstTime = true;

        /// <summary>
        /// 尋找可用的相機.
        /// </summary>
        public void Initialize()
        {
            if (FirstTime == true)
            {
                AppCameraDeviceDll.SetCameraDeviceDLLDir();
                FirstTime = false;
            }

            List<IImagingDevice> list = new List<IImagingDevice>();

            // Disposing the previous manager first lets Initialize be called again without leaving
            // the old one open.
            this.windowsDeviceManager?.Dispose();
            this.windowsDeviceManager = new WindowsDeviceManager();
            this.windowsDeviceManager.Initialize();

            // This part is outside any try: an exception from the Windows manager or from the cast
            // ends Initialize and leaves devices as it was.
            foreach (IDevice device in this.windowsDeviceManager.Devices)
            {
                list.Add((IImagingDevice)device);
            }           
            // Each source below sits in its own try, so one that fails is logged and skipped while
            // the rest are still added.
            try
            {
                NikonImagingDevice nikonDevice0 = new NikonImagingDevice(new NikonImagingDeviceConfig(ModelType.D810));
                if (nikonDevice0 != null)
                {
                    list.Add(nikonDevice0);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(DeviceStrings.NikonDeviceManagerDefaultInitFailed, ex);
            }
            try
            {
                NikonImagingDevice nikonDevice1 = new NikonImagingDevice(new NikonImagingDeviceConfig(ModelType.D5200));
                if (nikonDevice1 != null)
                {
                    list.Add(nikonDevice1);
                }
            }
            catch (System.Exception ex)
            {
                LogManager.Logger.Error(DeviceStrings.NikonDeviceManagerAltInitFailed, ex);
            }
            try
            {
                list.AddRange(this.InitOmronDeviceManager());
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(DeviceStrings.OmronDeviceManagerInitFailed, ex);
            }
            try
            {
                this.keyenceManager?.Dispose();
                this.keyenceManager = new KeyenceImagingDeviceManager();
                this.keyenceManager.Initialize();

                foreach (IImagingDevice device in this.keyenceManager.Devices)
                {
                    list.Add(device);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(DeviceStrings.KeyenceDeviceManagerInitFailed, ex);
            }
            try
            {
                this.baslerManager?.Dispose();
                this.baslerManager = new BaslerImagingDeviceManager();
                this.baslerManager.Initialize();

                // The loop variable's type casts each entry to BaslerImagingDevice.
                foreach (BaslerImagingDevice device in this.baslerManager.Devices)
                {
                    list.Add(device);
                }
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error(DeviceStrings.BaslerDeviceManagerInitFailed, ex);
            }
            // This is the only assignment, so readers of Devices keep seeing the previous list
            // until the whole scan is done.
            this.devices = list;
        }


        /// <summary>
        /// 连接Omron相机管理器.
        /// </summary>
        private IEnumerable<IImagingDevice> InitOmronDeviceManager()
        {
            List<IImagingDevice> result = new List<IImagingDevice>();

            // Omron API: 先初始化管理器, 然後搜尋相機.
            this.omronManager?.Dispose();
            this.omronManager = new OmronImagingDeviceManager();
            this.omronManager.Initialize();

            foreach (IImagingDevice device in this.omronManager.Devices)
            {
                result.Add(device);
            }

            return result;
        }

        /// <summary>
        /// 刪除移除中的裝置
        /// </summary>
        public void Disconnect(IImagingDevice imagingDevice)
        {
            // Only Omron devices are handled, and any other device is ignored. Disposing the
            // manager releases every Omron device it found, not only the one passed in. Reconnect
            // checks for the null set here.
            if (imagingDevice is OmronImagingDevice)
            {
                this.omronManager?.Dispose();
                this.omronManager = null;
            }
        }

        /// <summary>
        /// Connects again a device released by Disconnect and returns the device to capture with.
        /// </summary>
        public IImagingDevice Reconnect(IImagingDevice imagingDevice)
        {
            // Only Omron devices are released by Disconnect: the Omron manager is opened again,
            // its devices take the place of the released ones in Devices, and the one of the same
            // name is returned. A device not found again is returned as it was.
            if (imagingDevice is OmronImagingDevice && this.omronManager == null && this.devices != null)
            {
                // Unlike Initialize, there is no try here: if the Omron manager fails, the
                // exception reaches the caller and devices is left unchanged.
                var reconnected = this.InitOmronDeviceManager().ToList();
                var list = this.devices.Where(device => !(device is OmronImagingDevice)).ToList();
                list.AddRange(reconnected);
                this.devices = list;
                // Matching is by Name, so if two Omron devices share a name, the first one found
                // again is returned.
                return reconnected.FirstOrDefault(device => device.Name == imagingDevice.Name) ?? imagingDevice;
            }
            return imagingDevice;
        }
        #endregion


        #region IDisposable

        /// <summary>
        /// Makes repeated Dispose calls harmless, since only the first one releases the managers.
        /// </summary>
        private bool disposedValue = false;
        private OmronImagingDeviceManager omronManager;
        private KeyenceImagingDeviceManager keyenceManager;
        private BaslerImagingDeviceManager baslerManager;

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposedValue == false)
            {
                // When disposing is false, only the flag is set and no manager is touched.
                if (disposing)
                {
                    this.windowsDeviceManager?.Dispose();
                    this.windowsDeviceManager = null;

                    this.omronManager?.Dispose();
                    this.omronManager = null;

                    this.keyenceManager?.Dispose();
                    this.keyenceManager = null;

                    this.baslerManager?.Dispose();
                    this.baslerManager = null;
                }

                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }


        #endregion


    }
}
