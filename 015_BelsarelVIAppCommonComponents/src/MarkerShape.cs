namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// マーカーの形
    /// </summary>
    public enum MarkerShape
    {
        /// <summary>
        /// 無し
        /// </summary>
        None,
        /// <summary>
        /// ＊
        /// </summary>
        Asterisk,
        /// <summary>
        /// ＋
        /// </summary>
        Cross,
        /// <summary>
        /// ×
        /// </summary>
        Eks,
        /// <summary>
        /// 塗りつぶしの円
        /// </summary>
        FilledCircle,
        /// <summary>
        /// 塗りつぶしの菱形
        /// </summary>
        FilledDiamond,
        /// <summary>
        /// 塗りつぶしの四角形
        /// </summary>
        FilledSquare,
        /// <summary>
        /// ＃
        /// </summary>
        HashTag,
        /// <summary>
        /// 外枠のみの円
        /// </summary>
        OpenCircle,
        /// <summary>
        /// 外枠のみの菱形
        /// </summary>
        OpenDiamond,
        /// <summary>
        /// 外枠のみの四角形
        /// </summary>
        OpenSquare,
        /// <summary>
        /// 三角
        /// </summary>
        TriDown,
        /// <summary>
        /// 上向き三角
        /// </summary>
        TriUp,
        /// <summary>
        /// 縦線
        /// </summary>
        VerticalBar
    }
}
