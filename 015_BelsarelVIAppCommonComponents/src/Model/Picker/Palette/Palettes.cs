/*
 * Builds every palette for one PickerColor and exposes them as bindable properties. The red,
 * green, blue, selection and original palettes take the PickerColor's Rgb, the brightness palette
 * takes its Hsv, and the hue palette depends on neither. The subscribing palettes stay attached to
 * the Rgb and Hsv instances present at construction, so assigning a new object to PickerColor.Rgb
 * or Hsv later does not redirect them.
 */
using System;

using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.Picker.Palette
{
    public class Palettes : BindableBase
    {
        #region Field

        private RedPalette red;
        private GreenPalette green;
        private BluePalette blue;
        private HuePalette hue;
        private BrightnessPalette brightness;
        private SelectColorPalette preview;
        /// <summary>
        /// Readonly and exposed without a setter, unlike the other palettes, which can be swapped
        /// and then raise PropertyChanged.
        /// </summary>
        private readonly OriginalColorPalette original;

        #endregion


        #region Property

        public RedPalette RedPalette
        {
            get => this.red;
            set => this.SetProperty(ref this.red, value);
        }
        public GreenPalette GreenPalette
        {
            get => this.green;
            set => this.SetProperty(ref this.green, value);
        }

        public BluePalette BluePalette
        {
            get => this.blue;
            set => this.SetProperty(ref this.blue, value);
        }

        public HuePalette HuePalette
        {
            get => this.hue;
            set => this.SetProperty(ref this.hue, value);
        }

        public BrightnessPalette BrightnessPalette
        {
            get => this.brightness;
            set => this.SetProperty(ref this.brightness, value);
        }

        public SelectColorPalette SelectColorPalette
        {
            get => this.preview;
            set => this.SetProperty(ref this.preview, value);
        }

        public OriginalColorPalette OriginalColorPalette => this.original;

        #endregion


        #region Constructor

        public Palettes(PickerColor pickerColor)
        {
            if (pickerColor == null)
            {
                throw new ArgumentNullException(nameof(pickerColor));
            }

            // The Rgb-based palettes share one instance, so a single channel change updates every
            // subscribed brush; PickerColor's own handler, subscribed earlier in its constructor,
            // runs before theirs.
            this.red = new RedPalette(pickerColor.Rgb);
            this.green = new GreenPalette(pickerColor.Rgb);
            this.blue = new BluePalette(pickerColor.Rgb);
            this.hue = new HuePalette();
            this.brightness = new BrightnessPalette(pickerColor.Hsv);
            this.preview = new SelectColorPalette(pickerColor.Rgb);
            this.original = new OriginalColorPalette(pickerColor.Rgb);
        }

        #endregion
    }
}
