/*
 * Shows a progress dialog that runs a caller-supplied worker as a thread-pool task and closes
 * itself when the worker ends. OnDialogOpened copies the initial texts and bar settings from
 * ProgressMessageParameter. It creates a CancellationTokenSource shared with the cancel command
 * and OnDialogClosed, then hands the worker a token and an UpdateProgress callback. Each callback
 * is marshalled to the UI thread through the injected Dispatcher before it touches bound
 * properties. The result is OK when the worker completes, Cancel on OperationCanceledException,
 * and Abort on any other exception, which is also logged.
 */
using Belsarel.VI.Core.Logging;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class ProgressMessageParameter
    {
        /// <summary>
        /// Dialog parameter key under which the progress dialog reads this parameter.
        /// </summary>
        public const string Key = "ProgressMessageParameter";

        /// <summary>
        /// Each default means leave unchanged. A null text or flag, a currentValue below 0, or a
        /// maxValue of 0 or less keeps the current value.
        /// </summary>
        public delegate void UpdateProgress(string? message = null, string? messageDetail = null,
            int currentValue = -1, int maxValue = -1, bool? isIndeterminate = null);

        public string Message { get; set; } = "";
        public string MessageDetail { get; set; } = "";
        /// <summary>
        /// Controls only whether the cancel button is shown. The worker receives the token either
        /// way.
        /// </summary>
        public bool Cancellable { get; set; } = true;

        public int InitialValue { get; set; }
        public int MaxValue { get; set; }
        public bool IsIndeterminate { get; set; }

        /// <summary>
        /// Receives the cancellation token and the progress callback and returns the task the
        /// dialog waits for. It runs on a thread-pool thread, so it should report through the
        /// callback rather than set view-model properties directly.
        /// </summary>
        public Func<CancellationToken, UpdateProgress, Task>? Worker { get; set; }
    }

    public class ProgressMessageViewModel : DialogWindowViewModel, IDisposable
    {
        /// <summary>
        /// Dialog name under which PrismModule registers this dialog.
        /// </summary>
        public const string ID = DialogNames.ProgressMessageViewModel;

        public string? Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public string? MessageDetail
        {
            get => _messageDetail;
            set => SetProperty(ref _messageDetail, value);
        }

        /// <summary>
        /// ProgressVisibility toggles only on a real change, and is hidden while the bar is
        /// indeterminate. At start both fields hold their defaults, false and Visible, which agree.
        /// </summary>
        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set
            {
                if (SetProperty(ref _isIndeterminate, value))
                {
                    if (value)
                        ProgressVisibility = Visibility.Collapsed;
                    else
                        ProgressVisibility = Visibility.Visible;
                }
            }
        }

        public Visibility ProgressVisibility
        {
            get => _progressVisibility;
            set => SetProperty(ref _progressVisibility, value);
        }

        public int MaxValue
        {
            get => _maxValue;
            set => SetProperty(ref _maxValue, value);
        }

        public int CurrentValue
        {
            get => _currentValue;
            set => SetProperty(ref _currentValue, value);
        }

        /// <summary>
        /// A percentage derived in the progress callback from CurrentValue and MaxValue, truncated
        /// toward zero.
        /// </summary>
        public int Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public Visibility CancelButtonVisibility
        {
            get => _cancelButtonVisibility;
            set => SetProperty(ref _cancelButtonVisibility, value);
        }

        public DelegateCommand CancelCommand { get; }

        public ProgressMessageViewModel(Dispatcher dispatcher) : base()
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            ResizeMode = ResizeMode.NoResize;

            // Cancel only requests cancellation, and the worker decides when to stop. Before
            // opening and after the worker ends _cts is null, and the command does nothing.
            CancelCommand = new DelegateCommand(() => _cts?.Cancel());
        }

        public override async void OnDialogOpened(IDialogParameters parameters)
        {
            // Blocks closing while the worker runs. Every exit path below sets it back to true
            // before calling Close.
            CanClose = false;
            _cts = null;

            if (parameters is null)
                throw new ArgumentNullException("parameters");

            var progressParameter = parameters.GetValue<ProgressMessageParameter>("ProgressMessageParameter");

            Message = progressParameter.Message;
            MessageDetail = progressParameter.MessageDetail;
            MaxValue = progressParameter.MaxValue;
            IsIndeterminate = progressParameter.IsIndeterminate;

            if (progressParameter.Cancellable)
                CancelButtonVisibility = Visibility.Visible;
            else
                CancelButtonVisibility = Visibility.Collapsed;

            try
            {
                _cts = new CancellationTokenSource();
                var token = _cts.Token;

                // Task.Run takes the same token, so a request made before the task starts surfaces
                // as OperationCanceledException and the worker never runs.
                await Task.Run(async () =>
                {
                    await (progressParameter.Worker?.Invoke(token,
                        (message, messageDetail, currentValue, maxValue, isIndeterminate) =>
                    {
                        // BeginInvoke queues the update on the UI thread and returns at once, so
                        // the UI never blocks the worker.
                        _dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (message != null)
                                Message = message;

                            if (messageDetail != null)
                                MessageDetail = messageDetail;

                            if (currentValue >= 0)
                                CurrentValue = currentValue;

                            if (maxValue > 0)
                                MaxValue = maxValue;

                            // Recomputed from the current fields on every call, even one that
                            // changes only text. For example, CurrentValue 3 and MaxValue 8 give
                            // 37.5, stored as 37.
                            if (CurrentValue >= 0 && MaxValue > 0)
                            {
                                double d = (double)CurrentValue / (double)MaxValue * 100;
                                Progress = (int)d;
                            }

                            if (isIndeterminate != null)
                                IsIndeterminate = (bool)isIndeterminate;
                        }));
                    })).ConfigureAwait(false);
                }, token).ConfigureAwait(true);

                // The outer await resumes on the captured UI context, so Close runs on the UI
                // thread. A worker that returns normally after a cancel request still ends here
                // with OK.
                CanClose = true;
                Close(new DialogResult(ButtonResult.OK));
            }
            catch (OperationCanceledException)
            {
                // The result is Cancel only when the worker or Task.Run throws
                // OperationCanceledException.
                CanClose = true;
                Close(new DialogResult(ButtonResult.Cancel));
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("バックグラウンド処理異常。", ex);

                CanClose = true;
                Close(new DialogResult(ButtonResult.Abort));
            }
            finally
            {
                CanClose = true;

                // The source is disposed and cleared once the worker ends, so a later cancel or
                // close has nothing to cancel.
                _cts?.Dispose();
                _cts = null;
            }
        }

        public override void OnDialogClosed()
        {
            // Closing while the worker runs signals the token. With no worker active, _cts is null
            // and nothing happens.
            _cts?.Cancel();
        }

        /// <summary>
        /// _isDisposed makes repeated calls harmless. The managed _cts is released only on a call
        /// from Dispose, not from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _cts?.Dispose();
                    _cts = null;
                }

                _isDisposed = true;
            }
        }

        ~ProgressMessageViewModel()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private string? _message;
        private string? _messageDetail;
        private bool _isIndeterminate;
        private Visibility _progressVisibility;
        private int _maxValue;
        private int _currentValue;
        private int _progress;
        private Visibility _cancelButtonVisibility;
        private CancellationTokenSource? _cts;
        private Dispatcher _dispatcher;
        private bool _isDisposed;
    }
}
