/*
 * Applies gamma correction, clamping the stored gamma to a fixed range before passing it to
 * GammaImage. The clamp works on a local copy and leaves the stored value as set. The Gamma
 * property may therefore report a number outside the range that is actually applied.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// ガンマ補正処理を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class GammaImageProcessing : IImageProcessing
    {
        #region プロパティ変数

        private double _Gamma;

        #endregion // プロパティ変数

        #region プロパティ定数

        /// <summary>
        /// Bounds for the clamp in Process. A stored 0 is used as 0.01, a stored 10 as 6.9, and 1.5
        /// passes unchanged.
        /// </summary>
        const double MinGamma = 0.01;
        const double MaxGamma = 6.9;

        #endregion

        #region プロパティ

        /// <summary>
        /// ガンマ値を取得・設定。
        /// </summary>
        [DataMember(Name = "gamma")]
        public double Gamma
        {
            get { return _Gamma; }
            set { _Gamma = value; }
        }

        #endregion // プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="gamma">ガンマ値</param>
        public GammaImageProcessing(double gamma)
        {
            // ガンマ値
            _Gamma = gamma;
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// ガンマ補正の画像処理を行う。
        /// </summary>
        /// <param name="image">画像</param>
        public void Process(IImage image)
        {
            // 画像チェック
            if (image == null)
            {
                // Raised outside the try, so it is not logged under E305005.
                throw new NullReferenceException("image");
            }

            // Math.Max first lifts values below MinGamma, then Math.Min caps them at MaxGamma. A
            // NaN gamma is not clamped, because both methods return NaN for it.
            try
            {
                // Gammaが0.01～6.9に収める
                var gamma = Math.Min(Math.Max(Gamma, MinGamma), MaxGamma);

                // ガンマ補正処理
                image.GammaImage(gamma);
            }
            catch (Exception ex)
            {
                // Logged with this step's code and rethrown unchanged.
                LogManager.Logger.Error(VILogMessageCode.E305005, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
