/*
 * Loads, resizes and saves one fixed mask image alongside a set of ROI images built from the given
 * images. The constructor wraps each image in ROIImage and forwards every ROI's Selected event
 * through its own Selected event. It then selects the first ROI and loads the mask from Path,
 * falling back to a new mask sized like the selected ROI. ResizeFixedMaskImage brings the mask to
 * the selected ROI's size, and SaveFixedMaskImage writes it back to Path. Disposing releases the
 * ROI images, which dispose the images passed to the constructor, and then the mask.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Belsarel.VI.App.Common.Components.Model
{
    public class FixedMaskEditor : BindableBase, IDisposable
    {
        private List<ROIImage> _ROIImages;

        /// <summary>
        /// Raised with this editor as sender and empty arguments, so handlers learn that some ROI
        /// was selected but not which one.
        /// </summary>
        public EventHandler Selected { get; set; }

        public List<ROIImage> ROIImages { get => _ROIImages; }

        private ROIImage _SelectedROIImage;

        public ROIImage SelectedROIImage
        {
            get => _SelectedROIImage;
            set => SetProperty(ref _SelectedROIImage, value);
        }

        private IImage _FixedMaskImage;

        public IImage FixedMaskImage
        {
            get => _FixedMaskImage;
            set => SetProperty(ref _FixedMaskImage, value);
        }

        private string Path { get; }

        public FixedMaskEditor(IEnumerable<IImage> images, string path)
        {
            if (images == null)
            {
                throw new ArgumentNullException(nameof(images));
            }

            var rois = new List<ROIImage>();
            foreach (var image in images)
            {
                // Each ROIImage takes ownership of its image and disposes it when the ROIImage is
                // disposed.
                var roi = new ROIImage(image);
                roi.Selected += (a, b) =>
                {
                    Selected?.Invoke(this, EventArgs.Empty);
                };

                rois.Add(roi);
            }

            _ROIImages = rois;
            // Set through the field, so no PropertyChanged is raised. First throws
            // InvalidOperationException when images is empty. This must come before
            // LoadFixedMaskImage, whose fallback reads this ROI's size.
            _SelectedROIImage = _ROIImages.First();

            Path = path;
            LoadFixedMaskImage();
        }

        /// <summary>
        /// A read failure is logged and rethrown, leaving FixedMaskImage unchanged. When no file
        /// exists at Path, the mask comes from CreateGrayRectangle at the selected ROI's size with
        /// the value 255, and nothing is written to disk until SaveFixedMaskImage runs.
        /// </summary>
        public void LoadFixedMaskImage()
        {
            if (File.Exists(Path))
            {
                try
                {
                    FixedMaskImage = new OpenCvImage(Path);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error($"[{nameof(FixedMaskEditor)}] Failed load fixed mask image.", ex);
                    throw;
                }
            }
            else
            {
                FixedMaskImage = OpenCvImage.CreateGrayRectangle(_SelectedROIImage.Image.Width,
                                                                 _SelectedROIImage.Image.Height,
                                                                 255);
            }
        }

        /// <summary>
        /// Creates the parent directory when it is missing before writing. When no mask is loaded,
        /// nothing is written.
        /// </summary>
        public void SaveFixedMaskImage()
        {
            var dirPath = System.IO.Path.GetDirectoryName(Path);

            if (Directory.Exists(dirPath) == false)
            {
                Directory.CreateDirectory(dirPath ?? string.Empty);
            }

            FixedMaskImage?.SaveImage(Path);
        }

        /// <summary>
        /// Does nothing when there is no selected ROI image or the sizes already match. Otherwise
        /// the mask is brought to the ROI's width and height with HighQuality resizing.
        /// </summary>
        public void ResizeFixedMaskImage()
        {
            if (SelectedROIImage?.Image is var image && image != null)
            {
                if (FixedMaskImage.Width != image.Width || FixedMaskImage.Height != image.Height)
                {
                    FixedMaskImage.Resize(image.Width, image.Height, ResizeMode.HighQuality);
                }
            }
        }

        #region IDisposable

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue == false)
            {
                if (disposing)
                {
                    if (_ROIImages != null)
                    {
                        foreach (var roiImage in _ROIImages)
                        {
                            roiImage?.Dispose();
                        }
                    }

                    // When this refers to an entry of _ROIImages, it was already disposed in the
                    // loop above. The repeated call then does nothing because ROIImage's Dispose
                    // checks its own disposedValue flag.
                    _SelectedROIImage?.Dispose();
                    _SelectedROIImage = null;

                    _FixedMaskImage?.Dispose();
                    _FixedMaskImage = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
