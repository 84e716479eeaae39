/*
 * Scores an image against one class defined by hue, saturation and value ranges. Process makes
 * sure the shared ClassifierHistogram holds an HSV histogram, creating it from a temporary HSV
 * conversion of the image when it is absent. It then scores the Hue, Saturation and Value
 * histograms with their own ranges, in that order. The class score is written under ClassName only
 * if all three ranges accept their scores, and it is their plain average.
 */
using System;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Data;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification
{
    [Serializable]
    [DataContract]
    public class HSVLuminanceClassification : ILuminanceClassification
    {
        /// <summary>
        /// Process needs all three ranges set; each one judges one channel histogram on its own.
        /// </summary>
        private string _ClassName;
        private HistogramRange _HueHistogramRange;
        private HistogramRange _SaturationHistogramRange;
        private HistogramRange _ValueHistogramRange;

        [DataMember(Name = "className")]
        public string ClassName { get => _ClassName; set => _ClassName = value; }
        [DataMember(Name = "hueHistogramRange")]
        public HistogramRange HueHistogramRange { get => _HueHistogramRange; set => _HueHistogramRange = value; }
        [DataMember(Name = "saturationHistogramRange")]
        public HistogramRange SaturationHistogramRange { get => _SaturationHistogramRange; set => _SaturationHistogramRange = value; }
        [DataMember(Name = "valueHistogramRange")]
        public HistogramRange ValueHistogramRange { get => _ValueHistogramRange; set => _ValueHistogramRange = value; }

        public HSVLuminanceClassification(
            HistogramRange hueHistogramRange,
            HistogramRange saturationHistogramRange,
            HistogramRange valueHistogramRange,
            string className)
        {
            _ClassName = className;
            _HueHistogramRange = hueHistogramRange;
            _SaturationHistogramRange = saturationHistogramRange;
            _ValueHistogramRange = valueHistogramRange;
        }

        /// <summary>
        /// Unlike the grayscale rule, the image is always converted to HSV here whatever its
        /// channel count, and only the first HSV rule on a given histogram pays for that
        /// conversion.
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
                //HSVのヒストグラムを追加
                if (!classifierHistogram.IsContains(HistogramType.HSV))
                {
                    // The HSV copy is disposed once the histogram has been added, so it must not
                    // be used afterwards.
                    using (IImage hsvImage = image.CreateHSVImage())
                    {
                        classifierHistogram.AddHistogram(HistogramType.HSV, new HSVHistogram(hsvImage, maskImage));
                    }
                }

                // 判定に含まれない場合
                if (ClassName == null)
                {
                    // A null class name still leaves the HSV histogram in place for later rules,
                    // but adds no score.
                    return;
                }

                // 判定に必要な情報がヒストグラムにない場合はNG
                IImage hueHistogramImage = classifierHistogram.Histograms[HistogramType.HSV].HistogramDictionary[HistogramColorType.Hue];
                IImage saturationHistogramImage = classifierHistogram.Histograms[HistogramType.HSV].HistogramDictionary[HistogramColorType.Saturation];
                IImage valueHistogramImage = classifierHistogram.Histograms[HistogramType.HSV].HistogramDictionary[HistogramColorType.Value];

                // ヒストグラマースコア
                double hueLuminanceScore = _HueHistogramRange.CalcScore(hueHistogramImage);
                // The checks short-circuit: a rejected hue score returns before saturation and
                // value are even computed, and no score is added. The same holds for a rejected
                // saturation score.
                if (!_HueHistogramRange.CheckScore(hueLuminanceScore))
                {
                    return;
                }
                double saturationLuminanceScore = _SaturationHistogramRange.CalcScore(saturationHistogramImage);
                if (!_SaturationHistogramRange.CheckScore(saturationLuminanceScore))
                {
                    return;
                }
                double valueLuminanceScore = _ValueHistogramRange.CalcScore(valueHistogramImage);
                if (!_ValueHistogramRange.CheckScore(valueLuminanceScore))
                {
                    return;
                }
                // Equal weights; for example hue 80, saturation 60 and value 70 give (80 + 60 +
                // 70) / 3.0 = 70. Dividing by 3.0 keeps the division in floating point.
                double score = (hueLuminanceScore + saturationLuminanceScore + valueLuminanceScore) / 3.0;

                // クラススコアを割り当て
                classifierHistogram.AddClassScore(ClassName, score);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("Process Error.", ex);
                // Logged and rethrown unchanged, so the caller sees the original exception.
                throw;
            }
        }
    }
}
