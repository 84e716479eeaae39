/*
 * Runs Windows.Media.Ocr on an IImage and converts the result into line and word records with
 * System.Drawing rectangles. The constructor picks an installed recognizer language by display
 * name and creates an OcrEngine, failing with the list of available names if there is none.
 * PredictAsync encodes the image as PNG into an in-memory stream, decodes it into a SoftwareBitmap
 * and recognizes it, then maps each word box through a rotation about the image centre when the
 * engine reports a text angle. Line rectangles are not taken from OCR; they are computed as the
 * union of their word rectangles.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage.Streams;

namespace Belsarel.VI.Core.Engine
{
    public class WindowsTextDetector
    {
        /// <summary>
        /// Set once in the constructor, which throws rather than leave it null.
        /// </summary>
        private OcrEngine _ocrEngine;

        /// <summary>
        /// Builds a new list of display names on every read.
        /// </summary>
        public static IReadOnlyList<string> AvailableLanguageNames
        {
            get
            {
                return Windows.Media.Ocr.OcrEngine.AvailableRecognizerLanguages.Select(lang => lang.DisplayName).ToList();
            }
        }
        public WindowsTextDetector(string languageName)
        {
            if (string.IsNullOrEmpty(languageName))
                throw new ArgumentNullException(nameof(languageName));

            // Matches the display name exactly and case-sensitively, not a language tag; the first
            // match wins.
            var language = Windows.Media.Ocr.OcrEngine.AvailableRecognizerLanguages.FirstOrDefault(lang => lang.DisplayName == languageName);
            if (language == null)
                throw new ApplicationException($"{languageName} は未サポートの言語です。選択して下さい。: {string.Join(", ", AvailableLanguageNames)}");

            // TryCreateFromLanguage returns null rather than throwing when no engine can be made.
            _ocrEngine = Windows.Media.Ocr.OcrEngine.TryCreateFromLanguage(language);
            if (_ocrEngine == null)
                throw new ApplicationException($"OCR エンジンの作成に失敗しました。: {languageName}");
        }

        public async Task<WindowsTextDetectorResult>PredictAsync(IImage image)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            using (InMemoryRandomAccessStream stream = new InMemoryRandomAccessStream())
            {
                // After writing, the stream position is at the end, so the Seek(0) below is needed
                // for BitmapDecoder to read from the start.
                await stream.WriteAsync(image.ToBytes(".png").AsBuffer());
                stream.Seek(0);
                BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream).AsTask().ConfigureAwait(false);
                SoftwareBitmap bitmap = await decoder.GetSoftwareBitmapAsync().AsTask().ConfigureAwait(false);
                OcrResult ocrResult = await _ocrEngine.RecognizeAsync(bitmap).AsTask().ConfigureAwait(false);

                if (ocrResult != null)
                {
                    // A result with no lines is logged and treated like a failure: null is
                    // returned.
                    if (!ocrResult.Lines.Any())
                    {
                        LogManager.Logger.Error($"Windows OCR 行情報取得異常。", null);
                        return null;
                    }

                    // Stays null, and boxes are left untransformed, when the engine reports no
                    // text angle.
                    System.Drawing.Drawing2D.Matrix rotationMatrix = null;
                    try
                    {
                        if (ocrResult.TextAngle != null)
                        {
                            // Integer division, so a 101x51 image rotates about (50, 25).
                            var cx = image.Width / 2;
                            var cy = image.Height / 2;
                            rotationMatrix = new System.Drawing.Drawing2D.Matrix();
                            // RotateAt takes the angle in degrees, which is the unit TextAngle is
                            // given in.
                            rotationMatrix.RotateAt((float)ocrResult.TextAngle.Value, new Point(cx, cy));
                        }

                        List<WindowsTextDetectorLineResult> lines = new List<WindowsTextDetectorLineResult>();
                        foreach (var line in ocrResult.Lines)
                        {
                            // One line without words discards the whole image's result, including
                            // lines already built.
                            if (!line.Words.Any())
                            {
                                LogManager.Logger.Error($"Windows OCR 文字情報取得異常。", null);
                                return null;
                            }

                            List<WindowsTextDetectorWordResult> words = new List<WindowsTextDetectorWordResult>();
                            foreach (var word in line.Words)
                            {
                                // The casts truncate toward zero, so X 10.7 becomes 10.
                                var rect = new System.Drawing.Rectangle((int)word.BoundingRect.X, (int)word.BoundingRect.Y, (int)word.BoundingRect.Width, (int)word.BoundingRect.Height);
                                if (rotationMatrix != null)
                                {
                                    // All four corners are transformed and their axis-aligned
                                    // bounds are taken, so a rotated box grows: a 10x10 word
                                    // rotated 45 degrees becomes roughly 14x14.
                                    var points = new Point[] { new Point(rect.Left, rect.Top), new Point(rect.Left, rect.Bottom), new Point(rect.Right, rect.Top), new Point(rect.Right, rect.Bottom) };
                                    rotationMatrix.TransformPoints(points);
                                    var left = points.Min(point => point.X);
                                    var right = points.Max(point => point.X);
                                    var top = points.Min(point => point.Y);
                                    var bottom = points.Max(point => point.Y);
                                    rect = new System.Drawing.Rectangle(left, top, right - left, bottom - top);
                                }
                                words.Add(new WindowsTextDetectorWordResult(word.Text, rect));
                            }

                            lines.Add(new WindowsTextDetectorLineResult(line.Text, words));
                        }

                        return new WindowsTextDetectorResult(lines);
                    }
                    finally
                    {
                        // Runs on every exit from the try, including the early return for a
                        // wordless line.
                        rotationMatrix?.Dispose();
                    }
                }
                else
                {
                    // RecognizeAsync gave no result object at all.
                    LogManager.Logger.Error($"Windows OCR 実行異常。", null);
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// 文字検出結果の行データ。
    /// </summary>
    public class WindowsTextDetectorLineResult
    {
        /// <summary>
        /// 認識した文字列を取得または設定します。
        /// </summary>
        public string Text
        {
            get;
            set;
        }

        /// <summary>
        /// 角度補正済みの認識した文字列の矩形を取得または設定します。
        /// </summary>
        public System.Drawing.Rectangle Rect
        {
            get;
            private set;
        }

        /// <summary>
        /// 単語のリストを取得または設定します。
        /// </summary>
        public IReadOnlyList<WindowsTextDetectorWordResult> Words
        {
            get;
            private set;
        }

        /// <summary>
        /// PredictAsync never passes an empty word list, since it returns null for lines without
        /// words.
        /// </summary>
        public WindowsTextDetectorLineResult(string text, IReadOnlyList<WindowsTextDetectorWordResult> words)
        {
            Text = text ?? throw new ArgumentNullException(nameof(text));
            Words = words ?? throw new ArgumentNullException(nameof(words));

            // Union of the word boxes: words (10,5,20,8) and (35,4,15,10) give minX 10, maxX 50,
            // minY 4, maxY 14, so Rect is (10,4,40,10).
            int minX = int.MaxValue, maxX = 0, minY = int.MaxValue, maxY = 0;
            foreach (var item in words)
            {
                if (minX > item.Rect.X)
                    minX = item.Rect.X;
                if (maxX < item.Rect.X + item.Rect.Width)
                    maxX = item.Rect.X + item.Rect.Width;

                if (minY > item.Rect.Y)
                    minY = item.Rect.Y;
                if (maxY < item.Rect.Y + item.Rect.Height)
                    maxY = item.Rect.Y + item.Rect.Height;
            }
            Rect = new System.Drawing.Rectangle(minX, minY, maxX - minX, maxY - minY);
        }
    }

    /// <summary>
    /// 文字検出結果。
    /// </summary>
    public class WindowsTextDetectorResult
    {
        /// <summary>
        /// 行のリストを取得または設定します。
        /// </summary>
        public IReadOnlyList<WindowsTextDetectorLineResult> Lines
        {
            get;
            private set;
        }

        public WindowsTextDetectorResult(IReadOnlyList<WindowsTextDetectorLineResult> lines)
        {
            // Lines is required; an empty list is allowed.
            Lines = lines ?? throw new ArgumentNullException(nameof(lines));
        }
    }

    /// <summary>
    /// 文字検出結果の単語データ。
    /// </summary>
    public class WindowsTextDetectorWordResult
    {
        /// <summary>
        /// 認識した文字列を取得または設定します。
        /// </summary>
        public string Text
        {
            get;
            private set;
        }

        /// <summary>
        /// 角度補正済みの認識した文字列の矩形を取得または設定します。
        /// </summary>
        public System.Drawing.Rectangle Rect
        {
            get;
            private set;
        }

        public WindowsTextDetectorWordResult(string text, System.Drawing.Rectangle rect)
        {
            // Text is required; the rectangle is stored as given, already rotated if the engine
            // reported an angle.
            Text = text ?? throw new ArgumentNullException(nameof(text));
            Rect = rect;
        }
    }
}
