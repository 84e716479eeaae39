/*
 * Provides the control used to edit an image viewer's display config, exposing that config as one
 * dependency property so a parent can bind it. The config's default is null, so the control starts
 * with no config until one is supplied.
 */
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Microsoft.Win32;

using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ImagingViewerConfigEditor.xaml の相互作用ロジック
    /// </summary>
    public partial class ImagingViewerConfigEditor : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public ImagingViewerConfigEditor()
        {
            // Loads the editor's XAML markup before anything in it is used.
            InitializeComponent();
            
        }

        #region DepednecyProperty
        /// <summary>
        /// 画像表示設定
        /// </summary>
        public ImagingViewerConfig ImagingViewerConfig
        {
            // The backing field is named IsSizeChangedReloadLayoutProperty but is registered under
            // the name ImagingViewerConfig, so bindings to ImagingViewerConfig reach it; reading
            // before any set returns null.
            get { return (ImagingViewerConfig)GetValue(IsSizeChangedReloadLayoutProperty); }

            // Writes through the same field the getter reads, keeping the wrapper and XAML
            // bindings on one stored value.
            set { SetValue(IsSizeChangedReloadLayoutProperty, value); }
        }

        /// <summary>
        /// imagingViewerConfig の DependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsSizeChangedReloadLayoutProperty = DependencyProperty.Register(
            nameof(ImagingViewerConfig), typeof(ImagingViewerConfig), typeof(ImagingViewerConfigEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) =>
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
            // Raises with the caller's member name by default and does nothing when there are no
            // subscribers.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
