/*
 * Base for image classifiers that wrap a native classifier handle and turn its per-class scores
 * into ImageClassifierOutput objects. Predict needs a non-zero NativeClassifier, which this class
 * never assigns itself. Predict checks that the images share one shape and sends them to native
 * code in batches of BatchSize. It then reads one score per image and class in OutputClassNames
 * order and releases each native output before the next batch. CreateExplainableMapImage reuses
 * the same batching to score 25 masked copies of one image and turns the scores of a chosen class
 * into a gray map. Dispose releases the native handle once and resets it to zero.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// 画像分類器を表す基底クラスです。
    /// </summary>
    [DataContract]
    [Serializable]
    public abstract class ImageClassifier : ImagePredictor, IImageClassifier
    {
        static ImageClassifier()
        {
            // Ensures the native initialization call runs before this class is first used, either
            // through a static member or through an instance.
            NativeInitializer.EnsureInitialized();
        }

        /// <summary>
        /// このオブジェクトが保有しているNativeオブジェクトへのポインタを表します。
        /// </summary>
        protected IntPtr NativeClassifier { get; set; } = IntPtr.Zero;

        /// <summary>
        /// 出力クラス名リストを表します。
        /// </summary>
        [DataMember(Name = "outputClassNames")]
        private List<string> _OutputClassNames;

        /// <summary>
        /// <see cref="IDisposable"/>の多重呼出を検知するための値。
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// 出力クラス名リストを取得もしくは設定します。
        /// </summary>
        public IReadOnlyList<string> OutputClassNames
        {
            get => _OutputClassNames;
            set
            {
                // The given sequence is copied into a new list, so later changes to the caller's
                // collection do not change the class order, and null stays null. Entry j names
                // class index j of the native output.
                _OutputClassNames = value?.ToList();
            }
        }

        /// <summary>
        /// このオブジェクトのインスタンスを初期化します。
        /// </summary>
        public ImageClassifier() : base(ImagePredictorType.Classification) { }

        /// <inheritdoc/>
        public override IList<IImagePredictorOutput> Predict(IReadOnlyList<IImage> images)
        {
            // Zero means either no native classifier has been assigned yet or Dispose has already
            // released it and reset the handle. In both cases prediction is refused before any
            // argument is checked.
            if (NativeClassifier == IntPtr.Zero)
                throw new InvalidOperationException(
                    "Native object is not initialized. Call Load() once.");
            
            if (images == null)
                throw new ArgumentNullException(nameof(images));
            
            // An empty list is rejected rather than answered with an empty result.
            if (images.Count <= 0)
                throw new ArgumentException(
                   "images needs more that 0 images(arg:image.Count)");

            // Images collect in splitImages and are flushed when BatchSize images are waiting or
            // the last image is reached. With 5 images and BatchSize 2, native prediction runs on
            // batches of 2, 2 and 1. A BatchSize of 0 or less flushes after every image.
            int n = images.Count;
            var predictOutputs = new List<IImagePredictorOutput>();
            var splitImages = new List<IImage>();
            for (int i = 0; i < n; ++i)
            {
                // サイズ不一致エラー
                if (images[0].Width != images[i].Width ||
                   images[0].Height != images[i].Height ||
                   images[0].ChannelNum != images[i].ChannelNum ||
                   images[0].ElemSize1 != images[i].ElemSize1)
                {
                    // Every image must match images[0] in width, height, channel count and
                    // ElemSize1. The check runs as each image is reached, so batches before a
                    // mismatching image have already been predicted when this throws, and their
                    // outputs are lost with the exception.
                    throw new ArgumentException("The size of all images needs to be the same.");
                }

                splitImages.Add(images[i]);
                if (splitImages.Count >= BatchSize || i == (images.Count - 1))
                {
                    IntPtr predictOutput = IntPtr.Zero;
                    try
                    {
                        // The pinned buffer wrapper is disposed when the try block ends, which is
                        // before the finally block releases the native output.
                        using var data = new ImageBufferPin(splitImages);
                        LogManager.Logger.Debug("NativeMethods.ImageClassifier_Predict");

                        // Returns a native output pointer that this method owns until
                        // ReleaseOutput. splitImages.Count tells native code how many images the
                        // batch holds.
                        predictOutput = ImageClassifierNative.Predict2(
                            NativeClassifier,
                            data.ImgBuffers,
                            data.Widths,
                            data.Heights,
                            data.ElemSizes,
                            data.ChannelNums,
                            splitImages.Count);

                        LogManager.Logger.Debug("NativeMethods.ImageClassifier_Predict");

                        // i2 indexes the image within this batch, not within images, so the scores
                        // are read by i2 and InputImage comes from splitImages.
                        for (int i2 = 0; i2 < splitImages.Count; ++i2)
                        {
                            var scores = new Dictionary<string, double>();
                            // Each float score for class j is stored as a double under
                            // OutputClassNames[j], so the list must follow the native class order.
                            // A duplicate name makes Dictionary.Add throw ArgumentException.
                            for (int j = 0; j < OutputClassNames.Count; ++j)
                            {
                                var score = ImageClassifierNative.GetOutputScore(
                                  predictOutput, i2, j);
                                scores.Add(OutputClassNames[j], score);
                            }

                            // InputImage refers to the caller's image object itself.
                            var output = new ImageClassifierOutput
                            {
                                InputImage = splitImages[i2],
                                Scores = scores,
                            };

                            predictOutputs.Add(output);
                        }
                    }
                    finally
                    {
                        // The native output is released even when reading the scores throws, and
                        // splitImages is cleared so the next batch starts empty.
                        if (predictOutput != IntPtr.Zero)
                        {
                            ImageClassifierNative.ReleaseOutput(predictOutput);
                        }

                        splitImages.Clear();
                    }
                }
            }

            return predictOutputs;
        }

        /// <summary>
        /// 指定された画像を解析し、<paramref name="targetClassName"/>で指定されたクラスに対する
        /// 画像内の各領域(画像を5x5に分割した領域)の寄与度を可視化した画像を作成します。
        /// </summary>
        /// <param name="image">解析対象の画像。</param>
        /// <param name="targetClassName">
        /// 寄与度を抽出した対象のクラス名。
        /// これに<c>"NG"</c>を指定すればNGに対する寄与度を表した画像を作成できます。
        /// </param>
        /// <returns>可視化した画像。この画像は別途破棄する必要があります。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="image"/>が<c>null</c>です。</exception>
        private IImage CreateExplainableMapImage(IImage image, string targetClassName)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            // Each key is a masked copy of the image and its value is the copy's grid cell. The
            // keys are also the prediction inputs, and the finally block disposes all of them
            // whatever happens.
            var imageSplitRects = new Dictionary<IImage, Point>();
            IImage result = null;
            var splitClassifierOutputs = new List<IImagePredictorOutput>();

            try
            {
                // 指定画像を縦横rowColNum個に分割した領域を切り出す
                int rowColNum = 5;
                // Tile size uses integer division, so a 103×52 image gives 20×10 tiles. Its last 3
                // pixel columns and last 2 pixel rows are never cropped and keep mean-image values
                // in every copy.
                int splitWidth = image.Width / rowColNum;
                int splitHeight = image.Height / rowColNum;
                Size splitSize = new Size(splitWidth, splitHeight);

                // 切り出した領域の画像集合を作成
                using (IImage meanImage = image.CreateMeanImage())
                for (int col = 0; col < rowColNum; ++col)
                for (int row = 0; row < rowColNum; ++row)
                {
                    // Cell (col,row) starts at pixel (col*splitWidth, row*splitHeight). Columns
                    // are the outer loop, so cells are added column by column.
                    var rect = new Rectangle(
                      col * splitSize.Width,
                      row * splitSize.Height,
                      splitSize.Width,
                      splitSize.Height);

                    // Each copy is a clone of the mean image with only this cell's original pixels
                    // pasted in, so its score reflects that region alone. The crop is disposed at
                    // the end of the iteration, while the clone stays in the dictionary.
                    using var cropedImage = image.Crop(rect.X, rect.Y, rect.Width, rect.Height);
                    IImage baseImage = meanImage.Clone();
                    baseImage.PasteImage(cropedImage, rect.X, rect.Y);

                    imageSplitRects.Add(baseImage, new Point(col, row));
                }

                // 以降集合の要素全てに対する推論結果が必要なので
                // Predictと同じ処理を流用し画像認識
                // 使用したデータは最後に解放
                List<IImage> splitSourceImages = imageSplitRects.Keys.ToList();
                List<IImage> images = new List<IImage>();
                // This is the same batching, shape check and score reading as in Predict, applied
                // to the masked copies in key order, with the results appended to
                // splitClassifierOutputs.
                for (int i = 0; i < splitSourceImages.Count; ++i)
                {
                    // サイズ不一致エラー
                    if (splitSourceImages[0].Width != splitSourceImages[i].Width ||
                       splitSourceImages[0].Height != splitSourceImages[i].Height ||
                       splitSourceImages[0].ChannelNum != splitSourceImages[i].ChannelNum ||
                       splitSourceImages[0].ElemSize1 != splitSourceImages[i].ElemSize1)
                    {
                        throw new ArgumentException("The size of all images needs to be the same.");
                    }

                    images.Add(splitSourceImages[i]);
                    if (images.Count >= BatchSize || i == (splitSourceImages.Count - 1))
                    {
                        IntPtr predictOutput = IntPtr.Zero;
                        try
                        {
                            using var data = new ImageBufferPin(images);
                            LogManager.Logger.Debug("NativeMethods.ImageClassifier_Predict");

                            predictOutput = ImageClassifierNative.Predict2(
                                NativeClassifier,
                                data.ImgBuffers,
                                data.Widths,
                                data.Heights,
                                data.ElemSizes,
                                data.ChannelNums,
                                images.Count);

                            LogManager.Logger.Debug("NativeMethods.ImageClassifier_Predict");

                            for (int i2 = 0; i2 < images.Count; ++i2)
                            {
                                var scores = new Dictionary<string, double>();
                                for (int j = 0; j < OutputClassNames.Count; ++j)
                                {
                                    var score = ImageClassifierNative.GetOutputScore(
                                      predictOutput, i2, j);
                                    scores.Add(OutputClassNames[j], score);
                                }

                                var output = new ImageClassifierOutput
                                {
                                    InputImage = images[i2],
                                    Scores = scores,
                                };

                                splitClassifierOutputs.Add(output);
                            }
                        }
                        finally
                        {
                            if (predictOutput != IntPtr.Zero)
                            {
                                ImageClassifierNative.ReleaseOutput(predictOutput);
                            }

                            images.Clear();
                        }
                    }
                }

                // Keys and Values of an unmodified Dictionary enumerate in the same order, which
                // keeps splitClassifierOutputs[k] paired with the k-th grid cell below.
                int scoreMapIndex = 0;
                // The map has one pixel per grid cell, written at (col,row).
                result = OpenCvImage.CreateZeroedImage(
                    new Size(rowColNum, rowColNum),
                    dataDepth: 1);
                // A targetClassName missing from the scores makes this lookup throw
                // KeyNotFoundException.
                double minimumScore
                    = splitClassifierOutputs.Min(data => ((ImageClassifierOutput)data).Scores[targetClassName]);
                // maximumScore holds the score range, max minus min, and is used as the divisor
                // below.
                double maximumScore
                    = splitClassifierOutputs.Max(data => ((ImageClassifierOutput)data).Scores[targetClassName])
                    - minimumScore;
                foreach (var point in imageSplitRects.Values)
                {
                    // Each cell's score is scaled linearly from the min..max range to 0..255 and
                    // truncated. With min 0.2, max 0.8 and a cell score of 0.5, the pixel gets
                    // (0.3/0.6)*255 = 127.
                    var result2 = splitClassifierOutputs[scoreMapIndex] as ImageClassifierOutput;
                    if (result2 != null)
                    {
                        // 指定画像の該当箇所へ書き込む画像の画素値は
                        // 分類器に推論させた結果のスコアから適切な値を付与
                        int imageGrayValue = (int)(
                            ((result2.Scores[targetClassName] - minimumScore) / maximumScore) * 255);
                        // Negative values are raised to 0. The cell with the maximum score maps to
                        // exactly 255.
                        if (imageGrayValue < 0) imageGrayValue = 0;

                        using IImage graySplitImage = OpenCvImage.CreateGrayRectangle(1, 1, imageGrayValue);
                        result.PasteImage(graySplitImage, point.X, point.Y);
                    }

                    scoreMapIndex++;
                }

                // Histogram equalization spreads the gray levels before a linear resize back to
                // the input size. This new image is what the caller owns and must dispose, while
                // the 5×5 map in result is disposed in the finally block.
                IImage equalizedImage = result.CreateEqualizeHistGrayImage();
                equalizedImage.Resize(image.Width, image.Height, ResizeMode.Linear);
                return equalizedImage;
            }
            finally
            {
                // 書込み領域に指定した画像をすべて解放
                if (imageSplitRects != null)
                {
                    // Masked copies and outputs are disposed on both success and failure.
                    // Disposing an output in the shown code does not dispose its InputImage, so
                    // the keys are disposed separately.
                    foreach (IImage disposeTarget in imageSplitRects.Keys)
                    {
                        disposeTarget?.Dispose();
                    }
                }

                if (splitClassifierOutputs != null)
                {
                    foreach (var disposeTarget in splitClassifierOutputs)
                    {
                        disposeTarget.Dispose();
                    }
                }

                result?.Dispose();
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Runs once. The native classifier is released on the Dispose path and on the
            // finalizer path, and the handle is reset so a later Predict throws
            // InvalidOperationException.
            if (!disposedValue)
            {
                if (NativeClassifier != IntPtr.Zero)
                {
                    ImageClassifierNative.ReleaseClassifier(NativeClassifier);
                    NativeClassifier = IntPtr.Zero;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// NativeMethodsを保持するクラスです。
        /// </summary>
        private static class ImageClassifierNative
        {
            /// <summary>
            /// 指定されたNativeオブジェクトのポインタを元に
            /// 画像の推論を行います。
            /// </summary>
            /// <param name="netPtr">Nativeオブジェクトのポインタ。</param>
            /// <param name="buffer">大きさが<paramref name="size"/>分の画像バッファ。</param>
            /// <param name="width">画像の横幅。</param>
            /// <param name="height">画像の縦幅。</param>
            /// <param name="elemSize">画像の要素サイズ。</param>
            /// <param name="channelNum">画像のチャンネル数。</param>
            /// <param name="size">画像の数。</param>
            /// <returns>推論結果のNativeポインタ。</returns>
            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "ImageClassifier_Predict")]
            internal static extern IntPtr Predict2(
                IntPtr netPtr, IntPtr buffer, int width, int height,
                int elemSize, int channelNum, int size);

            /// <summary>
            /// 指定されたNativeオブジェクトを解放します。
            /// </summary>
            /// <param name="netPtr">Nativeオブジェクトのポインタ。</param>
            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "ImageClassifier_Release")]
            internal static extern void ReleaseClassifier(IntPtr netPtr);

            /// <summary>
            /// 推論結果から指定したバッチとクラスのスコアを取得します。
            /// </summary>
            /// <param name="outputPtr">Nativeメモリのポインタ。</param>
            /// <param name="batchIndex">指定したバッチサイズのうち指定するインデックス。</param>
            /// <param name="classIndex">指定したインデックスのクラス配列のうち指定するインデックス。</param>
            /// <returns>指定したバッチとインデックスで特定したスコア。</returns>
            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "ImageClassificationOutput_Score")]
            internal static extern float GetOutputScore(
                IntPtr outputPtr, int batchIndex, int classIndex);

            /// <summary>
            /// 指定されたNativeポインタで確保したメモリを解放します。
            /// </summary>
            /// <param name="netPtr">Nativeメモリのポインタ。</param>
            [DllImport("Belsarel.VI.Core.Engine.Native", EntryPoint = "ImageClassificationOutput_Release")]
            internal static extern void ReleaseOutput(IntPtr netPtr);
        }
    }
}
