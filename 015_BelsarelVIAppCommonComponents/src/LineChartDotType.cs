namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// 折れ線グラフのドットタイプ
    /// </summary>
    public enum LineChartDotType
    {
        /// <summary>
        /// 〇
        /// </summary>
        Circle,
        /// <summary>
        /// ☐
        /// </summary>
        Square,
        /// <summary>
        /// ☓
        /// </summary>
        Cross
    }
}
