/*
 * Applies a Gaussian filter with a stored kernel size and sigma through a single
 * image.GaussianFilter call. Both values serialize as kernelSize and sigma and are forwarded
 * without checks. Whether an even or zero kernel size is accepted is therefore left to
 * GaussianFilter.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
    /// <summary>
    /// ガウシアン フィルタ処理を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class GaussianImageProcessing : IImageProcessing
    {
        #region プロパティ

        private int _KernelSize;
        private double _Sigma;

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
        /// シグマ値を取得・設定。
        /// </summary>
        [DataMember(Name = "sigma")]
        public double Sigma
        {
            get { return _Sigma; }
            set { _Sigma = value; }
        }

        #endregion // プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="kernelSize">カーネルサイズ</param>
        /// <param name="sigma">シグマ値</param>
        public GaussianImageProcessing(int kernelSize, double sigma)
        {
            // Stored as given: nothing here rounds the kernel size or rejects a negative sigma.
            _KernelSize = kernelSize;
            _Sigma = sigma;
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// ガウシアン フィルタ処理の画像処理を行う。
        /// </summary>
        /// <param name="image">画像</param>
        public void Process(IImage image)
        {
            // 画像チェック
            if (image == null)
            {
                // Raised outside the try, so it is not logged under E305019.
                throw new NullReferenceException("image");
            }

            try
            {
                // Both values are read through the properties, so changes made after construction
                // apply here.
                image.GaussianFilter(KernelSize, Sigma);
            }
            catch (Exception ex)
            {
                // Filter failures are logged with this step's code and rethrown with their
                // original stack trace.
                LogManager.Logger.Error(VILogMessageCode.E305019, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
