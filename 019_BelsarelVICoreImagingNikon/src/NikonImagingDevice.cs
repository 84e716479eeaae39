using System;
using System.IO;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Nikon.Sdk;

namespace Belsarel.VI.Core.Imaging.Nikon
{
    /// <summary>
    /// The connected Nikon camera of the config's model, captured through its live view. The
    /// constructor throws when no camera of that model is connected.
    /// </summary>
    public class NikonImagingDevice : ImagingDevice<NikonImagingDeviceConfig>
    {
        private readonly NikonCamera _camera;

        public NikonImagingDevice(NikonImagingDeviceConfig config) : base(config)
        {
            _camera = NikonCameraSystem.Open(config.ModelType.ToString());
            Name = "Nikon " + _camera.Model + " " + _camera.SerialNumber;
            config.Name = Name;
        }

        public override bool IsStartedCapturing => _camera.IsLiveViewOn;

        /// <summary>Applies the settings file of the config, then starts the live view.</summary>
        public override void StartCapturing()
        {
            var configFilePath = InnerConfig.GetDeviceConfigFilePath();
            if (configFilePath != null)
            {
                try
                {
                    foreach (var line in File.ReadAllLines(configFilePath))
                    {
                        var setting = line.Split('=', 2);
                        if (setting.Length == 2)
                        {
                            _camera.Settings[setting[0].Trim()] = setting[1].Trim();
                        }
                    }
                }
                finally
                {
                    File.Delete(configFilePath);
                }
            }
            LogManager.Logger.Information("Start capturing: " + Name);
            _camera.StartLiveView();
        }

        public override void StopCapturing()
        {
            _camera.StopLiveView();
        }

        /// <summary>The current live view frame, or null when capturing has not started.</summary>
        public override IImage Capture()
        {
            if (!_camera.IsLiveViewOn)
            {
                return null;
            }
            var frame = _camera.GetLiveViewFrame();
            return new OpenCvImage(frame.Height, frame.Width, frame.Channels, frame.Data);
        }

        protected override void Dispose(bool disposing)
        {
            _camera.Dispose();
            base.Dispose(disposing);
        }
    }
}
