/*
 * Models a colour as hue (0–360 scale), saturation and brightness (0–255 each) and converts to and
 * from the Rgb model. Each setter ignores an unchanged value; otherwise it raises PropertyChanged
 * through Prism's SetProperty and then the Update event, which is how PickerColor and
 * BrightnessPalette follow edits. Incoming colours go through rgbToHsv, which uses the largest
 * channel to place the hue on a six-sector wheel. ToRgb reverses this by splitting the hue into a
 * sector index and a fraction, choosing the sector through HsvSpaceTypeExtend.Create.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.Picker
{
    public class Hsv : BindableBase
    {

        #region Defines

        /// <summary>
        /// Degrees in a full hue turn; ToRgb divides Hue by it to get a 0–1 position on the wheel.
        /// </summary>
        private const short HUE_MAX = 360;
        private const double DELTA_MIN = 1.0;
        /// <summary>
        /// Number of 60-degree sectors; multiplying the 0–1 hue by it yields the sector index and
        /// the fraction inside that sector.
        /// </summary>
        private const double PHI = 6;
        /// <summary>
        /// Hue offsets added in rgbToHsv when green or blue is the largest channel, placing those
        /// hues around 120 and 240 degrees.
        /// </summary>
        private const double BORDER_TYPE_GREEN = 120;
        private const double BORDER_TYPE_BLUE = 240;

        #endregion


        #region Field

        private short hue;
        private byte saturation;
        private byte brightness;

        #endregion


        #region Event

        /// <summary>
        /// Raised with this instance after a component actually changes, following PropertyChanged;
        /// assigning the current value raises nothing.
        /// </summary>
        public event Action<Hsv> Update;

        #endregion


        #region Property

        /// <summary>
        /// HSV の色相 H を取得・設定する
        /// </summary>
        public short Hue
        {
            get => this.hue;
            set
            {
                if (this.hue.Equals(value))
                {
                    return;
                }

                this.SetProperty(ref this.hue, value);
                this.Update?.Invoke(this);
            }
        }

        /// <summary>
        /// HSV の彩度 S を取得・設定する
        /// </summary>
        public byte Saturation
        {
            get => this.saturation;
            set
            {
                if (this.saturation.Equals(value))
                {
                    return;
                }

                this.SetProperty(ref this.saturation, value);
                this.Update?.Invoke(this);
            }
        }

        /// <summary>
        /// HSV の明度 V を取得・設定する
        /// </summary>
        public byte Brightness
        {
            get => this.brightness;
            set
            {
                if (this.brightness.Equals(value))
                {
                    return;
                }

                this.SetProperty(ref this.brightness, value);
                this.Update?.Invoke(this);
            }
        }

        #endregion


        #region Constructor

        public Hsv(byte hue, byte saturation, byte brightness)
        {
            this.Hue = hue;
            this.Saturation = saturation;
            this.Brightness = brightness;
        }

        /// <summary>
        /// The colour's alpha is ignored; only R, G and B feed the conversion.
        /// </summary>
        public Hsv(Color color)
        {
            var tmp = Hsv.rgbToHsv(color.R, color.G, color.B);
            this.Hue = tmp.hue;
            this.Saturation = tmp.saturation;
            this.Brightness = tmp.brightness;
        }

        public Hsv(Rgb rgb)
        {
            if (rgb == null)
            {
                throw new ArgumentNullException(nameof(rgb));
            }

            var tmp = Hsv.rgbToHsv(rgb.Red, rgb.Green, rgb.Blue);
            this.Hue = tmp.hue;
            this.Saturation = tmp.saturation;
            this.Brightness = tmp.brightness;
        }

        /// <summary>
        /// The copy gets its own Update event with no subscribers, so editing the copy never
        /// notifies the source's listeners.
        /// </summary>
        public Hsv(Hsv hsv)
        {
            if (hsv == null)
            {
                throw new ArgumentNullException(nameof(hsv));
            }

            this.Hue = hsv.hue;
            this.Saturation = hsv.saturation;
            this.Brightness = hsv.brightness;
        }

        #endregion


        #region Function

        /// <summary>
        /// Example: (255,128,0) gives max 255, min 0 and delta 255, so Brightness is 255,
        /// Saturation is round(255/255*255)=255, and the red branch gives Hue round(60*128/255)=30.
        /// </summary>
        private static Hsv rgbToHsv(byte r, byte g, byte b)
        {
            byte min = !((g < r) && (g < b)) ? ((b < r) ? b : r) : g;
            byte max = (r > g) && (r > b) ? r : ((g > b) ? g : b);

            byte delta = (byte)(max - min);

            var outval = new Hsv(0, 0, 0);

            // Equal channels mean a grey with no defined hue: hue and saturation are 0 and
            // brightness is the shared value, with pure black returning all zeros.
            if (max == min)
            {
                outval.Hue = 0;

                if (max == 0)
                {
                    outval.Brightness = outval.Saturation = 0;
                    return outval;
                }

                outval.Brightness = max;
                outval.Saturation = 0;

                return outval;
            }

            outval.Brightness = max;
            outval.Saturation = (byte)Math.Round(((double)delta / (double)max) * Byte.MaxValue, MidpointRounding.AwayFromZero);

            // Branches are tried red, then green, then blue, so when two channels tie for the
            // maximum the earlier formula is used.
            if (max == r)
            {
                // Red-dominant hues fall within -60..60; e.g. (255,0,128) gives
                // round(60*-128/255)=-30, which hueCyclic turns into 330.
                var percent = (g - b) / (double)delta;
                var sh = (short)Math.Round(60.0 * percent, MidpointRounding.AwayFromZero);
                outval.Hue = Hsv.hueCyclic(sh);
                return outval;
            }

            if (max == g)
            {
                var percent = (b - r) / (double)delta;
                var sh = (short)Math.Round(60.0 * percent + BORDER_TYPE_GREEN, MidpointRounding.AwayFromZero);
                outval.Hue = Hsv.hueCyclic(sh);
                return outval;
            }

            if (max == b)
            {
                var percent = (r - g) / (double)delta;
                var sh = (short)Math.Round(60.0 * percent + BORDER_TYPE_BLUE, MidpointRounding.AwayFromZero);
                outval.Hue = Hsv.hueCyclic(sh);
                return outval;
            }

            return outval;
        }

        /// <summary>
        /// Builds the channels from v, v*(1-s) and the in-between values v*(1-s*f) or
        /// v*(1-s*(1-f)), depending on the sector. Example: Hue 30, Saturation 255, Brightness 255
        /// gives t=0.5, sector 0 and f=0.5, so green is 0.5 and the result is (255,128,0).
        /// </summary>
        public Rgb ToRgb()
        {
            byte s = this.saturation;

            // Zero saturation is a grey, so all three channels take the brightness directly and
            // the sector math is skipped.
            switch (s)
            {
                case 0:
                    return new Rgb(this.brightness, this.brightness, this.brightness);
            }

            double h = this.hue / (double)HUE_MAX;
            double ss = this.saturation / (double)Byte.MaxValue;
            double v = this.brightness / (double)Byte.MaxValue;
            double r = v;
            double g = v;
            double b = v;

            double t = h * PHI;
            // Sector index 0–5 for Hue 0..359; a Hue of 360 or more yields 6 or higher, which
            // HsvSpaceTypeExtend.Create rejects with ArgumentOutOfRangeException.
            var i = (short)Math.Floor(t);
            var f = t - i;

            switch (HsvSpaceTypeExtend.Create(i))
            {
                case HsvSpaceType.Red:
                    g *= 1 - (ss * (1 - f));
                    b *= 1 - ss;
                    break;

                case HsvSpaceType.Yellow:
                    r *= 1 - (ss * f);
                    b *= 1 - ss;
                    break;

                case HsvSpaceType.Green:
                    r *= 1 - ss;
                    b *= 1 - (ss * (1 - f));
                    break;

                case HsvSpaceType.Cyan:
                    r *= 1 - ss;
                    g *= 1 - (ss * f);
                    break;

                case HsvSpaceType.Blue:
                    r *= 1 - ss * (1 - f);
                    g *= 1 - ss;
                    break;

                case HsvSpaceType.Purple:
                    g *= 1 - ss;
                    b *= 1 - ss * f;
                    break;

                default:
                    throw new InvalidEnumArgumentException(((HsvSpaceType)i).ToString());
            }

            return new Rgb(Hsv.doubleToByte(r), Hsv.doubleToByte(g), Hsv.doubleToByte(b));
        }

        /// <summary>
        /// Adds 360 once to a negative value; since rgbToHsv never produces less than -60, every
        /// hue it stores lands in 0..359.
        /// </summary>
        private static short hueCyclic(short hue)
        {
            var h = hue;

            if (h < 0)
            {
                h += HUE_MAX;
            }

            return h;
        }

        /// <summary>
        /// Scales a 0–1 channel to 0–255, rounding halves away from zero, so 0.5 becomes 128.
        /// </summary>
        private static byte doubleToByte(double value)
        {
            return (byte)Math.Round(value * Byte.MaxValue, MidpointRounding.AwayFromZero);
        }

        #endregion
    }
}
