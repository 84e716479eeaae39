namespace Belsarel.VI.Core.Imaging
{
    /// <summary>A kind of image a device captures (e.g. one lighting of a multi-image camera).</summary>
    public interface IImageType
    {
        string Id { get; set; }

        string Name { get; set; }
    }
}
