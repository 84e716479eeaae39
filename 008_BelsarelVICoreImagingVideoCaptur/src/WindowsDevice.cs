/*
 * Wraps one Windows camera frame source as a capture device. The constructor opens a MediaCapture
 * on the given source group, records the source's formats as media types and applies the first
 * one. Capture takes the semaphore, makes sure MediaCapture and an NV12 frame reader are running,
 * then spins until the FrameArrived handler converts a frame to an OpenCV image under _Lock and
 * clears _IsCapturing. SetMediaType and StopCapture take the same semaphore and stop the reader
 * before changing state. A watchdog restarts the reader when no frame comes within three seconds,
 * and an optional timeout ends the wait with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Logging;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;

namespace Belsarel.VI.Core.Imaging.VideoCapture.Windows
{
    /// <summary>
    /// デバイス
    /// </summary>
    public partial class WindowsDevice : IDevice, IImagingDevice, IDisposable
    {
        /// <summary>
        /// デバイス名
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// サポート対象とするメディアタイプのリスト
        /// </summary>
        private IList<IMediaType> _SupportedMediaTypes = new List<IMediaType>();

        /// <summary>
        /// サポート対象とするメディアタイプのリスト
        /// </summary>
        public IList<IMediaType> SupportedMediaTypes => _SupportedMediaTypes;

        /// <summary>
        /// フレーム ソースのグループの識別子
        /// </summary>
        internal string SourceGroupId => this._MediaFrameSourceGroup?.Id;

        /// <summary>
        /// ＧＵＩから取得したデバイス設定情報
        /// </summary>
        private IImagingDeviceConfig _Config;

        /// <summary>
        /// ＧＵＩから取得したデバイス設定情報
        /// </summary>
        public IImagingDeviceConfig Config
        {
            get
            {
                // Built lazily from the current name and media type on first read, unless
                // UpdateConfig has already stored one; later reads return the same instance, which
                // SetDeviceName then edits in place.
                if (_Config is null)
                {
                    _Config = new WindowsDeviceConfig()
                    {
                        Name = this.Name,
                    };

                    (_Config as WindowsDeviceConfig).SetMediaType(_CurrentMediaType);
                }
                return _Config;
            }
        }

        /// <summary>
        /// 画像取得ストリーム
        /// </summary>
        private MediaCapture _MediaCapture;

        /// <summary>
        /// フレーム ソースのグループ
        /// </summary>
        private MediaFrameSourceGroup _MediaFrameSourceGroup;

        /// <summary>
        /// フレームソースの情報
        /// </summary>
        private MediaFrameSourceInfo _MediaFrameSourceInfo;

        /// <summary>
        /// フレームソース
        /// </summary>
        private MediaFrameSource _MediaFrameSource;

        /// <summary>
        /// メディアフレーム リーダー
        /// </summary>
        private MediaFrameReader _MediaFrameReader;

        /// <summary>
        /// 画像取得処理中かどうかを示す値
        /// </summary>
        private bool _IsCapturing;

        /// <summary>
        /// 画像取得が停止済みかどうかを示す値
        /// </summary>
        private bool _IsCapturingStopped = true;

        /// <summary>
        /// カメラ画像用オブジェクト
        /// </summary>
        private IImage _Image;

        /// <summary>
        /// OpenCV 用オブジェクトを同期するためのオブジェクト
        /// </summary>
        private object _Lock = new object();

        /// <summary>
        /// 排他制御に使用するセマフォスリムオブジェクト
        /// </summary>
        private SemaphoreSlim _Semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// 画像取得開始を依頼するイベント
        /// </summary>
        public event EventHandler StartCapture;

        /// <summary>
        /// カメラ画像取得開始を依頼するイベントのウェイト秒数
        /// </summary>
        private const int WAIT_MS_START_CAPTURING = 3 * 1000;

        /// <summary>
        /// 接続時に選択されたメディアタイプ
        /// </summary>
        private IMediaType _CurrentMediaType;

        /// <summary>
        /// 破棄フラグ
        /// </summary>
        private bool _IsDisposed = false;

        /// <summary>
        /// 生成子
        /// </summary>
        /// <param name="mediaFrameSourceGroup"></param>
        /// <param name="sourceInfo"></param>
        public WindowsDevice(MediaFrameSourceGroup mediaFrameSourceGroup, MediaFrameSourceInfo sourceInfo)
        {
            // The group supplies the MediaCapture source and the display name, and the source info
            // selects one frame source from that group by Id.
            _MediaFrameSourceGroup = mediaFrameSourceGroup ?? throw new ArgumentNullException(nameof(mediaFrameSourceGroup));
            _MediaFrameSourceInfo = sourceInfo ?? throw new ArgumentNullException(nameof(sourceInfo));
            Name = _MediaFrameSourceGroup.DisplayName;
            // Wait blocks the constructor until initialization and the default format are done;
            // running on the thread pool with ConfigureAwait(false) means the awaits do not need
            // to resume on the caller's context.
            Task.Run(async () =>
            {
                await this.InitializeAsync().ConfigureAwait(false);

                // 先頭のメディア形式を既定の形式とする
                if (this._SupportedMediaTypes.FirstOrDefault() is WindowsMediaType windowsMediaType)
                {
                    await this._MediaFrameSource.SetFormatAsync(windowsMediaType.FrameFormat);
                    this._CurrentMediaType = windowsMediaType;
                }
            }).Wait();
        }

        /// <summary>
        /// カメラ設定を更新する
        /// </summary>
        /// <param name="config">カメラ設定</param>
        public virtual void UpdateConfig(IImagingDeviceConfig config)
        {
            // Only a WindowsDeviceConfig is accepted; any other type, or null, is logged and the
            // existing config is kept.
            if (config is WindowsDeviceConfig windows)
            {
                LogManager.Logger.Information($"Update config -> {windows.Name}");
                this._Config = windows;
            }
            else
            {
                LogManager.Logger.Error("設定情報不正。");
            }
        }

        /// <summary>
        /// キャプチャーを停止する
        /// </summary>
        public void StopCapture()
        {
            // _IsCapturingStopped starts true and only Capture clears it, so StopCapture before
            // the first capture does nothing.
            if (this._IsCapturingStopped)
            {
                return;
            }

            Task.Run(async () =>
            {
                try
                {
                    // Waiting on the semaphore lets a running Capture or SetMediaType finish
                    // before the reader is torn down.
                    await this._Semaphore.WaitAsync().ConfigureAwait(false);
                    await this.StopFrameReaderAsync().ConfigureAwait(false);
                    this.FinalizeFrameReader();
                    // InitializeAsync returns at once while _MediaCapture is still set, so it only
                    // builds a new capture if none exists.
                    await this.InitializeAsync().ConfigureAwait(false);
                }
                finally
                {
                    // Set in finally even if stopping throws, so the next Capture raises
                    // StartCapture again.
                    this._IsCapturingStopped = true;
                    this._Semaphore.Release();
                }
            }).Wait();
        }

        void IImagingDevice.StartCapturing()
        {
            // Applies the configured width, height, rate and pixel format before a warm-up
            // capture; IsStartedCapturing is only a flag and does not change how Capture behaves.
            if (Config is WindowsDeviceConfig config)
            {
                SetMediaType(config.FrameWidth, config.FrameHeight, config.FrameRate, config.PixelFormat);
            }
            
            // The warm-up image is disposed at once; Capture returns null on failure or timeout,
            // hence the null-conditional call.
            this.Capture()?.Dispose();
            this.IsStartedCapturing = true;
        }

        void IImagingDevice.StopCapturing()
        {
            this.IsStartedCapturing = false;
        }

        IImage IImagingDevice.Capture()
        {
            return Capture()?.Image;
        }

        Dictionary<IImageType, IImage> IImagingDevice.MultiCapture(IEnumerable<IImageType> imageTypes)
        {
            IImage image = Capture()?.Image;

            // Returns a one-entry dictionary keyed by the first of MultiCaptureImageTypes, a list
            // newly built on each read; the image may be null.
            return new Dictionary<IImageType, IImage>
            {
                {MultiCaptureImageTypes.First(), image},
            };
        }

        /// <summary>
        /// サポート対象とする複数撮像タイプのリストを取得する
        /// </summary>
        public virtual IEnumerable<IImageType> MultiCaptureImageTypes => new List<IImageType>
        {
            new ImageType(),
        };

        /// <summary>
        /// 画像取得を開始済みかどうかを示す値
        /// </summary>
        public bool IsStartedCapturing { get; private set; }

        /// <summary>
        /// カメラキャプチャー
        /// </summary>
        public CapturedImage Capture(int timeout = 0)
        {
            try
            {
                // 待ち行列の先頭ならＣａｐｔｕｒｅ処理開始
                this._Semaphore.Wait();
                // Set before the reader starts so FrameArrived accepts the next frame; the handler
                // clears it after taking one frame, which ends the wait loop below.
                this._IsCapturing = true;

                // カメラ画像取得開始を依頼する
                if (this._IsCapturingStopped)
                {
                    // StartCapture is raised only on the first capture after a stop; the flag then
                    // stays false until StopCapture sets it.
                    StartCapture?.Invoke(this, EventArgs.Empty);
                    this._IsCapturingStopped = false;
                }

                // 撮像時間計測開始
                var start = DateTime.Now;

                // このデバイスの ＭｅｄｉａＣａｐｔｕｒｅ を初期化
                this.InitializeAsync().Wait();

                // メディアフレームリーダー開始
                // 撮像処理に失敗
                if (!this.StartFrameReaderAsync().Result)
                {
                    // The finally block still clears _IsCapturing and releases the semaphore on
                    // this early return.
                    return null;
                }

                // Unlike start, watchDog is reset after each reader restart, while start keeps
                // measuring total time for the timeout and CaptureDuration.
                var watchDog = DateTime.Now;

                // 画像取得開始からタイムアウトするかＯｐｅｎＣｖ画像が更新されるまでループ
                while (this._IsCapturing)
                {
                    // 画像取得開始から時間計測
                    if (timeout > 0)
                    {
                        // A timeout of zero or less waits without limit; with timeout 500, null is
                        // returned once more than 500 ms have passed since start, including
                        // initialization and reader start.
                        var dt = (DateTime.Now - start);
                        if (dt.TotalMilliseconds > timeout)
                        {
                            LogManager.Logger.Error("タイムアウト。");
                            return null;
                        }
                    }

                    // 画像取得からの遅延時間を計測し異常時はリトライ
                    {
                        var dt = (DateTime.Now - watchDog);
                        // If no frame arrives within 3000 ms of the last (re)start, the reader is
                        // stopped, finalized, reinitialized and started again, and waiting
                        // continues from a fresh watchdog time.
                        if (dt.TotalMilliseconds > WAIT_MS_START_CAPTURING)
                        {
                            this.StopFrameReaderAsync().Wait();
                            this.FinalizeFrameReader();
                            this.InitializeAsync().Wait();
                            this.StartFrameReaderAsync().Wait();
                            watchDog = DateTime.Now;
                        }
                    }

                    // Yields the rest of the time slice so the frame handler's thread can run; the
                    // loop otherwise busy-waits on _IsCapturing.
                    Thread.Sleep(0);
                }

                // Under _Lock the image passes to the caller and the field is cleared, so the next
                // FrameArrived does not dispose an image the caller now holds.
                lock (this._Lock)
                {
                    // CapturedTime is the moment before initialization, so CaptureDuration covers
                    // initialization, reader start and the wait.
                    var capturedImage = new CapturedImage()
                    {
                        CapturedTime = start,
                        CaptureDuration = DateTime.Now - start,
                        Image = _Image,
                    };
                    this._Image = null;
                    return capturedImage;
                }
            }
            finally
            {
                // Cleared in finally so a frame arriving after a timeout or failure is ignored by
                // the handler.
                this._IsCapturing = false;
                this._Semaphore.Release();
            }
        }

        /// <summary>
        /// キャプチャーのメディアタイプ形式を更新する
        /// </summary>
        public void SetMediaType(IMediaType mediaType)
        {
            Task.Run(async () =>
            {
                try
                {
                    // Holding the semaphore for the whole change keeps Capture from starting the
                    // reader midway; the reader is stopped first so the format changes with no
                    // reader running.
                    await this._Semaphore.WaitAsync().ConfigureAwait(false);
                    await this.StopFrameReaderAsync().ConfigureAwait(false);
                    this.FinalizeFrameReader();
                    await this.InitializeAsync().ConfigureAwait(false);

                    // メディア形式を優先する形式に変更
                    if (this.SupportedMediaTypes.FirstOrDefault(supportedMediaType =>
                            supportedMediaType.FrameWidth == mediaType.FrameWidth &&
                            supportedMediaType.FrameHeight == mediaType.FrameHeight &&
                            supportedMediaType.FrameRate == mediaType.FrameRate &&
                            supportedMediaType.PixelFormat == mediaType.PixelFormat) is WindowsMediaType windowsMediaType)
                    {
                        // On a match the source format and _CurrentMediaType change together; with
                        // no match both are left as they were.
                        await this._MediaFrameSource.SetFormatAsync(windowsMediaType.FrameFormat);
                        this._CurrentMediaType = windowsMediaType;
                    }
                    else
                    {
                        LogManager.Logger.Warning("サポート対象外のメディアタイプ。");
                    }
                }
                finally
                {
                    this._Semaphore.Release();
                }
            }).Wait();
        }

        /// <summary>
        /// キャプチャーのメディアタイプ形式を更新する
        /// </summary>
        public void SetMediaType(int frameWidth, int frameHeight, double frameRate, PixelFormat pixelFormat)
        {
            // Looking up the match here logs an unsupported combination without stopping the
            // reader; a match goes to the other overload, which searches again.
            var mediaType = SupportedMediaTypes.FirstOrDefault(supportedMediaType =>
                    supportedMediaType.FrameWidth == frameWidth &&
                    supportedMediaType.FrameHeight == frameHeight &&
                    supportedMediaType.FrameRate == frameRate &&
                    supportedMediaType.PixelFormat == pixelFormat);

            if (mediaType is null)
            {
                LogManager.Logger.Warning("サポート対象外のメディアタイプ。");
                return;
            }

            this.SetMediaType(mediaType);
        }

        /// <summary>
        /// デバイス名を更新する
        /// </summary>
        /// <param name="name">デバイス名</param>
        internal void SetDeviceName(string name)
        {
            // Null or empty names throw; the exception's parameter name is set to the message
            // text.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException($"Please name.");
            }

            this.Name = name;

            // Reading Config through the property may create it here, already holding the new
            // name; an existing config is updated to match.
            if (this.Config is WindowsDeviceConfig config)
            {
                config.Name = name;
            }
        }

        /// <summary>
        /// このデバイスの ＭｅｄｉａＣａｐｔｕｒｅ を初期化する
        /// </summary>
        private async Task InitializeAsync()
        {
            // Runs once per MediaCapture instance; while _MediaCapture is set the call returns
            // immediately.
            if(!(_MediaCapture is null))
            {
                return;
            }

            // Cpu memory preference asks for frames in system memory as SoftwareBitmap, which
            // ToImage reads.
            var mediaCaptureInitializationSettings = new MediaCaptureInitializationSettings
            {
                SourceGroup = this._MediaFrameSourceGroup,
                StreamingCaptureMode = StreamingCaptureMode.Video,
                MemoryPreference = MediaCaptureMemoryPreference.Cpu,
            };

            this._MediaCapture = new MediaCapture();
            this._MediaCapture.Failed += this.HandleFailed;

            await this._MediaCapture.InitializeAsync(mediaCaptureInitializationSettings);

            // The frame source is looked up by the Id from the constructor's source info.
            this._MediaFrameSource = _MediaCapture.FrameSources[_MediaFrameSourceInfo.Id];
            foreach (var supportedFormat in this._MediaFrameSource.SupportedFormats)
            {
                // Formats are appended in the order the source reports them; the constructor
                // treats the first as the default.
                this._SupportedMediaTypes.Add(new WindowsMediaType(supportedFormat));
            }
        }

        /// <summary>
        /// メディアキャプチャーに失敗した時に発生する
        /// </summary>
        /// <param name="sender">送り元</param>
        /// <param name="args">イベント引数</param>
        private void HandleFailed(MediaCapture sender, MediaCaptureFailedEventArgs args)
        {
            // Failures are only logged; a capture waiting for frames relies on the watchdog
            // restart or the timeout.
            LogManager.Logger.Error($"MediaCaptureFailed. {args.Message}");
        }

        /// <summary>
        /// フレームを受け取った時に発生する
        /// フレーム受信時処理
        /// </summary>
        /// <param name="sender">送り元</param>
        /// <param name="args">イベント引数</param>
        private void FrameReader_FrameArrived(MediaFrameReader sender, MediaFrameArrivedEventArgs args)
        {
            // Frames arriving outside a Capture call are dropped without touching _Image.
            if (!this._IsCapturing)
            {
                return;
            }

            lock (this._Lock)
            {
                // Any earlier image is disposed before replacement; a using block on null is
                // allowed.
                using (this._Image)
                {
                    this._Image = null;
                }

                try
                {
                    // TryAcquireLatestFrame, VideoMediaFrame and SoftwareBitmap may each be null;
                    // then _Image stays null and Capture returns a CapturedImage with a null
                    // Image.
                    using (var mediaFrameReference = sender.TryAcquireLatestFrame())
                    using (var softwareBitmap = mediaFrameReference?.VideoMediaFrame?.SoftwareBitmap)
                    {
                        if (softwareBitmap != null)
                        {
                            this._Image = ToImage(softwareBitmap);
                        }
                    }
                }
                finally
                {
                    // Cleared in finally even when conversion throws, so Capture stops waiting
                    // after the first handled frame either way.
                    this._IsCapturing = false;
                }
            }
        }

        /// <summary>
        /// キャプチャーしたメディアフレームを OpenCV の画像に変換する
        /// </summary>
        /// <param name="softwareBitmap">ソフトウェアビットマップ</param>
        private static unsafe IImage ToImage(SoftwareBitmap softwareBitmap)
        {
            // The buffer is locked for reading only and released when the using blocks end.
            using (var bitmapBuffer = softwareBitmap.LockBuffer(BitmapBufferAccessMode.Read))
            using (var mediaFrameMemoryBufferReference = bitmapBuffer.CreateReference())
            {
                ((IMemoryBufferByteAccess) mediaFrameMemoryBufferReference).GetBuffer(out byte* byteArrayAddress, out uint byteArrayLength);
                // Bytes are copied to a managed array so the image data outlives the locked
                // buffer.
                var managedByteArray = new byte[byteArrayLength];
                Marshal.Copy((IntPtr) byteArrayAddress, managedByteArray, 0, (int) byteArrayLength);

                // Treated as NV12 because the reader is created with the Nv12 subtype; width and
                // height come from the bitmap itself.
                return OpenCvImage.Nv12ToBgr(softwareBitmap.PixelWidth, softwareBitmap.PixelHeight, managedByteArray);
            }
        }

        /// <summary>
        /// フレーム リーダーを開始する
        /// </summary>
        private async Task<bool> StartFrameReaderAsync()
        {
            // A reader is created and started only while the field is null; otherwise the existing
            // reader counts as started.
            if (this._MediaFrameReader is null)
            {
                this._MediaFrameReader = await this._MediaCapture.CreateFrameReaderAsync(this._MediaFrameSource, MediaEncodingSubtypes.Nv12);
                // Realtime mode may drop frames to keep latency low, so the handler sees a recent
                // frame.
                this._MediaFrameReader.AcquisitionMode = MediaFrameReaderAcquisitionMode.Realtime;

                var mediaFrameReaderStartStatus = await this._MediaFrameReader.StartAsync();

                if (mediaFrameReaderStartStatus != MediaFrameReaderStartStatus.Success)
                {
                    LogManager.Logger.Error($"メディアフレームリーダー開始異常。status={mediaFrameReaderStartStatus}");

                    // On a failed start the reader is stopped and false is returned, which makes
                    // Capture return null.
                    await this.StopFrameReaderAsync().ConfigureAwait(false);

                    return false;
                }

                // Register event handler
                this._MediaFrameReader.FrameArrived += this.FrameReader_FrameArrived;
            }

            return true;
        }

        /// <summary>
        /// フレームリーダーを破棄する
        /// </summary>
        private async Task StopFrameReaderAsync()
        {
            //
            // フレーム リーダーを停止する
            //
            if (this._MediaFrameReader is null)
            {
                return;
            }

            // Unsubscribing before StopAsync keeps further frames from reaching the handler while
            // the reader stops.
            this._MediaFrameReader.FrameArrived -= this.FrameReader_FrameArrived;
            await this._MediaFrameReader.StopAsync();
        }

        /// <summary>
        /// リソースを解放する
        /// </summary>
        /// <param name="disposing">マネージドオブジェクトの解放可否</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so resources are released only once.
            if (_IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                // StopCapture runs first because it needs the semaphore, which is disposed last.
                StopCapture();

                this._MediaCapture?.Dispose();
                this._MediaCapture = null;

                // The lock keeps a concurrent frame handler from replacing _Image while it is
                // disposed.
                lock (this._Lock)
                {
                    using (this._Image)
                    {
                        this._Image = null;
                    }
                }

                this._Semaphore?.Dispose();
                this._Semaphore = null;
            }

            _IsDisposed = true;
        }

        /// <summary>
        /// リソースを解放する
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method.
            this.Dispose(true);
            // Suppresses finalization because Dispose(true) has already released the resources.
            GC.SuppressFinalize(this);
        }
    }
}
