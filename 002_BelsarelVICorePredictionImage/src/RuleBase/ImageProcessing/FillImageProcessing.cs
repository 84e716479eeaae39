/*
 * Fills contours whose area lies between a stored minimum and maximum. Process grays a
 * multi-channel image, binarizes it with Threshold(0.5, false) and then calls FillContours with
 * the two limits, so FillContours always receives a thresholded image. The limits serialize as
 * minArea and maxArea and are not checked against each other.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// 外周面積埋め処理を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class FillImageProcessing : IImageProcessing
    {
        #region プロパティ

        /// <summary>
        /// Passed to FillContours in the order minimum, maximum.
        /// </summary>
        int _MinArea;
        int _MaxArea;

        #endregion // プロパティ

        #region プロパティ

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
        /// <param name="minArea">最小面積</param>
        /// <param name="maxArea">最大面積</param>
        public FillImageProcessing(int minArea, int maxArea)
        {
            // 最小面積
            _MinArea = minArea;
            // 最大面積
            _MaxArea = maxArea;
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// 外周面積埋め処理の画像処理を行う。
        /// </summary>
        /// <param name="image">画像</param>
        public void Process(IImage image)
        {
            // 画像チェック
            if (image == null)
            {
                // Raised outside the try, so it is not logged under E305007.
                throw new NullReferenceException("image");
            }

            try
            {
                // 画像がモノクロじゃなかったらモノクロに変換
                if (image.ChannelNum > 1)
                {
                    // Only images with more than one channel are converted. A 1-channel image
                    // keeps its plane and goes straight to the threshold.
                    image.GrayscaledImage();
                }
				// Runs on every image, including one that was already single-channel, before the
				// fill step.
				image.Threshold(0.5, false);
                // 外周面積埋め処理
                image.FillContours(_MinArea, _MaxArea);
            }
            catch (Exception ex)
            {
                // Covers the grayscale, threshold and fill calls alike, so the image may be partly
                // processed when this is reached.
                LogManager.Logger.Error(VILogMessageCode.E305007, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
