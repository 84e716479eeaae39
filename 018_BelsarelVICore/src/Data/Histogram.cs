using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data.OpenCv;
using Cv = OpenCvSharp;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// Histograms of an image, one per channel, each held as a one-column float image of bin
    /// counts (256 bins; 180 for hue).
    /// </summary>
    public interface IHistogram : IDisposable
    {
        HistogramType HistogramType { get; }
        Dictionary<HistogramColorType, IImage> HistogramDictionary { get; }
        /// <summary>A bar chart (one column per bin, 256 pixels high) of one channel's histogram.</summary>
        IImage CreateHistogramImage(HistogramColorType colorType, Color color, Color backgroundColor);
        /// <summary>A copy of the same kind holding copies of the histograms.</summary>
        IHistogram Clone();
    }

    public abstract class HistogramBase : IHistogram
    {
        public abstract HistogramType HistogramType { get; }
        public Dictionary<HistogramColorType, IImage> HistogramDictionary { get; private set; } = new Dictionary<HistogramColorType, IImage>();

        public IHistogram Clone()
        {
            var clone = (HistogramBase)MemberwiseClone();
            clone.HistogramDictionary = HistogramDictionary.ToDictionary(pair => pair.Key, pair => pair.Value.Clone());
            return clone;
        }

        protected void Add(HistogramColorType colorType, IImage image, int channel, int bins, IImage mask)
        {
            var src = OpenCvImage.Of(image).Mat;
            using var maskMat = mask == null ? null : OpenCvImage.ToMask(mask, src.Size());
            var hist = new Cv.Mat();
            Cv.Cv2.CalcHist(new[] { src }, new[] { channel }, maskMat, hist, 1, new[] { bins }, new[] { new Cv.Rangef(0, bins) });
            HistogramDictionary[colorType] = new OpenCvImage(hist);
        }

        public IImage CreateHistogramImage(HistogramColorType colorType, Color color, Color backgroundColor)
        {
            return Draw(HistogramDictionary[colorType], (bin, bins) => color, backgroundColor);
        }

        protected static IImage Draw(IImage histogram, Func<int, int, Color> colorOf, Color backgroundColor)
        {
            const int height = 256;
            var hist = OpenCvImage.Of(histogram).Mat;
            int bins = hist.Rows;
            Cv.Cv2.MinMaxLoc(hist, out _, out double max);
            var image = new Cv.Mat(height, bins, Cv.MatType.CV_8UC3, OpenCvImage.ToScalar(backgroundColor));
            for (int bin = 0; bin < bins; bin++)
            {
                var value = hist.At<float>(bin);
                var barHeight = max > 0 ? (int)Math.Round(value / max * height) : 0;
                if (barHeight > 0)
                    Cv.Cv2.Line(image, new Cv.Point(bin, height - 1), new Cv.Point(bin, height - barHeight), OpenCvImage.ToScalar(colorOf(bin, bins)), 1);
            }
            return new OpenCvImage(image);
        }

        public void Dispose()
        {
            foreach (var image in HistogramDictionary.Values) image?.Dispose();
            HistogramDictionary.Clear();
        }
    }

    /// <summary>Histogram of a grey image, under Index (and Grayscale).</summary>
    public class GrayscaleHistogram : HistogramBase
    {
        public override HistogramType HistogramType => HistogramType.Grayscale;

        public GrayscaleHistogram(IImage image, IImage mask = null)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            using var gray = image.ChannelNum == 1 ? image.Clone() : image.CreateGrayscaledImage();
            Add(HistogramColorType.Index, gray, 0, 256, mask);
            HistogramDictionary[HistogramColorType.Grayscale] = HistogramDictionary[HistogramColorType.Index].Clone();
        }
    }

    /// <summary>Histograms of the red, green and blue channels of a BGR image.</summary>
    public class RGBHistogram : HistogramBase
    {
        public override HistogramType HistogramType => HistogramType.RGB;

        public RGBHistogram(IImage image, IImage mask = null)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            Add(HistogramColorType.Blue, image, 0, 256, mask);
            Add(HistogramColorType.Green, image, image.ChannelNum > 1 ? 1 : 0, 256, mask);
            Add(HistogramColorType.Red, image, image.ChannelNum > 2 ? 2 : 0, 256, mask);
        }
    }

    /// <summary>Histograms of the hue (180 bins), saturation and value of an HSV image (see CreateHSVImage).</summary>
    public class HSVHistogram : HistogramBase
    {
        public override HistogramType HistogramType => HistogramType.HSV;

        public HSVHistogram(IImage image, IImage mask = null)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            if (image.ChannelNum != 3) throw new ArgumentException("An HSV image has three channels.", nameof(image));
            Add(HistogramColorType.Hue, image, 0, 180, mask);
            Add(HistogramColorType.Saturation, image, 1, 256, mask);
            Add(HistogramColorType.Value, image, 2, 256, mask);
        }

        /// <summary>The hue histogram as a bar chart with each bar in its own hue.</summary>
        public IImage CreateHueHistogramImage(HistogramColorType colorType, Color backgroundColor)
        {
            return Draw(HistogramDictionary[colorType], (bin, bins) =>
            {
                using var hsv = new Cv.Mat(1, 1, Cv.MatType.CV_8UC3, new Cv.Scalar(bin * 180 / bins, 255, 255));
                using var bgr = new Cv.Mat();
                Cv.Cv2.CvtColor(hsv, bgr, Cv.ColorConversionCodes.HSV2BGR);
                var v = bgr.At<Cv.Vec3b>(0, 0);
                return Color.FromArgb(v.Item2, v.Item1, v.Item0);
            }, backgroundColor);
        }
    }

    /// <summary>The histograms and class scores a luminance classification collects for one image.</summary>
    public class ClassifierHistogram : IDisposable
    {
        public Dictionary<HistogramType, IHistogram> Histograms { get; private set; } = new Dictionary<HistogramType, IHistogram>();
        public Dictionary<string, double> ClassNameScoreDictionary { get; private set; } = new Dictionary<string, double>();

        public void AddHistogram(HistogramType histogramType, IHistogram histogram)
        {
            if (Histograms.TryGetValue(histogramType, out var old) && !ReferenceEquals(old, histogram)) old.Dispose();
            Histograms[histogramType] = histogram;
        }

        /// <summary>Sets the score of a class, replacing an earlier one.</summary>
        public void AddClassScore(string className, double score)
        {
            ClassNameScoreDictionary[className] = score;
        }

        public bool IsContains(HistogramType histogramType) { return Histograms.ContainsKey(histogramType); }

        public ClassifierHistogram Clone()
        {
            var clone = new ClassifierHistogram { ClassNameScoreDictionary = new Dictionary<string, double>(ClassNameScoreDictionary) };
            foreach (var pair in Histograms)
                clone.Histograms[pair.Key] = pair.Value.Clone();
            return clone;
        }

        public void Dispose()
        {
            foreach (var histogram in Histograms.Values) histogram?.Dispose();
            Histograms.Clear();
        }
    }

    /// <summary>
    /// A band of a histogram, as fractions (0 to 1) of its bins, and the share of the histogram
    /// that must fall in it (or outside it, with IsOutRange).
    /// </summary>
    [Serializable]
    [DataContract]
    public class HistogramRange
    {
        [DataMember(Name = "minBorder")]
        public double MinBorder { get; set; }
        [DataMember(Name = "maxBorder")]
        public double MaxBorder { get; set; }
        [DataMember(Name = "isOutRange")]
        public bool IsOutRange { get; set; }
        [DataMember(Name = "rateBorder")]
        public double RateBorder { get; set; }

        public HistogramRange() : this(0.0, 1.0, false, 0.0) { }

        public HistogramRange(double minBorder, double maxBorder, bool isOutRange, double rateBorder)
        {
            MinBorder = minBorder;
            MaxBorder = maxBorder;
            IsOutRange = isOutRange;
            RateBorder = rateBorder;
        }

        /// <summary>The share (0 to 1) of the histogram's counts lying in the band (outside it with IsOutRange).</summary>
        public double CalcScore(IImage histogram)
        {
            if (histogram == null) throw new ArgumentNullException(nameof(histogram));
            var hist = OpenCvImage.Of(histogram).Mat;
            int bins = hist.Rows * hist.Cols;
            double total = 0, inside = 0;
            for (int bin = 0; bin < bins; bin++)
            {
                var value = hist.At<float>(bin);
                total += value;
                var position = bins > 1 ? (double)bin / (bins - 1) : 0;
                if (position >= MinBorder - 1e-9 && position <= MaxBorder + 1e-9) inside += value;
            }
            if (total <= 0) return 0;
            return IsOutRange ? (total - inside) / total : inside / total;
        }

        public bool CheckScore(double score) { return score >= RateBorder; }
    }

    /// <summary>Superpixels of an image: a label per pixel (LabelsImage, 32-bit) and masks made from them.</summary>
    public interface ISuperPixel : IDisposable
    {
        IImage LabelsImage { get; }
        /// <summary>A BGRA image with the superpixel borders in <paramref name="color"/> and transparent elsewhere.</summary>
        IImage CreateColorContourMaskImage(Color color);
        /// <summary>A grey mask (255) of the pixels whose label is one of <paramref name="labels"/>.</summary>
        IImage CreateLabelMaskImage(IList<int> labels);
    }

    /// <summary>The output of an image processing step or a predictor for one input image.</summary>
    public interface IImageProcessingOutput : IDisposable
    {
        IImage InputImage { get; set; }
        IImageProcessingOutput Clone();
    }
}
