using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Bar chart をデフォルトとするシリーズ
    /// </summary>
    public class BarChartSeries : ChartSeries
    {
        /// <summary>
        /// 横棒グラフとして表示する
        /// </summary>
        public bool Horizontal { get; set; }

        /// <summary>
        /// バー表示を Fill するか
        /// </summary>
        public bool Fill { get; set; } = true;

        /// <summary>
        /// バーの幅
        /// </summary>
        public double BarWidth { get; set; } = 1;

        /// <summary>
        /// バーの枠線幅
        /// </summary>
        public double BarOutLineWidth { get; set; } = 1;

        /// <summary>
        /// バーの枠線色
        /// </summary>
        public Color BarOutLineColor { get; set; } = Colors.Black;

        /// <summary>
        /// 値をバー上に表示する
        /// </summary>
        public bool ShowValues { get; set; }

        /// <summary>
        /// 値の表示色
        /// </summary>
        public Color ValueColor { get; set; } = Colors.Black;

        /// <summary>
        /// <see cref="XMin"/>, <see cref="XMax"/>, <see cref="YMin"/>, <see cref="YMax"/> の値を自動計算する
        /// </summary>
        public bool AutoAxis { get; set; } = true;
    }
}
