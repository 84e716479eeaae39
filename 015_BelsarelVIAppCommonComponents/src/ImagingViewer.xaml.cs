/*
 * Defines the image viewer control's inputs as WPF dependency properties: a display config, a flag
 * for reloading layout on size change, a main bitmap, an overlay bitmap and the overlay's opacity.
 * Each value is stored and read through GetValue/SetValue, so it can be set by bindings as well as
 * in code. Every registered change callback has an empty body, so setting a value runs no code in
 * this class.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;

using Microsoft.Win32;
using Prism.Ioc;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Logging;

using System.Windows.Threading;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ImagingViewer.xaml の相互作用ロジック
    /// </summary>
    public partial class ImagingViewer : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public ImagingViewer()
        {
            // Loads the control's XAML markup; it must run before any named element of that markup
            // is touched.
            InitializeComponent();
        }

        #region DepednecyProperty
        /// <summary>
        /// imagingViewerConfig
        /// </summary>
        public ImagingViewerConfig ImagingViewerConfig
        {
            // Unless a caller sets this, it returns the default from the metadata, which is one
            // config instance created at registration and shared by every viewer left on the
            // default, so changing its flags through one such viewer shows in all of them.
            get { return (ImagingViewerConfig)GetValue(ImagingViewerConfigProperty); }
            set { SetValue(ImagingViewerConfigProperty, value); }
        }

        /// <summary>
        /// imagingViewerConfig の DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ImagingViewerConfigProperty = DependencyProperty.Register(
            "ImagingViewerConfig", typeof(ImagingViewerConfig), typeof(ImagingViewer),
            new FrameworkPropertyMetadata(new ImagingViewerConfig(), FrameworkPropertyMetadataOptions.None, (s, e) =>
            {

            }));

        /// <summary>
        /// isSizeChangedReloadLayout
        /// </summary>
        public bool IsSizeChangedReloadLayout
        {
            // Defaults to true. Only this wrapper and the registration read or write the value
            // here.
            get { return (bool)GetValue(IsSizeChangedReloadLayoutProperty); }
            set { SetValue(IsSizeChangedReloadLayoutProperty, value); }
        }

        /// <summary>
        /// isSizeChangedReloadLayout の DependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsSizeChangedReloadLayoutProperty = DependencyProperty.Register(
            "IsSizeChangedReloadLayout", typeof(bool), typeof(ImagingViewer),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {

            }));

        /// <summary>
        /// imagingSource
        /// </summary>
        public BitmapSource ImagingSource
        {
            // Null by default, so consumers of this value must allow for no image being set.
            get { return (BitmapSource)GetValue(ImagingSourceProperty); }
            set { SetValue(ImagingSourceProperty, value); }
        }

        /// <summary>
        /// ImagingSource の DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ImagingSourceProperty = DependencyProperty.Register(
            "ImagingSource", typeof(BitmapSource), typeof(ImagingViewer),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {

            }));


        /// <summary>
        /// Image情報
        /// </summary>
        public BitmapSource OverlayImageSource
        {
            // Null by default, meaning no overlay; its opacity is held separately in
            // OverlayImageSourceOpacity.
            get { return (BitmapSource)GetValue(OverlayImageSourceProperty); }
            set { SetValue(OverlayImageSourceProperty, value); }
        }

        /// <summary>
        /// OverlayImageSource の DependencyProperty
        /// </summary>
        public static readonly DependencyProperty OverlayImageSourceProperty = DependencyProperty.Register(
            "OverlayImageSource", typeof(BitmapSource), typeof(ImagingViewer),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {

            }));


        /// <summary>
        /// オーバーレイ画像の不透明度
        /// </summary>
        public double OverlayImageSourceOpacity
        {
            // Defaults to 0.8. Its metadata binds two-way by default, so a binding to it writes
            // changes back to the source without Mode=TwoWay being given.
            get { return (double)GetValue(OverlayImageSourceOpacityProperty); }
            set { SetValue(OverlayImageSourceOpacityProperty, value); }
        }

        /// <summary>
        /// OverlayImageSourceOpacity の DependencyProperty
        /// </summary>
        public static readonly DependencyProperty OverlayImageSourceOpacityProperty = DependencyProperty.Register(
            "OverlayImageSourceOpacity", typeof(double), typeof(ImagingViewer),
            new FrameworkPropertyMetadata(0.8, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
            {

            }));
        #endregion

        #region Notify property
        /// <summary>
        /// プロパティ変更通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            // CallerMemberName fills propertyName with the calling member's name when no argument
            // is given; the null-conditional call skips raising when nothing is subscribed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
