/*
 * Code-behind for a message dialog view that puts keyboard focus on a default button once the
 * control has loaded. The Loaded handler reads MessageStyle and DefaultFocus from a
 * MessageViewModel data context. For OK, the OK button gets focus. For OKCancel and YesNo, OK or
 * Yes gets focus when DefaultFocus names it, and Cancel or No otherwise. If the data context is
 * not a MessageViewModel, or the style matches none of these cases, focus is left unchanged.
 */
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace Belsarel.VI.App.Common.Components.Prism.Views
{
    /// <summary>
    /// MessageView.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageView : UserControl
    {
        public MessageView()
        {
            InitializeComponent();

            // Focus is set on Loaded rather than in the constructor so that the data context and
            // the named buttons are in place when the choice is made.
            this.Loaded += this.MessageView_Loaded;
        }

        private void MessageView_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is MessageViewModel mvm)
            {
                if (mvm != null)
                {
                    switch (mvm.MessageStyle)
                    {
                        case Prism.ViewModels.MessageStyle.OK:
                            {
                                Keyboard.Focus(this.OKButton);
                            }
                            break;

                        case Prism.ViewModels.MessageStyle.OKCancel:
                            {
                                // Any DefaultFocus other than OK, including Yes, falls through to
                                // Cancel.
                                if (mvm.DefaultFocus == MessageDefaultFocus.OK)
                                {
                                    Keyboard.Focus(this.OKButton);
                                }
                                else
                                {
                                    Keyboard.Focus(this.CancelButton);
                                }
                            }
                            break;

                        case Prism.ViewModels.MessageStyle.YesNo:
                            {
                                // Any DefaultFocus other than Yes, including OK, falls through to
                                // No.
                                if (mvm.DefaultFocus == MessageDefaultFocus.Yes)
                                {
                                    Keyboard.Focus(this.YesButton);
                                }
                                else
                                {
                                    Keyboard.Focus(this.NoButton);
                                }
                            }
                            break;
                    }
                }
            }
        }
    }
}
