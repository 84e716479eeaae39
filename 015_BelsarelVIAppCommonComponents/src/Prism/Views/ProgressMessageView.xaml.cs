/*
 * Code-behind for a progress message view that decides, when its hosting dialog closes, whether
 * the owner window may accept mouse input again. On Loaded, the view finds the window that
 * contains it and, if that window has an owner, subscribes to its Closed event. The handler first
 * turns off hit testing on the owner, then scans the owner's owned windows, and turns hit testing
 * back on only when no window shows a different ProgressMessageView.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.Common.Components.Prism.Views
{
    /// <summary>
    /// ProgressMessageView.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressMessageView : UserControl
    {
        public ProgressMessageView()
        {
            InitializeComponent();

            Loaded += (sender, e) =>
            {
                Window dialogWindow = Window.GetWindow(this);
                // A window with no owner, or no window at all, gets no Closed handler, so the
                // owner's hit testing is not touched.
                if (dialogWindow?.Owner != null)
                {
                    dialogWindow.Closed += (sender1, eventArgs) =>
                    {
                        try
                        {
                            dialogWindow.Owner.IsHitTestVisible = false;
                            bool enabled = true;
                            foreach (object win in dialogWindow.Owner.OwnedWindows)
                            {
                                if (win is Window mngWin)
                                {
                                    if (mngWin.Content is ProgressMessageView pmessageView)
                                    {
                                        // Matching this view does not block the owner, but any
                                        // other progress view does. For example, with two progress
                                        // dialogs open, closing the first finds the second, so the
                                        // owner stays unclickable until the second one closes.
                                        if (pmessageView != this)
                                        {
                                            enabled = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (enabled)
                            {
                                dialogWindow.Owner.IsHitTestVisible = true;
                            }

                        }
                        catch (Exception ex)
                        {
                            // On any failure, the owner is made hit-testable again before the
                            // exception is logged and rethrown, so an error here does not leave
                            // the owner unusable by mouse.
                            dialogWindow.Owner.IsHitTestVisible = true;
                            LogManager.Logger.Error("親画面操作抑止処理異常。", ex);
                            throw;
                        }
                    };
                }

            };
        }
    }
}
