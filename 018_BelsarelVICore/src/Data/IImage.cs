/*
 * The image abstraction the data types work through: geometry results draw onto it with DrawLine,
 * the histogram classes read it channel by channel and keep their bin counts as images of this
 * kind, and ImageBufferPin copies batches of such images into one buffer for a native engine.
 * Every image is IDisposable, so whoever holds a returned image disposes it; the histogram types
 * dispose the images in their dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// An image (8-bit grey, BGR or BGRA, or a 32-bit float score map). Methods named Create* and
    /// the other image-returning methods give a new image that the caller owns; the void methods
    /// change this image in place. Threshold values are fractions of the full scale (255 for 8-bit
    /// images, 1.0 for float maps).
    /// </summary>
    public interface IImage : IDisposable
    {
        /// <summary>
        /// Width, Height, ChannelNum and ElemSize1 together fix the bytes of one unpadded image,
        /// Width × Height × ChannelNum × ElemSize1. For a 640 × 480 BGR 8-bit image that is
        /// 640·480·3·1 = 921,600, the per-image stride ImageBufferPin uses once all four match
        /// across a batch.
        /// </summary>
        int Width { get; }
        int Height { get; }
        /// <summary>
        /// GrayscaleHistogram uses a count of 1 to clone the image as is instead of converting it.
        /// RGBHistogram falls back to channel 0 for any channel the image lacks, so a one-channel
        /// image gives three equal histograms.
        /// </summary>
        int ChannelNum { get; }
        /// <summary>Bytes of one channel of one pixel (1 for 8-bit, 4 for float).</summary>
        int ElemSize1 { get; }
        IntPtr Data { get; }

        /// <summary>
        /// HistogramBase.Clone and GrayscaleHistogram rely on this to give each histogram copy
        /// images of its own to dispose.
        /// </summary>
        IImage Clone();
        IImage Crop(Rectangle rect);
        /// <summary>
        /// ImageBufferPin.RemovePadding calls this with x and y of 0 to cut a padded segmenter map
        /// back to the batch's size.
        /// </summary>
        IImage Crop(int x, int y, int width, int height);
        IImage CropRotatedRect(IBoundingBox boundingBox);
        IImage CropRotatedRect(int x, int y, int width, int height, double angle);
        IImage CreateZeroedImage();
        IImage CreateZeroedImage(int channelNum);
        IImage CreateSameShapeImage(IImage image);
        IImage CreateGrayscaledImage();
        IImage CreateColorImage(bool isAlpha = false);
        IImage CreateColorImage(int r, int g, int b, bool isAlpha = false);
        IImage CreateSplitImage(ColorType colorType);
        /// <summary>
        /// HSVHistogram expects this image's three channels in hue, saturation, value order,
        /// reading hue into 180 bins and the other two into 256.
        /// </summary>
        IImage CreateHSVImage();
        IImage CreateHLSImage();
        IImage CreateChannelMeanImage();
        IImage CreateThresholdedImage(double value, bool inverse = false);
        IImage CreateThresholdedImage(int value, bool inverse = false);
        IImage CreateResizedImage(int width, int height, ResizeMode resizeMode = ResizeMode.Linear);
        IImage CreateRotatedImage(IBoundingBox boundingBox);
        IImage CreateBitwiseNotImage();
        IImage CreateBitwiseORImage(IImage image);
        IImage CreateSubtractImage(IImage image);
        IImage CreateAddWeightedImage(IImage image, double weight);
        IImage CreateAddWeightedImage(IImage image, IImage mask, double weight);
        IImage CreateMeanImage();
        IImage CreateEqualizeHistGrayImage();
        IImage CreateCLAHEImage(int tileSize, double clipLimit);
        IImage CreateGammaImage(double gamma);
        IImage CreateFillMaskImage(IImage mask, Color color);
        IList<IContour> CreateContours(IImage image, bool hasHoles);
        IImage CreateHeatmapImage();
        IImage CreateHeatmapImage(double threshold, bool drawRectangle, out IList<IBlob> blobs);
        IImage CreateAlphaImage(IImage alpha);
        IImage CreateForegroundImage(IImage foreground, IImage mask);
        IImage CreateROIMaskImage(IReadOnlyList<IBoundingBox> rois);
        IImage CreateTileImage(Size size);
        IImage CreateGrayFloodFill(Point seedPoint);
        ISuperPixel CreateSuperPixel(int regionSize, float ruler, int numIterations, int minElementSize, double resizeRatio);
        IList<int> GetLabels(IImage mask);
        IImage GetBlobImage(IBlob blob);
        Rectangle CalculateBoundingRect();

        byte[] ToBytes(string extension);
        IList<IImage> Split();
        double Max();
        string GetSha256();
        IList<IBlob> GetConnectedComponetBlobs(double? threshold = null);

        void Resize(int width, int height, ResizeMode resizeMode = ResizeMode.Linear);
        void PasteImage(IImage image, int x, int y, IImage mask = null);
        void PasteRotatedImage(IImage source, int x, int y, double angle);
        void BitwiseAnd(IImage image, IImage mask = null);
        void BitwiseOR(IImage image);
        void BitwiseORIntersected(IImage image, int x, int y);
        void BitwiseNot();
        void AbsoluteDifference(IImage image);
        void Threshold(double value, bool inverse = false);
        void ThresholdAuto(bool inverse);
        void AdaptiveThreshold(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c);
        void ThresholdBlob(double threshold, int minAreaThreshold = 0);
        void Morphology(MorphologyType morphologyType, int kernelSize, KernelShape kernelShape = KernelShape.Rectangle, bool isBinary = false);
        void GaussianFilter(int kernelSize, double sigma = 0);
        void Blur(int kernelSize);
        void MedianFilter(int kernelSize);
        void BilateralFilter(int d, double sigmaSpace, double sigmaColor);
        void LaplacianFilter(int kernelSize);
        void SobelFilter(int xOrder, int yOrder, int kernelSize);
        void PrewittFilter();
        void UnSharpMaskingFilter(int k);
        void ConvertBrightnessAndContrast(double contrast, double brightness);
        void GammaImage(double gamma);
        void EqualizeHistImage();
        void GrayscaledImage();
        void ConvertChannel(int channelNum);
        void WaterShedCorrect(IImage image, double upperThreshold, double lowerThreshold);
        void FillContours(int minArea, int maxArea);
        void FillMaskImage(IImage mask, Color color);
        void MaskColorDesignation(IImage mask, double threshold, bool inverse, Color color);
        void DrawRect(Rectangle rect, Color color, int thickness, int shift = 0, bool isFill = false);
        void DrawRect(int x, int y, int width, int height, Color color, int thickness = 1, int shift = 0, bool isFill = false);
        void DrawMultiColorRect(Rectangle rect, List<Color> colors, int thickness, int columns);
        void DrawVerticalLine(int x, int columns, Color color);
        /// <summary>
        /// Geometry types call this after rounding their double coordinates to whole pixels and
        /// adding the drawing offset. A line from (1.5, 2.5) with offset (10, 0) is drawn from (12,
        /// 2), since Math.Round rounds halves to even.
        /// </summary>
        void DrawLine(Point point0, Point point1, Color color, int thickness);
        void SaveImage(string filePath);
    }
}
