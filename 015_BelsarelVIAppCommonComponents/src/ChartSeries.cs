#nullable enable

using System.Collections.Generic;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{

    /// <summary>
    /// 系列
    /// </summary>
    public interface IChartSeries
    {

        /// <summary>
        /// 系列名
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 系列色
        /// </summary>
        Color Color { get; set; }

        /// <summary>
        /// グラフラベル表示の有無
        /// </summary>
        bool IsViewLabel { get; set; }

        /// <summary>
        /// 値とX目盛り
        /// </summary>
        IReadOnlyList<SeriesValue>? Values { get; set; }

    }

    /// <summary>
    /// Chart系列抽象クラス
    /// </summary>
    public abstract class ChartSeries : IChartSeries
    {

        /// <summary>
        /// 系列名
        /// </summary>
        public string Name { get; set; } = null!;

        /// <summary>
        /// 系列色
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// 値とX目盛り
        /// </summary>
        public IReadOnlyList<SeriesValue>? Values { get; set; }

        /// <summary>
        /// グラフラベル表示の有無
        /// </summary>
        public bool IsViewLabel { get; set; } = true;
    }

}
