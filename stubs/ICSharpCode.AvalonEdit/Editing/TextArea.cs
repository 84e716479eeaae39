// Stand-in for AvalonEdit's TextArea (ICSharpCode.AvalonEdit.Editing.TextArea): plain stand-in, the selection
// appearance of the editor; brushes go to the editor's text box, the border and corner radius are kept only.
using System.Windows.Controls;
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
        private readonly TextBox _textBox;

        internal TextArea(TextBox textBox)
        {
            _textBox = textBox;
        }

        public Brush SelectionBrush
        {
            get => _textBox.SelectionBrush;
            set => _textBox.SelectionBrush = value;
        }

        public Brush SelectionForeground
        {
            get => _textBox.SelectionTextBrush;
            set => _textBox.SelectionTextBrush = value;
        }

        public Pen SelectionBorder { get; set; }

        public double SelectionCornerRadius { get; set; }
    }
}
