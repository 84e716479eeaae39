/*
 * Wraps a PNG score map as bytes and keeps a Base64 text copy for data contract serialization.
 * OnSerializing fills the text field from the bytes before writing, and OnDeserialized rebuilds
 * the bytes from the text after reading. Only the text field and Scale are data members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// 根拠マップを表すクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    public class ScoreMap : IScoreMap
    {
        private byte[] InnerImageBytes = null;
        
        /// <summary>
        /// PNG画像の根拠マップのバイト配列を取得します。
        /// </summary>
        public IReadOnlyCollection<byte> ImageBytes
        {
            get
            {
                // The bytes are null only after deserializing a map with no image text, and in
                // that case callers get an empty collection rather than null.
                if (this.InnerImageBytes is null)
                {
                    // A new empty list is returned on each call.
                    return new List<byte>();
                }
                else
                {
                    return Array.AsReadOnly(this.InnerImageBytes);
                }
            }
        }

        /// <summary>
        /// Holds the Base64 form of InnerImageBytes under "imageBytes". It is set only by
        /// OnSerializing or by deserialization.
        /// </summary>
        [DataMember(Name ="imageBytes")]
        private string ImageBytesBase84 = default;

        /// <summary>
        /// 根拠マップのスケールを取得または設定します。
        /// </summary>
        [DataMember(Name = "scale")]
        public double Scale { get; set; } = 1.0;

        /// <summary>
        /// <see cref="ScoreMap"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="imageBytes"></param>
        public ScoreMap(byte[] imageBytes)
        {
            // A null array is rejected, so a constructed map always has bytes. An empty array is
            // accepted.
            this.InnerImageBytes = imageBytes ?? throw new ArgumentNullException(nameof(imageBytes));
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Runs just before serialization. The guard leaves the text field unchanged when there
            // are no bytes. Each conversion is bracketed by two log lines.
            if (this.InnerImageBytes is not null)
            {
                LogManager.Logger.Information("OnSerializing");
                this.ImageBytesBase84 = Convert.ToBase64String(this.InnerImageBytes);
                LogManager.Logger.Information("/OnSerializing");
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Runs after deserialization, where no constructor is called. Missing or empty text
            // leaves InnerImageBytes null, which ImageBytes then reports as empty.
            if (!string.IsNullOrEmpty(ImageBytesBase84))
            {
                LogManager.Logger.Information("OnDeserializing");
                this.InnerImageBytes = Convert.FromBase64String(this.ImageBytesBase84);
                LogManager.Logger.Information("/OnDeserializing");
            }
        }
    }
}
