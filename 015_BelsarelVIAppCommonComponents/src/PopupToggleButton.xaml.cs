/*
 * A Popup that opens after a delay while the mouse rests on a target element and closes after a
 * delay once the mouse has left both the target and the popup. The target is looked up by name
 * through the popup's Parent, and the setter of TargetContent moves the MouseEnter and MouseLeave
 * handlers to it and makes it the PlacementTarget. Both delay timers are built together by
 * CreateOpenDeplayTimer, either lazily on the first mouse event or again whenever a delay property
 * changes. The open timer fires once and stops itself. The close timer keeps ticking until a tick
 * finds the mouse outside both elements, then ClosePopup stops it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ターゲットEntityへのマウスオーバーで遅延して開閉するPopup
    /// </summary>
    public class PopupMenu : Popup
    {
        /// <summary>
        /// ターゲットEntityの名称
        /// </summary>
        public static readonly DependencyProperty TargetContentNameProperty =
            DependencyProperty.Register(
            nameof(TargetContentName),
            typeof(string),
            typeof(PopupMenu),
            new FrameworkPropertyMetadata(null, (s, e) =>
            {
                // The name is resolved at the moment it changes, so Parent must already be set
                // then for the lookup to succeed.
                if (s is PopupMenu popupMenu)
                {
                    popupMenu.UpdateTargetContent();
                }
            }));
        /// <summary>
        /// Popupが発生するまでの時間
        /// </summary>
        public static readonly DependencyProperty PopupDelayProperty =
            DependencyProperty.Register(
            nameof(PopupDelay),
            typeof(uint),
            typeof(PopupMenu),
            new FrameworkPropertyMetadata((uint)500, (s, e) =>
            {
                if (s is PopupMenu popupMenu)
                {
                    // The intervals are read only when the timers are built, so a new delay value
                    // needs fresh timers to take effect.
                    popupMenu.CreateOpenDeplayTimer();
                }
            }));
        /// <summary>
        /// PopupCloseが発生するまでの時間
        /// </summary>
        public static readonly DependencyProperty PopupCloseDelayProperty =
            DependencyProperty.Register(
            nameof(PopupCloseDelay),
            typeof(uint),
            typeof(PopupMenu),
            new FrameworkPropertyMetadata((uint)1000, (s, e) =>
            {
                if (s is PopupMenu popupMenu)
                {
                    // Changing the close delay rebuilds both timers through the same method, since
                    // one method creates both.
                    popupMenu.CreateOpenDeplayTimer();
                }
            }));
        /// <summary>
        /// ターゲットEntityの名称
        /// </summary>
        public string TargetContentName
        {
            get => (string)GetValue(TargetContentNameProperty);
            set => SetValue(TargetContentNameProperty, value);
        }
        /// <summary>
        /// Popupが発生するまでの待機時間
        /// </summary>
        public uint PopupDelay
        {
            get => (uint)GetValue(PopupDelayProperty);
            set => SetValue(PopupDelayProperty, value);
        }
        /// <summary>
        /// Popupが消えるまでの待機時間
        /// </summary>
        public uint PopupCloseDelay
        {
            get => (uint)GetValue(PopupCloseDelayProperty);
            set => SetValue(PopupCloseDelayProperty, value);
        }
        /// <summary>
        /// ターゲットのEntity
        /// </summary>
        public FrameworkElement TargetContent
        {
            get => _targetContent; private set
            {
                // Detaching from the old element first keeps a replaced target from still opening
                // or closing this popup.
                if (_targetContent != null)
                {
                    _targetContent.MouseEnter -= TargetContent_MouseHover;
                    _targetContent.MouseLeave -= TargetContent_MouseLeave;
                }
                _targetContent = value;
                if (TargetContent != null)
                {
                    // Placement follows the target, so the popup appears relative to whichever
                    // element triggers it.
                    PlacementTarget = TargetContent;
                    TargetContent.MouseEnter += TargetContent_MouseHover;
                    TargetContent.MouseLeave += TargetContent_MouseLeave;
                }
            }
        }
        private FrameworkElement _targetContent;
        /// <summary>
        /// 遅延発生用Timer
        /// </summary>
        private DispatcherTimer _openDeplayTimer;
        /// <summary>
        /// 遅延発生用Timer
        /// </summary>
        private DispatcherTimer _closeDeplayTimer;
        #region Delay
        /// <summary>
        /// 遅延用のTimer生成
        /// </summary>
        private void CreateOpenDeplayTimer()
        {
            _openDeplayTimer = new DispatcherTimer(DispatcherPriority.Normal);
            _openDeplayTimer.Interval = TimeSpan.FromMilliseconds(PopupDelay);
            _openDeplayTimer.Tick += (obj, ea) =>
            {
                // The open happens only if the mouse is still over the target or the popup when
                // the delay expires. A quick pass across the target therefore opens nothing.
                if (IsMouseOver || TargetContent.IsMouseOver)
                {
                    IsOpen = true;
                }
                _openDeplayTimer.Stop();
            };
            _closeDeplayTimer = new DispatcherTimer(DispatcherPriority.Normal);
            _closeDeplayTimer.Interval = TimeSpan.FromMilliseconds(PopupCloseDelay);
            _closeDeplayTimer.Tick += (obj, ea) =>
            {
                // A null target counts as "not hovered", so only the popup's own hover state can
                // keep it open.
                if (!IsMouseOver && (TargetContent == null || !TargetContent.IsMouseOver))
                {
                    ClosePopup();
                }
            };
        }
        /// <summary>
        /// Popupを閉じる
        /// </summary>
        private void ClosePopup()
        {
            IsOpen = false;
            _closeDeplayTimer.Stop();
        }
        #endregion
        #region event
        /// <summary>
        /// ポップアップ対象にカーソルが外れた際の動作
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="ea"></param>
        private void TargetContent_MouseLeave(object obj, System.Windows.Input.MouseEventArgs ea)
        {
            // Leaving the target toward the popup itself does not start the close countdown.
            if (!IsMouseOver)
            {
                if (_closeDeplayTimer == null)
                {
                    CreateOpenDeplayTimer();
                }
                _closeDeplayTimer.Start();
            }
        }
        /// <summary>
        /// ポップアップ対象にカーソルが入った際の動作
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="ea"></param>
        private void TargetContent_MouseHover(object obj, System.Windows.Input.MouseEventArgs ea)
        {
            if (_openDeplayTimer == null)
            {
                CreateOpenDeplayTimer();
            }
            // Re-entering the target cancels a pending close, so moving out and back within the
            // close delay keeps the popup open.
            _closeDeplayTimer.Stop();
            _openDeplayTimer.Start();
        }
        /// <summary>
        /// Popup外にマウスが出たことを感知
        /// MouseLeaveのevent処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            // Leaving the popup always starts the close countdown. Each tick re-checks hover, so
            // returning to the popup or the target keeps it open.
            if (_closeDeplayTimer == null)
            {
                CreateOpenDeplayTimer();
            }
            _closeDeplayTimer.Start();
        }
        /// <summary>
        /// 指定したターゲットEntityを取得する
        /// </summary>
        private void UpdateTargetContent()
        {
            // An empty or null name, a Parent that is not a FrameworkElement, or a name that does
            // not resolve to a FrameworkElement all clear the target and detach its handlers.
            if (!string.IsNullOrEmpty(TargetContentName))
            {
                var parent = Parent as FrameworkElement;
                if (parent != null)
                {
                    if (parent.FindName(TargetContentName) is FrameworkElement targetContent)
                    {
                        TargetContent = targetContent;
                        return;
                    }
                }
                TargetContent = null;
                return;
            }
            TargetContent = null;
        }
        #endregion
    }
}
