/*
 * Dilates an image by calling image.Morphology with MorphologyType.Dilate, the stored kernel size
 * and shape, and a fixed true. Only the morphology type and the log code E305011 differ from the
 * erode and closing steps, so a change to the Morphology signature touches all three. The settings
 * serialize as kernelSize and kernelShape.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// 膨張処理を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class DilateImageProcessing : IImageProcessing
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
        public DilateImageProcessing(int kernelSize, KernelShape kernelShape)
        {
            // Stored without a range check and used as given each time Process runs.
            _KernelSize = kernelSize;
            _KernelShape = kernelShape;
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// 膨張処理を行う。
        /// </summary>
        /// <param name="image">画像</param>
        public void Process(IImage image)
        {
            // 画像チェック
            if (image == null)
            {
                // Raised outside the try, so it is not logged under E305011.
                throw new NullReferenceException("image");
            }

            try
            {
                // 膨張処理
                image.Morphology(MorphologyType.Dilate, KernelSize, KernelShape, true);
            }
            catch (Exception ex)
            {
                // Logged with this step's code, then rethrown with its original stack trace.
                LogManager.Logger.Error(VILogMessageCode.E305011, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
