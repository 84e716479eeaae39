/*
 * Applies optional grayscale, template-difference, resize, gamma and CLAHE steps, in that fixed
 * order, to a list of image buffers. The result is a new image per buffer, keyed to its source
 * buffer, for temporary use. Each step works on the previous step's image, or on the buffer's own
 * image if no step has run yet, and disposes the image it replaces. The class owns the difference
 * template and releases it in Dispose.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
    /// <summary>
    /// 前処理を一時的に適用します。
    /// </summary>
    public class TemporaryPreprocessing : IDisposable
    {
        /// <summary>
        /// Makes repeated Dispose calls no-ops.
        /// </summary>
        bool disposed = false;

        /// <summary>
        /// 入力データをグレースケール化して出力するか、カラーのまま出力するかを表す値を取得または設定します。
        /// </summary>
        public bool IsGrayscale { get; set; }

        /// <summary>
        /// 入力データをリサイズするか、リサイズしないかを表す値を取得または設定します。
        /// </summary>
        public int? ResizeSize { get; set; }

        /// <summary>
        /// ヒストグラム平滑化を行うか、行わないかを表す値を取得または設定します。
        /// </summary>
        public int? ApplyHistTileSize { get; set; }

        /// <summary>
        /// ガンマ補正を行うかを取得または設定します。
        /// </summary>
        public double? GammaValue { get; set; }

        /// <summary>
        /// 画像を差分画像に置き換えて推論するモードかを表す値を取得します。
        /// </summary>
        public bool UseDifference { get; set; }

        /// <summary>
        /// 差分画像モード時、差分画像を作成する時に使用される比較元画像を取得または設定します。
        /// </summary>
        public IImage DifferenceTemplateImage { get; set; } = null;

        /// <summary>
        /// TemporaryPreprocessing クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="isGrayscale">グレースケールで出力する場合は true。カラーのまま出力する場合は false。</param>
        /// <param name="resizeSize">リサイズ時の縮小率。負の値の場合は拡大率。リサイズしない場合は null。</param>
        /// <param name="applyHistTileSize">CLAHE処理時の値。</param>
        /// <param name="differenceTemplateImageFilePath">差分画像モード時の比較元画像のファイルパス。</param>
        /// <param name="gammaValue">ガンマ補正時のガンマ値。</param>
        public TemporaryPreprocessing(bool isGrayscale, int? resizeSize, int? applyHistTileSize, string differenceTemplateImageFilePath, double? gammaValue)
        {
            IsGrayscale = isGrayscale;
            ResizeSize = resizeSize;
            ApplyHistTileSize = applyHistTileSize;
            GammaValue = gammaValue;

            // Difference mode turns on only when a path is given and the file exists. A missing
            // file silently leaves the mode off and the template null.
            this.UseDifference = false;
            if (differenceTemplateImageFilePath != null && System.IO.File.Exists(differenceTemplateImageFilePath))
            {
                this.UseDifference = true;
                this.DifferenceTemplateImage = new OpenCvImage(differenceTemplateImageFilePath);
            }
        }

        /// <summary>
        /// TemporaryPreprocessing クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="differenceTemplateImage"></param>
        public TemporaryPreprocessing(IImage differenceTemplateImage)
        {
            // This overload sets no other option, so with a null template every flag is off and
            // PreprocessImageTemp returns null. A non-null template passes to this instance, and
            // Dispose will release it.
            if (differenceTemplateImage != null)
            {
                this.UseDifference = true;
                this.DifferenceTemplateImage = differenceTemplateImage;
            }
        }

        /// <summary>
        /// 前処理を一時的に適用します。
        /// </summary>
        /// <param name="imageBuffers"></param>
        /// <returns></returns>
        public Dictionary<IImage, ProcessingImageBuffer> PreprocessImageTemp(IReadOnlyList<ProcessingImageBuffer> imageBuffers)
        {
            if (imageBuffers is null)
            {
                throw new ArgumentNullException(nameof(imageBuffers));
            }

            // With no step enabled, null is returned instead of an empty dictionary, and callers
            // must handle that case. Otherwise at least one step below always runs and assigns
            // img.
            if (!this.IsGrayscale && this.ResizeSize is null && this.ApplyHistTileSize is null && !this.UseDifference && this.GammaValue is null)
            {
                return null;
            }

            // Keys are the processed images and values are the original buffers. The dictionary is
            // built up so that a failure can dispose what was already produced.
            var dict = new Dictionary<IImage, ProcessingImageBuffer>();
            try
            {
                foreach (ProcessingImageBuffer imageBuffer in imageBuffers)
                {
                    IImage img = null;
                    IImage resizedImg = null;
                    IImage gammaImg = null;
                    IImage claheImg = null;
                    try
                    {
                        if (this.IsGrayscale)
                        {
                            img = imageBuffer.Image.CreateGrayscaledImage();
                        }

                        // If grayscale did not run, the buffer's image is cloned, so
                        // AbsoluteDifference is called on the clone rather than on
                        // imageBuffer.Image.
                        if (this.UseDifference)
                        {
                            if (img is null)
                            {
                                img = imageBuffer.Image.Clone();
                            }
                            // Width, height and channel count must all match before the template
                            // is used directly.
                            if (img.Width == this.DifferenceTemplateImage.Width && img.Height == this.DifferenceTemplateImage.Height && img.ChannelNum == this.DifferenceTemplateImage.ChannelNum)
                            {
                                img.AbsoluteDifference(this.DifferenceTemplateImage);
                            }
                            else
                            {
                                // Otherwise a template-derived image shaped like img is made, used
                                // once and disposed.
                                using (var matchingImage = img.CreateSameShapeImage(this.DifferenceTemplateImage))
                                {
                                    img.AbsoluteDifference(matchingImage);
                                }
                            }
                        }

                        if (this.ResizeSize is not null)
                        {
                            int width = (img ?? imageBuffer.Image).Width;
                            int height = (img ?? imageBuffer.Image).Height;

                            // A positive value divides both sides, and any other value takes the
                            // magnify branch.
                            if (this.ResizeSize > 0)
                            {
                                // Integer division: a width of 3 with ResizeSize 4 gives 0. That
                                // buffer is skipped with a warning, its intermediate image is
                                // disposed, and it is left out of the result.
                                if (width / this.ResizeSize == 0 || height / this.ResizeSize == 0)
                                {
                                    LogManager.Logger.Warning("リサイズ後のサイズが0のためリサイズをスキップしました");
                                    if (img is not null)
                                    {
                                        img.Dispose();
                                    }
                                    continue;
                                }
                                // For example, 1000x600 with ResizeSize 4 becomes 250x150, using
                                // nearest-neighbour sampling.
                                resizedImg = (img ?? imageBuffer.Image).CreateResizedImage(width / (int)this.ResizeSize, height / (int)this.ResizeSize, ResizeMode.NearestNeighbor);
                                if (img is not null)
                                {
                                    img.Dispose();
                                }
                                img = resizedImg;
                                resizedImg = null;
                            }
                            else
                            {
                                // The negated value is the scale factor: -2 turns 640x480 into
                                // 1280x960, using bicubic sampling.
                                var magnification = -(int)this.ResizeSize;
                                resizedImg = (img ?? imageBuffer.Image).CreateResizedImage(width * magnification, height * magnification, ResizeMode.Bicubic);
                                if (img is not null)
                                {
                                    img.Dispose();
                                }
                                img = resizedImg;
                                resizedImg = null;
                            }
                        }

                        if (this.GammaValue is not null)
                        {
                            var gammaValue = (double)this.GammaValue;
                            gammaImg = (img ?? imageBuffer.Image).CreateGammaImage(gammaValue);
                            if (img is not null)
                            {
                                img.Dispose();
                            }
                            img = gammaImg;
                            gammaImg = null;
                        }

                        if (this.ApplyHistTileSize is not null)
                        {
                            int tileSizeValue = (int)this.ApplyHistTileSize;
                            // The tile size is capped at the smaller side. For example, 64 on a
                            // 40x30 image becomes 30.
                            var imgMinSize = Math.Min((img ?? imageBuffer.Image).Width, (img ?? imageBuffer.Image).Height);
                            if (tileSizeValue > imgMinSize)
                            {
                                tileSizeValue = imgMinSize;
                            }
                            // 2.0 is passed as a fixed second argument.
                            claheImg = (img ?? imageBuffer.Image).CreateCLAHEImage(tileSizeValue, 2.0);
                            if (img is not null)
                            {
                                img.Dispose();
                            }
                            img = claheImg;
                            claheImg = null;
                        }

                        // Add throws if the same image instance were already a key, and the catch
                        // below then cleans up.
                        dict.Add(img, imageBuffer);
                    }
                    catch (Exception e)
                    {
                        // Disposes only this buffer's intermediate images, then rethrows to the
                        // outer handler.
                        LogManager.Logger.Error("仮前処理でエラーが発生しました。", e);
                        if (img is not null)
                        {
                            img.Dispose();
                        }
                        if (resizedImg is not null)
                        {
                            resizedImg.Dispose();
                        }
                        if (gammaImg is not null)
                        {
                            gammaImg.Dispose();
                        }
                        if (claheImg is not null)
                        {
                            claheImg.Dispose();
                        }
                        throw;
                    }
                }
                return dict;
            }
            catch (Exception e)
            {
                // The error is logged a second time here after the inner handler has logged it.
                LogManager.Logger.Error("仮前処理でエラーが発生しました。", e);

                // Disposes both the processed images and the input buffers they map to, for every
                // entry added before the failure.
                foreach(var image in dict)
                {
                    image.Key.Dispose();
                    image.Value.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// リソースを解放します。
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                // Releases the template whether it was loaded from a file or passed in by the
                // caller.
                this.DifferenceTemplateImage?.Dispose();
                this.DifferenceTemplateImage = null;
            }
            disposed = true;
        }

        /// <summary>
        /// リソースを解放します。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
