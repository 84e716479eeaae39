/*
 * Code-behind for a toggle switch control: a left mouse-up on its grid flips IsChecked, and
 * read-only derived properties (knob alignment, displayed text, background brush, corner radius)
 * give the XAML something to bind to. Those derived properties are plain getters, so the change
 * callbacks of the dependency properties they read raise PropertyChanged for them by name; that
 * notification is what makes the bound visuals refresh. IsChecked binds two-way by default, so a
 * click also writes the new state back to a bound source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ToggleSwitch.xaml の相互作用ロジック
    /// </summary>
    public partial class ToggleSwitch : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// IsChecked feeds three derived properties, so its callback notifies all three. The names
        /// are string literals and must match the property names exactly; a mismatch leaves the
        /// bound visuals stale without any error.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
           DependencyProperty.Register("IsChecked",
                                        typeof(bool),
                                         typeof(ToggleSwitch),
                                         //以下の設定で双方向バインディングとなる プロパティパネルでもスライドさせた時のスライダーが移動するので普通
                                         new FrameworkPropertyMetadata(/*規定値*/false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                         //プロパティ変更時のコールバック
                                         (s, e) =>
                                         {
                                             //ToggleSwitchクラスのインスタンス以外渡ってくることはないけどセーフティーとってね
                                             var control = s as ToggleSwitch;
                                             // For a sender that is not a ToggleSwitch, the
                                             // notifications are skipped entirely.
                                             if (control != null)
                                             {
                                                 //スライダーの移動方法を変更させるのに変更通知をかける
                                                 control.OnPropertyChanged("IsCheckedHorizontalAlignment");
                                                 //TextBlockのテキストを変更するのに変更通知をかける
                                                 control.OnPropertyChanged("VisibleChar");
                                                 //バックグラウンドブラシを変更させるのに変更通知をかける
                                                 control.OnPropertyChanged("BackgroundColor");
                                             }
                                         }));

        /// <summary>
        /// スライダー上に表示するかのフラグを操作する依存プロパティ
        /// </summary>
        public static readonly DependencyProperty IsVisibleCharProperty = DependencyProperty.Register
              (
                    "IsVisibleChar",
                    typeof(bool),
                    typeof(ToggleSwitch),
                    new FrameworkPropertyMetadata(
                    true,
                    FrameworkPropertyMetadataOptions.None,
                    (s, e) =>
                    {
                    }
                    )
              );

        /// <summary>
        /// ONの時表示する文字
        /// </summary>
        public static readonly DependencyProperty CheckedCharProperty =
           DependencyProperty.Register("CheckedChar",
                                        typeof(string),
                                        typeof(ToggleSwitch),
                                         new FrameworkPropertyMetadata(/*規定値*/"ON", FrameworkPropertyMetadataOptions.None,
                                               (s, e) =>
                                               {
                                                   // Changing either label text only affects
                                                   // VisibleChar; the getter picks the right text, so
                                                   // VisibleChar is notified whether or not the switch
                                                   // is on.
                                                   var control = s as ToggleSwitch;
                                                   if (control != null)
                                                   {
                                                       control.OnPropertyChanged("VisibleChar");
                                                   }
                                               }
                                         ));

        /// <summary>
        /// OFFの時表示する文字
        /// </summary>
        public static readonly DependencyProperty UnCheckedCharProperty =
                                    DependencyProperty.Register("UnCheckedChar",
                                        typeof(string),
                                        typeof(ToggleSwitch),
                                         new FrameworkPropertyMetadata(/*規定値*/"OFF", FrameworkPropertyMetadataOptions.None,
                                                                                (s, e) =>
                                                                                {
                                                                                    // Only VisibleChar reads this, and only while
                                                                                    // IsChecked is false.
                                                                                    var control = s as ToggleSwitch;
                                                                                    if (control != null)
                                                                                    {
                                                                                        control.OnPropertyChanged("VisibleChar");
                                                                                    }
                                                                                }
                                         ));


        /// <summary>
        /// ONの時の背景ブラシ
        /// </summary>
        public static readonly DependencyProperty CheckedBrushProperty
            = DependencyProperty.Register(nameof(CheckedBrush),
                                          typeof(Brush),
                                          typeof(ToggleSwitch),
                                          new FrameworkPropertyMetadata(
                                              /*規定値*/ new SolidColorBrush(Colors.DarkGreen), FrameworkPropertyMetadataOptions.None,
                                              (s, e) =>
                                              {
                                                  // Only BackgroundColor reads this brush, so only it
                                                  // is notified; the default is dark green.
                                                  var control = s as ToggleSwitch;
                                                  if (control != null)
                                                  {
                                                      control.OnPropertyChanged("BackgroundColor");
                                                  }
                                              }));

        /// <summary>
        /// The off-state background brush. Its default is null, so unless it is set,
        /// BackgroundColor returns null while the switch is off.
        /// </summary>
        public static readonly DependencyProperty UnCheckedBrushProperty
            = DependencyProperty.Register(nameof(UnCheckedBrush),
                                          typeof(Brush),
                                          typeof(ToggleSwitch),
                                          new FrameworkPropertyMetadata(
                                              /*規定値*/ null, FrameworkPropertyMetadataOptions.None,
                                              (s, e) =>
                                              {
                                                  var control = s as ToggleSwitch;
                                                  if (control != null)
                                                  {
                                                      control.OnPropertyChanged("BackgroundColor");
                                                  }
                                              }));

        /// <summary>
        /// スイッチのブラシ
        /// </summary>
        public static readonly DependencyProperty SwitchBrushProperty =
                                    DependencyProperty.Register("SwitchBrush",
                                         typeof(Brush),
                                         typeof(ToggleSwitch),
                                         new FrameworkPropertyMetadata(
                                                                  /*規定値*/new SolidColorBrush(Colors.WhiteSmoke), FrameworkPropertyMetadataOptions.None,
                                                                                (s, e) =>
                                                                                {
                                                                                }
                                         ));

        #region CornerRadius

        /// <summary>
        /// 角Radius
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty
            = DependencyProperty.Register(nameof(CornerRadius),
                                          typeof(double?),
                                          typeof(ToggleSwitch),
                                          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                                                                        (s, e) =>
                                                                        {
                                                                            var control = s as ToggleSwitch;
                                                                            //使用する角Radiusの変更通知をかける
                                                                            if (control != null)
                                                                            {
                                                                                control.OnPropertyChanged(nameof(UseCornerRadius));
                                                                            }
                                                                        }
                                                                        ));

        #endregion

        /// <summary>
        /// XAML and bindings write through the dependency property system rather than this setter,
        /// so change logic must stay in the registered callback, not here.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Its change callback is empty, so nothing in this class reacts when it changes.
        /// </summary>
        public bool IsVisibleChar
        {
            get { return (bool)GetValue(IsVisibleCharProperty); }
            set { SetValue(IsVisibleCharProperty, value); }
        }

        public string CheckedChar
        {
            get { return (string)GetValue(CheckedCharProperty); }
            set { SetValue(CheckedCharProperty, value); }
        }

        public string UnCheckedChar
        {
            get { return (string)GetValue(UnCheckedCharProperty); }
            set { SetValue(UnCheckedCharProperty, value); }
        }

        public Brush CheckedBrush
        {
            get { return (Brush)GetValue(CheckedBrushProperty); }
            set { SetValue(CheckedBrushProperty, value); }
        }

        public Brush UnCheckedBrush
        {
            get { return (Brush)GetValue(UnCheckedBrushProperty); }
            set { SetValue(UnCheckedBrushProperty, value); }
        }

        /// <summary>
        /// Like IsVisibleChar, its change callback is empty; the default brush is WhiteSmoke.
        /// </summary>
        public Brush SwitchBrush
        {
            get { return (Brush)GetValue(SwitchBrushProperty); }
            set { SetValue(SwitchBrushProperty, value); }
        }

        /// <summary>
        /// Null, the default, makes UseCornerRadius fall back to Height.
        /// </summary>
        public double? CornerRadius
        {
            get { return (double?)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// 表示する文字のアライメントプロパティ
        /// </summary>
        public HorizontalAlignment IsCheckedHorizontalAlignment
        {
            get
            {
                // The knob sits right when on and left when off; this is refreshed through the
                // IsChecked callback.
                return this.IsChecked ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// 表示する文字操作プロパティ
        /// </summary>
        public string VisibleChar
        {
            get
            {
                // With the defaults, checked gives "ON" and unchecked gives "OFF"; custom texts
                // are picked the same way.
                return this.IsChecked ? this.CheckedChar : this.UnCheckedChar;
            }
        }

        /// <summary>
        /// 使用する角Radius
        /// </summary>
        public double UseCornerRadius
        {
            // Half of CornerRadius when it is set, otherwise half of Height. Example: Height 30
            // with no CornerRadius gives 15; CornerRadius 8 gives 4. If Height is left unset it is
            // NaN, and so is the result.
            get { return (CornerRadius ?? Height) / 2; }
        }

        /// <summary>
        /// 背景ブラシ
        /// </summary>
        public Brush BackgroundColor
        {
            get
            {
                // Returns CheckedBrush or UnCheckedBrush by state; it is notified from the
                // IsChecked callback and from both brush callbacks.
                return this.IsChecked ? this.CheckedBrush : this.UnCheckedBrush;
            }
        }

        /// <summary>
        /// Raised only for the derived properties; the dependency properties notify bindings on
        /// their own.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every caller passes the name explicitly because none of them is the getter being
        /// announced, so the CallerMemberName default would not fit.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ToggleSwitch()
        {
            InitializeComponent();
            // Raised right after InitializeComponent; with the null-conditional invoke, this does
            // nothing when no handler has subscribed yet.
            OnPropertyChanged("IsCheckedHorizontalAlignment");
        }

        //マウスを離したときの動作
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Setting through the property runs SetValue, so the IsChecked callback refreshes the
            // visuals and a two-way binding receives the new value.
            this.IsChecked = !this.IsChecked;
        }

    }
}
