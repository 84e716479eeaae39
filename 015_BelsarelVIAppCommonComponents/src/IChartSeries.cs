using System.Collections.Generic;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// グラフシリーズのインターフェース
    /// </summary>
    public interface IChartSeries
    {
        /// <summary>
        /// 名前
        /// </summary>
        string Name { get; }
        /// <summary>
        /// ラベルを表示するかどうか
        /// </summary>
        bool IsViewLabel { get; }
        /// <summary>
        /// 折れ線の色
        /// </summary>
        Color Color { get; }
        /// <summary>
        /// 値のリスト
        /// </summary>
        IReadOnlyList<SeriesValue> Values { get; }
    }
}
