/*
 * Wraps one Sentech StApi camera, picked by display name, as an imaging device that hands out
 * frames as OpenCvImage objects. StartCapturing opens every reachable camera and keeps the one
 * whose name matches. It then retries a cycle until a test frame arrives or Config.Timeout passes:
 * apply the settings file, read width, height and pixel format, restart streaming, capture. Frames
 * arrive on the StApi callback thread, which copies each frame's bytes into _capturedImageData
 * under _lock. Capture polls that field, wraps the bytes and clears it, so _width, _height,
 * _pixelFormat and _channel must be set before the first frame is converted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Sentech.GenApiDotNET;
using Sentech.StApiDotNET;

namespace Belsarel.VI.Core.Imaging.Omron
{
    public class OmronImagingDevice : ImagingDevice<OmronImagingDeviceConfig>
    {
        /// <summary>
        /// Becomes true only after StartCapturing has received a test frame, and false again in
        /// StopCapturing.
        /// </summary>
        private bool _isStartedCapturing;
        private int _width; // Image Width 
        private int _height; // Image Height 
        /// <summary>
        /// 3 for colour and 1 for mono, taken from the device name in the constructor; it picks
        /// both the conversion path in OnStCallback and the channel count given to OpenCvImage.
        /// </summary>
        private int _channel;
        /// <summary>
        /// Holds the value of the last node-map line mentioning PixelFormat; it is compared against
        /// "BayerRG8" in both OnStCallback and Capture.
        /// </summary>
        private string _pixelFormat;
        private CStDevice _device = null;
        private CStSystem _system = null;
        private CStDataStream _dataStream = null;
        /// <summary>
        /// Hand-off slot between the callback thread and Capture; null means no frame is waiting,
        /// and a new frame replaces one that has not been read yet.
        /// </summary>
        private byte[] _capturedImageData = null;
        private readonly object _lock = new object();
        private bool _disposed;
        
        public override bool IsStartedCapturing => _isStartedCapturing;

        public OmronImagingDevice(OmronImagingDeviceConfig config) : base(config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            
            try
            {
                Name = config.Name;
                // Uses the sixth character of the name, so a name with "M" there gives one
                // channel. A name shorter than six characters makes Substring throw, and that is
                // logged and rethrown like an unknown model.
                if (Name.Substring(5, 1) == "C")
                {
                    _channel = 3;
                }
                else if (Name.Substring(5, 1) == "M")
                {
                    _channel = 1;
                }
                else
                {
                    throw new ApplicationException("Unknown Device Model: " + Name);
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("A mapping problem: ", e);
                throw;
            }
        }

        /// <summary>
        /// Settings are applied before the dimensions are read, so width, height and pixel format
        /// reflect the loaded file.
        /// </summary>
        private void InitializeStApi(string deviceSettingFile)
        {
            // Read camera parameter settings and apply them to the connected camera
            SetFromCameraConfigFile(deviceSettingFile);

            SetImageDimensionsAndPixelFormat(); 
        }

        public override void StartCapturing()
        {
            _system?.Dispose();
            _system = new CStSystem();
            var devices = new List<CStDevice>();
            // CreateFirstStDevice is called until it throws, and that exception is the only exit,
            // so each reachable camera is opened once.
            while (true)
            {
                try
                {
                    devices.Add(_system.CreateFirstStDevice());
                }
                catch
                {
                    break;
                }
            }

            // If no name matches, _device keeps its previous value (null on a first call); each
            // refresh attempt below then throws and is retried until Config.Timeout ends it with
            // an ApplicationException.
            foreach (var device in devices)
            {
                if (device.GetIStDeviceInfo().DisplayName == this.Name)
                {
                    _device = device;
                    continue;
                }

                device.Dispose();
            }

            IImage image = null;
            try
            {
                var counter = 0;
                var tempstamp = DateTime.Now;
                while (image == null)
                {
                    counter++;
                    try
                    {
                        // Each attempt reapplies settings, restarts the stream and waits 500 ms so
                        // the callback can store a frame before Capture starts waiting.
                        RefreshStApiCamera();
                        Thread.Sleep(500);
                        image = Capture();
                    }
                    catch (Exception e)
                    {
                        LogManager.Logger.Error("Capruring has failed. #" + counter.ToString(CultureInfo.CurrentCulture) +
                                                ".", e);
                        image = null;
                        Thread.Sleep(50);

                        // Checked only after a failed attempt and measured from the start of the
                        // whole loop. Capture itself may wait up to Config.Timeout, so one attempt
                        // can take that long plus 500 ms.
                        if ((DateTime.Now - tempstamp).TotalMilliseconds > Config.Timeout)
                        {
                            throw new ApplicationException("Add-in thread application has timed out: "+ Config.Timeout.ToString() +". The camera must be physically connected to this PC and power on.");
                        }
                    }
                }

                _isStartedCapturing = true;
            }
            finally
            {
                // The test frame only proves the camera delivers images; it is discarded while
                // streaming keeps running.
                if (image != null) ((IImage) image).Dispose();
            }
        }

        public override void StopCapturing()
        {
            // Streaming is stopped before the device and system are disposed, because
            // StopStreaming still calls AcquisitionStop on the device.
            StopStreaming();
            _device?.Dispose();
            _system?.Dispose();
            _isStartedCapturing = false;
        }

        /// <summary>
        /// Blocks until the callback has stored a frame or Config.Timeout elapses, then converts it
        /// and clears the field, so each frame is returned at most once.
        /// </summary>
        public override IImage Capture()
        {
            OpenCvImage capturedBitmap = null;
            try
            {
                var waitStart = DateTime.Now;
                // The field is polled outside the lock; Thread.Sleep(0) only yields the thread, so
                // this loop spins until a frame arrives or the timeout passes.
                while (_capturedImageData == null)
                {
                    if ((DateTime.Now - waitStart).TotalMilliseconds > Config.Timeout)
                    {
                        throw new TimeoutException("No frame was received within " + Config.Timeout.ToString() + " ms.");
                    }
                    Thread.Sleep(0);
                }

                lock (_lock)
                {
                    // Bayer frames are stored raw by the callback and demosaiced here. Other
                    // colour formats arrive already converted to RGB8, and mono bytes are used as
                    // they are.
                    if (_channel == 3 && _pixelFormat == "BayerRG8")
                    {
                        capturedBitmap = OpenCvImage.BayerRgToRgb(_width, _height, _capturedImageData);
                    }
                    else
                    {
                        // Rows come before columns here: height first, then width.
                        capturedBitmap = new OpenCvImage(_height, _width, _channel, _capturedImageData);
                    }
                    // Clearing inside the same lock as the read keeps any frame the callback
                    // stores later for the next call.
                    _capturedImageData = null;
                }


                return capturedBitmap;
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("A problem about bitmap-creation: ", e);
                // On any failure the partly built image is freed and the stream is rebuilt, so a
                // later call starts on a fresh stream. The rethrow lets StartCapturing's retry
                // loop count the attempt.
                capturedBitmap?.Dispose();
                StopStreaming();
                RegisterCallbackFunctions();
                throw;
            }
        }

        /// <summary>
        /// Replaces any existing stream with a new one holding a single buffer. It registers the
        /// callback and starts host-side acquisition before the device's; it needs _device to be
        /// set.
        /// </summary>
        private void RegisterCallbackFunctions()
        {
            _dataStream?.Dispose();
            _dataStream = _device.CreateStDataStream();
            _dataStream.StreamBufferCount = 1;
            _dataStream.RegisterCallbackMethod(new CallbackEventHandler(this.OnStCallback));
            _dataStream.StartAcquisition();
            _device.AcquisitionStart();
        }

        /// <summary>
        /// Runs on the StApi callback thread, concurrently with Capture.
        /// </summary>
        private void OnStCallback(IStCallbackParamBase stCallbackParam, object[] userParams)
        {
            if (stCallbackParam == null)
            {
                return;
            }

            // Only new-buffer events are handled; every other callback type is ignored.
            if (stCallbackParam.CallbackType == eStCallbackType.StCallbackType_GenTLEvent_NewBuffer)
            {
                // get detailed callback specific information
                var stIStCallbackParamGenTLEventNewBuffer
                    = stCallbackParam as IStCallbackParamGenTLEventNewBuffer;

                if (stIStCallbackParamGenTLEventNewBuffer == null)
                    return;
                // get all information about the buffer from the data stream
                using (var stStreamBuffer =
                    stIStCallbackParamGenTLEventNewBuffer.GetIStDataStream().RetrieveBuffer(0))
                {
                    var isImagePresent = stStreamBuffer.GetIStStreamBufferInfo().IsImagePresent;

                    // If the buffer holds no image, nothing is stored and any unread earlier frame
                    // stays in place.
                    if (isImagePresent && _channel == 3 && _pixelFormat != "BayerRG8")
                    {
                        using (var destinationImageBuffer
                            = CStApiDotNet.CreateStImageBuffer())
                        {
                            // use a converter to convert the pixel format
                            using (var stPixelFormatConverter = new CStPixelFormatConverter())
                            {
                                // set the new pixel format like "RGB8" 
                                stPixelFormatConverter.DestinationPixelFormat =
                                    eStPixelFormatNamingConvention.PFNC_RGB8_Packed;

                                lock (_lock)
                                {
                                    stPixelFormatConverter.Convert(
                                        stStreamBuffer.GetIStImage(),
                                        destinationImageBuffer);
                                    // Clone copies the bytes so they stay valid after the image
                                    // buffers are disposed at the end of the using blocks.
                                    _capturedImageData = (byte[])destinationImageBuffer.GetIStImage().GetByteArray().Clone();
                                    return;
                                }
                            }
                        }
                    }
                    else if (isImagePresent)
                    {
                        lock (_lock)
                        {
                            _capturedImageData = (byte[])stStreamBuffer.GetIStImage().GetByteArray().Clone();
                            return;
                        }
                    }
                }
                // make sure we set the buffer back to the input pool
            }
        }

        /// <summary>
        /// With no stream it returns at once, so AcquisitionStop is sent only when a stream
        /// existed. The 300 ms pause comes before acquisition is stopped.
        /// </summary>
        private void StopStreaming()
        {
            var stream = _dataStream;
            if (stream == null)
                return;

            Thread.Sleep(300);
            _dataStream?.StopAcquisition();
            _dataStream?.Dispose();
            _dataStream = null;

            var device = _device;
            if (device == null)
                return;

            // stop image acquisition
            device.AcquisitionStop();
        }


        /// <summary>
        /// Reads the file as Shift_JIS text and strips every tab before it is handed to the feature
        /// bag.
        /// </summary>
        private static string GetFileContent(string filePath)
        {
            using (var sr = new StreamReader(filePath, Encoding.GetEncoding("Shift_JIS")))
            {
                return sr.ReadToEnd().Replace("\t", "");
            }
        }

        /// <summary>
        /// A missing file is skipped silently, and load errors are only logged, so startup
        /// continues with the settings already on the camera.
        /// </summary>
        private void SetFromCameraConfigFile(string cameraConfigFile)
        {
            var hasCs1Settings = File.Exists(cameraConfigFile);
            if (hasCs1Settings)
            {
                var stApiNodeMap = _device.GetRemoteIStPort().GetINodeMap();
                var featureBag = CStApiDotNet.CreateStFeatureBag();
                try
                {
                    var text = GetFileContent(cameraConfigFile);
                    featureBag.StoreStringToBag(text);
                    if (!featureBag.Load(stApiNodeMap, true, out var errorMessages))
                    {
                        var details = errorMessages == null ? "" : string.Join(", ", errorMessages);
                        LogManager.Logger.Error($"Error reading feature value from feature bag. {details}");
                    }
                }
                finally
                {
                    featureBag?.Dispose();
                }
            }
        }

        /// <summary>
        /// An existing file given here replaces the config's device file before it is read. The
        /// file at the resulting path is deleted after the attempt, even if applying it threw.
        /// </summary>
        private void RefreshStApiCamera(string cameraConfigFile = null)
        {
            StopStreaming();

            var config = Config;
            if (!string.IsNullOrEmpty(cameraConfigFile) && File.Exists(cameraConfigFile))
            {
                config.SetDeviceConfigFile(cameraConfigFile);
            }

            var deviceSettingFile = config.GetDeviceConfigFilePath();
            try
            {
                InitializeStApi(deviceSettingFile);
            }
            finally
            {
                if (!string.IsNullOrEmpty(deviceSettingFile) && File.Exists(deviceSettingFile))
                {
                    File.Delete(deviceSettingFile);
                }
            }

            // The stream is restarted only after settings and dimensions are in place; if
            // InitializeStApi throws, no stream is registered.
            RegisterCallbackFunctions();
        }

        /// <summary>
        /// Dumps the node map as text lines of name, tab, value. For example, the line
        /// "Width\t1920" splits into "1920" and sets _width to 1920. Width and Height come from the
        /// first line containing each word, and a value of zero or below throws. PixelFormat is
        /// overwritten by each matching line, so the last one wins. A value that is not a number,
        /// or a matching line without a tab, also throws.
        /// </summary>
        private void SetImageDimensionsAndPixelFormat()
        {
            using (var featureBag = CStApiDotNet.CreateStFeatureBag())
            {
                var nodemap = _device.GetRemoteIStPort().GetINodeMap();
                featureBag.StoreNodeMapToBag(nodemap);
                featureBag.SaveToString(out var featureString);
                var featureLines = featureString.Split('\n').ToList();

                // Reset so that each refresh reads the values again instead of keeping the ones
                // from the previous attempt.
                _width = 0;
                _height = 0;
                foreach (var line in featureLines)
                {
                    if (line.Contains("Width") && _width == 0)
                    {
                        var width = int.Parse(line.Split('\t')[1], CultureInfo.CurrentCulture);
                        if (width <= 0) throw new ApplicationException("Got negative Width value: " + width);

                        _width = width;
                    }

                    if (line.Contains("Height") && _height == 0)
                    {
                        var height = int.Parse(line.Split('\t')[1], CultureInfo.CurrentCulture);
                        if (height <= 0) throw new ApplicationException("Got negative Height value: " + height);

                        _height = height;
                    }

                    if (line.Contains("PixelFormat"))
                    {
                        var pixelFormat = line.Split('\t')[1];
                        _pixelFormat = pixelFormat;
                        LogManager.Logger.Information("Found PixelFormat: "  + pixelFormat);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // base.Dispose runs on every call, but this guard makes the SDK objects be released
            // only once. Streaming is not stopped here, so StopCapturing is expected to run first,
            // as OmronImagingDeviceManager does in Clear.
            if (_disposed)
                return;

            if (disposing)
            {
                _device?.Dispose();
                _system?.Dispose();
                _dataStream?.Dispose();
            }

            _disposed = true;
            
        }
    }
}
