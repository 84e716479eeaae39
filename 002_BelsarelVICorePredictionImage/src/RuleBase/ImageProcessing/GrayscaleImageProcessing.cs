/*
 * Turns a 3- or 4-channel image into a single plane chosen by GrayscaleType, and leaves images
 * with any other channel count untouched. NTSC uses GrayscaledImage alone. Every other type first
 * builds the wanted plane from the colour image: one colour channel, the channel mean, the HSV
 * value, the inverted-image route for the minimum, or the HLS lightness. It then calls
 * GrayscaledImage to get a single-channel target and pastes the plane over it at (0, 0). The plane
 * is built first because it is computed from the image while the image still has its colour
 * channels. Temporary images are released by using blocks.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// モノクロ化を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class GrayscaleImageProcessing : IImageProcessing
    {
        #region プロパティ変数

        /// <summary>
        /// Selects the switch branch in Process. It is serialized as grayScaleType, with a capital
        /// S, unlike the property name.
        /// </summary>
        private GrayscaleType _GrayscaleType;

        #endregion // プロパティ変数

        #region プロパティ

        /// <summary>
        /// モノクロ化の種類を取得・設定。
        /// </summary>
        [DataMember(Name = "grayScaleType")]
        public GrayscaleType GrayscaleType
        {
            get { return _GrayscaleType; }
            set { _GrayscaleType = value; }
        }

        #endregion // プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="grayscaleType">モノクロ化の種類</param>
        public GrayscaleImageProcessing(GrayscaleType grayscaleType)
        {
            // モノクロ化の種類
            _GrayscaleType = grayscaleType;
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// モノクロ化を行う。
        /// </summary>
        /// <param name="image">画像</param>
        public void Process(IImage image)
        {
            // 画像チェック
            if (image == null)
            {
                // Raised outside the try, so a null image is not logged under E305016.
                throw new NullReferenceException("image");
            }

            // Everything below, including the exception for an unknown type, is logged under
            // E305016 and rethrown.
            try
            {
                // カラー画像じゃなかったら処理をしない
                if (image.ChannelNum != 3 && image.ChannelNum != 4)
                {
                    // Images with 1, 2 or more than 4 channels return here unchanged, and no error
                    // is raised.
                    return;
                }

                // Every branch except NTSC follows the same order: build the plane, gray the
                // image, then paste the plane with a null last argument.
                switch (GrayscaleType)
                {
                    case GrayscaleType.NTSC:
                        // モノクロ化を行う
                        image.GrayscaledImage();
                        break;
                    // Each single-channel branch takes its plane with CreateSplitImage before the
                    // image is grayed, so the pasted values come from that colour channel.
                    case GrayscaleType.Blue:
                        using (var blueImage = image.CreateSplitImage(ColorType.Blue))
                        {
                            // モノクロ化を行う
                            image.GrayscaledImage();
                            // モノクロ化した画像に青チャンネルの画像を貼り込む
                            image.PasteImage(blueImage, 0, 0, null);
                        }
                        break;
                    case GrayscaleType.Green:
                        using (var greenImage = image.CreateSplitImage(ColorType.Green))
                        {
                            // モノクロ化を行う
                            image.GrayscaledImage();
                            // モノクロ化した画像に緑チャンネルの画像を貼り込む
                            image.PasteImage(greenImage, 0, 0, null);
                        }
                        break;
                    case GrayscaleType.Red:
                        using (var redImage = image.CreateSplitImage(ColorType.Red))
                        {
                            // モノクロ化を行う
                            image.GrayscaledImage();
                            // モノクロ化した画像に赤チャンネルの画像を貼り込む
                            image.PasteImage(redImage, 0, 0, null);
                        }
                        break;
                    // For a pixel with channels 30, 60 and 90, the pasted plane holds their mean,
                    // 60.
                    case GrayscaleType.Avg:
                        using (var avgImage = image.CreateChannelMeanImage())
                        {
                            // モノクロ化を行う
                            image.GrayscaledImage();
                            // モノクロ化した画像にチャンネルの平均の画像を貼り込む
                            image.PasteImage(avgImage, 0, 0, null);
                        }
                        break;
                    // Max and Val share one path because a pixel's HSV value is its largest
                    // channel. For channels 200, 50 and 100, both give 200.
                    case GrayscaleType.Max:
                    case GrayscaleType.Val:
                        // The HSV value is the channels' maximum. It is the third channel of the
                        // HSV image, which CreateSplitImage takes out under Red.
                        using (var hsvImage = image.CreateHSVImage())
                        using (var valImage = hsvImage.CreateSplitImage(ColorType.Red))
                        {
                            // モノクロ化を行う
                            image.GrayscaledImage();
                            // モノクロ化した画像に明度の画像を貼り込む
                            image.PasteImage(valImage, 0, 0, null);
                        }
                        break;
                    // Worked example for 8-bit channels 200, 50 and 100. Inverting gives 55, 205
                    // and 155, and the HSV value picks 205. The NOT below then returns 255 - 205 =
                    // 50, the smallest original channel.
                    case GrayscaleType.Min:
                        // The channels' minimum is the inverse of the inverted image's maximum,
                        // its HSV value.
                        using (var invertedImage = image.CreateBitwiseNotImage())
                        using (var hsvImage = invertedImage.CreateHSVImage())
                        using (var minImage = hsvImage.CreateSplitImage(ColorType.Red))
                        {
                            // Must run before the paste, or the plane pasted would still be the
                            // inverted one.
                            minImage.BitwiseNot();
                            // モノクロ化を行う
                            image.GrayscaledImage();
                            // モノクロ化した画像にチャンネルの最小値の画像を貼り込む
                            image.PasteImage(minImage, 0, 0, null);
                        }
                        break;
                    // HLS lightness is the mean of a pixel's largest and smallest channel, so
                    // channels 200, 50 and 100 give (200 + 50) / 2 = 125.
                    case GrayscaleType.ToLightness:
                        // The lightness is the second channel of the HLS image, which
                        // CreateSplitImage takes out under Green.
                        using (var hlsImage = image.CreateHLSImage())
                        using (var lightnessImage = hlsImage.CreateSplitImage(ColorType.Green))
                        {
                            // モノクロ化を行う
                            image.GrayscaledImage();
                            // モノクロ化した画像に輝度の画像を貼り込む
                            image.PasteImage(lightnessImage, 0, 0, null);
                        }
                        break;
                    default:
                        // Reached for any GrayscaleType value without a branch, such as an
                        // undefined number cast to the enum. The enum's text becomes the
                        // exception's parameter name.
                        throw new ArgumentOutOfRangeException(_GrayscaleType.ToString());
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown. If a paste fails, the image may already be single-channel
                // at this point.
                LogManager.Logger.Error(VILogMessageCode.E305016, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
