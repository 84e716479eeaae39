/*
 * Holds four display switches for the image viewer: horizontal flip, vertical flip, grid display
 * and center display, and raises PropertyChanged whenever one is set. Data contract serialization
 * reads and writes the private backing properties under lower-camel names, so the public wrappers
 * and their notifications are bypassed on load. The two flip wrappers also notify a derived value
 * of -1 or 1 that follows the flag.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// 画像表示の設定情報
    /// </summary>
    [DataContract()]
    public class ImagingViewerConfig : INotifyPropertyChanged
    {
        #region IsImageHorizontalFlip
        /// <summary>
        /// 画像横反転
        /// </summary>
        [DataMember(Name = "isImageHorizontalFlip")]
        private bool _IsImageHorizontalFlip { get; set; } = false;

        /// <summary>
        /// 画像横反転
        /// </summary>
        public bool IsImageHorizontalFlip
        {
            // Reads the private backing property, which is the member the data contract serializes
            // under the name isImageHorizontalFlip.
            get { return _IsImageHorizontalFlip; }
            set
            {

                // There is no equality check, so assigning the current value still raises both
                // notifications below.
                var checkBefore = value;
                _IsImageHorizontalFlip = checkBefore;

                // 画像横反転変更
                this.RaisePropertyChanged();
                // ImageHorizontalFlipValue has no setter of its own, so this explicit notification
                // is what makes its bindings re-read it: true gives -1, false gives 1.
                this.RaisePropertyChanged("ImageHorizontalFlipValue");
            }
        }

        /// <summary>
        /// 画像横反転の左右反転設定
        /// </summary>
        public double ImageHorizontalFlipValue => this.IsImageHorizontalFlip ? -1 : 1;
        #endregion


        #region IsImageVerticalFlip
        /// <summary>
        /// 画像縦反转
        /// </summary>
        [DataMember(Name = "isImageVerticalFlip")]
        private bool _IsImageVerticalFlip { get; set; } = false;

        /// <summary>
        /// 画像縦反转
        /// </summary>
        public bool IsImageVerticalFlip
        {
            // Reads the backing property serialized as isImageVerticalFlip.
            get { return _IsImageVerticalFlip; }
            set
            {
                // As with the horizontal flip, the value is stored unconditionally and
                // notifications follow even when it is unchanged.
                var checkBefore = value;
                _IsImageVerticalFlip = checkBefore;

                // 画像縦反転変更
                this.RaisePropertyChanged();
                // Refreshes the derived ImageVerticalFlipValue, which becomes -1 when the flag is
                // true and 1 otherwise.
                this.RaisePropertyChanged("ImageVerticalFlipValue");

            }
        }

        /// <summary>
        /// 画像縦反转の上下反転設定
        /// </summary>
        public double ImageVerticalFlipValue => this.IsImageVerticalFlip ? -1 : 1;
        #endregion
        
        #region IsVisibleImageGrid
        /// <summary>
        /// 画像にGrid表示するか
        /// </summary>
        [DataMember(Name = "isVisibleImageGrid")]
        private bool _IsVisibleImageGrid { get; set; } = false;

        /// <summary>
        /// 画像にGrid表示するか
        /// </summary>
        public bool IsVisibleImageGrid
        {
            // Reads the backing property serialized as isVisibleImageGrid.
            get { return _IsVisibleImageGrid; }
            set
            {
                // Only this property is notified, since no derived value depends on it.
                _IsVisibleImageGrid = value;

                // Grid表示変更
                this.RaisePropertyChanged();
            }
        }
        #endregion
        
        #region IsVisibleImageCenter
        /// <summary>
        /// 画像に中心を表示するか
        /// </summary>
        [DataMember(Name = "isVisibleImageCenter")]
        private bool _IsVisibleImageCenter { get; set; } = false;

        /// <summary>
        /// 画像に中心を表示するか
        /// </summary>
        public bool IsVisibleImageCenter
        {
            // Reads the backing property serialized as isVisibleImageCenter.
            get { return _IsVisibleImageCenter; }
            set
            {
                // Only this property is notified, since no derived value depends on it.
                _IsVisibleImageCenter = value;

                // 中心表示変更
                this.RaisePropertyChanged();
            }
        }
        #endregion
        
        #region Notify property
        /// <summary>
        /// プロパティ変更通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            // CallerMemberName supplies the setter's property name when no argument is passed; the
            // call is skipped when nothing is subscribed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
