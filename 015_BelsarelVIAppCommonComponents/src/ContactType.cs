namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// 結合タイプ
    /// </summary>
    public enum ContactType
    {
        /// <summary>
        /// 入力結合
        /// </summary>
        Input,
        /// <summary>
        /// 出力結合
        /// </summary>
        Output,
        /// <summary>
        /// 出力結合 (全数量)
        /// </summary>
        OutputAll
    }
}
