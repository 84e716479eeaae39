/*
 * Binarizes an image either at a fixed threshold or at an automatically chosen one, depending on
 * IsAutoThreshold. Process first reduces any image that is not single-channel with
 * GrayscaledImage. It then calls either ThresholdAuto(Inverse) or Threshold(Threshold, Inverse).
 * In the automatic case the stored Threshold value is not read at all, so it may hold any leftover
 * value.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// 2値化処理を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class BinarizationImageProcessing : IImageProcessing
    {
        #region プロパティ変数

        /// <summary>
        /// Used only when _IsAutoThreshold is false, while _Inverse applies to both branches.
        /// </summary>
        private double _Threshold;
        private bool _Inverse;
        private bool _IsAutoThreshold;

        #endregion // プロパティ変数

        #region プロパティ

        /// <summary>
        /// 閾値を取得・設定。
        /// </summary>
        [DataMember(Name = "threshold")]
        public double Threshold
        {
            get { return _Threshold; }
            set { _Threshold = value; }
        }

        /// <summary>
        /// 反転を取得・設定。
        /// </summary>
        [DataMember(Name = "inverse")]
        public bool Inverse
        {
            get { return _Inverse; }
            set { _Inverse = value; }
        }

        /// <summary>
        /// 自動閾値かどうかを取得・設定。
        /// </summary>
        [DataMember(Name = "isAutoThreshold")]
        public bool IsAutoThreshold
        {
            get { return _IsAutoThreshold; }
            set { _IsAutoThreshold = value; }
        }

        #endregion // プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="threshold">閾値</param>
        /// <param name="inverse">反転</param>
        /// <param name="isAutoThreshold">自動閾値かどうか</param>
        public BinarizationImageProcessing(double threshold, bool inverse, bool isAutoThreshold)
        {
            // 閾値
            _Threshold = threshold;
            // 反転
            _Inverse = inverse;
            // 自動閾値かどうか
            _IsAutoThreshold = isAutoThreshold;
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// 2値化の画像処理を行う。
        /// </summary>
        /// <param name="image">画像</param>
        public void Process(IImage image)
        {
            // 画像チェック
            if (image == null)
            {
                // Raised outside the try, so it is not logged under E305002.
                throw new NullReferenceException("image");
            }

            // The grayscale conversion and whichever threshold call is chosen are covered by the
            // same logging handler.
            try
            {
                // 画像がモノクロじゃなかったらモノクロに変換
                if (image.ChannelNum != 1)
                {
                    // A 3-channel image, for example, is converted here, so the threshold call
                    // below works on the output of GrayscaledImage rather than on the colour data.
                    image.GrayscaledImage();
                }

                // 自動閾値だったら
                if (IsAutoThreshold)
                {
                    // 自動閾値で2値化
                    image.ThresholdAuto(Inverse);
                }
                else
                {
                    // 閾値で2値化
                    image.Threshold(Threshold, Inverse);
                }
            }
            catch (Exception ex)
            {
                // Logged with this step's code and rethrown unchanged. If the threshold call was
                // what failed, the image has already been grayscaled at this point.
                LogManager.Logger.Error(VILogMessageCode.E305002, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
