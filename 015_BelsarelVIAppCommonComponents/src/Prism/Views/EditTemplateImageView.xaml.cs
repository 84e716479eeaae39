/*
 * Code-behind for an image-editing user control that lets the keyboard flip a view check box.
 * Entering the control with the mouse moves keyboard focus to it, so that key-up events reach
 * OnKeyUp, where releasing D while either Shift key is held inverts ViewCheckBox.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Belsarel.VI.App.Common.Components.Prism.Views
{
    /// <summary>
    /// EditTemplateImageView.xaml の相互作用ロジック
    /// </summary>
    public partial class EditTemplateImageView : UserControl
    {
        public EditTemplateImageView()
        {
            InitializeComponent();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            this.Focus();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));

            switch (e.Key)
            {
                // The Shift state is read straight from the keyboard at key-up time. Left and
                // right Shift are tested separately but act the same, and D without Shift does
                // nothing.
                case Key.D:
                    //表示画像切り換え（Shift+D）
                    if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down)
                    {
                        // IsChecked is a nullable bool, so negating it turns true into false and
                        // false into true, while a null value stays null.
                        this.ViewCheckBox.IsChecked = !this.ViewCheckBox.IsChecked;
                    }
                    else if ((Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
                    {
                        this.ViewCheckBox.IsChecked = !this.ViewCheckBox.IsChecked;
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
