/*
 * Wraps one MediaFrameFormat and exposes it through IMediaType. Every property is read live from
 * the wrapped format. The pixel format comes from comparing the format's Subtype string with enum
 * member names. The frame rate is the rate's numerator divided by its denominator. Description
 * joins size, subtype and rate into a readable label.
 */
using System;
using Windows.Media.Capture.Frames;

namespace Belsarel.VI.Core.Imaging.VideoCapture.Windows
{
    public class WindowsMediaType : IMediaType, IDisposable
    {
        /// <summary>
        /// ピクセル形式
        /// </summary>
        public PixelFormat PixelFormat
        {
            get
            {
                // Matching is by exact, case-sensitive string equality with the enum names RGB32,
                // RGB24 and YUY2; any other subtype gives Unknown.
                if (FrameFormat.Subtype == PixelFormat.RGB32.ToString()) { return PixelFormat.RGB32; }
                if (FrameFormat.Subtype == PixelFormat.RGB24.ToString()) { return PixelFormat.RGB24; }
                if (FrameFormat.Subtype == PixelFormat.YUY2.ToString()) { return PixelFormat.YUY2; }
                return PixelFormat.Unknown;
            }
        }

        /// <summary>
        /// フレーム幅
        /// </summary>
        public int FrameWidth => (int)FrameFormat.VideoFormat.Width;
        /// <summary>
        /// フレーム高さ
        /// </summary>
        public int FrameHeight => (int)FrameFormat.VideoFormat.Height;
        /// <summary>
        /// フレームレート
        /// </summary>
        public double FrameRate => ((double)FrameFormat.FrameRate.Numerator) / ((double)FrameFormat.FrameRate.Denominator);

        /// <summary>
        /// 説明文字列
        /// </summary>
        public string Description => FrameWidth.ToString() + "×" + FrameHeight.ToString() + "/" + FrameFormat.Subtype + "/" + FrameRate.ToString() + "ｆｐｓ";

        /// <summary>
        /// Example: a rate of 30000/1001 gives a FrameRate of about 29.97. A zero Denominator gives
        /// Infinity or NaN rather than an exception, since the division is done in double.
        /// </summary>
        internal MediaFrameFormat FrameFormat { get; private set; }

        public WindowsMediaType(MediaFrameFormat mediaFrameFormat)
        {
            // Rejecting null here lets every property getter use FrameFormat without its own
            // check.
            FrameFormat = mediaFrameFormat ?? throw new ArgumentNullException("mediaFrameFormat");
        }

        private bool _disposed = false;

        /// <summary>
        /// Dispose() および Finalize() からコールされる共通の破棄処理を実施する。
        /// 引数が true である場合には、他のマネージベースのオブジェクトも破棄する
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposing only sets this flag; the wrapped format is not released.
            if (_disposed)
                return;
            _disposed = true;
        }

        /// <summary>
        /// アンマネージドリソースとマネージドリソースを開放する
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
