/*
 * Per-series display settings on top of ChartSeries: line width 1, marker size 3, filled-diamond
 * markers and a solid line by default. Its LineStyle is the library enum that the extension maps
 * to ScottPlot's.
 */
namespace Belsarel.VI.App.Common.Components
{
    public class LineChartSeries : ChartSeries
    {
        /// <summary>
        /// 描画する表示線の太さを取得、または設定する。
        /// </summary>
        public double LineWidth { get; set; } = 1;

        /// <summary>
        /// マーカーのサイズを取得、または設定する。
        /// </summary>
        public double MarkerSize { get; set; } = 3;

        /// <summary>
        /// マーカーの形状を取得、または設定する。
        /// </summary>
        public MarkerShape MarkerShape { get; set; } = MarkerShape.FilledDiamond;

        /// <summary>
        /// 線の形状を取得、または設定する。
        /// </summary>
        public LineStyle LineStyle { get; set; } = LineStyle.Solid;
    }
}
