// Stand-in for Prism.Services.Dialogs contracts (Prism 7): plain stand-in, the parameters, results and the
// interfaces of dialog view models and dialog windows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Prism.Common;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
    }

    public interface IDialogParameters
    {
        int Count { get; }

        IEnumerable<string> Keys { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    public class DialogParameters : ParametersBase, IDialogParameters
    {
        public DialogParameters()
        {
        }

        public DialogParameters(string query)
            : base(query)
        {
        }
    }

    public interface IDialogResult
    {
        IDialogParameters Parameters { get; }

        ButtonResult Result { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult()
            : this(ButtonResult.None)
        {
        }

        public DialogResult(ButtonResult result)
            : this(result, new DialogParameters())
        {
        }

        public DialogResult(ButtonResult result, IDialogParameters parameters)
        {
            Result = result;
            // A null parameters argument becomes an empty DialogParameters in this stub; Prism's
            // DialogResult keeps the null it is given.
            Parameters = parameters ?? new DialogParameters();
        }

        public IDialogParameters Parameters { get; }

        public ButtonResult Result { get; }
    }

    public interface IDialogAware
    {
        string Title { get; }

        event Action<IDialogResult> RequestClose;

        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogWindow
    {
        object Content { get; set; }

        Window Owner { get; set; }

        object DataContext { get; set; }

        IDialogResult Result { get; set; }

        Style Style { get; set; }

        event RoutedEventHandler Loaded;

        event EventHandler Closed;

        event CancelEventHandler Closing;

        void Close();

        void Show();

        bool? ShowDialog();
    }

    public interface IDialogService
    {
        /// <summary>
        /// Shows the dialog registered under the name modally and hands its result to the callback when it closes.
        /// </summary>
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }
}
