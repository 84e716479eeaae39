/*
 * Performs a morphological closing on an image using a stored kernel size and kernel shape.
 * Process forwards both to image.Morphology with MorphologyType.Closing and a fixed true as the
 * last argument. This is the same call the dilate and erode steps make with their own types. The
 * settings serialize as kernelSize and kernelShape and are not range-checked here.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// クロージング処理を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class ClosingImageProcessing : IImageProcessing
    {
        #region プロパティ

        private int _KernelSize;
        private KernelShape _KernelShape;

        #endregion // プロパティ

        #region プロパティ

        /// <summary>
        /// カーネルサイズを取得・設定。
        /// </summary>
        [DataMember(Name = "kernelSize")]
        public int KernelSize
        {
            get { return _KernelSize; }
            set { _KernelSize = value; }
        }

        /// <summary>
        /// カーネルの形を取得・設定。
        /// </summary>
        [DataMember(Name = "kernelShape")]
        public KernelShape KernelShape
        {
            get { return _KernelShape; }
            set { _KernelShape = value; }
        }

        #endregion // プロパティ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="kernelSize">カーネルサイズ</param>
        /// <param name="kernelShape">カーネルの形</param>
        public ClosingImageProcessing(int kernelSize, KernelShape kernelShape)
        {
            // Stored without validation, so a zero or negative size reaches Morphology as given.
            _KernelSize = kernelSize;
            _KernelShape = kernelShape;
        }

        #region メソッド

        /// <summary>
        /// クロージングの画像処理を行う。
        /// </summary>
        /// <param name="image">画像</param>
        public void Process(IImage image)
        {
            // 画像チェック
            if (image == null)
            {
                // Raised outside the try, so it is not logged under E305008.
                throw new NullReferenceException("image");
            }

            try
            {
                // クロージング
                image.Morphology(MorphologyType.Closing, KernelSize, KernelShape, true);
            }
            catch (Exception ex)
            {
                // Morphology failures are logged with this step's code and rethrown with their
                // original stack trace.
                LogManager.Logger.Error(VILogMessageCode.E305008, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
