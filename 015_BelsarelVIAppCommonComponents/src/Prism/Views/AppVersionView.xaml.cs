/*
 * Code-behind for the version view. It puts keyboard focus on the OK button once loaded. While its
 * data context is an AppVersionViewModel, it flips that view model's IsChangableUserLevel whenever
 * Ctrl+Shift+S are found held during a key press.
 */
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Belsarel.VI.App.Common.Components.Prism.Views
{
    /// <summary>
    /// AppVersionView.xaml の相互作用ロジック
    /// </summary>
    public partial class AppVersionView
    {
        public AppVersionView()
        {
            InitializeComponent();
            // Focus is moved in Loaded because the button can only take keyboard focus once it is
            // in the shown visual tree.
            Loaded += (sender, eventArgs) => Keyboard.Focus(OKButton);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (DataContext is AppVersionViewModel viewModel)
            {
                // This tests the physical key state rather than e.Key, so any key press while all
                // three are held toggles the flag; e.Handled is never set, so the key still
                // reaches the focused control.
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
