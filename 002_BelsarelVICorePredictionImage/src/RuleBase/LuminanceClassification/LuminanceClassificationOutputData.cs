/*
 * Carries the result of a luminance classification: the input image and the ClassifierHistogram
 * that holds the histograms and class scores. Its RuleBaseType is fixed to LuminanceClassification
 * and has no setter. Clone and Dispose treat the two members differently. The histogram is cloned
 * and disposed here, while the input image is shared by reference and never disposed by this
 * class.
 */
using System;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification
{
    /// <summary>
    /// 輝度分類の出力データを格納するクラス。
    /// </summary>
    public class LuminanceClassificationOutputData : IRuleBaseOutputData
    {
        #region プロパティ変数

        /// <summary>
        /// Set by the field initializer and exposed only through a getter, so every instance
        /// reports LuminanceClassification.
        /// </summary>
        private RuleBaseType _RuleBaseType = RuleBaseType.LuminanceClassification;
        private IImage _InputImage;
        private ClassifierHistogram _ClassifierHistogram;

        #endregion // プロパティ変数

        #region プロパティ

        /// <summary>
        /// ルールベースの種類を取得。
        /// </summary>
        public RuleBaseType RuleBaseType
        {
            get { return _RuleBaseType; }
        }

        /// <summary>
        /// 入力画像を取得・設定。
        /// </summary>
        public IImage InputImage
        {
            get { return _InputImage; }
            set { _InputImage = value; }
        }

        /// <summary>
        /// 分類ヒストグラムを取得。
        /// </summary>
        public ClassifierHistogram ClassifierHistogram
        {
            get { return _ClassifierHistogram; }
        }

        #endregion // プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="inputImage">入力画像</param>
        /// <param name="classifierHistogram">分類ヒストグラム</param>
        public LuminanceClassificationOutputData(IImage inputImage, ClassifierHistogram classifierHistogram)
        {
            _InputImage = inputImage;
            _ClassifierHistogram = classifierHistogram;
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// クローンを作成。
        /// </summary>
        /// <returns>クローンを返す</returns>
        public IImageProcessingOutput Clone()
        {
            // The new object receives the same InputImage reference and the result of the
            // histogram's Clone. A null histogram stays null because of the ?. operator.
            return new LuminanceClassificationOutputData(_InputImage, _ClassifierHistogram?.Clone());
        }

        #region IDisposable メンバ

        // 重複する呼び出しを検出するには
        private bool disposed = false;

        // このコードは、破棄可能なパターンを正しく実装するために追加されました。
        /// <summary>
        /// 破棄パターン実装
        /// </summary>
        /// <param name="disposing">マネージドリソースの解放をするかどうか</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated calls harmless: once the flag is set, later calls return at once.
            if (disposed) return;
            if (disposing)
            {
                // Releases only the histogram; the input image is left to whoever supplied it.
                // After this, ClassifierHistogram returns null.
                _ClassifierHistogram?.Dispose();
                _ClassifierHistogram = null;
            }

            // Set even when disposing is false, in which case nothing is released.
            disposed = true;
        }

        /// <summary>
        /// このインスタンスが使用しているリソースを破棄。
        /// </summary>
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion // メソッド
    }
}
