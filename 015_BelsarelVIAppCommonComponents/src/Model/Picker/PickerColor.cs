/*
 * Keeps three views of one picked colour in sync: an Rgb, an Hsv and a PickerPoint on the 256×256
 * saturation–brightness square. Each object's Update event is handled here and pushes the change
 * into the other two. Because those writes fire Update again, three flags act as a reentrancy
 * guard: a handler sets its flag before writing, and any handler that finds a flag set returns at
 * once, so one edit makes a single pass through the converters.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.Picker
{
    public class PickerColor : BindableBase
    {
        private Rgb rgb;
        private Hsv hsv;
        private PickerPoint pickerPoint;
        /// <summary>
        /// Reentrancy flags; every handler checks all three, and each flag is cleared at the end of
        /// the handler that set it.
        /// </summary>
        private bool callFromRgb;
        private bool callFromHsv;
        private bool callFromPicker;

        #region Property

        public Rgb Rgb
        {
            get => this.rgb;
            set => this.SetProperty(ref this.rgb, value);
        }

        public Hsv Hsv
        {
            get => this.hsv;
            set => this.SetProperty(ref this.hsv, value);
        }

        public PickerPoint PickerPoint
        {
            get => this.pickerPoint;
            set => this.SetProperty(ref this.pickerPoint, value);
        }

        #endregion


        #region Constructor

        public PickerColor(Color color, Size size)
        {
            this.rgb = new Rgb(color);
            this.hsv = new Hsv(color);
            // Picker coordinates are x = Saturation and y = 255 - Brightness, so full brightness
            // sits at the top; e.g. Saturation 255 and Brightness 255 give (255, 0).
            var point = new Point(this.hsv.Saturation, (255 - this.hsv.Brightness));
            this.pickerPoint = new PickerPoint(size, point);
            this.callFromRgb = false;
            this.callFromHsv = false;
            this.callFromPicker = false;

            this.rgb.Update += this.rgbPropertyChanged;
            this.hsv.Update += this.hsvPropertyChanged;
            this.pickerPoint.Update += this.pickerPropertyChanged;
        }

        #endregion


        #region Function

        private void rgbPropertyChanged(Rgb rgb)
        {
            if (this.callFromRgb)
            {
                return;
            }

            if (this.callFromHsv)
            {
                return;
            }

            if (this.callFromPicker)
            {
                return;
            }

            this.callFromRgb = true;
            // A temporary Hsv is converted first and then copied field by field, so the shared Hsv
            // instance and all of its subscribers are kept.
            var hsv = new Hsv(rgb);
            this.Hsv.Hue = hsv.Hue;
            this.Hsv.Saturation = hsv.Saturation;
            this.Hsv.Brightness = hsv.Brightness;
            var point = new Point(this.hsv.Saturation, (255 - this.hsv.Brightness));
            // The picker point may ignore a move shorter than 10 units because of PickerPoint's
            // filter.
            this.pickerPoint.UpdatePoint(point);

            this.callFromRgb = false;
        }

        private void hsvPropertyChanged(Hsv hsv)
        {
            if (this.callFromRgb)
            {
                return;
            }

            if (this.callFromHsv)
            {
                return;
            }

            if (this.callFromPicker)
            {
                return;
            }

            this.callFromHsv = true;
            var rgb = this.hsv.ToRgb();
            this.Rgb.Red = rgb.Red;
            this.Rgb.Blue = rgb.Blue;
            this.Rgb.Green = rgb.Green;
            var point = new Point(this.hsv.Saturation, (255 - this.hsv.Brightness));
            this.pickerPoint.UpdatePoint(point);

            this.callFromHsv = false;
        }

        private void pickerPropertyChanged(PickerPoint pickerPoint)
        {
            if (this.callFromRgb)
            {
                return;
            }

            if (this.callFromHsv)
            {
                return;
            }

            if (this.callFromPicker)
            {
                return;
            }

            this.callFromPicker = true;
            var point = pickerPoint.SelectPoint;
            // Only saturation and brightness come from the point, and hue stays as it was.
            // Example: point (128, 64.4) gives Saturation 128 and Brightness round(190.6) = 191.
            this.Hsv.Saturation = (byte)Math.Round(point.X, MidpointRounding.AwayFromZero);
            this.Hsv.Brightness = (byte)Math.Round((255 - point.Y), MidpointRounding.AwayFromZero);
            var rgb = this.hsv.ToRgb();
            this.Rgb.Red = rgb.Red;
            this.Rgb.Green = rgb.Green;
            this.Rgb.Blue = rgb.Blue;

            this.callFromPicker = false;
        }

        #endregion
    }
}
