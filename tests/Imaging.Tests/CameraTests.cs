/*
 * Runs each vendor's camera driver end to end. A device manager is initialised and must find
 * exactly one device. A settings file written to the temp folder then sets the frame size and
 * pixel format, and StartCaptureStop checks that capturing starts, that one captured image has the
 * expected width, height and channel count, and that capturing stops. The assembly attribute turns
 * off parallel test runs, so no two tests open cameras at once. Managers, devices and images are
 * released through using blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Imaging.Basler;
using Belsarel.VI.Core.Imaging.Keyence;
using Belsarel.VI.Core.Imaging.Nikon;
using Belsarel.VI.Core.Imaging.Omron;
using Belsarel.VI.Core.Imaging.VideoCapture;
using Belsarel.VI.Core.Imaging.VideoCapture.Windows;
using Belsarel.VI.Core.Logging;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Imaging.Tests
{
    /// <summary>Each vendor's driver over its stand-in camera: found, started, captured at the configured size, stopped.</summary>
    public class CameraTests
    {
        /// <summary>
        /// Each call gets a new GUID file name in the system temp folder, so files from different
        /// tests or loop passes never collide. The extension is a parameter because each driver
        /// reads its own kind of settings file.
        /// </summary>
        internal static string SettingsFile(string extension, string text)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// The captured image is disposed inside the using before capturing stops. Colour and Bayer
        /// formats are expected to yield three channels and mono formats one.
        /// </summary>
        internal static void StartCaptureStop(IImagingDevice device, int width, int height, int channels)
        {
            device.StartCapturing();
            Assert.True(device.IsStartedCapturing);
            using (var image = device.Capture())
            {
                Assert.Equal((width, height, channels), (image.Width, image.Height, image.ChannelNum));
            }
            device.StopCapturing();
            Assert.False(device.IsStartedCapturing);
        }

        [Fact]
        public void Basler_FindsCamera_CapturesWithFeatureStreamSize()
        {
            using var manager = new BaslerImagingDeviceManager();
            manager.Initialize();
            var device = Assert.Single(manager.Devices);
            // The feature stream file asks for 320 x 200 in BGR8, which is expected to come back
            // as a three-channel image.
            device.LoadFeatureStreamFile(SettingsFile(".pfs", "# {05D8C294}\nWidth\t320\nHeight\t200\nPixelFormat\tBGR8\n"));
            StartCaptureStop(device, 320, 200, 3);
        }

        [Fact]
        public void Omron_FindsCamera_CapturesWithSettingsFileSize()
        {
            using var manager = new OmronImagingDeviceManager();
            manager.Initialize();
            var device = (OmronImagingDevice)Assert.Single(manager.Devices);
            // A Bayer pixel format is expected to be delivered as a three-channel colour image,
            // not as a single raw channel.
            device.Config.SetDeviceConfigFile(SettingsFile(".cfg", "Width=\t320\nHeight=\t200\nPixelFormat=\tBayerRG8\n"));
            StartCaptureStop(device, 320, 200, 3);
        }

        [Fact]
        public void Keyence_RunsCheckProgram_FindsCamera()
        {
            using var manager = new KeyenceImagingDeviceManager();
            manager.Initialize();
            var device = Assert.Single(manager.Devices);
            // Only the found device's name is checked against a model string; this test does not
            // capture.
            Assert.Contains("VJ-880M", device.Name);
        }

        [Fact]
        public void Keyence_CapturesEachFrameFormat_WithItsDepthChannelsAndRows()
        {
            using var manager = new KeyenceImagingDeviceManager();
            manager.Initialize();
            var device = (KeyenceImagingDevice)Assert.Single(manager.Devices);
            // In sequence mode a scene whose image types cannot be read is skipped, so setup goes on to the pixel format.
            device.Config.ParameterSetSequenceEnable = true;
            // The stand-in's frames are packed rows; in the first, byte i is i + i / 640.
            foreach (var (format, channels, elemSize) in new[] { ("Mono8", 1, 1), ("Mono12", 1, 2), ("BayerRG8", 3, 1) })
            {
                // Each format gets its own settings file, written before StartCapturing while the
                // device is stopped from the previous pass.
                device.Config.SetDeviceConfigFile(SettingsFile(".VJ_conf", $"Format={format}\nWidth=321\nHeight=200\n"));
                device.StartCapturing();
                using (var image = (Belsarel.VI.Core.Data.OpenCv.OpenCvImage)device.Capture())
                {
                    // Mono12 is expected to keep two bytes per element, so ElemSize1 is 2, while
                    // both 8-bit formats give 1.
                    Assert.Equal((321, 200, channels, elemSize), (image.Width, image.Height, image.ChannelNum, image.ElemSize1));
                    if (format == "Mono8")
                    {
                        // Worked example: row 5, column 7 of 321-pixel rows is packed index 5 *
                        // 321 + 7 = 1612; 1612 / 640 = 2, so the expected byte is (byte)1614 = 78.
                        var i = 5 * 321 + 7;
                        Assert.Equal((byte)(i + i / 640), image.Mat.At<byte>(5, 7));
                    }
                }
                // Stopping ends each pass, so the next pass starts from a stopped device with its
                // new settings file.
                device.StopCapturing();
            }
        }

        [Fact]
        public void Windows_FindsCamera_CapturesInConfiguredMediaType()
        {
            using var manager = new WindowsDeviceManager();
            manager.Initialize();
            var device = (IImagingDevice)Assert.Single(manager.Devices);
            // The config asks for YUY2 frames at 320 x 240, and each capture is expected to arrive
            // as a three-channel image.
            device.UpdateConfig(new WindowsDeviceConfig { Name = device.Name, FrameWidth = 320, FrameHeight = 240, FrameRate = 30, PixelFormat = PixelFormat.YUY2 });
            // Repeated captures each get a frame.
            for (var i = 0; i < 10; i++)
                StartCaptureStop(device, 320, 240, 3);
        }

        [Fact]
        public void Nikon_OpensConnectedModel_CapturesWithSettingsFileSize()
        {
            // No manager is used here: the device is built directly from a config naming one
            // model, and the using declaration disposes it.
            using var device = new NikonImagingDevice(new NikonImagingDeviceConfig(ModelType.D810));
            device.Config.SetDeviceConfigFile(SettingsFile(".txt", "Width=300\nHeight=200\nPixelFormat=Mono8\n"));
            StartCaptureStop(device, 300, 200, 1);
        }
    }
}
