namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// メッセージ表示のパラメータ
    /// </summary>
    public class MessageParameter
    {
        /// <summary>
        /// Dialog parameter key under which the message dialog reads this parameter.
        /// </summary>
        public const string Key = "MessageParameter";

        /// <summary>
        /// OK ボタンで表示される文字列
        /// </summary>
        public string OKText { get; set; }
        /// <summary>
        /// キャンセルボタンで表示される文字列
        /// </summary>
        public string CancelText { get; set; }
        /// <summary>
        /// はいボタンで表示される文字列
        /// </summary>
        public string YesText { get; set; }
        /// <summary>
        /// いいえボタンで表示される文字列
        /// </summary>
        public string NoText { get; set; }
        /// <summary>
        /// メッセージ
        /// </summary>
        public string Message { get; set; } = "";
        /// <summary>
        /// メッセージの詳細
        /// </summary>
        public string MessageDetail { get; set; } = "";
        /// <summary>
        /// メッセージ表示方法
        /// </summary>
        public MessageStyle MessageStyle { get; set; }
        /// <summary>
        /// 初期フォーカス
        /// </summary>
        public MessageDefaultFocus? DefaultFocus { get; set; }
    }
}
