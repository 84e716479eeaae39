/*
 * Modes of a painting tool; None is zero, and the entries after Idling reuse earlier values.
 */
namespace Belsarel.VI.App.Common.Components
{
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
        Idling,
        // Other names the callers use for the same modes.
        AutoFill = FillAuto,
        /// <summary>
        /// Both this alias and EraseBlob equal EraserBlob, so ToString on that value may return any
        /// of the three names.
        /// </summary>
        BlobErase = EraserBlob,
        EraseBlob = EraserBlob,
        Eraser = Erase,
        FillErase = EraseFill,
        FillPaint = PaintFill,
    }
}
