/*
 * Base view model for Prism dialogs. It exposes bindable window settings (title, startup location,
 * resize mode, window state, size-to-content) and a CanClose flag, which CanCloseDialog reports.
 * Derived dialogs override OnDialogOpened and Close. Close waits briefly for the dialog host to
 * subscribe to RequestClose before raising it, so a close requested very early can still reach the
 * host.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class DialogWindowViewModel : BindableBase, IDialogAware
    {
        public event Action<IDialogResult> RequestClose;

        private string _Title;

        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        private FramelessWindowStartupLocation _WindowStartupLocation = FramelessWindowStartupLocation.CenterOwner;

        public FramelessWindowStartupLocation WindowStartupLocation
        {
            get { return _WindowStartupLocation; }
            set { SetProperty(ref _WindowStartupLocation, value); }
        }

        private ResizeMode _ResizeMode = ResizeMode.CanResize;

        public ResizeMode ResizeMode
        {
            get { return _ResizeMode; }
            set { SetProperty(ref _ResizeMode, value); }
        }

        private WindowState _WindowState;

        public WindowState WindowState
        {
            get { return _WindowState; }
            set
            {
                // Minimizing or maximizing forces SizeToContent to Manual before the state is
                // stored. Returning to Normal does not restore the earlier SizeToContent value.
                switch (value)
                {
                    case WindowState.Minimized:
                    case WindowState.Maximized:
                        SizeToContent = SizeToContent.Manual;
                        break;
                    default:
                        break;
                }
                SetProperty(ref _WindowState, value);
            }
        }

        private SizeToContent _SizeToContent = SizeToContent.WidthAndHeight;

        public SizeToContent SizeToContent
        {
            get { return _SizeToContent; }
            set { SetProperty(ref _SizeToContent, value); }
        }

        private bool _CanClose = true;

        public bool CanClose
        {
            get { return _CanClose; }
            set { SetProperty(ref _CanClose, value); }
        }

        private global::Prism.Regions.IRegionManager _RegionManager = default!;

        public global::Prism.Regions.IRegionManager RegionManager
        {
            get { return _RegionManager; }
            set { SetProperty(ref _RegionManager, value); }
        }


        public DialogWindowViewModel()
        {
        }

        /// <summary>
        /// Prism consults this before closing the dialog window, so derived classes can block or
        /// allow closing by toggling CanClose.
        /// </summary>
        public virtual bool CanCloseDialog() => CanClose;

        public virtual void OnDialogClosed()
        {
        }

        public virtual void OnDialogOpened(IDialogParameters parameters)
        {
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and Close returns to them as soon
        /// as the polling task starts.
        /// </summary>
        protected virtual async void Close(IDialogResult result)
        {
            await Task.Run(async () =>
              {
                  // Polls every 50 ms, at most 20 times, so the wait ends after about one second
                  // even if no handler ever subscribes.
                  int count = 0;
                  while (count < 20)
                  {
                      if (RequestClose != null)
                      {
                          break;
                      }
                      else
                      {
                          await Task.Delay(50).ConfigureAwait(false);
                      }
                      ++count;
                  }
              }).ConfigureAwait(true);

            // ConfigureAwait(true) above resumes on the captured context, normally the UI thread,
            // before the event is raised. If there is still no subscriber, the null-conditional
            // call does nothing.
            RequestClose?.Invoke(result);
        }
    }
}
