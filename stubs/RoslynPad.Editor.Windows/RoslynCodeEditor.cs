// Stand-in for RoslynPad's WPF editor (RoslynPad.Editor: CodeTextEditor, RoslynCodeEditor, classification colours):
// plain stand-in. The editor shows plain text (no colouring) and keeps its host document in step with it.
using System.Collections.Generic;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Classification;
using RoslynPad.Roslyn;

namespace RoslynPad.Editor
{
    public class CodeTextEditor : TextEditor
    {
    }

    public class RoslynCodeEditor : CodeTextEditor
    {
        private RoslynHost _host;

        private DocumentId _documentId;

        /// <summary>
        /// Opens a document with the text in the host; later edits go to that document. The stand-in shows the text
        /// without colours, so the highlight colours are not used.
        /// </summary>
        public DocumentId Initialize(RoslynHost roslynHost, IClassificationHighlightColors highlightColors, string workingDirectory, string documentText)
        {
            _host = roslynHost;
            _documentId = roslynHost.AddDocument(new DocumentCreationArgs(workingDirectory), documentText);
            Text = documentText;
            return _documentId;
        }

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_documentId != null)
            {
                _host.UpdateDocument(_documentId, Text);
            }
        }
    }

    public interface IClassificationHighlightColors
    {
        HighlightingColor DefaultBrush { get; }

        HighlightingColor GetBrush(string classificationTypeName);
    }

    public class ClassificationHighlightColors : IClassificationHighlightColors
    {
        private readonly Dictionary<string, HighlightingColor> _map = new Dictionary<string, HighlightingColor>
        {
            [ClassificationTypeNames.Keyword] = Create(Colors.Blue),
            [ClassificationTypeNames.Comment] = Create(Colors.Green),
            [ClassificationTypeNames.StringLiteral] = Create(Colors.Brown),
            [ClassificationTypeNames.ClassName] = Create(Colors.Teal),
        };

        public HighlightingColor DefaultBrush { get; } = Create(Colors.Black);

        public HighlightingColor GetBrush(string classificationTypeName)
        {
            return _map.TryGetValue(classificationTypeName, out var color) ? color : DefaultBrush;
        }

        private static HighlightingColor Create(Color color)
        {
            var highlightingColor = new HighlightingColor { Foreground = new SimpleHighlightingBrush(color) };
            highlightingColor.Freeze();
            return highlightingColor;
        }
    }
}
