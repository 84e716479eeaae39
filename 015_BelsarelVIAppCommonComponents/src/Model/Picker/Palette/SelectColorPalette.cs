/*
 * Provides a solid brush of the current colour, replaced on every Update from the given Rgb, so
 * unlike OriginalColorPalette it follows each channel edit after construction.
 */
using System;
using System.Windows.Media;

using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.Picker.Palette
{
    public class SelectColorPalette : BindableBase, IPalette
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

        public SelectColorPalette(Rgb rgb)
        {
            if (rgb == null)
            {
                throw new ArgumentNullException(nameof(rgb));
            }

            rgb.Update += this.Update;
            this.Create(rgb);
        }

        #endregion


        #region Function

        public void Create(Rgb rgb)
        {
            if (rgb == null)
            {
                throw new ArgumentNullException(nameof(rgb));
            }

            // A new brush is created for each change rather than recolouring the old one, so
            // PropertyChanged for Brush fires each time.
            this.Brush = new SolidColorBrush(rgb.ToColor());
        }

        public void Update(Rgb rgb)
        {
            this.Create(rgb);
        }

        #endregion
    }
}
