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
        YesNo,
        /// <summary>
        /// 警告 (はい / いいえ)
        /// </summary>
        Warning = 4,
        /// <summary>
        /// エラー (OK)
        /// </summary>
        Error = 8,
        /// <summary>
        /// 質問 (はい / いいえ)
        /// </summary>
        Question = 16,
        /// <summary>
        /// 確認 (はい / いいえ)
        /// </summary>
        PromptYesNo = Question | YesNo,
        /// <summary>
        /// 警告 (OK / 戻る)
        /// </summary>
        WarningBack = Warning | OKCancel,
        // Other names the callers use for the same styles.
        Ok = OK,
        OkCancel = OKCancel,
    }
}
