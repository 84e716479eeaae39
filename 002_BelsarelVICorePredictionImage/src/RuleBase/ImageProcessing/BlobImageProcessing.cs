/*
 * Keeps only the connected blobs that pass four size and area limits, and redraws each kept blob
 * with its own threshold on a blank image. Process grays a multi-channel image, collects blobs
 * with GetConnectedComponetBlobs and runs them through BlobList.Check. It blanks the image with
 * Threshold(1.1, false) whenever no blob is found or none is left. When some remain, a clone keeps
 * the original pixels while the image itself is blanked. Each blob's rectangle is then cropped
 * from the clone, thresholded at blob.Threshold and ORed back at (Left, Top).
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// ブロブ処理を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class BlobImageProcessing : IImageProcessing
    {
        #region プロパティ

        /// <summary>
        /// Limits handed to BlobList.Check in the order MinSize, MaxSize, MinArea, MaxArea. Nothing
        /// here checks that each minimum is below its maximum.
        /// </summary>
        int _MinSize;
        int _MaxSize;
        int _MinArea;
        int _MaxArea;

        #endregion // プロパティ

        #region プロパティ

        /// <summary>
        /// 最小サイズを取得・設定。
        /// </summary>
        [DataMember(Name = "minSize")]
        public int MinSize
        {
            get { return _MinSize; }
            set { _MinSize = value; }
        }

        /// <summary>
        /// 最大サイズを取得・設定。
        /// </summary>
        [DataMember(Name = "maxSize")]
        public int MaxSize
        {
            get { return _MaxSize; }
            set { _MaxSize = value; }
        }

        /// <summary>
        /// 最小面積を取得・設定。
        /// </summary>
        [DataMember(Name = "minArea")]
        public int MinArea
        {
            get { return _MinArea; }
            set { _MinArea = value; }
        }

        /// <summary>
        /// 最大面積を取得・設定。
        /// </summary>
        [DataMember(Name = "maxArea")]
        public int MaxArea
        {
            get { return _MaxArea; }
            set { _MaxArea = value; }
        }

        #endregion // プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="minSize">最小サイズ</param>
        /// <param name="maxSize">最大サイズ</param>
        /// <param name="minArea">最小面積</param>
        /// <param name="maxArea">最大面積</param>
        public BlobImageProcessing(int minSize, int maxSize, int minArea, int maxArea)
        {
            // 最小サイズ
            _MinSize = minSize;
            // 最大サイズ
            _MaxSize = maxSize;
            // 最小面積
            _MinArea = minArea;
            // 最大面積
            _MaxArea = maxArea;
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// ブロブの画像処理を行う。
        /// </summary>
        /// <param name="image">画像</param>
        public void Process(IImage image)
        {
            // 画像チェック
            if (image == null)
            {
                // Raised outside the try, so a null image is not logged under E305009.
                throw new NullReferenceException("image");
            }

            try
            {
                // 画像がモノクロじゃなかったらモノクロに変換
                if (image.ChannelNum > 1)
                {
                    // Only images with more than one channel are converted. A 1-channel image goes
                    // straight to blob detection.
                    image.GrayscaledImage();
                }
                // 連結ブロブを取得（NonZeroThreshouldを0.5に）
                var blobs = image.GetConnectedComponetBlobs(0.5);
                // ブロブがなかったら
                if (!blobs.Any())
                {
                    // 画像を真っ黒にして終了
                    image.Threshold(1.1, false);

                    // Exits early with the image already blanked, without building a BlobList.
                    return;
                }

                // ブロブリスト
                var blobList = new BlobList(blobs);
                // ブロブに対して最大、最小サイズ、面積でチェック
                blobList.Check(MinSize, MaxSize, MinArea, MaxArea);

                // ブロブが無くなったら
                if (!blobList.Blobs.Any())
                {
                    // Uses the same blanking as the empty case, so an image with no blobs and one
                    // whose blobs were all removed by Check end up alike.
                    image.Threshold(1.1, false);

                    return;
                }

                // The clone must be taken before the blanking below, because the crops read the
                // original pixels from it; cropping from image would read blanked data. The clone
                // is disposed at the end of the block.
                using(var srcImage = image.Clone())
                {
                    // 入力画像をマスクとして使うため真っ黒にする
                    image.Threshold(1.1, false);

                    // Each blob is merged on its own. Where rectangles overlap, the OR keeps
                    // pixels set by any of them, so the order of the blobs does not change the
                    // result.
                    foreach (var blob in blobList.Blobs)
                    {
                        // Each crop is disposed right after it is merged, so only one crop is held
                        // at a time.
                        using (var rectImage = srcImage.Crop(blob.Rect))
                        {
                            // ブロブをブロブ毎に設定されている2値化で2値化
                            rectImage.Threshold(blob.Threshold, false);

                            // 結合ブロブ画像を入力画像に論理和で合成
                            image.BitwiseORIntersected(rectImage, blob.Left, blob.Top);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If a failure happens inside the loop, the image is left blanked with only the
                // blobs merged so far. The exception is rethrown after logging.
                LogManager.Logger.Error(VILogMessageCode.E305009, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
