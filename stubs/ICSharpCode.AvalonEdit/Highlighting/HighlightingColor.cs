// Stand-in for AvalonEdit's highlighting colours (ICSharpCode.AvalonEdit.Highlighting): plain stand-in, a
// foreground/background/weight set that can be frozen.
using System;
using System.Windows;
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public abstract class HighlightingBrush
    {
        /// <summary>
        /// Takes no argument here; AvalonEdit's GetBrush takes a text run construction context.
        /// </summary>
        public abstract Brush GetBrush();
    }

    public sealed class SimpleHighlightingBrush : HighlightingBrush
    {
        private readonly SolidColorBrush _brush;

        public SimpleHighlightingBrush(Color color)
        {
            _brush = new SolidColorBrush(color);
            _brush.Freeze();
        }

        public override Brush GetBrush() => _brush;
    }

    /// <summary>
    /// Only foreground, background and weight here; AvalonEdit's class also has font style and
    /// underline.
    /// </summary>
    public class HighlightingColor
    {
        private HighlightingBrush _foreground;

        private HighlightingBrush _background;

        private FontWeight? _fontWeight;

        public HighlightingBrush Foreground
        {
            get => _foreground;
            set => _foreground = Settable(value);
        }

        public HighlightingBrush Background
        {
            get => _background;
            set => _background = Settable(value);
        }

        public FontWeight? FontWeight
        {
            get => _fontWeight;
            set => _fontWeight = Settable(value);
        }

        public bool IsFrozen { get; private set; }

        /// <summary>
        /// Makes the colour read-only.
        /// </summary>
        public void Freeze()
        {
            IsFrozen = true;
        }

        private T Settable<T>(T value)
        {
            if (IsFrozen)
            {
                throw new InvalidOperationException("The highlighting colour is frozen.");
            }

            return value;
        }
    }
}
