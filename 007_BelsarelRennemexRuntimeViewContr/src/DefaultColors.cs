/*
 * Picks a display colour: the first of ten fixed colours not found in usedColors, with null
 * usedColors treated as empty, otherwise a random RGB colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    internal class DefaultColors
    {
        #region fields

        private static readonly IReadOnlyList<Color> InnerColors = new List<Color>
        {
            Colors.Red,
            Colors.Green,
            Colors.Blue,
            Colors.Orange,
            Colors.Aqua,
            Colors.Yellow,
            Colors.BlueViolet,
            Colors.PaleVioletRed,
            Colors.Black,
            Colors.Brown
        };

        #endregion

        #region methods

        public static Color GetDefaultColor(IReadOnlyCollection<Color> usedColors)
        {
            foreach (var c in InnerColors)
            {
                // A null usedColors makes the condition true, so Red is returned at once.
                if (!(usedColors?.Contains(c) ?? false))
                {
                    return c;
                }
            }

            var r = new Random();
            // Random.Next excludes its upper bound, so each channel falls in 0–254.
            return Color.FromRgb((byte)r.Next(0, 255), (byte)r.Next(0, 255), (byte)r.Next(0, 255));
        }

        #endregion
    }
}
