namespace Belsarel.VI.Core.Imaging.CompositeImage
{
    /// <summary>How the images of the selected image types are merged.</summary>
    public enum CompositeImageType
    {
        SingleShot,
        GrayTiling,
        ColorTiling,
    }
}
