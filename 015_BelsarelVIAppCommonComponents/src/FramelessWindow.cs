/*
 * Provides a WPF window base that handles its own title bar. It registers dependency properties
 * for title bar content and extra title commands, binds the standard system window commands, and
 * moves the window when the title area is dragged. A left press inside the caption height starts
 * DragMove; if the window is maximized, the press point is stored in _previousPoint, so a drag
 * past the system minimum distance restores the window under the pointer and keeps moving it. The
 * button release and the Maximize, Minimize and Restore handlers clear that point. Startup
 * placement can also follow the pointer, kept inside the work area of the monitor under it.
 */
using Belsarel.VI.Core.Logging;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// 无边框窗体(支持拖动窗口标题、最大化时拖动标题还原、标题命令按钮、禁止关闭)
    /// </summary>
    public class FramelessWindow : Window
    {
        #region DPI修改
        /// <summary>
        /// Holds the P/Invoke declaration that the static constructor calls once to mark the
        /// process as DPI aware.
        /// </summary>
        static class NativeMethods
        {
            /// <summary>
            /// SetLastError lets the Win32 error code of a failed call be read through
            /// Marshal.GetLastWin32Error.
            /// </summary>
            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool SetProcessDPIAware();
        }
        #endregion

        /// <summary>
        /// 标题栏显示属性
        /// </summary>
        public static readonly DependencyProperty TitileBarVisibilityProperty = DependencyProperty.Register(
            "TitileBarVisibility", typeof(System.Windows.Visibility), typeof(FramelessWindow),
            new PropertyMetadata(System.Windows.Visibility.Visible));
        /// <summary>
        /// 标题栏显示属性
        /// </summary>
        public System.Windows.Visibility TitileBarVisibility
        {
            get => (System.Windows.Visibility)GetValue(TitileBarVisibilityProperty);
            set => SetValue(TitileBarVisibilityProperty, value);
        }

        /// <summary>
        /// 标题栏显示属性
        /// </summary>
        public static readonly DependencyProperty TitleExProperty = DependencyProperty.Register(
            "TitleEx", typeof(object), typeof(FramelessWindow),
            new FrameworkPropertyMetadata(
                null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// 标题栏显示属性
        /// </summary>
        public object TitleEx
        {
            // TitleEx is the slot that FramelessWindowSetTitleBehavior writes its title content
            // into, or sets to null to clear it.
            get => GetValue(TitleExProperty);
            set => SetValue(TitleExProperty, value);
        }

        /// <summary>
        /// 窗体启动位置
        /// </summary>
        public static readonly DependencyProperty WindowStartupLocationExProperty = DependencyProperty.Register(
            "WindowStartupLocationEx", typeof(FramelessWindowStartupLocation), typeof(FramelessWindow),
            new PropertyMetadata(FramelessWindowStartupLocation.Manual, OnWindowStartupLocationChanged));
        /// <summary>
        /// 窗体启动位置
        /// </summary>
        public FramelessWindowStartupLocation WindowStartupLocationEx
        {
            get => (FramelessWindowStartupLocation)GetValue(WindowStartupLocationExProperty);
            set => SetValue(WindowStartupLocationExProperty, value);
        }

        /// <summary>
        /// 是否可关闭属性
        /// </summary>
        public static readonly DependencyProperty CanCloseProperty = DependencyProperty.Register(
            "CanClose", typeof(bool), typeof(FramelessWindow),
            new FrameworkPropertyMetadata(
                true, (DependencyObject sender, DependencyPropertyChangedEventArgs eventArgs) =>
                {
                    // The callback runs on every CanClose change; the type check skips any other
                    // DependencyObject.
                    if (sender is FramelessWindow frameless)
                    {
                        // Detaching first keeps at most one Closing subscription per window
                        // however often CanClose is toggled; removing a handler that was never
                        // added does nothing.
                        frameless.Closing -= FramelessWindow_Closing;
                        if (!(bool)eventArgs.NewValue)
                        {
                            // Only false attaches the handler, so with the default true closing is
                            // never intercepted, and setting false and then true leaves no handler
                            // attached.
                            frameless.Closing += FramelessWindow_Closing;
                        }
                    }
                }));

        /// <summary>
        /// 关闭事件
        /// </summary>
        /// <param name="o"></param>
        /// <param name="p"></param>
        static void FramelessWindow_Closing(object o, System.ComponentModel.CancelEventArgs p)
        {
            // One static handler serves all windows and reads CanClose at closing time, so any
            // close that raises Closing is cancelled while CanClose is false.
            if (o is FramelessWindow frameless)
            {
                p.Cancel = !frameless.CanClose;
            }
        }

        /// <summary>
        /// 是否可关闭属性
        /// </summary>
        public bool CanClose
        {
            get => (bool)GetValue(CanCloseProperty);
            set => SetValue(CanCloseProperty, value);
        }

        /// <summary>
        /// 版本显示属性
        /// </summary>
        public static readonly DependencyProperty VersionVisibilityProperty = DependencyProperty.Register(
            "VersionVisibility", typeof(Visibility), typeof(FramelessWindow),
            new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// 版本显示属性
        /// </summary>
        public Visibility VersionVisibility
        {
            get => (Visibility)GetValue(VersionVisibilityProperty);
            set => SetValue(VersionVisibilityProperty, value);
        }

        /// <summary>
        /// 显示版本命令属性
        /// </summary>
        public static readonly DependencyProperty ShowVersionCommandProperty = DependencyProperty.Register(
            "ShowVersionCommand", typeof(System.Windows.Input.ICommand), typeof(FramelessWindow),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// 显示版本命令属性
        /// </summary>
        public System.Windows.Input.ICommand ShowVersionCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(ShowVersionCommandProperty);
            set => SetValue(ShowVersionCommandProperty, value);
        }

        /// <summary>
        /// 打开appsettings属性
        /// </summary>
        public static readonly DependencyProperty EditAppConfigVisibilityProperty = DependencyProperty.Register(
            "EditAppConfigVisibility", typeof(Visibility), typeof(FramelessWindow),
            new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// 打开appsettings属性
        /// </summary>
        public Visibility EditAppConfigVisibility
        {
            get => (Visibility)GetValue(EditAppConfigVisibilityProperty);
            set => SetValue(EditAppConfigVisibilityProperty, value);
        }

        /// <summary>
        /// 打开appsettings命令属性
        /// </summary>
        public static readonly DependencyProperty EditAppConfigCommandProperty = DependencyProperty.Register(
            "EditAppConfigCommand", typeof(System.Windows.Input.ICommand), typeof(FramelessWindow),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// 打开appsettings命令属性
        /// </summary>
        public System.Windows.Input.ICommand EditAppConfigCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(EditAppConfigCommandProperty);
            set => SetValue(EditAppConfigCommandProperty, value);
        }

        /// <summary>
        /// Runs once before the type is first used. The style key override makes WPF look up the
        /// default theme style keyed by FramelessWindow rather than Window, and the DPI call
        /// applies to the whole process.
        /// </summary>
        static FramelessWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FramelessWindow), new FrameworkPropertyMetadata(typeof(FramelessWindow)));

            try
            {
                // Any exception from the native call is logged and swallowed, so the static
                // constructor never surfaces as a TypeInitializationException.
                NativeMethods.SetProcessDPIAware();
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("DPI修改失败", ex);
            }
        }

        /// <summary>
        /// Binds the four SystemCommands to this window so title buttons that raise them are
        /// handled here; maximize and restore share the CanResize check, and minimize uses
        /// CanMinimize. The mouse handlers listen on the whole window, and the press handler itself
        /// limits dragging to the caption height.
        /// </summary>
        public FramelessWindow()
        {
            //关闭command
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, CloseCommand));
            //最大化command
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, MaximizeCommand,
                CanResize));
            //最小化command
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, MinimizeCommand,
                CanMinimize));
            //还原command
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, RestoreCommand,
                CanResize));
            //标题栏鼠标事件
            MouseLeftButtonDown += OnTitleBarMouseLeftButtonDown;
            // The release clears any stored press point, ending a pending restore-drag.
            MouseLeftButtonUp += OnTitleBarMouseLeftButtonUp;
            MouseMove += OnTitleMouseMove;
            //源初始化事件
            SourceInitialized += OnSourceInitialized;
        }

        /// <summary>
        /// Requests a fresh render once the native window handle exists.
        /// </summary>
        private void OnSourceInitialized(object sender, EventArgs e)
        {
            this.InvalidateVisual();
        }

        #region 窗体位置处理

        /// <summary>
        /// Maps the extended startup location onto WPF's WindowStartupLocation. MousePoint has no
        /// WPF equivalent, so it uses Manual and lets Self_Loaded position the window.
        /// </summary>
        private static void OnWindowStartupLocationChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FramelessWindow window))
            {
                return;
            }
            // Removing Self_Loaded first means only the current value decides whether pointer
            // placement runs, and repeated changes never stack handlers.
            window.Loaded -= Self_Loaded;
            var startupLocation = window.WindowStartupLocationEx;
            switch (startupLocation)
            {
                case FramelessWindowStartupLocation.CenterOwner:
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    break;
                case FramelessWindowStartupLocation.CenterScreen:
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    break;
                case FramelessWindowStartupLocation.Manual:
                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    break;
                // For MousePoint, WPF does no automatic placement, and Self_Loaded sets Left and
                // Top once the window has its actual size.
                case FramelessWindowStartupLocation.MousePoint:
                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    window.Loaded += Self_Loaded;
                    break;
                // Any value not listed leaves WindowStartupLocation as it was.
                default:
                    break;
            }
        }

        /// <summary>
        /// Control.MousePosition is in physical screen pixels, so callers convert the result with
        /// TransformFromDevice before comparing it with WPF coordinates.
        /// </summary>
        private static Point GetMousePosition()
        {
            // 获取当前鼠标相对于屏幕的位置
            var point = System.Windows.Forms.Control.MousePosition;
            return new Point(point.X, point.Y);
        }

        /// <summary>
        /// Work area of the monitor under the pointer, in device-independent units.
        /// </summary>
        private static Rect GetPointerWorkArea(Matrix transform)
        {
            // Screen.FromPoint picks the monitor that contains the pointer, or the nearest one,
            // and WorkingArea excludes the taskbar. Both corners are converted so the Rect is in
            // the same units as Left and Top.
            var area = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Control.MousePosition).WorkingArea;
            return new Rect(transform.Transform(new Point(area.Left, area.Top)),
                transform.Transform(new Point(area.Right, area.Bottom)));
        }

        /// <summary>
        /// Puts the window's left edge at the pointer and its vertical centre on the pointer, then
        /// keeps it inside the work area of the monitor under the pointer. It uses ActualWidth and
        /// ActualHeight, which are known by the time Loaded fires.
        /// </summary>
        private static void Self_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // PresentationSource.FromVisual returns null when the window has no source yet;
                // that ends in the catch below and leaves the position unchanged.
                var transform = PresentationSource.FromVisual(sender as Window).CompositionTarget.TransformFromDevice;
                var mouse = transform.Transform(GetMousePosition());
                var workArea = GetPointerWorkArea(transform);
                // Example in device-independent units: pointer (1800, 500), window 400 by 300,
                // work area 0..1920 by 0..1040. Top is 350, which fits. Left is 1800, but the
                // right edge at 2200 passes 1920, so left becomes 1800 - 400 = 1400.
                double top = mouse.Y - (sender as Window).ActualHeight / 2;
                double left = mouse.X;
                // A window that would pass the work-area bottom is pulled up. The clamp to the
                // work-area top that follows keeps the top edge visible when the window is taller
                // than the work area.
                if (top + (sender as Window).ActualHeight > workArea.Bottom)
                {
                    top = workArea.Bottom - (sender as Window).ActualHeight;
                }
                if (top < workArea.Top)
                {
                    top = workArea.Top;
                }

                // A window that would pass the right edge is flipped to the left of the pointer,
                // then clamped at the work-area left edge.
                if (left + (sender as Window).ActualWidth > workArea.Right)
                {
                    left = mouse.X - (sender as Window).ActualWidth;
                }
                if (left < workArea.Left)
                {
                    left = workArea.Left;
                }

                (sender as Window).Top = top;
                (sender as Window).Left = left;
            }
            catch (Exception ex)
            {
                // Errors are only logged; the window keeps the position WPF gave it.
                LogManager.Logger.Error("获取鼠标位置坐标异常", ex);
            }
        }

        #endregion

        #region 处理标题栏拖动标题栏恢复未最大化时大小

        /// <summary>
        /// Press position relative to the window, recorded only when the title area is pressed
        /// while maximized; a non-null value means a drag may restore the window.
        /// </summary>
        private Point? _previousPoint = null;

        #endregion

        #region 鼠标拖动最大化窗口，恢复正常大小，并可继续拖拽

        /// <summary>
        /// 标题移动
        /// </summary>
        /// <param name="o"></param>
        /// <param name="p"></param>
        private void OnTitleMouseMove(object o, MouseEventArgs p)
        {
            // Acts only while a restore-drag is pending and the left button is still held.
            if (_previousPoint.HasValue && p.LeftButton == MouseButtonState.Pressed)
            {
                Point currentPoint = p.GetPosition(null);
                Vector diff = _previousPoint.Value - currentPoint;
                // The drag must pass the system minimum drag distance on either axis, so a click
                // or small jitter on a maximized title bar does not restore it.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // xp and yp are the press point's fraction across the maximized window. For
                    // example, a press at x 960 on a 1920-wide window gives xp 0.5; with a
                    // RestoreBounds width of 800, left becomes the pointer's screen x minus 400,
                    // so the pointer keeps the same relative spot.
                    double xp = _previousPoint.Value.X / ActualWidth;
                    double yp = _previousPoint.Value.Y / ActualHeight;
                    var transform = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
                    // PointToScreen returns physical pixels, so the point is converted to
                    // device-independent units to match Left, Top and the work area.
                    Point screenPoint = transform.Transform(PointToScreen(currentPoint));
                    Rect workArea = GetPointerWorkArea(transform);
                    double left = screenPoint.X - (RestoreBounds.Width * xp);
                    // Only the left and top edges are clamped; a value left of or above the work
                    // area is moved onto its edge.
                    if (left < workArea.Left)
                    {
                        left = workArea.Left;
                    }

                    double top = screenPoint.Y - (RestoreBounds.Height * yp);
                    if (top < workArea.Top)
                    {
                        top = workArea.Top;
                    }

                    Left = left;
                    Top = top;

                    WindowState = WindowState.Normal;

                    // The button is checked again because DragMove needs the left button down;
                    // otherwise the pending restore-drag is dropped.
                    if (p.LeftButton == MouseButtonState.Pressed)
                    {
                        DragMove();
                    }
                    else
                    {
                        _previousPoint = null;
                    }
                }
            }
        }
        /// <summary>
        /// 标题鼠标按下
        /// </summary>
        /// <param name="o"></param>
        /// <param name="p"></param>
        private void OnTitleBarMouseLeftButtonDown(object o, MouseButtonEventArgs p)
        {
            // Each press starts with no pending restore-drag, so a press outside the title area or
            // on a window that is not maximized leaves _previousPoint null.
            _previousPoint = null;
            // The title area is the system caption height, looked up as a resource through this
            // window. For example, with a caption height of 23, a press at Y 40 does nothing.
            double _titleBarHeight = (double)FindResource(SystemParameters.CaptionHeightKey);
            Point returnValue = p.GetPosition(this);
            if (returnValue.Y < _titleBarHeight)
            {
                // Only a maximized window records the press point; any other window is simply
                // moved by DragMove.
                if (WindowState == WindowState.Maximized)
                {
                    _previousPoint = p.GetPosition(null);
                }
                if (p.LeftButton == MouseButtonState.Pressed)
                {
                    // DragMove runs a modal move loop and returns when the button is released.
                    DragMove();
                }
                else
                {
                    _previousPoint = null;
                }
            }
        }

        /// <summary>
        /// 标题鼠标松开
        /// </summary>
        /// <param name="o"></param>
        /// <param name="p"></param>
        private void OnTitleBarMouseLeftButtonUp(object o, MouseButtonEventArgs p)
        {
            _previousPoint = null;
        }

        #endregion

        #region 命令

        #region 缩小command

        /// <summary>
        /// 缩小Command
        /// </summary>
        /// <param name="o"></param>
        /// <param name="p"></param>
        private void CanMinimize(object o, CanExecuteRoutedEventArgs p)
        {
            // Minimize is allowed for every ResizeMode except NoResize, so CanMinimize windows
            // keep it.
            p.CanExecute = ResizeMode != ResizeMode.NoResize;
        }

        #endregion

        #region 最大化和恢复command

        /// <summary>
        /// 最大化和恢复Command
        /// </summary>
        /// <param name="o"></param>
        /// <param name="p"></param>
        private void CanResize(object o, CanExecuteRoutedEventArgs p)
        {
            // Maximize and restore are enabled only for CanResize and CanResizeWithGrip.
            p.CanExecute = (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip);
        }

        #endregion

        #region 关闭command

        /// <summary>
        /// 关闭Command
        /// </summary>
        /// <param name="o"></param>
        /// <param name="p"></param>
        void CloseCommand(object o, ExecutedRoutedEventArgs p)
        {
            // Uses the normal close path, so Closing still runs and a false CanClose cancels it.
            SystemCommands.CloseWindow(this);
        }

        #endregion
        #region 最大化command

        /// <summary>
        /// 最大化Command
        /// </summary>
        /// <param name="o"></param>
        /// <param name="p"></param>
        void MaximizeCommand(object o, ExecutedRoutedEventArgs p)
        {
            // Each state command clears the pending press point, so a later mouse move does not
            // restore or move the window based on a press made in the earlier state.
            _previousPoint = null;
            SystemCommands.MaximizeWindow(this);
        }

        #endregion

        #region 缩小command

        /// <summary>
        /// 缩小Command
        /// </summary>
        /// <param name="o"></param>
        /// <param name="p"></param>
        void MinimizeCommand(object o, ExecutedRoutedEventArgs p)
        {
            _previousPoint = null;
            SystemCommands.MinimizeWindow(this);
        }

        #endregion

        #region 还原Command

        /// <summary>
        /// 还原Command
        /// </summary>
        /// <param name="o"></param>
        /// <param name="p"></param>
        void RestoreCommand(object o, ExecutedRoutedEventArgs p)
        {
            _previousPoint = null;
            SystemCommands.RestoreWindow(this);
        }

        #endregion
        #endregion
    }
}
