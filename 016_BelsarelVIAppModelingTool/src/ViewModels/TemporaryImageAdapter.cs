/*
 * Holds a temporary image's file path, size and bitmap for binding in a view. The file name and
 * the description are worked out again from the path and size each time they are read.
 */
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Prism.Mvvm;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// 一時的に保持する画像情報用 View 向けアダプター
    /// </summary>
    public class TemporaryImageAdapter : BindableBase
    {
        #region Fields       

        private string imageFilePath = null;
        private Size imageSize = new Size();
        private BitmapSource imegeSource = null;

        #endregion

        #region Properties

        public string ImageFilePath
        {
            get => imageFilePath;
            set
            {
                // ImageFileName and Description have no fields of their own, so their change
                // notice is raised here by hand.
                SetProperty(ref imageFilePath, value);
                RaisePropertyChanged(nameof(ImageFileName));

                RaisePropertyChanged(nameof(Description));
            }
        }

        public Size ImageSize
        {
            get => imageSize;
            set => SetProperty(ref imageSize, value);
        }

        public string ImageFileName => Path.GetFileName(ImageFilePath);

        public BitmapSource ImageSource
        {
            get => imegeSource;
            set => SetProperty(ref imegeSource, value);
        }

        public string Description
        {
            get
            {
                // The text is the file name, a newline, Size.ToString() such as "{Width=640,
                // Height=480}", and a trailing newline.
                return ImageFileName + System.Environment.NewLine + ImageSize.ToString() + System.Environment.NewLine;
            }
        }

        #endregion
    }
}
