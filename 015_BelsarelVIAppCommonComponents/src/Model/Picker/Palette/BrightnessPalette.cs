/*
 * Renders the saturation–brightness square for the current hue as a 256×256 image brush.
 * Saturation grows from left to right and brightness falls from top to bottom, matching
 * PickerColor's point mapping of (Saturation, 255 - Brightness). The image is regenerated from the
 * shared Hsv on each of its Update events, including saturation and brightness changes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.Picker.Palette
{
    public class BrightnessPalette : BindableBase
    {
        private BitmapSource bitmap;
        private Brush brush;
        private readonly Size size;

        public Brush Brush
        {
            get => this.brush;
            set => this.SetProperty(ref this.brush, value);
        }

        public Size Size => this.size;

        public BrightnessPalette(Hsv hsv)
        {
            if (hsv == null)
            {
                throw new ArgumentNullException(nameof(hsv));
            }

            this.size = new Size(256, 256);
            this.update(hsv);
            hsv.Update += this.hsvUpdate;
        }

        private void update(Hsv hsv)
        {
            // Works on a copy, so overwriting Saturation and Brightness for each pixel neither
            // alters the shared colour nor fires its Update handlers; as a result the image
            // depends only on Hue.
            var tmpHsv = new Hsv(hsv);
            var size = this.size;
            int width = (int)Math.Round(size.Width, MidpointRounding.AwayFromZero);
            int height = (int)Math.Round(size.Height, MidpointRounding.AwayFromZero);
            var writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr24, null);

            int stride = writeableBitmap.BackBufferStride;
            // Bytes per pixel are inferred from the stride; for this 256-wide Bgr24 bitmap that is
            // 768/256 = 3.
            int bytePerPixel = stride / width;

            byte[] array = new byte[stride * height];
            writeableBitmap.CopyPixels(array, stride, 0);

            for (int h = 0; h < height; h++)
            {
                tmpHsv.Brightness = (byte)(255 - h);

                for (int w = 0; w < width; w++)
                {
                    tmpHsv.Saturation = (byte)w;
                    Rgb rgb = tmpHsv.ToRgb();
                    int index = (h * stride) + (w * bytePerPixel);
                    // Bgr24 stores blue, green and red in that order within each pixel.
                    array[index] = rgb.Blue;
                    array[index + 1] = rgb.Green;
                    array[index + 2] = rgb.Red;
                }
            }

            var part = new Int32Rect(0, 0, width, height);
            writeableBitmap.WritePixels(part, array, stride, 0);
            this.bitmap = writeableBitmap;
            this.Brush = new ImageBrush(bitmap);
        }

        private void hsvUpdate(Hsv hsv)
        {
            this.update(hsv);
        }
    }
}
