/*
 * Holds the serializable settings for one video capture device: a response timeout in
 * milliseconds, a device name, and the frame format fields (pixel format, width, height and rate).
 * Each property is written under a fixed DataMember name. SetMediaType fills the four frame fields
 * from one chosen media type in a single call.
 */
using Belsarel.VI.Core.Imaging;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging.VideoCapture.Windows
{
    /// <summary>
    /// ビデオキャプチャデバイス設定クラス(Windows用)
    /// </summary>
    [DataContract]
    public class WindowsDeviceConfig : IImagingDeviceConfig
    {
        /// <summary>
        /// 応答受信待ちタイムアウト時間(ミリ秒)を取得、設定する。
        /// </summary>
        [DataMember(Name = "timeout")]
        public int Timeout { get; set; }

        /// <summary>
        /// デバイス名を取得、設定する。省略時は先頭デバイス
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "pixelFormat")]
        public PixelFormat PixelFormat { get; set; }

        [DataMember(Name = "frameWidth")]
        public int FrameWidth { get; set; }

        [DataMember(Name = "frameHeight")]
        public int FrameHeight { get; set; }

        [DataMember(Name = "frameRate")]
        public double FrameRate { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WindowsDeviceConfig()
        {
        }

        /// <summary>
        /// Overwrites all four frame fields together so they describe one media type; a null
        /// mediaType throws NullReferenceException at the first read.
        /// </summary>
        public void SetMediaType(IMediaType mediaType)
        {
            PixelFormat = mediaType.PixelFormat;
            FrameWidth = mediaType.FrameWidth;
            FrameHeight = mediaType.FrameHeight;
            FrameRate = mediaType.FrameRate;
        }
    }
}
