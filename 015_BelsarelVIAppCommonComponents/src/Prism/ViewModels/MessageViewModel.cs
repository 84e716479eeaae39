/*
 * Backs a fixed-size message dialog with up to four buttons. OnDialogOpened reads the
 * MessageParameter stored under the "MessageParameter" key and copies its message text, detail,
 * style, default focus and button captions into bindable properties. Any caption left null is
 * filled from the resource strings. Each command closes the dialog with its own ButtonResult and
 * adds no result parameters, so callers tell the buttons apart only by the result code.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Windows;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class MessageViewModel : DialogWindowViewModel
    {
        /// <summary>
        /// Dialog name under which PrismModule registers this dialog.
        /// </summary>
        public const string ID = DialogNames.MessageViewModel;

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public string MessageDetail
        {
            get => _messageDetail;
            set => SetProperty(ref _messageDetail, value);
        }

        public MessageStyle MessageStyle
        {
            get => _messageStyle;
            set => SetProperty(ref _messageStyle, value);
        }

        /// <summary>
        /// Null is allowed here, so the view must cope with a dialog that has no default focus.
        /// </summary>
        public MessageDefaultFocus? DefaultFocus
        {
            get => _defaultFocus;
            set => SetProperty(ref _defaultFocus, value);
        }

        public string OKText
        {
            get => _okText;
            set => SetProperty(ref _okText, value);
        }

        public string CancelText
        {
            get => _cancelText;
            set => SetProperty(ref _cancelText, value);
        }

        public string YesText
        {
            get => _yesText;
            set => SetProperty(ref _yesText, value);
        }

        public string NoText
        {
            get => _noText;
            set => SetProperty(ref _noText, value);
        }

        public DelegateCommand OKCommand { get; }

        public DelegateCommand CancelCommand { get; }

        public DelegateCommand YesCommand { get; }

        public DelegateCommand NoCommand { get; }

        /// <summary>
        /// ResizeMode is set first so the window opens at a fixed size. Each command wraps its
        /// ButtonResult in a new DialogResult and adds no parameters.
        /// </summary>
        public MessageViewModel() : base()
        {
            ResizeMode = ResizeMode.NoResize;

            OKCommand = new DelegateCommand(() => Close(new DialogResult(ButtonResult.OK)));
            CancelCommand = new DelegateCommand(() => Close(new DialogResult(ButtonResult.Cancel)));
            YesCommand = new DelegateCommand(() => Close(new DialogResult(ButtonResult.Yes)));
            NoCommand = new DelegateCommand(() => Close(new DialogResult(ButtonResult.No)));
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters is null)
                throw new ArgumentNullException("parameters");

            // Reads the caller's settings, and the key string must match the one the opener used.
            // Every later assignment depends on this object.
            var param = parameters.GetValue<MessageParameter>("MessageParameter");

            Message = param.Message;
            MessageDetail = param.MessageDetail;
            MessageStyle = param.MessageStyle;
            DefaultFocus = param.DefaultFocus;
            // The ?? operator keeps any caption the caller gave, even an empty string. Only a null
            // caption falls back to the resource entry: OKText null gives the "MessageOK"
            // resource.
            OKText = param.OKText ?? new ResourceDictionaryReader().GetValue<string>("MessageOK");
            CancelText = param.CancelText ?? new ResourceDictionaryReader().GetValue<string>("MessageCancel");
            YesText = param.YesText ?? new ResourceDictionaryReader().GetValue<string>("MessageYes");
            NoText = param.NoText ?? new ResourceDictionaryReader().GetValue<string>("MessageNo");
        }

        /// <summary>
        /// Every command ends here. It adds nothing to the base close, so the dialog returns
        /// exactly the result the command built.
        /// </summary>
        protected override void Close(IDialogResult result)
        {
            base.Close(result);
        }

        private string _message;
        private string _messageDetail;
        private MessageStyle _messageStyle;
        private MessageDefaultFocus? _defaultFocus;
        private string _okText;
        private string _cancelText;
        private string _yesText;
        private string _noText;
    }
}
