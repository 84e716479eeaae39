/*
 * Extension methods that convert colors between System.Drawing and WPF by copying the A, R, G and
 * B channels unchanged, so converting there and back gives the same channel values.
 */
namespace Belsarel.VI.App.Common.Components
{
    public static class ColorConverter
    {
        /// <summary>
        /// System.Drawing.ColorをSystem.Windows.Media.Colorに変換する。
        /// </summary>
        public static System.Windows.Media.Color ToMediaColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }


        /// <summary>
        /// System.Windows.Media.ColorをSystem.Drawing.Colorに変換する。
        /// </summary>
        public static System.Drawing.Color ToDrawingColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }



    }
}
