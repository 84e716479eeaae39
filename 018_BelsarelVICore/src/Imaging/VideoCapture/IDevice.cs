namespace Belsarel.VI.Core.Imaging.VideoCapture
{
    /// <summary>A video capture device.</summary>
    public interface IDevice
    {
        string Name { get; }
    }
}
