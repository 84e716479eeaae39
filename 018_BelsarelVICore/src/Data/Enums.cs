using System;
using System.Text.RegularExpressions;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// Colour of an image or of one of its channels. R/G/B and Red/Green/Blue name the same
    /// channels; Gray and Mono, Color and FullColor name the same kinds of image.
    /// </summary>
    public enum ColorType
    {
        Any,
        Mono,
        FullColor,
        Red,
        Green,
        Blue,
        Gray = Mono,
        Color = FullColor,
        R = Red,
        G = Green,
        B = Blue,
    }

    /// <summary>
    /// How an image is resized to exactly the requested size: the interpolation, or CenterCrop
    /// (scale to cover the size keeping the aspect ratio, then cut the centre). The other names are
    /// the same modes under the names callers use.
    /// </summary>
    public enum ResizeMode
    {
        NearestNeighbor,
        Linear,
        Cubic,
        Area,
        Lanczos,
        CenterCrop,
        Nearest = NearestNeighbor,
        Fast = NearestNeighbor,
        FixedPixelSize = NearestNeighbor,
        Hold = NearestNeighbor,
        Normal = Linear,
        Bilinear = Linear,
        Fill = Linear,
        ForceSize = Linear,
        NoConsiderAspect = Linear,
        CubicInterpolation = Cubic,
        Bicubic = Cubic,
        Up = Cubic,
        AreaResampling = Area,
        Down = Area,
        HighQuality = Lanczos,
        CropToAspect = CenterCrop,
    }

    public enum KernelShape
    {
        Rectangle,
        Cross,
        Ellipse,
        Rect = Rectangle,
    }

    public enum MorphologyType
    {
        Erode,
        Dilate,
        Open,
        Close,
        Gradient,
        Opening = Open,
        Closing = Close,
    }

    public enum AdaptiveThresholdType
    {
        Mean,
        Gaussian,
        Gauss = Gaussian,
    }

    /// <summary>
    /// How a colour image becomes grey. NTSC weighs the channels (0.299 R + 0.587 G + 0.114 B);
    /// Red/Green/Blue keep one channel; Avg, Max and Min combine the channels; Val and ToLightness
    /// are the HSV value and the HLS lightness.
    /// </summary>
    public enum GrayscaleType
    {
        NTSC,
        Red,
        Green,
        Blue,
        Avg,
        Max,
        Min,
        Val,
        ToLightness,
    }

    public enum HistogramType
    {
        Grayscale,
        RGB,
        HSV,
    }

    public enum HistogramColorType
    {
        Index,
        Grayscale,
        Red,
        Green,
        Blue,
        Hue,
        Saturation,
        Value,
    }

    public enum ComparisonOperator
    {
        Equal,
        NotEqual,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual,
        GreaterThanEqualTo = GreaterThanOrEqual,
        LessThanEqualTo = LessThanOrEqual,
    }

    public enum ComparisonSizeLimitedOperator
    {
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual,
        GreaterThanEqualTo = GreaterThanOrEqual,
        LessThanEqualTo = LessThanOrEqual,
    }

    /// <summary>
    /// Text comparison. Exact, PartialMatch and Regex are the names the editor uses for Equal,
    /// Include and RegularExpression.
    /// </summary>
    public enum StringComparisonOperator
    {
        Equal,
        EqualOrdinalIgnoreCase,
        NotEqual,
        NotEqualOrdinalIgnoreCase,
        Include,
        IncludeOrdinalIgnoreCase,
        NotInclude,
        NotIncludeOrdinalIgnoreCase,
        RegularExpression,
        StartsWith,
        StartsWithOrdinalIgnoreCase,
        EndsWith,
        EndsWithOrdinalIgnoreCase,
        Exact = Equal,
        ExactOrdinalIgnoreCase = EqualOrdinalIgnoreCase,
        PartialMatch = Include,
        PartialMatchOrdinalIgnoreCase = IncludeOrdinalIgnoreCase,
        Regex = RegularExpression,
    }

    public enum LogicalOperator
    {
        None,
        And,
        Or,
    }

    public static class ComparisonOperatorExtensions
    {
        /// <summary>Evaluates <c>left op right</c>.</summary>
        public static bool Evaluate(this ComparisonOperator op, double left, double right)
        {
            switch (op)
            {
                case ComparisonOperator.Equal: return left == right;
                case ComparisonOperator.NotEqual: return left != right;
                case ComparisonOperator.LessThan: return left < right;
                case ComparisonOperator.LessThanOrEqual: return left <= right;
                case ComparisonOperator.GreaterThan: return left > right;
                case ComparisonOperator.GreaterThanOrEqual: return left >= right;
                default: throw new NotSupportedException(op.ToString());
            }
        }

        /// <summary>Evaluates <c>left op right</c>.</summary>
        public static bool Evaluate(this ComparisonSizeLimitedOperator op, double left, double right)
        {
            switch (op)
            {
                case ComparisonSizeLimitedOperator.LessThan: return left < right;
                case ComparisonSizeLimitedOperator.LessThanOrEqual: return left <= right;
                case ComparisonSizeLimitedOperator.GreaterThan: return left > right;
                case ComparisonSizeLimitedOperator.GreaterThanOrEqual: return left >= right;
                default: throw new NotSupportedException(op.ToString());
            }
        }

        /// <summary>Evaluates <paramref name="text"/> against <paramref name="target"/> (a pattern for RegularExpression).</summary>
        public static bool Evaluate(this StringComparisonOperator op, string text, string target)
        {
            text = text ?? string.Empty;
            target = target ?? string.Empty;
            switch (op)
            {
                case StringComparisonOperator.Equal: return string.Equals(text, target, StringComparison.Ordinal);
                case StringComparisonOperator.EqualOrdinalIgnoreCase: return string.Equals(text, target, StringComparison.OrdinalIgnoreCase);
                case StringComparisonOperator.NotEqual: return !string.Equals(text, target, StringComparison.Ordinal);
                case StringComparisonOperator.NotEqualOrdinalIgnoreCase: return !string.Equals(text, target, StringComparison.OrdinalIgnoreCase);
                case StringComparisonOperator.Include: return text.Contains(target, StringComparison.Ordinal);
                case StringComparisonOperator.IncludeOrdinalIgnoreCase: return text.Contains(target, StringComparison.OrdinalIgnoreCase);
                case StringComparisonOperator.NotInclude: return !text.Contains(target, StringComparison.Ordinal);
                case StringComparisonOperator.NotIncludeOrdinalIgnoreCase: return !text.Contains(target, StringComparison.OrdinalIgnoreCase);
                case StringComparisonOperator.StartsWith: return text.StartsWith(target, StringComparison.Ordinal);
                case StringComparisonOperator.StartsWithOrdinalIgnoreCase: return text.StartsWith(target, StringComparison.OrdinalIgnoreCase);
                case StringComparisonOperator.EndsWith: return text.EndsWith(target, StringComparison.Ordinal);
                case StringComparisonOperator.EndsWithOrdinalIgnoreCase: return text.EndsWith(target, StringComparison.OrdinalIgnoreCase);
                case StringComparisonOperator.RegularExpression: return System.Text.RegularExpressions.Regex.IsMatch(text, target);
                default: throw new NotSupportedException(op.ToString());
            }
        }

        /// <summary>Combines <paramref name="left"/> and <paramref name="right"/>; None keeps the right one.</summary>
        public static bool Evaluate(this LogicalOperator op, bool left, bool right)
        {
            switch (op)
            {
                case LogicalOperator.None: return right;
                case LogicalOperator.And: return left && right;
                case LogicalOperator.Or: return left || right;
                default: throw new NotSupportedException(op.ToString());
            }
        }
    }
}
