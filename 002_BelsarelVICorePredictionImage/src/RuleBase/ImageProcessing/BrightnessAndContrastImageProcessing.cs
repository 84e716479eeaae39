/*
 * Applies a stored brightness and contrast change to an image with a single
 * ConvertBrightnessAndContrast call. The constructor takes brightness first, but the call passes
 * contrast first, so this argument order must be kept if either signature changes. Both values are
 * serialized under contrast and brightness and reach the call without range checks.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// 明るさとコントラストの変更処理を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class BrightnessAndContrastImageProcessing : IImageProcessing
    {
        #region プロパティ変数

        /// <summary>
        /// Read on every Process call, so setting a property after construction affects the next
        /// call.
        /// </summary>
        private double _Brightness;
        private double _Contrast;

        #endregion // プロパティ変数

        #region プロパティ

        /// <summary>
        /// コントラストを取得・設定。
        /// </summary>
        [DataMember(Name = "contrast")]
        public double Contrast
        {
            get { return _Contrast; }
            set { _Contrast = value; }
        }

        /// <summary>
        /// 明るさを取得・設定。
        /// </summary>
        [DataMember(Name = "brightness")]
        public double Brightness
        {
            get { return _Brightness; }
            set { _Brightness = value; }
        }

        #endregion // プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="brightness">明るさ</param>
        /// <param name="contrast">コントラスト</param>
        public BrightnessAndContrastImageProcessing(double brightness, double contrast)
        {
            // 明るさ
            _Brightness = brightness;
            // コントラスト
            _Contrast = contrast;
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// 明るさとコントラストの変更処理を行う。
        /// </summary>
        /// <param name="image">画像</param>
        public void Process(IImage image)
        {
            // 画像チェック
            if (image == null)
            {
                // Raised outside the try, so it is not logged under E305012.
                throw new NullReferenceException("image");
            }

            // Any failure in the conversion is logged under this step's code and rethrown with its
            // original stack trace.
            try
            {
                // コントラストと明るさを変更
                image.ConvertBrightnessAndContrast(_Contrast, _Brightness);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(VILogMessageCode.E305012, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
