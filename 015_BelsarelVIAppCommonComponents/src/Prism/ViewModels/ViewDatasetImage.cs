/*
 * Wraps an IDatasetImage for list display. It forwards the file name, path and ROIs. It adds a
 * checked flag that raises CheckedChanged on every set, and a thumbnail read from the thumbnail
 * file on first access and then cached. The class does not derive from BindableBase, so these
 * properties raise no PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class ViewDatasetImage
    {
        private bool _isChecked;
        private BitmapSource _thumbnailImage;

        public event EventHandler CheckedChanged;

        #region Properties

        public string FileName => DatasetImage.FileName;

        public string ImageFilePath => DatasetImage.ImageFilePath;

        public IReadOnlyList<IBoundingBox> ROIs => DatasetImage.ROIs;

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                // Raised on every set, including when the value is unchanged, with this wrapper as
                // sender.
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public BitmapSource ThumbnailImage
        {
            get
            {
                if (_thumbnailImage == null)
                {
                    // The OpenCvImage is disposed once it has been converted. If loading throws,
                    // the cache stays null and the next read tries again.
                    using (var image = new OpenCvImage(DatasetImage.ThumbnailImageFilePath))
                    {
                        _thumbnailImage = BitmapSourceConverter.ToBitmapSource(image);
                    }
                }
                return _thumbnailImage;
            }
        }

        public IDatasetImage DatasetImage { get; private set; }

        #endregion

        public ViewDatasetImage(IDatasetImage datasetImage, bool isChecked = false)
        {
            if (datasetImage == null)
            {
                throw new ArgumentNullException(nameof(datasetImage));
            }

            DatasetImage = datasetImage;
            // The field is set directly, so the constructor's initial state raises no
            // CheckedChanged.
            _isChecked = isChecked;
        }
    }
}
