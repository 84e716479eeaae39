using Belsarel.VI.Core.Data;
using System;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// 各推論器が戻り値として返却する値をまとめた
    /// 基底を表すクラスです。
    /// </summary>
    public abstract class ImagePredictorOutput : IImagePredictorOutput
    {
        /// <summary>
        /// このオブジェクトのインスタンスを初期化します。
        /// </summary>
        /// <param name="type">推論器の種類。</param>
        public ImagePredictorOutput(ImagePredictorType type)
        {
            Type = type;
        }

        /// <inheritdoc/>
        public abstract IImageProcessingOutput Clone();

        /// <inheritdoc/>
        public ImagePredictorType Type { get; set; }

        /// <inheritdoc/>
        public IImage InputImage { get; set; }


        #region IDisposable Support
        /// <summary>
        /// <see cref="IDisposable"/>の多重呼出を検知するための値。
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// マネージリソースを開放するメソットです。
        /// </summary>
        /// <param name="disposing">
        /// 使用し終わったリソースを解放する場合は<c>true</c>。
        /// それ以外は<c>false</c>。
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only records disposal. InputImage is never disposed here or in
                // ImageClassifierOutput, so its lifetime stays with whoever supplied it.
                disposedValue = true;
            }
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        /// <summary>
        /// アンマネージリソースを開放するファイナライザメソットです。
        /// </summary>
        ~ImagePredictorOutput()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(false);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            // Skips the finalizer, which would only call Dispose(false) again.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
