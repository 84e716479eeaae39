/*
 * Converts the component library's LineStyle enum into ScottPlot's LineStyle, with one case for
 * each of the six named members. Any other value, such as an integer cast to the enum, falls back
 * to ScottPlot's None.
 */
using ScottPlot;

/// <summary>
/// 拡張メソッド
/// </summary>
static class Extention
{
    public static LineStyle GetCastedScottPlotLineStyle(this Belsarel.VI.App.Common.Components.LineStyle lineStyle)
    {
        switch (lineStyle)
        {
            case Belsarel.VI.App.Common.Components.LineStyle.None:
                return LineStyle.None;
            case Belsarel.VI.App.Common.Components.LineStyle.Dash:
                return LineStyle.Dash;
            case Belsarel.VI.App.Common.Components.LineStyle.Dot:
                return LineStyle.Dot;
            case Belsarel.VI.App.Common.Components.LineStyle.DashDot:
                return LineStyle.DashDot;
            case Belsarel.VI.App.Common.Components.LineStyle.DashDotDot:
                return LineStyle.DashDotDot;
            case Belsarel.VI.App.Common.Components.LineStyle.Solid:
                return LineStyle.Solid;
            default:
                return LineStyle.None;
        }
    }
}
