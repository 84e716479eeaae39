/*
 * Runs the composite device end to end on a camera whose settings file fixes each frame at 64 by
 * 48 BGR, then checks the pasted layout and the saved parameter. Both capture tests move the one
 * initialised item to the second cell of a two-cell grid. The first cell must then stay black
 * while the second carries the frame. The save test writes the parameter into a fresh temporary
 * folder and reads it back, including the device config and its settings file.
 */
using System;
using System.IO;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Imaging.CompositeImage;
using Belsarel.VI.Core.Imaging.Nikon;

namespace Imaging.Tests
{
    public class CompositeImageTests
    {
        private static (NikonImagingDevice, CompositeImageParameter) NikonWithParameter(CompositeImageType type, CompositeImageTilingType tiling)
        {
            var device = new NikonImagingDevice(new NikonImagingDeviceConfig(ModelType.D810));
            // Width 64 and height 48 set here are what the composite size assertions below are
            // computed from.
            device.Config.SetDeviceConfigFile(CameraTests.SettingsFile(".txt", "Width=64\nHeight=48\nPixelFormat=BGR8\n"));
            var parameter = new CompositeImageParameter(device) { CompositeImageType = type, CompositeImageTilingType = tiling };
            // Items are built from the device after the parameter is bound to it. For this device
            // the save test shows that exactly one item results.
            parameter.InitializeItems(device);
            return (device, parameter);
        }

        /// <summary>
        /// Crops the given rectangle and returns its largest value, so a result of 0 means the
        /// region is entirely black.
        /// </summary>
        private static double MaxIn(IImage image, int x, int y, int width, int height)
        {
            using var part = image.Crop(x, y, width, height);
            return part.Max();
        }

        [Fact]
        public void GrayTiling_PastesTheGreyImageIntoItsColumn()
        {
            var (device, parameter) = NikonWithParameter(CompositeImageType.GrayTiling, CompositeImageTilingType.R1C2);
            using var _ = device;
            // R1C2 is one row of two columns, so column 2 is the right-hand 64 by 48 cell.
            parameter.CompositeImageItems[0].ColumnIndex = 2;
            parameter.CompositeImageItems[0].ColorType = ColorType.Gray;
            var composite = new CompositeImageDevice(device, parameter);
            composite.StartCapturing();

            using var image = composite.CompositeCapture();
            composite.StopCapturing();

            // Two 64-wide frames side by side give 128 by 48, and Gray gives one channel. The left
            // cell stays 0 and the right cell holds the frame.
            Assert.Equal((128, 48, 1), (image.Width, image.Height, image.ChannelNum));
            Assert.Equal(0, MaxIn(image, 0, 0, 64, 48));
            Assert.True(MaxIn(image, 64, 0, 64, 48) > 0);
        }

        [Fact]
        public void ColorTiling_PastesTheColourImageIntoItsRow()
        {
            var (device, parameter) = NikonWithParameter(CompositeImageType.ColorTiling, CompositeImageTilingType.R2C1);
            using var _ = device;
            // R2C1 stacks two rows, so row 2 is the lower band from y 48 to 96. Color keeps three
            // channels, giving 64 by 96 by 3.
            parameter.CompositeImageItems[0].RowIndex = 2;
            parameter.CompositeImageItems[0].ColorType = ColorType.Color;
            var composite = new CompositeImageDevice(device, parameter);
            composite.StartCapturing();

            using var image = composite.CompositeCapture();
            composite.StopCapturing();

            Assert.Equal((64, 96, 3), (image.Width, image.Height, image.ChannelNum));
            Assert.Equal(0, MaxIn(image, 0, 0, 64, 48));
            Assert.True(MaxIn(image, 0, 48, 64, 48) > 0);
        }

        [Fact]
        public void Parameter_SavesAndLoadsAsMcipJson()
        {
            var (device, parameter) = NikonWithParameter(CompositeImageType.GrayTiling, CompositeImageTilingType.R2C2);
            using var _ = device;
            parameter.CompositeImageItems[0].RowIndex = 2;
            // A GUID-named folder keeps runs apart, and the file takes the parameter's default
            // extension.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "parameter" + CompositeImageParameter.DefaultCompositeImageParameterExtension);

            parameter.Save(path);
            var loaded = new CompositeImageParameter().Load(path);

            Assert.Equal(CompositeImageType.GrayTiling, loaded.CompositeImageType);
            Assert.Equal(CompositeImageTilingType.R2C2, loaded.CompositeImageTilingType);
            // The item's row of 2 and its use flag must survive the round trip, along with both
            // type settings.
            Assert.Equal(2, Assert.Single(loaded.CompositeImageItems).RowIndex);
            Assert.True(loaded.CompositeImageItems[0].UseItem);
            // The loaded config must be the same config type for the same model. Its settings file
            // path must lead to a file that still holds the width line, and that file is deleted
            // afterwards.
            var config = Assert.IsType<NikonImagingDeviceConfig>(loaded.ImagingDeviceConfig);
            Assert.Equal((device.Name, ModelType.D810), (loaded.DeviceName, config.ModelType));
            var settingsPath = config.GetDeviceConfigFilePath();
            Assert.Contains("Width=64", File.ReadAllText(settingsPath));
            File.Delete(settingsPath);
        }
    }
}
