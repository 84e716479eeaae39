namespace Belsarel.VI.Core.Imaging
{
    /// <summary>Camera models the device configs name.</summary>
    public enum ModelType
    {
        STC,
        VJ,
        D810,
        D5200,
    }
}
