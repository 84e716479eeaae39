/*
 * Window that hosts Prism dialog content. Each instance makes a scoped region manager from the
 * injected one and attaches it to itself, so regions inside the dialog register there. It hands
 * that manager to a DialogWindowViewModel data context and detaches it when the window closes. The
 * constructor also picks an owner from whichever window is active at creation time. The explicit
 * IDialogWindow members simply forward to the matching Window members.
 */
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Belsarel.VI.App.Common.Components.Prism.Views
{
    public partial class DialogWindow : IDialogWindow
    {
        public IDialogResult? Result { get; set; }

        /// <exception cref="ArgumentNullException"></exception>
        public DialogWindow(IRegionManager regionManager)
        {
            if (regionManager is null)
            {
                throw new ArgumentNullException(nameof(regionManager));
            }

            InitializeComponent();

            // A scoped manager keeps region names declared inside this dialog apart from the
            // application's own regions.
            var dialogRegionManager = regionManager.CreateRegionManager();
            RegionManager.SetRegionManager(this, dialogRegionManager);

            // DataContext is assigned after construction, so the view model gets the scoped
            // manager when its DataContext arrives.
            DataContextChanged += (sender, eventArgs) =>
            {
                if (eventArgs.NewValue is ViewModels.DialogWindowViewModel viewModel)
                {
                    viewModel.RegionManager = dialogRegionManager;
                }
            };

            Closed += (sender, eventArgs) =>
            {
                RegionManager.SetRegionManager(this, null);
            };

            // Owner choice: with no active window, the main window is activated and becomes the
            // owner. If the active window shows a ProgressMessageView, the dialog takes that
            // window's owner instead, and none if it has none. For any other active window, Owner
            // is left unset here.
            var topWindow = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (topWindow is null)
            {
                Application.Current.MainWindow.Activate();

                Owner = Application.Current.MainWindow;
                return;
            }

            if (topWindow.Content is ProgressMessageView)
            {
                if (topWindow.Owner != null)
                {
                    Owner = topWindow.Owner;     // プログレスビューよりオーナーを引き継ぐ
                }
                return;
            }
        }

        object? IDialogWindow.Content
        {
            get { return Content; }
            set { Content = value; }
        }

        void IDialogWindow.Close()
        {
            Close();
        }

        Window IDialogWindow.Owner
        {
            get { return Owner; }
            set { Owner = value; }
        }

        void IDialogWindow.Show()
        {
            Show();
        }

        bool? IDialogWindow.ShowDialog()
        {
            return ShowDialog();
        }

        object? IDialogWindow.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        event RoutedEventHandler IDialogWindow.Loaded
        {
            add { Loaded += value; }
            remove { Loaded -= value; }
        }

        event EventHandler? IDialogWindow.Closed
        {
            add { Closed += value; }
            remove { Closed -= value; }
        }

        event CancelEventHandler IDialogWindow.Closing
        {
            add { Closing += value; }
            remove { Closing -= value; }
        }

        Style IDialogWindow.Style
        {
            get { return Style; }
            set { Style = value; }
        }
    }
}
