/*
 * Stores an adaptive-threshold configuration (threshold type, inverse flag, block size and C) and
 * applies it to an image in Process. Process first reduces any image whose channel count is not 1
 * with GrayscaledImage. It then calls AdaptiveThreshold with the four stored values in the order
 * type, inverse, block size, C. The values pass through without range checks, and serialization
 * maps them to adaptiveThresholdType, inverse, blockSize and c.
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
    public class BinarizationAdaptiveImageProcessing : IImageProcessing
    {
        #region プロパティ変数

        /// <summary>
        /// All four fields are forwarded as they are on every Process call. BlockSize and C reach
        /// AdaptiveThreshold without any check in this class.
        /// </summary>
        private AdaptiveThresholdType _AdaptiveThresholdType;
        private bool _Inverse;
        private int _BlockSize;
        private double _C;

        #endregion // プロパティ変数

        #region プロパティ

        /// <summary>
        /// 適応的閾値化の種類を取得・設定。
        /// </summary>
        [DataMember(Name = "adaptiveThresholdType")]
        public AdaptiveThresholdType AdaptiveThresholdType
        {
            get { return _AdaptiveThresholdType; }
            set { _AdaptiveThresholdType = value; }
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
        /// ブロックサイズを取得・設定。
        /// </summary>
        [DataMember(Name = "blockSize")]
        public int BlockSize
        {
            get { return _BlockSize; }
            set { _BlockSize = value; }
        }

        /// <summary>
        /// C値を取得・設定。
        /// </summary>
        [DataMember(Name = "c")]
        public double C
        {
            get { return _C; }
            set { _C = value; }
        }

        #endregion // プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="adaptiveThresholdType">適応的閾値化の種類</param>
        /// <param name="inverse">反転するかどうか</param>
        /// <param name="blockSize">ブロックサイズ</param>
        /// <param name="c">C値</param>
        public BinarizationAdaptiveImageProcessing(AdaptiveThresholdType adaptiveThresholdType,
            bool inverse, int blockSize, double c)
        {
            // 適応的閾値化の種類
            _AdaptiveThresholdType = adaptiveThresholdType;
            // 反転するかどうか
            _Inverse = inverse;
            // ブロックサイズ
            _BlockSize = blockSize;
            // C値
            _C = c;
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
                // Raised outside the try, so this case skips the E305003 log entry.
                throw new NullReferenceException("image");
            }

            // The grayscale step and the threshold share one try, so a failure in either is logged
            // under E305003 and rethrown.
            try
            {
                // 画像がモノクロじゃなかったらモノクロに変換
                if (image.ChannelNum != 1)
                {
                    // Taken for every channel count other than 1, for example a 3-channel image,
                    // before thresholding.
                    image.GrayscaledImage();
                }

                // 2値化処理
                image.AdaptiveThreshold(_AdaptiveThresholdType, _Inverse, _BlockSize, _C);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(VILogMessageCode.E305003, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
