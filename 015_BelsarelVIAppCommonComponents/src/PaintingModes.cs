namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// None is 0 and the default; Idling is last, numbered 10.
    /// </summary>
    public enum PaintingModes
    {
        None,
        Processing,
        Paint,
        Erase,
        PaintFill,
        EraseFill,
        Fill,
        FillAuto,
        EraserBlob,
        SuperPixel,
        Idling
    }
}
