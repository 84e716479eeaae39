using System.Windows;
using System.Windows.Controls;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Shows the image whose blobs are being examined.
    /// </summary>
    public class BlobImageViewer : ContentControl
    {
        public static readonly DependencyProperty TargetImageProperty =
            DependencyProperty.Register(nameof(TargetImage), typeof(IImage), typeof(BlobImageViewer),
                new PropertyMetadata(null, (d, e) =>
                {
                    if (d is BlobImageViewer viewer)
                    {
                        viewer.Content = e.NewValue is IImage image ? new Image { Source = image.ToBitmapSource() } : null;
                    }
                }));

        public IImage TargetImage
        {
            get { return (IImage)GetValue(TargetImageProperty); }
            set { SetValue(TargetImageProperty, value); }
        }
    }
}
