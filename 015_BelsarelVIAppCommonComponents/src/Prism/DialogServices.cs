/*
 * Static helpers that open Prism dialogs modally and return their outcome. Each resolves
 * IDialogService from the common service locator. If that fails, it logs an error and returns a
 * neutral value: ButtonResult.None or null. Otherwise it copies the result from the dialog's close
 * callback into a local and returns it after ShowDialog comes back. ShowMessageDialog packs its
 * text, button style, button captions and focus choice into one MessageParameter for the message
 * view. ShowDialog passes the caller's view name and parameters through unchanged.
 */
using CommonServiceLocator;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.Core.Logging;
using Prism.Services.Dialogs;
using System.Windows;

using CsLocator = CommonServiceLocator.ServiceLocator;

namespace Belsarel.VI.App.Common.Components.Prism
{
    public static class DialogServices
    {
        /// <summary>
        /// メッセージダイアログによる通知
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="detail">詳細メッセージ(初期状態では隠れている)</param>
        /// <param name="style">ダイアログスタイル(ボタン構成)</param>
        /// <param name="defaultFocus">(必要であれば)デフォルトIDフォーカスの対象</param>
        /// <returns>ダイアログ処理結果</returns>
        public static ButtonResult ShowMessageDialog(
            string message,
            string detail = "",
            MessageStyle style = MessageStyle.OK,
            string? okText = null,
            string? cancelText = null,
            string? yesText = null,
            string? noText = null,
            MessageDefaultFocus? defaultFocus = null)
        {
            // Stays None when the service cannot be resolved or the close callback never runs.
            ButtonResult buttonResult = ButtonResult.None;

            // Current can be null when no locator provider is set, and the null-conditional sends
            // that case down the same logged error path.
            var dialogService = CsLocator.Current?.TryResolve<IDialogService>();
            if (dialogService == null)
            {
                LogManager.Logger.Error("DialogService resolve error");
                return buttonResult;
            }

            var param = new DialogParameters();
            param.Add(ViewModelConstant.MessageDialogParameterKey, new MessageParameter
            {
                Message = message,
                MessageDetail = detail,
                MessageStyle = style,
                OKText = okText,
                CancelText = cancelText,
                YesText = yesText,
                NoText = noText,
                DefaultFocus = defaultFocus,
            }
            );
            // Returning buttonResult right after this call works only because ShowDialog is modal,
            // so the close callback has already run.
            dialogService.ShowDialog(ViewServiceFullClassName.MessageView, param, result =>
            {
                buttonResult = result.Result;
            });
            return buttonResult;
        }

        public static IDialogResult? ShowDialog(string viewName, IDialogParameters parameters)
        {
            var dialogService = CsLocator.Current?.TryResolve<IDialogService>();
            if (dialogService == null)
            {
                LogManager.Logger.Error("DialogService resolve error");
                return null;
            }

            // Stays null if the close callback has not run by the time ShowDialog returns.
            IDialogResult? value = null!;
            dialogService.ShowDialog(viewName, parameters, result =>
            {
                value = result;
            });

            return value;
        }
    }
}
