/*
 * Shows an animated progress GIF while Show is true and hides it otherwise. The default image is
 * loaded once from an application pack resource when the type initializes. The WpfAnimatedGif
 * controller plays the animation while the image is visible and pauses it when collapsed, so a
 * hidden indicator does not keep animating.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ProgressImage.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressImage : UserControl
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(
            nameof(ImageSource),
            typeof(System.Windows.Media.ImageSource),
            typeof(ProgressImage),
            new FrameworkPropertyMetadata(
                new ResourceDictionaryReader(null).GetValue<System.Windows.Media.ImageSource>("pack://application:,,,/Components;component/Resources/Colors/Gifs/Progress32.gif"),
            FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ShowProperty =
            DependencyProperty.Register(
            nameof(Show),
            typeof(bool),
            typeof(ProgressImage),
            new FrameworkPropertyMetadata(false,
            FrameworkPropertyMetadataOptions.AffectsRender,
            (s, e) =>
            {
                if (s is ProgressImage progressImage)
                {
                    // Collapsing rather than hiding means the indicator takes no layout space when
                    // Show is false.
                    progressImage.TargetImage.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
                    progressImage.PlayPreciselyMatchFPS();
                }
            }));
        public System.Windows.Media.ImageSource ImageSource
        {
            get => (System.Windows.Media.ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }
        public bool Show
        {
            get => (bool)GetValue(ShowProperty);
            set => SetValue(ShowProperty, value);
        }
        public ProgressImage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// ロードイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TargetImage_AnimationLoaded(object sender, RoutedEventArgs e)
        {
            // The controller may not exist yet when Show first changes, so play or pause state is
            // applied again once the animation is loaded.
            PlayPreciselyMatchFPS();
        }
        /// <summary>
        /// 表示状態に応じてアニメーションを再生/一時停止
        /// </summary>
        private void PlayPreciselyMatchFPS()
        {
            // A null controller means the GIF is not loaded yet. In that case nothing happens
            // here, and the loaded handler applies the state later.
            if (WpfAnimatedGif.ImageBehavior.GetAnimationController(TargetImage) is var controller && controller != null)
            {
                if (TargetImage.Visibility == Visibility.Visible)
                {
                    controller.Play();
                }
                else
                {
                    controller.Pause();
                }
            }
        }
    }
}
