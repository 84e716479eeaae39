// Stand-in for Prism.Services.Dialogs.DialogService and its default DialogWindow (Prism 7): plain stand-in. It
// creates the view registered under the dialog name with its view model, puts it in the registered dialog window,
// opens it modally, closes it when the view model asks, and hands the result to the callback.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Services.Dialogs
{
    public class DialogService : IDialogService
    {
        private static readonly HashSet<string> _names = new HashSet<string>();

        private readonly IContainerProvider _container;

        public DialogService(IContainerProvider container)
        {
            _container = container;
        }

        internal static void RegisterName(string name)
        {
            _names.Add(name);
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            // Calls from other threads are moved onto the application's dispatcher; Prism's
            // DialogService does no such marshaling.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => ShowDialog(name, parameters, callback));
                return;
            }

            if (!_names.Contains(name))
            {
                throw new InvalidOperationException("No dialog is registered under the name " + name + ".");
            }

            var content = _container.Resolve(typeof(object), name);
            ViewModelLocationProvider.AutoWire(content);
            // For content whose view model is not IDialogAware this stub throws
            // InvalidOperationException, where Prism throws NullReferenceException.
            if ((content as FrameworkElement)?.DataContext is not IDialogAware viewModel)
            {
                throw new InvalidOperationException("The view model of dialog " + name + " does not implement IDialogAware.");
            }

            var window = _container.Resolve<IDialogWindow>();
            window.Content = content;
            window.DataContext = viewModel;
            Connect(window, viewModel, callback);

            viewModel.OnDialogOpened(parameters ?? new DialogParameters());

            // Prism sets the active window as owner, or none, with no MainWindow fallback and no
            // IsLoaded check.
            if (window.Owner == null)
            {
                var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
                if (owner != null && !ReferenceEquals(owner, window) && owner.IsLoaded)
                {
                    window.Owner = owner;
                }
            }

            window.ShowDialog();
        }

        private static void Connect(IDialogWindow window, IDialogAware viewModel, Action<IDialogResult> callback)
        {
            var loaded = false;
            var closeRequested = false;

            // A close asked for before Loaded is held until the window has loaded; Prism
            // subscribes to RequestClose only on Loaded, so it would not hear that request.
            Action<IDialogResult> requestClose = null;
            requestClose = result =>
            {
                if (window is System.Windows.Threading.DispatcherObject dispatcherObject && !dispatcherObject.CheckAccess())
                {
                    dispatcherObject.Dispatcher.Invoke(() => requestClose(result));
                    return;
                }

                window.Result = result;
                if (loaded)
                {
                    window.Close();
                }
                else
                {
                    closeRequested = true;
                }
            };
            RoutedEventHandler loadedHandler = null;
            loadedHandler = (sender, args) =>
            {
                window.Loaded -= loadedHandler;
                loaded = true;
                if (closeRequested)
                {
                    ((FrameworkElement)sender).Dispatcher.BeginInvoke(new Action(window.Close));
                }
            };
            CancelEventHandler closing = (sender, args) =>
            {
                if (!viewModel.CanCloseDialog())
                {
                    args.Cancel = true;
                }
            };
            EventHandler closed = null;
            closed = (sender, args) =>
            {
                window.Closed -= closed;
                window.Closing -= closing;
                viewModel.RequestClose -= requestClose;
                viewModel.OnDialogClosed();
                callback?.Invoke(window.Result ?? new DialogResult());
                window.DataContext = null;
                window.Content = null;
            };

            viewModel.RequestClose += requestClose;
            window.Loaded += loadedHandler;
            window.Closing += closing;
            window.Closed += closed;
        }
    }

    /// <summary>
    /// The window that hosts dialogs unless the application registers its own with RegisterDialogWindow.
    /// </summary>
    public class DialogWindow : Window, IDialogWindow
    {
        public DialogWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            SetBinding(TitleProperty, new Binding(nameof(IDialogAware.Title)));
        }

        public IDialogResult Result { get; set; }
    }
}
