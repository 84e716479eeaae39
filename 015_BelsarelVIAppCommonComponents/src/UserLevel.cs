namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ユーザーレベル
    /// </summary>
    public enum UserLevel
    {
        /// <summary>
        /// 一般
        /// </summary>
        Normal,
        /// <summary>
        /// 条件出し
        /// </summary>
        Expert,
        /// <summary>
        /// 開発者
        /// </summary>
        Develop,
        /// <summary>
        /// 未設定
        /// </summary>
        None = -1,
        // Another name the callers use.
        Developer = Develop,
    }
}
