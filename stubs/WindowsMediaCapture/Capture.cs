// Stand-in for Windows.Media.Capture and Windows.Media.Capture.Frames (WinRT): a plain stand-in
// with one camera whose colour source offers a few formats; a started frame reader raises
// FrameArrived at the format's frame rate, once per new frame and one at a time, with NV12 frames
// of the format's size and a pattern that moves every frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;

namespace Windows.Media.Capture
{
    public enum StreamingCaptureMode { AudioAndVideo, Audio, Video }

    public enum MediaCaptureMemoryPreference { Auto, Cpu }

    public enum MediaStreamType { VideoPreview, VideoRecord, Audio, Photo, Metadata }

    public class MediaCaptureInitializationSettings
    {
        public MediaFrameSourceGroup SourceGroup { get; set; }

        public StreamingCaptureMode StreamingCaptureMode { get; set; }

        public MediaCaptureMemoryPreference MemoryPreference { get; set; }
    }

    public class MediaCaptureFailedEventArgs
    {
        public string Message { get; internal set; }
    }

    public delegate void MediaCaptureFailedEventHandler(MediaCapture sender, MediaCaptureFailedEventArgs errorEventArgs);

    public class MediaCapture : IDisposable
    {
        /// <summary>
        /// Never raised in this stub; Windows raises it when capture fails.
        /// </summary>
        public event MediaCaptureFailedEventHandler Failed;

        public IReadOnlyDictionary<string, MediaFrameSource> FrameSources { get; private set; } = new Dictionary<string, MediaFrameSource>();

        public Task InitializeAsync(MediaCaptureInitializationSettings settings)
        {
            // StreamingCaptureMode and MemoryPreference are ignored, and a null SourceGroup throws
            // here, unlike Windows, which then opens the default camera.
            FrameSources = settings.SourceGroup.SourceInfos.ToDictionary(info => info.Id, info => new MediaFrameSource(info));
            return Task.CompletedTask;
        }

        /// <summary>
        /// outputSubtype is ignored: frames are always NV12 at the current format's size, whereas
        /// Windows converts them to the requested subtype.
        /// </summary>
        public Task<MediaFrameReader> CreateFrameReaderAsync(MediaFrameSource source, string outputSubtype) =>
            Task.FromResult(new MediaFrameReader(source, outputSubtype));

        public void Dispose() { }
    }
}

namespace Windows.Media.Capture.Frames
{
    public enum MediaFrameSourceKind { Custom, Infrared, Color, Depth }

    public enum MediaFrameReaderAcquisitionMode { Realtime, Buffered }

    public enum MediaFrameReaderStartStatus { Success, UnknownFailure, DeviceNotAvailable, OutputFormatNotSupported, ExclusiveControlNotAvailable }

    public class MediaFrameSourceGroup
    {
        internal const string CameraId = "stand-in-camera-0";
        internal const string CameraName = "Stand-in USB Camera";

        public string Id { get; private set; }

        public string DisplayName { get; private set; }

        public IReadOnlyList<MediaFrameSourceInfo> SourceInfos { get; private set; }

        public static Task<IReadOnlyList<MediaFrameSourceGroup>> FindAllAsync()
        {
            // Always one fixed camera with one colour source, unlike Windows, which lists the
            // attached devices.
            IReadOnlyList<MediaFrameSourceGroup> groups = new[]
            {
                new MediaFrameSourceGroup
                {
                    Id = CameraId, DisplayName = CameraName,
                    SourceInfos = new[] { new MediaFrameSourceInfo { Id = CameraId + "-color", SourceKind = MediaFrameSourceKind.Color } },
                },
            };
            return Task.FromResult(groups);
        }
    }

    public class MediaFrameSourceInfo
    {
        public string Id { get; internal set; }

        public MediaFrameSourceKind SourceKind { get; internal set; }

        public Capture.MediaStreamType MediaStreamType { get; internal set; } = Capture.MediaStreamType.VideoRecord;
    }

    public class VideoMediaFrameFormat
    {
        public uint Width { get; internal set; }

        public uint Height { get; internal set; }
    }

    public class MediaFrameFormat
    {
        internal MediaFrameFormat(string subtype, uint width, uint height, uint frameRate)
        {
            Subtype = subtype;
            VideoFormat = new VideoMediaFrameFormat { Width = width, Height = height };
            FrameRate = new MediaRatio { Numerator = frameRate, Denominator = 1 };
        }

