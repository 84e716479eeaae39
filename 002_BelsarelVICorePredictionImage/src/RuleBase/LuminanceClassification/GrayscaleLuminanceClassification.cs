/*
 * Scores an image against a single grayscale luminance class. Process first makes sure the shared
 * ClassifierHistogram holds a grayscale histogram. It builds that histogram straight from a
 * one-channel image, or from a temporary grayscale copy of a multi-channel one, and reuses one
 * that is already present instead of rebuilding it. It then scores the Index entry of that
 * histogram with the configured range and records the score under ClassName only when the range
 * accepts it.
 */
using System;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Data;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification
{
    /// <summary>
    /// The DataMember names below are the keys this rule is written under when serialized, so
    /// changing them changes the stored format.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GrayscaleLuminanceClassification : ILuminanceClassification
    {
        private string _ClassName;
        private HistogramRange _GrayScaleHistogramRange;

        [DataMember(Name = "className")]
        public string ClassName { get => _ClassName; set => _ClassName = value; }
        [DataMember(Name = "grayScaleHistogramRange")]
        public HistogramRange GrayScaleHistogramRange { get => _GrayScaleHistogramRange; set => _GrayScaleHistogramRange = value; }

        public GrayscaleLuminanceClassification(
            HistogramRange grayscaleHistogramRange,
            string className)
        {
            _ClassName = className;
            _GrayScaleHistogramRange = grayscaleHistogramRange;
        }

        /// <summary>
        /// Returns nothing and mutates classifierHistogram instead; callers read the outcome from
        /// its histograms and class scores. The mask, when given, is handed to the histogram
        /// constructor unchanged.
        /// </summary>
        public void Process(IImage image, ClassifierHistogram classifierHistogram, IImage maskImage = null)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            if (classifierHistogram == null)
            {
                throw new ArgumentNullException(nameof(classifierHistogram));
            }

            try
            {
                //グレースケールのヒストグラムを追加
                if (!classifierHistogram.IsContains(HistogramType.Grayscale))
                {
                    if (image.ChannelNum == 1)
                    {
                        classifierHistogram.AddHistogram(HistogramType.Grayscale, new GrayscaleHistogram(image, maskImage));
                    }
                    else
                    {
                        // The temporary grayscale copy is disposed as soon as the histogram has
                        // been added, so nothing may keep using it afterwards.
                        using (IImage grayscaledImage = image.CreateGrayscaledImage())
                        {
                            classifierHistogram.AddHistogram(HistogramType.Grayscale, new GrayscaleHistogram(grayscaledImage, maskImage));
                        }
                    }
                }

                // 判定に含まれない場合
                if (ClassName == null)
                {
                    // With no class name the rule still leaves its grayscale histogram behind for
                    // later rules, but adds no score.
                    return;
                }

                // 判定に必要な情報がヒストグラムにない場合はNG
                IImage grayscaleHistogramImage = classifierHistogram.Histograms[HistogramType.Grayscale].HistogramDictionary[HistogramColorType.Index];

                // ヒストグラマースコア
                double grayscaleLuminanceScore = _GrayScaleHistogramRange.CalcScore(grayscaleHistogramImage);
                // A rejected score adds nothing, so this class keeps whatever score it already had
                // in the histogram.
                if (_GrayScaleHistogramRange.CheckScore(grayscaleLuminanceScore))
                {
                    // クラススコアを割り当て
                    classifierHistogram.AddClassScore(ClassName, grayscaleLuminanceScore);
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown unchanged, so the caller still sees the original exception
                // and stack.
                LogManager.Logger.Error("Process Error.", ex);
                throw;
            }
        }
    }
}
