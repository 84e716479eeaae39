namespace Belsarel.VI.Core.Imaging.VideoCapture
{
    /// <summary>A frame format a video capture device offers.</summary>
    public interface IMediaType
    {
        PixelFormat PixelFormat { get; }

        int FrameWidth { get; }

        int FrameHeight { get; }

        double FrameRate { get; }

        string Description { get; }
    }
}
