// Stand-in for Windows.Media.Ocr (OcrEngine, OcrResult, OcrLine, OcrWord) and
// Windows.Globalization.Language: a plain stand-in with no character recognition. It finds dark
// marks on a lighter background, joins marks close together on one line into words and words
// into lines, and gives each word one "#" per mark as its text.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OpenCvSharp;
using Rect = Windows.Foundation.Rect;
using CvRect = OpenCvSharp.Rect;
using Windows.Foundation;
using Windows.Globalization;
using Windows.Graphics.Imaging;

namespace Windows.Globalization
{
    public sealed class Language
    {
        public Language(string languageTag, string displayName)
        {
            LanguageTag = languageTag;
            DisplayName = displayName;
        }

        public string LanguageTag { get; }

        public string DisplayName { get; }
    }
}

namespace Windows.Media.Ocr
{
    public sealed class OcrWord
    {
        internal OcrWord(string text, Rect boundingRect)
        {
            Text = text;
            BoundingRect = boundingRect;
        }

        public string Text { get; }

        public Rect BoundingRect { get; }
    }

    public sealed class OcrLine
    {
        internal OcrLine(IReadOnlyList<OcrWord> words)
        {
            Words = words;
        }

        public IReadOnlyList<OcrWord> Words { get; }

        public string Text => string.Join(" ", Words.Select(word => word.Text));
    }

    public sealed class OcrResult
    {
        internal OcrResult(IReadOnlyList<OcrLine> lines)
        {
            Lines = lines;
        }

        public IReadOnlyList<OcrLine> Lines { get; }

        /// <summary>
        /// Marks are read as horizontal text, so no angle is reported.
        /// </summary>
        public double? TextAngle => null;

        public string Text => string.Join("\n", Lines.Select(line => line.Text));
    }

    public sealed class OcrEngine
    {
        private OcrEngine(Language language)
        {
            RecognizerLanguage = language;
        }

        public static IReadOnlyList<Language> AvailableRecognizerLanguages { get; } = new List<Language>
        {
            new Language("en-US", "English (United States)"),
            new Language("ja", "日本語"),
        };

        public Language RecognizerLanguage { get; }

        /// <summary>
        /// Contains compares references, so only the Language objects listed above give an engine;
        /// a new Language with the same tag gives null, unlike WinRT, which matches by tag.
        /// </summary>
        public static OcrEngine TryCreateFromLanguage(Language language)
            => AvailableRecognizerLanguages.Contains(language) ? new OcrEngine(language) : null;

        public IAsyncOperation<OcrResult> RecognizeAsync(SoftwareBitmap bitmap)
            => new TaskOperation<OcrResult>(Task.Run(() => Recognize(bitmap.Grey)));

        private static OcrResult Recognize(Mat grey)
        {
            var marks = new List<CvRect>();
            using (var binary = new Mat())
            using (var labels = new Mat())
            using (var stats = new Mat())
            using (var centroids = new Mat())
            {
                Cv2.Threshold(grey, binary, 0, 255, ThresholdTypes.BinaryInv | ThresholdTypes.Otsu);
                int count = Cv2.ConnectedComponentsWithStats(binary, labels, stats, centroids);
                // Label 0 is the background.
                for (int label = 1; label < count; label++)
                {
                    marks.Add(new CvRect(stats.At<int>(label, 0), stats.At<int>(label, 1), stats.At<int>(label, 2), stats.At<int>(label, 3)));
                }
            }

            // Lines: marks that overlap vertically. Words: marks in a line closer than half their height.
            var lines = new List<List<CvRect>>();
            foreach (var mark in marks.OrderBy(mark => mark.Y))
            {
                var line = lines.FirstOrDefault(l => l.Any(m => m.Top < mark.Bottom && mark.Top < m.Bottom));
                if (line == null)
                    lines.Add(line = new List<CvRect>());
                line.Add(mark);
            }

            var ocrLines = new List<OcrLine>();
            foreach (var line in lines)
            {
                var words = new List<OcrWord>();
                CvRect word = default;
                int glyphs = 0;
                foreach (var mark in line.OrderBy(m => m.X))
                {
                    // A mark starts a new word when its gap from the word exceeds half the taller
                    // height, in integer division: with heights of 10 the limit is 5, so a gap of
                    // 6 splits and a gap of 5 does not.
                    if (glyphs > 0 && mark.X - word.Right > System.Math.Max(word.Height, mark.Height) / 2)
                    {
                        words.Add(ToWord(word, glyphs));
                        glyphs = 0;
                    }
                    word = glyphs == 0 ? mark : word.Union(mark);
                    glyphs++;
                }
                words.Add(ToWord(word, glyphs));
                ocrLines.Add(new OcrLine(words));
            }
            return new OcrResult(ocrLines);

            static OcrWord ToWord(CvRect rect, int glyphs)
                => new OcrWord(new string('#', glyphs), new Rect(rect.X, rect.Y, rect.Width, rect.Height));
        }
    }
}
