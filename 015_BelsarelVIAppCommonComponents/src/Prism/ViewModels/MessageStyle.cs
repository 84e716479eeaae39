namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// メッセージダイアログ スタイル
    /// </summary>
    public enum MessageStyle
    {
        /// <summary>
        /// OK
        /// </summary>
        OK,
        /// <summary>
        /// OK / キャンセル
        /// </summary>
        OKCancel,
        /// <summary>
        /// はい / いいえ
        /// </summary>
        YesNo
    }
}
