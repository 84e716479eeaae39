/*
 * Turns resource images into background pattern tiles, then tiles one of them to a requested size
 * and uses the result to colour masked regions. The constructor reads the three pattern bitmaps
 * and two colours from the resource dictionaries. It recolours the stripe and footprints patterns
 * and stores all three tiles by BackgroundType. CreateBackgroundImage must run before
 * CreatePaintedImage, because until then _backgroundImage is null and CreatePaintedImage
 * dereferences it. Each call to CreateBackgroundImage replaces the stored background, so every
 * later CreatePaintedImage call uses the most recent size and pattern. The tiles and the current
 * background are owned by this instance and released together in Dispose.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace Belsarel.VI.App.Common.Components.Model.Background
{
    public class BackgroundPainter : IDisposable
    {
        /// <summary>
        /// Holds exactly the Stripe, Footprints and BELSAREL tiles built in the constructor. Any
        /// other BackgroundType makes the dictionary indexer in CreateBackgroundImage throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<BackgroundType, IImage> _backgroundPatternTileImages;

        /// <summary>
        /// Null until the first CreateBackgroundImage call; after that it holds the latest tiled
        /// and blurred background.
        /// </summary>
        private IImage _backgroundImage;

        #region Constructor

        /// <summary>
        /// Each resource key must exist in the resource dictionaries. Stripe and footprints are
        /// recoloured; the BELSAREL tile is used as loaded.
        /// </summary>
        public BackgroundPainter()
        {
            var dictionaryReader = new ResourceDictionaryReader();
            var stripeBitmapSource = dictionaryReader.GetValue<BitmapImage>("Common-BackgroundStripe");
            var footprintsBitmapSource = dictionaryReader.GetValue<BitmapImage>("Common-BackgroundFootprints");
            var belsarelBitmapSource = dictionaryReader.GetValue<BitmapImage>("Common-Effect-BELSAREL000");
            // The resource colours are WPF colours, and CreatePatternImage takes
            // System.Drawing.Color, so both are converted here before the pattern images are
            // built.
            var backgroundColor = ColorConverter.ToDrawingColor(dictionaryReader.GetValue<System.Windows.Media.Color>("BackgroundColor"));
            var backgroundGuideColor = ColorConverter.ToDrawingColor(dictionaryReader.GetValue<System.Windows.Media.Color>("BackgroundGuideColor"));
            var stripeImage = CreatePatternImage(stripeBitmapSource, backgroundColor, backgroundGuideColor);
            var footprintsImage = CreatePatternImage(footprintsBitmapSource, backgroundColor, backgroundGuideColor);

            _backgroundPatternTileImages = new Dictionary<BackgroundType, IImage>()
            {
                { BackgroundType.Stripe, stripeImage },
                { BackgroundType.Footprints, footprintsImage },
                { BackgroundType.BELSAREL, BitmapSourceConverter.ToIImage(belsarelBitmapSource) },
            };
        }

        /// <summary>
        /// xaml から取得した画像を指定した背景色のイメージに変換する
        /// </summary>
        /// <param name="bitmapSource">対象のビットマップイメージ</param>
        /// <param name="backgroundColor">背景色</param>
        /// <param name="guideColor">パターン画像のガイド色</param>
        /// <returns>作成された背景パターン画像</returns>
        private static IImage CreatePatternImage(BitmapSource bitmapSource, Color backgroundColor, Color guideColor)
        {
            using (var image = BitmapSourceConverter.ToIImage(bitmapSource))
            {
                // The new image has the source's height and width and three channels. Between the
                // two fills the mask is inverted in place, so the guide colour is applied with the
                // complement of the mask that received the background colour.
                var generatedImage = new OpenCvImage(image.Height, image.Width, 3);
                generatedImage.FillMaskImage(image, backgroundColor);
                image.BitwiseNot();
                generatedImage.FillMaskImage(image, guideColor);

                // Only the converted source image is disposed by the using block; the generated
                // image is returned and becomes owned by the tile dictionary.
                return generatedImage;
            }
        }

        #endregion Constructor

        #region Public Method

        /// <summary>
        /// <paramref name="size"/> サイズの背景色の画像を作成します。
        /// </summary>
        /// <param name="backgroundType">マスク画像を作成する背景の種類。</param>
        /// <param name="size">マスク画像を作成する画像サイズ。</param>
        public void CreateBackgroundImage(BackgroundType backgroundType, Size size)
        {
            // Tiles the stored pattern out to the requested size, so the background repeats the
            // pattern rather than stretching it.
            var patternImage = _backgroundPatternTileImages[backgroundType];
            var backgroundImage = patternImage.CreateTileImage(size);
            // The kernel is a tenth of the tile's larger side, made odd and at least 3. For
            // example, a 64×48 tile gives 6, which becomes 5. A 20-pixel tile gives 2, then 1,
            // then 3. A 110-pixel tile gives 11, which stays 11.
            var kernelSize = Math.Max(patternImage.Width, patternImage.Height) / 10;
            if (kernelSize % 2 == 0)
            {
                kernelSize--;
            }
            kernelSize = Math.Max(kernelSize, 3);
            // Blurs with the kernel derived above and a sigma of 1.
            backgroundImage.GaussianFilter(kernelSize, 1d);

            // The old background is disposed only after the new one is built, so a failure in
            // tiling or filtering leaves the previous background in place.
            _backgroundImage?.Dispose();
            _backgroundImage = backgroundImage;
        }

        /// <summary>
        /// 引き数の画像と作成済みの背景を使用して着色した画像を作成します。
        /// </summary>
        /// <param name="maskImage">着色領域のマスク画像。</param>
        /// <returns>着色した画像データ。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="maskImage"/> が null です。</exception>
        public IImage CreatePaintedImage(IImage maskImage)
        {
            // Only the mask is checked here; the background must already exist from
            // CreateBackgroundImage.
            if (maskImage is null)
            {
                throw new ArgumentNullException(nameof(maskImage));
            }

            IImage result = null;
            try
            {
                // Combines the stored background with the mask; the returned image belongs to the
                // caller, who must dispose it.
                result = _backgroundImage.CreateAlphaImage(maskImage);
            }
            catch (Exception)
            {
                result?.Dispose();
                throw;
            }

            return result;
        }

        #endregion Public Method

        #region IDisposable

        /// <summary>
        /// 管理対象のリソースを破棄したか追跡します。
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// このインスタンスが使用しているアンマネージ リソースを解放し、オプションでマネージ リソースも解放します。
        /// </summary>
        /// <param name="disposing">マネージ リソースとアンマネージ リソースの両方を解放する場合は true。アンマネージ リソースだけを解放する場合は false。</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing once the first call has completed.
            if (_disposedValue)
            {
                return;
            }

            if (disposing)
            {
                _backgroundImage?.Dispose();
                _backgroundImage = null;

                // Disposes every tile, but the dictionary keeps its entries, so the instance
                // cannot be used after disposal.
                foreach (var image in _backgroundPatternTileImages.Values)
                {
                    image?.Dispose();
                }
            }

            _disposedValue = true;
        }

        /// <summary>
        /// このインスタンスが使用している、アンマネージ リソースの解放、解放、またはリセットに関連付けられているアプリケーション定義のタスクを実行します。
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable
    }
}
