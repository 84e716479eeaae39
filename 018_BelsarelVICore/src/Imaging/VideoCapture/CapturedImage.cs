using System;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Imaging.VideoCapture
{
    /// <summary>An image captured from a video capture device; disposing it disposes the image.</summary>
    public class CapturedImage : IDisposable
    {
        public DateTime CapturedTime { get; set; }

        public TimeSpan CaptureDuration { get; set; }

        public IImage Image { get; set; }

        public void Dispose()
        {
            Image?.Dispose();
            Image = null;
        }
    }
}
