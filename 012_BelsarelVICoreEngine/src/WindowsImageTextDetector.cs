/*
 * Adapts the Windows OCR-based WindowsTextDetector to the ImagePredictor interface. Load creates
 * the detector for the stored language name, and Predict then runs it synchronously on each image,
 * turning each recognized line into a corrected text item with an axis-aligned box and probability
 * 1. Load has to run before Predict, which otherwise has no detector to call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// Windows OCR による文字検出器。
    /// </summary>
    [DataContract]
    public class WindowsImageTextDetector
        : ImagePredictor
    {
        /// <summary>
        /// Null until Load runs; each Load call replaces it.
        /// </summary>
        private WindowsTextDetector _textDetector;

        // --------------------------------------------------------------------------
        /// <summary>
        /// 処理対象の言語の名前。
        /// </summary>
        [DataMember(Name = "targetLanguageName")]
        public string TargetLanguageName
        {
            get;
            private set;
        }

        /// <summary>
        /// エラー修正リスト。
        /// </summary>
        [DataMember(Name = "errorCorrections")]
        public Dictionary<string, string> ErrorCorrections
        {
            get;
            private set;
        }
        
        // --------------------------------------------------------------------------
        /// <summary>
        /// <see cref="WindowsImageTextDetector"/> クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="languageName">
        /// 処理対象の言語の名前。
        /// </param>
        /// <param name="errorCorrections">
        /// エラー修正リスト。
        /// </param>
        public WindowsImageTextDetector(string languageName, IReadOnlyDictionary<string, string> errorCorrections = null) 
            : base(ImagePredictorType.TextDetection)
        {
            // Only null is rejected here; an empty or unknown name fails later in Load, when
            // WindowsTextDetector's constructor looks it up.
            TargetLanguageName = languageName ?? throw new ArgumentNullException(nameof(languageName));
            // Copied so this instance owns its map; null disables correction.
            ErrorCorrections = errorCorrections?.Select(kvp => kvp).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        // --------------------------------------------------------------------------
        public override void Load(string runtimeLocation, string device = "", string pythonPath = null)
        {
            _textDetector = new WindowsTextDetector(TargetLanguageName);
        }

        public override IList<IImagePredictorOutput> Predict(IReadOnlyList<IImage> images)
        {
            if (images == null)
                throw new ArgumentNullException(nameof(images));

            var result = new List<IImagePredictorOutput>();

            foreach (var image in images)
            {
                // Result blocks until the asynchronous OCR finishes, and exceptions from it arrive
                // wrapped in an AggregateException.
                var textResult = _textDetector.PredictAsync(image).Result;
                var outputItems = new List<IImageTextDetectorOutputItem>();
                // A null result (no lines, a wordless line or an OCR failure) still yields an
                // output with an empty item list, keeping one output per input image.
                if (textResult != null)
                {
                    foreach (var line in textResult.Lines)
                    {
                        // line.Rect is the union of the word boxes computed by
                        // WindowsTextDetectorLineResult, so Angle is set to 0; the probability is
                        // fixed at 1.
                        var item = new ImageTextDetectorOutputItem(TextDetectorUtils.CorrectText(line.Text, ErrorCorrections)
                            , line.Text,
                            new BoundingBox() { Rect = line.Rect, Angle = 0 },
                            1);
                        outputItems.Add(item);
                    }
                }
                result.Add(new ImageTextDetectorOutput(image, outputItems));
            }

            return result;
        }
    }
}
