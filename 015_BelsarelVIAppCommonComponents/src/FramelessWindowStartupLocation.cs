namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// 枠無しウインドウの表示位置
    /// </summary>
    public enum FramelessWindowStartupLocation
    {
        /// <summary>
        /// 手動設定
        /// </summary>
        Manual,
        /// <summary>
        /// 画面の中央 (モードレス画面)
        /// </summary>
        CenterScreen,
        /// <summary>
        /// 親の中央 (モーダル画面)
        /// </summary>
        CenterOwner,
        /// <summary>
        /// マウスの押下位置
        /// </summary>
        MousePoint
    }
}
