/*
 * Drives one camera through the Kgl library as an ImagingDevice. StartCapturing connects the
 * device and opens its stream. It then runs SetupDevice, which imports a parameter file, applies
 * fixed settings, builds the multi-capture sequence and caches pixel format, width and height.
 * Each Capture queues one fresh buffer, starts acquisition, polls for a frame until it arrives or
 * Config.Timeout passes, stops acquisition and converts the frame to an OpenCvImage. MultiCapture
 * either captures a given list of image types by writing each Id to TriggerParam, or, given null,
 * takes the next step of the prebuilt sequence. Every parameter access goes through
 * GetValue/SetValue. When the device exposes no parameter collection, writes are ignored and reads
 * return "".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Keyence.NET;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using SystemImage = System.Drawing.Image;

namespace Belsarel.VI.Core.Imaging.Keyence
{
    public class KeyenceImagingDevice : ImagingDevice<KeyenceImagingDeviceConfig>
    {
        /// <summary>
        /// Set only after Connect succeeds in StartCapturing and cleared only after Disconnect
        /// succeeds in StopCapturing.
        /// </summary>
        private bool _isStartedCapturing;
        /// <summary>
        /// Position of the next MultiCaptureSequence step in _multiCaptureSequenceTypes. It wraps
        /// to 0 after the last entry and is reset by ResetParameterSetSequence.
        /// </summary>
        private int _captureCount;
        private KglDeviceInfo _deviceInfo;
        private KglDevice _device;
        private KglStream _stream;
        /// <summary>
        /// Width and height are read once in SetupDevice and are not refreshed by Capture.
        /// _pixelFormat is re-read on every Capture.
        /// </summary>
        private int _width;
        private int _height;
        private int _pixelFormat;
        private bool disposedValue;
        /// <summary>
        /// Read only by the static SupportedFileTypeFilter. With this single entry the filter is
        /// "*.VJ_conf".
        /// </summary>
        private static List<string> SupportedFileTypes = new List<string> { @"VJ_conf" };

        public bool ParameterSetSequenceEnable { get; set; } = false;
        /// <summary>
        /// Sum of DepthOfFieldEnable over the scenes read in CreateDeviceParameterSequence. It is 0
        /// when the sequence is disabled.
        /// </summary>
        public int SequenceCaptureRound { get; private set; } = 0;
        /// <summary>
        /// Serialises MultiCapture calls: a second caller sleeps in 100 ms steps until the flag
        /// clears.
        /// </summary>
        public bool IsMultiCapturing { get; private set; }

        public override bool IsStartedCapturing => _isStartedCapturing;
        public override IEnumerable<IImageType> MultiCaptureImageTypes
        {
            get
            {
                // The cast requires GetKeyenceImageTypes to return a List<IImageType>.
                var types = (List<IImageType>)KeyenceImageType.GetKeyenceImageTypes(GetValue("Format").ToString());
                // Walks backwards so that removing the current entry does not shift the entries
                // still to be visited.
                for (int i = types.Count - 1; i >= 0; --i)
                {
                    string param = KeyenceImageType.ImageTypeParam[(types[i]).Id];
                    switch (param)
                    {
                        //filter brightness correction related code
                        case "BrightnessCorrection":
                            {
                                // The last character of the Id is parsed as a digit and written to
                                // RegionIndex before the enable flag is read, so the flag is read
                                // for that region. An Id ending in "3" selects region 3. Reading
                                // this property therefore changes RegionIndex on the device.
                                var number = Convert.ToInt32(types[i].Id.Substring(types[i].Id.Length - 1));
                                SetValue("RegionIndex", number);
                                break;
                            }            
                    }
                    try
                    {
                        // A type stays only if its parameter converts to true. A false value, a
                        // failed read, or the "" returned when parameters are missing all drop it
                        // (Convert.ToBoolean("") throws).
                        var enable = Convert.ToBoolean(GetValue(param));
                        if (!enable)
                        {
                            types.Remove(types[i]);
                        }
                    }
                    catch
                    {
                        types.Remove(types[i]);
                    }
                }
                return types;
            }
        }

        public static string SupportedFileTypeFilter
        {
            get
            {
                var filter = "";
                foreach (var fileType in SupportedFileTypes)
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter += ";";
                    }
                    filter += "*." + fileType;
                }
                return filter;
            }
        }

        /// <summary>
        /// Each entry pairs an image type with a flag that is true only for the first type of its
        /// group. MultiCaptureSequence writes that flag to TriggerMode before capturing the entry.
        /// </summary>
        private List<(IImageType imageType, bool isTriggerParamImage)> _multiCaptureSequenceTypes = new List<(IImageType imageType, bool isTriggerParamImage)>();
        public KeyenceImagingDevice(KeyenceImagingDeviceConfig config, KglDeviceInfo deviceInfo) : base(config)
        {
            try
            {
                _deviceInfo = deviceInfo;
                // Uses the first two comma-separated fields of the manufacturer info. Fewer than
                // two fields throws IndexOutOfRangeException, which is logged and rethrown.
                string[] ManufacturerSpecificInfo = _deviceInfo.getManufacturerInfo().Split(',');

                string infoStr = ManufacturerSpecificInfo[0] + " " + ManufacturerSpecificInfo[1] + "THF";
                this.Name = infoStr + "\n" + _deviceInfo.getModelName() + " " + _deviceInfo.getSerialNumber() + "THF";
                config.Name = this.Name;

                // The device and stream wrappers are created here but not connected until
                // StartCapturing.
                _device = new KglDevice();
                _stream = new KglStream();
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("CreateImagingDevice error", e);
                throw;
            }
            
        }

        public override void StartCapturing()
        {
            try
            {
                // PATH is captured before and after Connect, and both values are handed to
                // DeviceEnvironment.MergeEnvironmentPath.
                string strValue = Environment.GetEnvironmentVariable("PATH");
                Connect();
                string strValue1 = Environment.GetEnvironmentVariable("PATH");
                DeviceEnvironment.MergeEnvironmentPath(strValue, strValue1);

                _isStartedCapturing = true;
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so _isStartedCapturing is not set on this
                // path.
                LogManager.Logger.Error("StartCapturing error", e);
            }
            return;
        }

        public override void StopCapturing()
        {
            try
            {
                Disconnect();
                _isStartedCapturing = false;
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("StopCapturing error", e);
            }
            return;
        }

        public override IImage Capture()
        {
            try
            {
                // A new native buffer of the device's payload size is used for every frame.
                // Failures to allocate, queue or start acquisition are only logged, and the method
                // goes on.
                KglBuffer buffer = new KglBuffer();
                var payloadSize = _device.getPayloadSize();
                if (buffer.allocate(payloadSize) != KglResult.SUCCESS)
                {
                    LogManager.Logger.Error("【KeyenceImaging】Buffer allocation Fail");
                }
                if (_stream.queueBuffer(buffer) != KglResult.SUCCESS)
                {
                    LogManager.Logger.Error("【KeyenceImaging】queue acq-buffer Fail");

                }
                if (_stream.startAcquisition(_device) != KglResult.SUCCESS)
                {
                    LogManager.Logger.Error("【KeyenceImaging】Cannot start acquisition");

                }
                KglResult result;
                KglResult result1;
                var sw = DateTime.Now;
                // Each retrieveBuffer waits up to Config.Timeout ms. A failure that returns early
                // is retried until the total time since sw exceeds Config.Timeout. For example,
                // with Timeout 1000 a call that fails after 200 ms is retried, and a call that
                // times out at about 1000 ms ends the loop.
                do
                {
                    result1 = KglResult.TIMEOUT;
                    result = _stream.retrieveBuffer(out buffer, out result1, (uint)Config.Timeout);

                    if (result == KglResult.SUCCESS && result1 == KglResult.SUCCESS)
                    {
                        break;
                    }
                    LogManager.Logger.Error("[KeyenceImaging]Error retrieving buffer: " + result1 + " " + result);
                    var cost = DateTime.Now - sw;
                    if (cost.TotalMilliseconds > Config.Timeout)
                    {
                        LogManager.Logger.Error("[KeyenceImaging]Error retrieving buffer: too long, get null after " + Config.Timeout + "ms");

                        // On giving up, the buffer is released and nulled so that the method
                        // returns null after acquisition is stopped.
                        buffer?.free();
                        buffer?.Dispose();
                        buffer = null;
                        break;
                    }

                } while (result != KglResult.SUCCESS || result1 != KglResult.SUCCESS);

                // Acquisition is stopped on both the success path and the timeout path, before
                // either result is returned.
                if (_stream.stopAcquisition(_device) != KglResult.SUCCESS)
                {
                    LogManager.Logger.Error("[KeyenceImaging]Error stopping acquisition");
                }

                if (buffer == null)
                {
                    return null;
                }

                // Re-reads Format so the image layout follows the device's current format. An
                // unsupported format throws and ends in the catch, returning null.
                SetSaveImagePixelFormat();
                // The frame holds packed rows: one byte a pixel for Mono8 and BayerRG8, two
                // (little-endian, 12 bits used) for Mono12.
                IImage image;
                if (_pixelFormat == 4)//BayerRG8, demosaiced to BGR
                {
                    // The Bayer frame is copied as exactly _width*_height bytes, for example
                    // 640*480 = 307200.
                    var raw = new byte[_width * _height];
                    Marshal.Copy(buffer.getDataPointer(), raw, 0, raw.Length);
                    image = OpenCvImage.BayerRgToRgb(_width, _height, raw);
                }
                else
                {
                    // Mono frames stay single-channel, with a depth of 16 for code 3 and 8
                    // otherwise.
                    image = new OpenCvImage(buffer.getDataPointer(), 1, _width, _height, _pixelFormat == 3 ? 16 : 8);
                }
                // The image holds its own copy of the pixels, so the native buffer can be freed
                // before the image is returned.
                buffer.free();

                return image;
            }
            catch(Exception e)
            {
                // Any exception, including an unsupported Format, makes Capture return null
                // instead of throwing.
                LogManager.Logger.Error("capture error", e);
                return null;
            }

        }

        public override Dictionary<IImageType, IImage> MultiCapture(IEnumerable<IImageType> imageTypes)
        {
            while (IsMultiCapturing)
            {
                LogManager.Logger.Debug("KeyenceImaging: waiting multi capturing...");
                Thread.Sleep(100);
            }
            IsMultiCapturing = true;
            try
            {
                // A null list means "next step of the prebuilt sequence", which returns a single
                // image.
                if (imageTypes == null)
                {
                    return MultiCaptureSequence();
                }
                else
                {
                    Dictionary<IImageType, IImage> result = new Dictionary<IImageType, IImage>();
                    // TriggerMode is true only for the first listed type and false for the rest;
                    // it is set back to true when the loop ends. Each type's Id is written to
                    // TriggerParam just before its capture.
                    SetValue("TriggerMode", true);
                    foreach (var (value, index) in imageTypes.Select((value, index) => (value, index)))
                    {
                        SetValue("TriggerParam", value.Id);
                        var image = Capture();
                        // A failed capture stores null for that type. A repeated type makes
                        // Dictionary.Add throw, and the finally still clears the flag.
                        result.Add(value, image);
                        if (index == 0)
                        {
                            SetValue("TriggerMode", false);
                        }
                    }
                    SetValue("TriggerMode", true);
                    return result;
                }
            }
            finally
            {
                // Clears the flag on every exit, including a throw, so waiting callers are
                // released.
                IsMultiCapturing = false;
            }
        }

        public Dictionary<IImageType, IImage> MultiCaptureSequence()
        {
            const string exposureControl = "TriggerMode";
            // An empty sequence makes this index throw ArgumentOutOfRangeException. Called
            // directly, this method does not set IsMultiCapturing.
            var exposureControlValue = _multiCaptureSequenceTypes[_captureCount].isTriggerParamImage;
            SetValue(exposureControl, exposureControlValue);
            const string parameterSetSequenceSelector = "TriggerParam";
            var parameterSetSequenceSelectorValue = _multiCaptureSequenceTypes[_captureCount].imageType.Id;
            SetValue(parameterSetSequenceSelector, parameterSetSequenceSelectorValue);
            var img = Capture();
            var capturedImageType = _multiCaptureSequenceTypes[_captureCount].imageType;
            _captureCount++;
            // Advances and wraps: with 3 entries, successive calls capture entries 0, 1, 2, 0.
            if (_captureCount > _multiCaptureSequenceTypes.Count() - 1)
            {
                _captureCount = 0;
            }

            return new Dictionary<IImageType, IImage>() { { capturedImageType, img } };
        }

        public void ResetParameterSetSequence()
        {
            // The scene settings are restored only in sequence mode; the step counter is always
            // reset.
            if (ParameterSetSequenceEnable)
            {
                SetValue("SceneMode", "Independent");
                SetValue("TriggerParam", 1);
            }
            _captureCount = 0;
        }

        /// <summary>
        /// Codes read by Capture: 1 Mono8, 3 Mono12, 4 Bayer. Code 4 is demosaiced to BGR.
        /// Any other Format throws.
        /// </summary>
        private void SetSaveImagePixelFormat()
        {
            var format = GetValue("Format").ToString();
            switch (format)
            {
                case "Mono8":
                    _pixelFormat = 1;
                    return;
                case "Mono12Packed":
                    throw new ApplicationException("this pixel format is not supported: Mono12Packed");
                case "Mono12Unpacked":
                case "Mono12":
                    _pixelFormat = 3;
                    return;
                case "Bayer8":
                case "BayerRG8":
                    _pixelFormat = 4;
                    return;
                default:
                    throw new ApplicationException("this pixel format is not supported");
            }
        }

        /// <summary>
        /// Builds the list that MultiCaptureSequence steps through. It must run after the device
        /// parameters are imported, because it reads per-scene enable flags.
        /// </summary>
        private void CreateDeviceParameterSequence()
        {
            int captureRound = 0;
            if (ParameterSetSequenceEnable)
            {
                SetValue("SceneMode", "Sequence");
                _multiCaptureSequenceTypes.Clear();
                //Specify to exert a sync image.
                SetValue("TriggerParam", 1);
                // Scenes 1 to 16 are selected in turn. A scene whose read throws is skipped
                // silently.
                for (int i = 1; i <= 16; i++)
                {
                    try
                    {
                        SetValue("Scene", i);
                        var filterEnabled = Convert.ToInt32(GetValue("DepthOfFieldEnable"));
                        captureRound += filterEnabled;

                        // DepthOfFieldEnable gives how many copies of the scene's enabled types
                        // are appended. For example, values 1 and 2 for two scenes with three
                        // enabled types give 9 entries and a round count of 3.
                        for (int j = 0; j < filterEnabled; j++)
                        {
                            // MultiCaptureImageTypes is re-evaluated on each pass, so it reflects
                            // the currently selected scene.
                            foreach (var (value, index) in MultiCaptureImageTypes.Select((value, index) => (value, index)))
                            {
                                if (index == 0)
                                {
                                    _multiCaptureSequenceTypes.Add((value, true));
                                }
                                else
                                {
                                    _multiCaptureSequenceTypes.Add((value, false));
                                }
                            }
                        }

                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // Without sequence mode the list holds a single copy of the enabled types, and
                // SequenceCaptureRound stays 0.
                _multiCaptureSequenceTypes.Clear();
                foreach (var (value, index) in MultiCaptureImageTypes.Select((value, index) => (value, index)))
                {
                    if (index == 0)
                    {
                        _multiCaptureSequenceTypes.Add((value, true));
                    }
                    else
                    {
                        _multiCaptureSequenceTypes.Add((value, false));
                    }
                }
                SetValue("SceneMode", "Independent");
                SetValue("TriggerMode", 1);
            }
            SequenceCaptureRound = captureRound;
        }

        private void SetupDevice(string deviceConfigPath = null)
        {
            var keyenceConfig = Config as KeyenceImagingDeviceConfig;

            // Connect passes no path, and File.Exists(null) is false, so the path already held by
            // the config is used.
            if (File.Exists(deviceConfigPath))
            {
                keyenceConfig.SetDeviceConfigFile(deviceConfigPath);
            }

            string deviceConfigFilePath = keyenceConfig.GetDeviceConfigFilePath();
            // The resolved parameter file is deleted after the import attempt, even when the
            // import throws.
            try
            {
                ImportDeviceParameters(deviceConfigFilePath);
            }
            finally
            {
                if (!string.IsNullOrEmpty(deviceConfigFilePath) && File.Exists(deviceConfigFilePath))
                {
                    File.Delete(deviceConfigFilePath);
                }
            }

            SetValue("TemperaturControlMode", "NotControl");
            SetValue("DetectExternalTrigger", true);
            // Order matters: parameters are imported first, then the sequence is built from them,
            // and only then are the model check, pixel format and size read.
            ParameterSetSequenceEnable = keyenceConfig.ParameterSetSequenceEnable;
            CreateDeviceParameterSequence();

            CheckCameraSpec();
            SetSaveImagePixelFormat();

            _width = Convert.ToInt32(GetValue("Width"));
            _height = Convert.ToInt32(GetValue("Height"));

            if (GetValue("DeviceModelName").ToString() == "VJ-350W")
            {
                throw new ApplicationException("沒有額外支持型號!!!");
            }
        }

        private void ImportDeviceParameters(string path)
        {
            // The import is bracketed by ConfigurationUpdate Start and End. A null or missing path
            // still sends both markers without importing. A failed import throws before End is
            // sent.
            WaitForDeviceConfiguration();
            SetValue("ConfigurationUpdate", "Start");
            if (path != null && File.Exists(path))
            {
                if (_device.importDeviceParameters(path) != KglResult.SUCCESS)
                {
                    throw new ApplicationException("RPG file didn't exist,or path is error");
                }
            }
            SetValue("ConfigurationUpdate", "End");
        }

        private void WaitForDeviceConfiguration()
        {
            var deviceParameters = _device.DeviceParameters;
            string expectedStatus = null;
            // DeviceConfigurationMode values 0 to 3 map to the status expected for that mode; any
            // other value leaves expectedStatus null.
            var mode = (long)deviceParameters["DeviceConfigurationMode"];
            switch (mode)
            {
                case 0:
                    expectedStatus = "Idle";
                    break;
                case 1:
                    expectedStatus = "Importing";
                    break;
                case 2:
                    expectedStatus = "Exporting";
                    break;
                case 3:
                    expectedStatus = "Resetting";
                    break;
            }

            var status = (string)deviceParameters["DeviceConfigurationStatus"];
            // Returns at once when no configuration work is reported or the status matches the
            // mode. Otherwise it polls every 300 ms until the status becomes empty.
            if (status == "" || status == expectedStatus)
            {
                return;
            }
            while ((string)deviceParameters["DeviceConfigurationStatus"] != "")
            {
                Thread.Sleep(300);
            }
        }

        private void CheckCameraSpec()
        {
            var model = GetValue("DeviceModelName").ToString();
            // Sets ImageResolution for each listed model. Any other model throws, which aborts
            // SetupDevice and makes Connect log and rethrow.
            switch (model)
            {
                case "VJ-350M":
                    SetValue("ImageResolution", "0.35M");
                    return;
                case "VJ-880M":
                    SetValue("ImageResolution", "0.88M");
                    return;
                case "VJ-950M":
                    SetValue("ImageResolution", "0.95M");
                    return;
                case "VJ-1400M":
                    SetValue("ImageResolution", "1.4M");
                    return;
                case "VJ-2000M":
                    SetValue("ImageResolution", "2.0M");
                    return;
                default:
                    throw new ApplicationException("未知的相機型號");
            }
        }

        private void Connect()
        {
            try
            {
                // A non-zero connect result and a failed stream open are only logged. Setup still
                // runs and may fail on parameter access.
                var result = _device.connect(_deviceInfo.getIPAddress());
                if (result != 0)
                {
                    LogManager.Logger.Error($"更新連線中");
                }

                if (_stream.open(_device) != KglResult.SUCCESS)
                {
                    LogManager.Logger.Error($"connect failed");
                }
                SetupDevice();

            }
            catch (Exception e)
            {
                LogManager.Logger.Error($"連線失敗", e);
                throw;
            }
        }

        private void Disconnect()
        {
            try
            {
                // The stream is closed before the device is disconnected. Failed results are only
                // logged, while exceptions are logged and rethrown to StopCapturing.
                if (_stream.close(_device) != KglResult.SUCCESS)
                {
                    LogManager.Logger.Error($"中斷連線失敗1...");
                }
                KglResult result = _device.disconnect();

                if (result != KglResult.SUCCESS)
                {
                    LogManager.Logger.Error($"中斷連線失敗2...");
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error($"中斷連線失敗", e);
                throw;
            }
        }

        private void SetValue(string name, object value)
        {
            var deviceParameters = _device.DeviceParameters;
            if (deviceParameters == null)
                return;
            deviceParameters[name] = value;
        }

        private object GetValue(string name)
        {
            var deviceParameters = _device.DeviceParameters;
            // Returns "" when parameters are unavailable, so callers that convert the result (for
            // example Convert.ToInt32) throw FormatException.
            if (deviceParameters == null)
                return "";
            return deviceParameters[name];
        }

       

        protected override void Dispose(bool disposing)
        {
            // The native wrappers are disposed once, guarded by disposedValue, whether or not
            // disposing is true.
            base.Dispose(disposing);
            if (!disposedValue)
            {
                _deviceInfo.Dispose();
                _device.Dispose();
                _stream.Dispose();

                disposedValue = true;
            }
        }

        /// <summary>
        /// The finalizer runs the same release path, with disposing set to false.
        /// </summary>
        ~KeyenceImagingDevice()
        {
            Dispose(false);
        }
    }
}
