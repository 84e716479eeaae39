namespace Belsarel.VI.Core.Imaging.CompositeImage
{
    /// <summary>Tile grid: R rows and C columns.</summary>
    public enum CompositeImageTilingType
    {
        R1C1,
        R1C2,
        R1C3,
        R2C1,
        R2C2,
        R3C1,
    }
}
