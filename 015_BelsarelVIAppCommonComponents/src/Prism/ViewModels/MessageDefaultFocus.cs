namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// メッセージダイアログ既定フォーカス
    /// </summary>
    public enum MessageDefaultFocus
    {
        /// <summary>
        /// OK
        /// </summary>
        OK,
        /// <summary>
        /// キャンセル
        /// </summary>
        Cancel,
        /// <summary>
        /// はい
        /// </summary>
        Yes,
        /// <summary>
        /// いいえ
        /// </summary>
        No,
        /// <summary>
        /// 戻る (キャンセルの位置)
        /// </summary>
        Back = Cancel,
        /// <summary>
        /// いいえ側 (キャンセル / いいえ)
        /// </summary>
        NoActive = No,
        // Another name the callers use.
        Ok = OK,
    }
}
