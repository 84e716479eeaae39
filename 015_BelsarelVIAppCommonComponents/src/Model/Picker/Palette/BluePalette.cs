/*
 * Provides a horizontal gradient brush that shows the colour as blue runs from 0 to 255 while red
 * and green keep their current values. It subscribes to the given Rgb's Update event, so each
 * channel change rebuilds the brush and raises PropertyChanged for Brush.
 */
using System;
using System.Windows;
using System.Windows.Media;

using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.Picker.Palette
{
    public class BluePalette : BindableBase, IPalette
    {
        #region Field

        private readonly Point startPoint;
        private readonly Point endPoint;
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

        public BluePalette(Rgb rgb)
        {
            if (rgb == null)
            {
                throw new ArgumentNullException(nameof(rgb));
            }

            // Start and end points span the painted width at mid-height in the gradient's default
            // relative coordinates, so the gradient runs left to right.
            this.startPoint = new Point(0, 0.5);
            this.endPoint = new Point(1, 0.5);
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

            var min = Color.FromRgb(rgb.Red, rgb.Green, 0);
            var max = Color.FromRgb(rgb.Red, rgb.Green, Byte.MaxValue);
            this.Brush = new LinearGradientBrush(min, max, this.startPoint, this.endPoint);
        }

        public void Update(Rgb rgb)
        {
            this.Create(rgb);
        }

        #endregion
    }
}
