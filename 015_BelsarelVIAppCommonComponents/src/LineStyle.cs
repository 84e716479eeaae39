namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ラインスタイル
    /// </summary>
    public enum LineStyle
    {
        /// <summary>
        /// 無し
        /// </summary>
        None,
        /// <summary>
        /// －－－－
        /// </summary>
        Dash,
        /// <summary>
        /// ・・・・
        /// </summary>
        Dot,
        /// <summary>
        /// －・－・
        /// </summary>
        DashDot,
        /// <summary>
        /// －・・－・・
        /// </summary>
        DashDotDot,
        /// <summary>
        /// ーーー
        /// </summary>
        Solid
    }
}
