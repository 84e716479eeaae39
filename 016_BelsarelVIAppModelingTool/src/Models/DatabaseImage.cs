/*
 * Wraps one stored image record together with its dataset's folders, turning the record's file
 * names into paths under the dataset's Images, Thumbnails and SubImages folders. Pixel data is
 * read from disk on each access rather than kept. Every path is recomputed from the current
 * record, so UpdateEntity moves all derived paths at once. Sub-image files live in a per-image
 * folder that ImportSubImageFile creates and DeleteSubImage removes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.ModelingTool.Models.Database;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public class DatabaseImage
    {
        private const string SubImageFileName = "SubImage.png";

        private const string SubImagePositionFileName = "Position.bb";

        private ImageEntity entity;

        private IDatasetPath datasetPath;

        public int Id => entity.Id;

        public string DatasetName => datasetPath.Name;

        public string FileName => entity.FileName;

        public string Comment => entity.Comment;

        public BitmapSource Image
        {
            get
            {
                // Each read decodes the file again through LoadImage and disposes the decoded
                // image after conversion, so callers get a fresh BitmapSource and nothing is
                // cached.
                using (IImage image = LoadImage())
                {
                    return BitmapSourceConverter.ToBitmapSource(image);
                }
            }
        }

        public Size ImageSize
        {
            get
            {
                // System.Drawing decodes images on Windows only; elsewhere OpenCV reads the size.
                if (!OperatingSystem.IsWindows())
                {
                    using (var image = new OpenCvImage(ImageFilePath))
                    {
                        return new Size(image.Width, image.Height);
                    }
                }
                // FileShare.Read lets other readers keep the file open at the same time;
                // validateImageData false skips full validation because only the size is used.
                using (FileStream stream = new FileStream(ImageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return System.Drawing.Image.FromStream(stream, useEmbeddedColorManagement: false, validateImageData: false).Size;
                }
            }
        }

        public string ImageFilePath => Path.Combine(datasetPath.ImagesDirectoryPath, entity.FileName);

        /// <summary>
        /// When the record has no thumbnail file name, the path of the original image is returned
        /// instead.
        /// </summary>
        public string ThumbnailImageFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(entity.ThumbnailFileName))
                {
                    return ImageFilePath;
                }
                return Path.Combine(datasetPath.ThumbnailsDirectoryPath, entity.ThumbnailFileName);
            }
        }

        public BitmapSource ThumbnailImage
        {
            get
            {
                using (OpenCvImage image = new OpenCvImage(ThumbnailImageFilePath))
                {
                    return BitmapSourceConverter.ToBitmapSource(image);
                }
            }
        }

        /// <summary>
        /// The folder is named after the full image file name, extension included, e.g. image
        /// "a.png" gives "SubImages\a.png\SubImage.png" and "SubImages\a.png\Position.bb".
        /// </summary>
        public string SubImageDirectoryPath => Path.Combine(datasetPath.SubImagesDirectoryPath, entity.FileName);

        public string SubImageFilePath => Path.Combine(SubImageDirectoryPath, "SubImage" + ".png");

        public string SubImagePositionFilePath => Path.Combine(SubImageDirectoryPath, "Position.bb");

        public DatabaseImage(ImageEntity imageEntity, IDatasetPath datasetPath)
        {
            this.entity = imageEntity ?? throw new ArgumentNullException(nameof(imageEntity));
            this.datasetPath = datasetPath ?? throw new ArgumentNullException(nameof(datasetPath));
        }

        /// <summary>
        /// Replaces the record that Id, FileName, Comment and all path properties read from.
        /// </summary>
        public void UpdateEntity(ImageEntity imageEntity)
        {
            entity = imageEntity;
        }

        public IImage LoadImage()
        {
            return new OpenCvImage(ImageFilePath);
        }

        public void ImportSubImageFile(IImage image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            // CreateDirectory also makes the SubImages folder when it is missing, since
            // Dataset.Setup does not create it, and does nothing when the folder already exists.
            Directory.CreateDirectory(SubImageDirectoryPath);
            image.SaveImage(SubImageFilePath);
        }

        public bool DeleteSubImage()
        {
            // Returns false after logging for any failure, including a sub-image folder that does
            // not exist, because Directory.Delete throws in that case.
            try
            {
                Directory.Delete(SubImageDirectoryPath, recursive: true);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("", ex);
            }
            return false;
        }
    }
}
