/*
 * Code-behind for the preprocessing editor view. It takes keyboard focus when the mouse enters, so
 * key presses reach it without a click. Releasing D while either Shift key is held flips
 * ViewCheckBox.
 */
using Belsarel.VI.Core.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Belsarel.VI.App.Common.Components.Prism.Views
{
    /// <summary>
    /// EditPreprocessView.xaml の相互作用ロジック
    /// </summary>
    public partial class EditPreprocessView : UserControl
    {
        [SuppressMessage("Performance", "CA1822:メンバーを static に設定します", Justification = "<保留中>")]
        [SuppressMessage("Style", "IDE0060:未使用のパラメーターを削除します", Justification = "<保留中>")]
        public EditPreprocessView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// base.OnMouseEnter is not called here.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            Focus();
        }

        /// <exception cref="ArgumentNullException"></exception>
        [SuppressMessage("Design", "CA1062:引数を検証する", Justification = "<保留中>")]
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            switch (e.Key)
            {
                case Key.D:
                    // Left and right Shift are tested separately but have the same effect.
                    // IsChecked is a bool?, so negating null gives null and an indeterminate box
                    // stays indeterminate.
                    if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down)
                    {
                        ViewCheckBox.IsChecked = !ViewCheckBox.IsChecked;
                    }
                    else if ((Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
                    {
                        ViewCheckBox.IsChecked = !ViewCheckBox.IsChecked;
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
