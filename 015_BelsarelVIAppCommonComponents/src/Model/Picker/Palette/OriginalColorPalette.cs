/*
 * Provides a solid brush of the colour passed at construction. It never subscribes to the Rgb, so
 * the brush keeps that initial colour unless Create is called again with another Rgb.
 */
using System;
using System.Windows.Media;

using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.Picker.Palette
{
    public class OriginalColorPalette : BindableBase, IPalette
    {
        private Brush brush;

        public Brush Brush
        {
            get => this.brush;
            set => this.SetProperty(ref this.brush, value);
        }

        public OriginalColorPalette(Rgb rgb)
        {
            if (rgb == null)
            {
                throw new ArgumentNullException(nameof(rgb));
            }

            this.Create(rgb);
        }

        #region Function

        public void Create(Rgb rgb)
        {
            if (rgb == null)
            {
                throw new ArgumentNullException(nameof(rgb));
            }

            this.Brush = new SolidColorBrush(rgb.ToColor());
        }

        public void Update(Rgb rgb)
        {
        }

        #endregion
    }
}
