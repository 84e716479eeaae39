/*
 * Holds a segmentation annotation: a mask image owned by the instance, its file path and a detect
 * status. Whether the annotation can be used for training depends on the status and on whether the
 * mask has any bright pixel.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using System.Drawing;

namespace Belsarel.VI.App.Common
{
    public class SegmentationAnnotationData : AnnotationData
    {
        IImage _annotationImage;

        bool _disposed;



        public DetectStatus DetectStatus { get; set; } = DetectStatus.NotDetect;

        public string AnnotationImageFilePath { get; set; }

        public IImage AnnotationImage
        {
            get => _annotationImage;
            // Replacing the mask disposes the previous one, so the instance owns whatever is
            // assigned. Assigning the same object again keeps it alive, and assigning null
            // releases the current mask.
            set
            {
                if (_annotationImage != value)
                {
                    _annotationImage?.Dispose();
                    _annotationImage = value;
                }
            }
        }

        public bool HasAnnotationImageRegion
        {
            get
            {
                if (AnnotationImage == null) return false;

                // A pixel above 100 counts as marked: a mask whose maximum is 255 has a region,
                // and an all-zero mask does not.
                if (AnnotationImage.Max() > 100) return true;

                return false;
            }
        }

        public override bool IsTrainable
        {
            get
            {
                // NotDetect is never trainable, Detect needs a marked region, and any other status
                // is trainable as is.
                if (DetectStatus == DetectStatus.NotDetect) return false;

                if (DetectStatus == DetectStatus.Detect && false == HasAnnotationImageRegion) return false;

                return true;
            }
        }



        public SegmentationAnnotationData()
        {
            AnnotationType = TaskType.Segmentation;
        }



        /// <summary>
        /// Each call returns a new image from OpenCvImage.CreateZeroedImage; the caller must
        /// dispose it or assign it to AnnotationImage.
        /// </summary>
        public static IImage GetNullAnnotationImage(Size size)
        {
            return OpenCvImage.CreateZeroedImage(size, 1);
        }



        protected override void Dispose(bool disposing)
        {
            if (false == _disposed)
            {
                if (disposing)
                {
                    _annotationImage?.Dispose();

                    _annotationImage = null;
                }

                _disposed = true;
            }
        }
    }
}
