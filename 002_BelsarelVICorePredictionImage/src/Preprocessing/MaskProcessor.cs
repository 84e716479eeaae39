/*
 * Abstract base for mask processors. It holds the serialized MaskType, ClassName and MaskColor
 * settings and supplies the dispose pattern, which subclasses extend by overriding Dispose(bool).
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
    /// <summary>
    /// マスク処理の基底クラス
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class MaskProcessor : IMaskProcessor, IDisposable
    {
        /// <summary>
        /// Set only by the subclass constructor or by deserialization, and serialized under the
        /// name "maskType".
        /// </summary>
        [DataMember(Name = "maskType")]
        public MaskType MaskType { get; protected set; }

        [DataMember(Name = "className")]
        public string ClassName { get; set; }

        /// <summary>
        /// Turned into a fill color by Masker.GetColor when a subclass processes a buffer.
        /// </summary>
        [DataMember(Name = "maskColor")]
        public MaskColor MaskColor { get; set; }

        protected MaskProcessor(MaskType maskType)
        {
            this.MaskType = maskType;
        }

        /// <summary>
        /// マスク処理の実装
        /// </summary>
        /// <param name="imageBuffer">マスク対象の処理画像</param>
        /// <returns>マスク済みの処理画像</returns>
        public abstract ProcessingImageBuffer Process(ProcessingImageBuffer imageBuffer);

        private bool _DisposedValue = false;

        /// <summary>
        /// Only marks the object as disposed; repeated calls return early.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_DisposedValue) { return; }
            if (disposing)
            {
                _DisposedValue = true;
            }
        }

        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
