/*
 * Draws the hue strip as a 1-pixel-wide, 360-row image brush at full saturation and brightness,
 * built once in the constructor. It observes no colour object, so the strip never changes after
 * creation.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.Picker.Palette
{
    public class HuePalette : BindableBase
    {
        #region Field

        private Brush brush;

        #endregion


        #region Property

        public Brush Brush
        {
            get => this.brush;
            set => this.SetProperty(ref this.brush, value);
        }

        #endregion


        #region Constructor

        public HuePalette()
        {
            var size = new Size(1, 360);
            this.create(size);
        }

        #endregion


        #region Function

        private void create(Size size)
        {
            int width = (int)Math.Round(size.Width, MidpointRounding.AwayFromZero);
            int height = (int)Math.Round(size.Height, MidpointRounding.AwayFromZero);
            var writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr24, null);

            int stride = writeableBitmap.BackBufferStride;
            int bytePerPixel = stride / width;

            byte[] array = new byte[stride * height];
            writeableBitmap.CopyPixels(array, stride, 0);

            var hsv = new Hsv(0, Byte.MaxValue, Byte.MaxValue);

            for (int h = 0; h < height; h++)
            {
                // Rows are filled in falling hue, so row 0 gets 359 and the last row gets 0; this
                // also keeps every hue below 360, as ToRgb requires.
                hsv.Hue = (short)((height - h) - 1);
                // One conversion per row, since every pixel in a row shares the same hue.
                Rgb rgb = hsv.ToRgb();

                for (int w = 0; w < width; w++)
                {
                    // With width 1, only column 0 is written, so each row's single pixel starts at
                    // h*stride whatever row padding there is.
                    int index = (h * stride) + (w * bytePerPixel);

                    array[index] = rgb.Blue;
                    array[index + 1] = rgb.Green;
                    array[index + 2] = rgb.Red;
                }
            }

            var part = new Int32Rect(0, 0, width, height);
            writeableBitmap.WritePixels(part, array, stride, 0);

            this.Brush = new ImageBrush(writeableBitmap);
        }

        #endregion
    }
}
