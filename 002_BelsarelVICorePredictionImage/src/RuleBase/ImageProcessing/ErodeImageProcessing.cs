/*
 * Erodes an image by passing MorphologyType.Erode, the stored kernel size and shape, and a fixed
 * true to image.Morphology. Only the morphology type and the log code E305010 differ from the
 * dilate step. The settings serialize as kernelSize and kernelShape.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// 収縮処理を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class ErodeImageProcessing : IImageProcessing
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

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="kernelSize">カーネルサイズ</param>
        /// <param name="kernelShape">カーネルの形</param>
        public ErodeImageProcessing(int kernelSize, KernelShape kernelShape)
        {
            // Stored without a range check and used as given each time Process runs.
            _KernelSize = kernelSize;
            _KernelShape = kernelShape;
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// 収縮処理を行う。
        /// </summary>
        /// <param name="image">画像</param>
        public void Process(IImage image)
        {
            // 画像チェック
            if (image == null)
            {
                // Raised outside the try, so it is not logged under E305010.
                throw new NullReferenceException("image");
            }

            try
            {
                // 収縮処理
                image.Morphology(MorphologyType.Erode, KernelSize, KernelShape, true);
            }
            catch (Exception ex)
            {
                // Logged with this step's code, then rethrown with its original stack trace.
                LogManager.Logger.Error(VILogMessageCode.E305010, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
