/*
 * One chart point: numeric X position, optional tick label, and Y value.
 */
namespace Belsarel.VI.App.Common.Components;

public class SeriesValue
{
    public double X { get; set; }

    public string? XTick { get; set; }

    public double Y { get; set; }
}