        public string Subtype { get; }

        public VideoMediaFrameFormat VideoFormat { get; }

        public MediaRatio FrameRate { get; }
    }

    public class MediaFrameSource
    {
        internal MediaFrameSource(MediaFrameSourceInfo info)
        {
            Info = info;
            CurrentFormat = SupportedFormats[0];
        }

        public MediaFrameSourceInfo Info { get; }

        public IReadOnlyList<MediaFrameFormat> SupportedFormats { get; } = new[]
        {
            new MediaFrameFormat("YUY2", 640, 480, 30),
            new MediaFrameFormat("YUY2", 320, 240, 30),
            new MediaFrameFormat("RGB24", 1280, 720, 15),
        };

        public MediaFrameFormat CurrentFormat { get; private set; }

        /// <summary>Takes the supported format with the same values.</summary>
        public Task SetFormatAsync(MediaFrameFormat format)
        {
            CurrentFormat = SupportedFormats.First(supported => supported.Subtype == format.Subtype
                && supported.VideoFormat.Width == format.VideoFormat.Width && supported.VideoFormat.Height == format.VideoFormat.Height
                && supported.FrameRate.Numerator * format.FrameRate.Denominator == format.FrameRate.Numerator * supported.FrameRate.Denominator);
            return Task.CompletedTask;
        }
    }

    public class MediaFrameArrivedEventArgs
    {
    }

    public class VideoMediaFrame
    {
        public SoftwareBitmap SoftwareBitmap { get; internal set; }
    }

    public class MediaFrameReference : IDisposable
    {
        public VideoMediaFrame VideoMediaFrame { get; internal set; }

        public void Dispose() { }
    }

    public class MediaFrameReader : IDisposable
    {
        private readonly MediaFrameSource _source;
        private Timer _timer;
        private int _frame;
        private MediaFrameReference _latest;

        internal MediaFrameReader(MediaFrameSource source, string outputSubtype)
        {
            _source = source;
        }

        public event TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs> FrameArrived;

        /// <summary>
        /// Not read by this stub: only the latest frame is kept, as in Realtime mode, even when
        /// Buffered is set.
        /// </summary>
        public MediaFrameReaderAcquisitionMode AcquisitionMode { get; set; }

        public Task<MediaFrameReaderStartStatus> StartAsync()
        {
            var format = _source.CurrentFormat;
            var period = (int)(1000 * format.FrameRate.Denominator / format.FrameRate.Numerator);
            // One-shot timer, re-armed after each frame, so frames never overlap.
            _timer = new Timer(_ => OnFrame(format, period), null, period, Timeout.Infinite);
            // Always reports Success, whereas Windows can return DeviceNotAvailable or another
            // failure status.
            return Task.FromResult(MediaFrameReaderStartStatus.Success);
        }

        public Task StopAsync()
        {
            _timer?.Dispose();
            _timer = null;
            return Task.CompletedTask;
        }

        /// <summary>The latest frame, or null when none arrived since the last call.</summary>
        public MediaFrameReference TryAcquireLatestFrame() => Interlocked.Exchange(ref _latest, null);

        /// <summary>An NV12 frame: a luma plane, then interleaved half-size chroma.</summary>
        private void OnFrame(MediaFrameFormat format, int period)
        {
            int width = (int)format.VideoFormat.Width, height = (int)format.VideoFormat.Height, f = Interlocked.Increment(ref _frame);
            var data = new byte[width * height * 3 / 2];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                    data[y * width + x] = (byte)(x + y + 8 * f);
            for (var i = width * height; i < data.Length; i++)
                data[i] = (byte)(128 + (i % 2 == 0 ? 40 : -40));
            _latest = new MediaFrameReference { VideoMediaFrame = new VideoMediaFrame { SoftwareBitmap = new SoftwareBitmap(width, height, data) } };
            try
            {
                FrameArrived?.Invoke(this, new MediaFrameArrivedEventArgs());
            }
            catch (Exception)
            {
                // A failing handler does not stop the source: the next frame still arrives.
            }
            _timer?.Change(period, Timeout.Infinite);
        }

        public void Dispose() => StopAsync();
    }
}
