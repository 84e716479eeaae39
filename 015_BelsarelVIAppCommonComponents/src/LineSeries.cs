using System.Collections.Generic;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Holds one series for LineChart. A null in Values is a gap: line and dot drawing skip it, and
    /// AutoAxisX counts it as out of range.
    /// </summary>
    public class LineSeries
    {
        /// <summary>
        /// このセンサ系列の名前を取得、または設定する。
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 線の色を取得、または設定する。
        /// </summary>
        public Color LineColor { get; set; }

        /// <summary>
        /// 塗りつぶしモードかを取得、または設定する。
        /// </summary>
        public bool IsFill { get; set; }
        /// <summary>
        /// プロット描画をするか
        /// </summary>
        public bool IsDrawDot { get; set; }

        /// <summary>
        /// 線描画をするか
        /// </summary>
        public bool IsDrawLine { get; set; } = true;
        /// <summary>
        /// ベジェ曲線にするか
        /// </summary>
        public bool IsBezierCurve { get; set; } = true;

        /// <summary>
        /// プロットの大きさ
        /// </summary>
        public int DotSize { get; set; }=1;
        /// <summary>
        /// プロットの描画方法
        /// </summary>
        public LineChartDotType DotType { get; set; }

        /// <summary>
        /// 値リストを取得、または設定する。
        /// </summary>
        public List<double?> Values { get; private set; } = new List<double?>();
    }
}
