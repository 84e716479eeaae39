/*
 * A Prism dialog that shows a title and a message, taken from the dialog parameters, and lets the
 * user enter a file name for a new configuration. The OK and Cancel commands both go through the
 * overridden Close. On OK with a non-empty name, Close adds that name to the result parameters
 * under CreateConfigFileNameParameter. Each parameter key constant equals its own name through
 * nameof, so callers must use these constants as keys.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Windows;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// 新規アプリケーション設定作成促進ダイヤログビューモデル
    /// </summary>
    public class CreateAppConfigViewModel : DialogWindowViewModel
    {
        /// <summary>
        /// 新しく作成するプロジェクトファイル名
        /// </summary>
        private string _CreateConfigFileName;
        /// <summary>
        /// 新しく作成するプロジェクトファイル名
        /// </summary>
        public string CreateConfigFileName
        {
            get
            {
                return _CreateConfigFileName;
            }
            set
            {
                SetProperty(ref _CreateConfigFileName, value);
            }
        }

        /// <summary>
        /// タイトルパラメータキー
        /// </summary>
        public const string TitleParameter = nameof(TitleParameter);
        /// <summary>
        /// 表示メッセージパラメータキー
        /// </summary>
        public const string ShowMessageParameter = nameof(ShowMessageParameter);
        /// <summary>
        /// 作成ファイル名パラメータキー
        /// </summary>
        public const string CreateConfigFileNameParameter = nameof(CreateConfigFileNameParameter);

        /// <summary>
        /// 表示メッセージ
        /// </summary>
        private string _ShowMessage;
        /// <summary>
        /// 表示メッセージ
        /// </summary>
        public string ShowMessage
        {
            get
            {
                return _ShowMessage;
            }
            set
            {
                SetProperty(ref _ShowMessage, value);
            }
        }

        /// <summary>
        /// OKボタンコマンド
        /// </summary>
        public DelegateCommand OKCommand { get; }
        /// <summary>
        /// Cancelボタンコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CreateAppConfigViewModel()
        {
            // The dialog window has a fixed size. The commands wrap their button result and go
            // through the Close override below.
            ResizeMode = ResizeMode.NoResize;
            OKCommand = new DelegateCommand(() =>
            {
                Close(new DialogResult(ButtonResult.OK));
            });
            CancelCommand = new DelegateCommand(() =>
            {
                Close(new DialogResult(ButtonResult.Cancel));
            });
        }

        /// <summary>
        /// ダイアログ表示時処理
        /// </summary>
        /// <param name="parameters">ダイアログパラメータ</param>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // Throws on null parameters. The title and the message are read using the key
            // constants declared above.
            _ = parameters ?? throw new ArgumentNullException(nameof(parameters));
            Title = parameters.GetValue<string>(TitleParameter);
            ShowMessage = parameters.GetValue<string>(ShowMessageParameter);
        }

        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        /// <param name="result">ダイアログ結果</param>
        protected override void Close(IDialogResult result)
        {
            _ = result ?? throw new ArgumentNullException(nameof(result));
            // The file name is returned only for OK and only when it is non-empty, so callers must
            // treat a missing key as meaning no name was entered.
            if (result.Result == ButtonResult.OK)
            {
                if (!string.IsNullOrEmpty(CreateConfigFileName))
                {
                    result.Parameters.Add(CreateConfigFileNameParameter, CreateConfigFileName);
                }
            }
            // CanClose is set before the call to the base Close, for both OK and Cancel results.
            CanClose = true;
            base.Close(result);
        }
    }
}
