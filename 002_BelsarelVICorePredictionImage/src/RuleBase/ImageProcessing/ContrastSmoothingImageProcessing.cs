/*
 * A step with no parameters whose Process calls the image's EqualizeHistImage. It has no data
 * members to serialize, so every instance behaves the same.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// コントラスト平滑化処理を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class ContrastSmoothingImageProcessing : IImageProcessing
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ContrastSmoothingImageProcessing()
        {
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// コントラスト平滑化の画像処理を行う。
        /// </summary>
        /// <param name="image">画像</param>
        public void Process(IImage image)
        {
            // 画像チェック
            if (image == null)
            {
                // Raised outside the try, so it is not logged under E305004.
                throw new NullReferenceException("image");
            }

            try
            {
                // コントラスト平滑化
                image.EqualizeHistImage();
            }
            catch (Exception ex)
            {
                // Equalization failures are logged under this step's code and rethrown unchanged.
                LogManager.Logger.Error(VILogMessageCode.E305004, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
