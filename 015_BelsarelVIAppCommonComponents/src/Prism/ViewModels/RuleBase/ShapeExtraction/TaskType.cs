namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// Task types of an engine task that the input-contour editor treats as 2D: they may take
    /// their contour from an edge image as well as from a binary one. Only that editor names it, so
    /// it stays inside this assembly (002 and 016 read Belsarel.VI.Core.Engine beside other TaskTypes).
    /// </summary>
    internal enum TaskType
    {
        EncoderOffset,
        Contour2d,
        ContourPosition2d,
        Figure2d,
    }
}
