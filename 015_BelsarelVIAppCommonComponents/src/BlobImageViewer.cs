using System.Windows;
using System.Windows.Controls;

using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Shows the image of the blob the annotation canvas is pointing at (TargetImage); null shows
    /// nothing.
    /// </summary>
    public class BlobImageViewer : Image
    {
        public static readonly DependencyProperty TargetImageProperty = DependencyProperty.Register(
            nameof(TargetImage), typeof(IImage), typeof(BlobImageViewer),
            new PropertyMetadata(null, (d, e) => ((BlobImageViewer)d).Source = (e.NewValue as IImage)?.ToBitmapSource()));

        public IImage TargetImage
        {
            get => (IImage)GetValue(TargetImageProperty);
            set => SetValue(TargetImageProperty, value);
        }
    }
}
