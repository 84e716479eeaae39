/*
 * Code-behind for the config-editing view, which moves keyboard focus to the OK button once
 * loaded. Ctrl+Shift+S flips IsChangableUserLevel only while the data context is an
 * AppVersionViewModel. With any other data context, the shortcut does nothing.
 */
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Belsarel.VI.App.Common.Components.Prism.Views
{
    /// <summary>
    /// EditAppConfigView.xaml の相互作用ロジック
    /// </summary>
    public partial class EditAppConfigView
    {
        public EditAppConfigView()
        {
            InitializeComponent();
            Loaded += (sender, eventArgs) => Keyboard.Focus(OKButton);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // This reads physical key state and leaves e.Handled unset, so the key still reaches
            // the focused control after the toggle.
            if (DataContext is AppVersionViewModel viewModel)
            {
                if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    && Keyboard.IsKeyDown(Key.S))
                {
                    viewModel.IsChangableUserLevel = !viewModel.IsChangableUserLevel;
                }
            }
        }
    }
}
