/*
 * Models a colour as three 0–255 channels for the picker. Each channel setter ignores the current
 * value; otherwise it raises PropertyChanged via Prism's SetProperty and then Update. Setting all
 * three channels can therefore notify listeners up to three times, and each listener rebuilds in
 * between.
 */
using System;
using System.Windows.Media;

using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.Picker
{
    public class Rgb : BindableBase
    {
        private byte red;
        private byte green;
        private byte blue;

        /// <summary>
        /// Raised after each actual channel change; PickerColor and the red, green, blue and
        /// selection palettes attach here.
        /// </summary>
        public event Action<Rgb> Update;

        public byte Red
        {
            get => this.red;
            set
            {
                if (this.red.Equals(value))
                {
                    return;
                }

                this.SetProperty(ref this.red, value);
                this.Update?.Invoke(this);
            }
        }

        public byte Green
        {
            get => this.green;
            set
            {
                if (this.green.Equals(value))
                {
                    return;
                }

                this.SetProperty(ref this.green, value);
                this.Update?.Invoke(this);
            }
        }

        public byte Blue
        {
            get => this.blue;
            set
            {
                if (this.blue.Equals(value))
                {
                    return;
                }

                this.SetProperty(ref this.blue, value);
                this.Update?.Invoke(this);
            }
        }

        public Rgb(byte red, byte green, byte blue)
        {
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
        }

        /// <summary>
        /// The colour's alpha is dropped, and ToColor always returns an opaque colour.
        /// </summary>
        public Rgb(Color color)
        {
            this.Red = color.R;
            this.Green = color.G;
            this.Blue = color.B;
        }

        public Color ToColor()
        {
            return Color.FromRgb(this.Red, this.Green, this.Blue);
        }
    }
}
