/*
 * Shows one image on a canvas and, for large images, a second half-size copy that can be shown in
 * its place. SetImage clears what is there, sizes the control and records ImageSize, whose setter
 * derives SmallImageSize and the isSmall flag. The Images dictionary tags each Image control as
 * Original or Small. ChangeImageSizeType then makes only the matching one visible, and does so
 * only when the small copy exists.
 */
using Belsarel.VI.Core.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ImageCanvas.xaml の相互作用ロジック
    /// </summary>
    public partial class ImageCanvas : UserControl
    {
        private System.Drawing.Size imageSize;
        private System.Drawing.Size smallImageSize;
        /// <summary>
        /// Side length in pixels above which a half-size copy is made.
        /// </summary>
        private readonly int maxCanvasSize = 4500;
        private bool isSmall = false;
        /// <summary>
        /// Maps each Image control on the canvas to its size type; RemoveImages keeps it in step
        /// with the canvas children.
        /// </summary>
        private Dictionary<Image, ImageSizeType> Images = new Dictionary<Image, ImageSizeType>();
        public enum ImageSizeType
        {
            Original,
            Small,
        }

        public System.Drawing.Size ImageSize
        {
            get
            {
                return imageSize;
            }
            private set
            {
                imageSize = value;
                // Integer division halves each side, so 9001 by 6000 gives 4500 by 3000.
                SmallImageSize = new System.Drawing.Size(imageSize.Width / 2, imageSize.Height / 2);
                // isSmall is true when either side exceeds 4500: 6000 by 4000 qualifies, while
                // 4500 by 4500 does not.
                isSmall = (ImageSize.Width > maxCanvasSize) || (ImageSize.Height > maxCanvasSize);
            }
        }
        public System.Drawing.Size SmallImageSize
        {
            get
            {
                return smallImageSize;
            }
            private set
            {
                smallImageSize = value;
            }
        }

        public ImageCanvas()
        {
            InitializeComponent();
            RemoveImages();
        }

        /// <summary>
        /// Without setCanvasSize the control takes the image's own pixel size. A given size changes
        /// only the control's size, and the full-size bitmap is stretched with UniformToFill.
        /// </summary>
        public void SetImage(IImage image, System.Drawing.Size? setCanvasSize = null)
        {
            RemoveImages();

            switch (image)
            {
                // A null image leaves the control empty at size zero and keeps ImageSize and
                // isSmall from the previous image.
                case null:
                    Width = 0;
                    Height = 0;
                    return;
                default:
                    if (!setCanvasSize.HasValue)
                    {
                        this.Width = image.Width;
                        this.Height = image.Height;
                    }
                    else
                    {
                        this.Width = setCanvasSize.Value.Width;
                        this.Height = setCanvasSize.Value.Height;
                    }
                    ImageSize = new System.Drawing.Size(image.Width, image.Height);

                    Image sourceImage = new Image();
                    sourceImage.Source = BitmapSourceConverter.ToBitmapSource(image);
                    sourceImage.Stretch = System.Windows.Media.Stretch.UniformToFill;
                    sourceImage.Opacity = 1;
                    Canvas.Children.Add(sourceImage);

                    Images.Add(sourceImage, ImageSizeType.Original);
                    if (!isSmall)
                    {
                        break;
                    }

                    // The resized image is disposed when the block ends, after its bitmap source
                    // has been created.
                    using (IImage smallSource = image.CreateResizedImage(SmallImageSize.Width, SmallImageSize.Height))
                    {
                        Image smallImage = new Image();
                        smallImage.Source = BitmapSourceConverter.ToBitmapSource(smallSource);
                        smallImage.Stretch = System.Windows.Media.Stretch.UniformToFill;
                        smallImage.Opacity = 1;
                        Canvas.Children.Add(smallImage);

                        Images.Add(smallImage, ImageSizeType.Small);
                    }
                    break;
            }
            // After each load the original is shown; when there is no small copy this call returns
            // at once, and the only image keeps its default visibility.
            ChangeImageVisibility(ImageSizeType.Original);
        }

        private void ChangeImageVisibility(ImageSizeType imageSizeType)
        {
            // Without a small copy there is nothing to switch, so requests are ignored.
            if (!isSmall)
            {
                return;
            }

            foreach (var image in Images)
            {
                if (image.Value == imageSizeType)
                {
                    image.Key.Visibility = Visibility.Visible;
                    continue;
                }
                image.Key.Visibility = Visibility.Collapsed;
            }
        }

        public void ChangeImageSizeType(ImageSizeType imageSizeType)
        {
            ChangeImageVisibility(imageSizeType);
        }

        /// <summary>
        /// Clears the canvas and the dictionary together so neither keeps a stale Image.
        /// </summary>
        private void RemoveImages()
        {
            Canvas.Children.Clear();
            Images.Clear();
        }


    }
}
