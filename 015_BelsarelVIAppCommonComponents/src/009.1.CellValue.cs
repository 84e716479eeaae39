/*
 * Holds one cell for CellGrid: its grid position and span, colors, text, tooltip, whether its
 * border is drawn, and an optional action run on click.
 */
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    public class CellValue
    {
        public System.Action ClickCommand { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        /// <summary>
        /// Spans default to 1, so a cell covers only its own row and column.
        /// </summary>
        public int RowSpan { get; set; } = 1;
        public int ColumnSpan { get; set; } = 1;

        public Color BackgroundColor { get; set; } = Colors.Transparent;
        public Color TextColor { get; set; } = Colors.White;
        public string ToolTipText { get; set; }
        public string Text { get; set; } = "";
        public bool HasBorder { get; set; } = true;
    }
}
