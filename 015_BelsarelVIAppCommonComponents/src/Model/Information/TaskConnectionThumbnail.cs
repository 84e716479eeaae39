/*
 * Holds a bindable thumbnail image, and OnClicked raises Clicked with this instance as sender. The
 * constructor sets the field directly, so setting the initial image raises no change notification.
 */
using Prism.Mvvm;
using System;
using System.Windows.Media.Imaging;

namespace Belsarel.VI.App.Common.Components.Model.Information
{
    public class TaskConnectionThumbnail : BindableBase
    {
        private BitmapSource _image;

        public event EventHandler Clicked;

        public BitmapSource Image
        {
            get => _image;
            set => SetProperty(ref _image, value);
        }

        public TaskConnectionThumbnail(BitmapSource image)
        {
            _image = image;
        }

        public void OnClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
