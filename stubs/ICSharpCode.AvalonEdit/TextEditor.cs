// Stand-in for AvalonEdit's TextEditor (ICSharpCode.AvalonEdit.TextEditor): plain stand-in, a multi-line
// monospaced text box whose TextArea carries the selection appearance.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = TextWrapping.NoWrap;
            FontFamily = new FontFamily("Consolas");
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            TextArea = new TextArea(this);
        }

        public TextArea TextArea { get; }
    }
}
