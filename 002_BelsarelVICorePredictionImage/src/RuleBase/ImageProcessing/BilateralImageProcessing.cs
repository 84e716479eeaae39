/*
 * Holds the three bilateral-filter settings (D, SigmaSpace, SigmaColor) as a serializable
 * image-processing step, and Process hands them unchanged to the image's BilateralFilter. The
 * settings come from the constructor or, on deserialization, from the DataMember properties under
 * the names d, sigmaSpace and sigmaColor. Nothing here checks their range. Process returns
 * nothing, so its only effect is whatever BilateralFilter does to the image passed in.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// バイラテラルフィルタ処理を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class BilateralImageProcessing : IImageProcessing
    {
        #region プロパティ変数

        /// <summary>
        /// Backing fields for the serialized properties. They are read only when Process runs, so
        /// changing a property between calls changes the next filtering.
        /// </summary>
        private int _D;
        private double _SigmaSpace;
        private double _SigmaColor;

        #endregion // プロパティ変数

        #region プロパティ

        /// <summary>
        /// フィルタの大きさを取得・設定。
        /// </summary>
        [DataMember(Name = "d")]
        public int D
        {
            get { return _D; }
            set { _D = value; }
        }

        /// <summary>
        /// シグマ空間を取得・設定。
        /// </summary>
        [DataMember(Name = "sigmaSpace")]
        public double SigmaSpace
        {
            get { return _SigmaSpace; }
            set { _SigmaSpace = value; }
        }

        /// <summary>
        /// シグマ値を取得・設定。
        /// </summary>
        [DataMember(Name = "sigmaColor")]
        public double SigmaColor
        {
            get { return _SigmaColor; }
            set { _SigmaColor = value; }
        }

        #endregion // プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="d">フィルタの大きさ</param>
        /// <param name="sigmaSpace">シグマ空間</param>
        /// <param name="sigmaColor">シグマ値</param>
        public BilateralImageProcessing(int d, double sigmaSpace, double sigmaColor)
        {
            // フィルタの大きさ
            _D = d;
            // シグマ空間
            _SigmaSpace = sigmaSpace;
            // シグマ値
            _SigmaColor = sigmaColor;
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// バイラテラルフィルタ処理を行う。
        /// </summary>
        /// <param name="image">画像</param>
        public void Process(IImage image)
        {
            // 画像チェック
            if (image == null)
            {
                // Thrown before the try block, so a null image is not written to the log, unlike
                // failures of the filter itself.
                throw new NullReferenceException("image");
            }

            try
            {
                image.BilateralFilter(_D, _SigmaSpace, _SigmaColor);
            }
            catch (Exception ex)
            {
                // Filter failures are logged with this step's own message code, and the bare throw
                // then rethrows the same exception with its original stack trace.
                LogManager.Logger.Error(VILogMessageCode.E305006, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
