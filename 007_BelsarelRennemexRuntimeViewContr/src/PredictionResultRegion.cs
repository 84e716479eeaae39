/*
 * Wraps one prediction result as a region that a view can draw and list. It exposes the bounding
 * box, a name, a description and a colour with a matching brush. It also produces a cropped image
 * of the region from the original image, either lazily on first read of RegionImage or ahead of
 * time through PrepareRegionImageAsync; both paths share the CropCore logic and the _regionImage
 * cache.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.Core.Data;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    public class PredictionResultRegion : IBoundingBox
    {
        #region fields

        private string _description;
        private Color _color;
        private BitmapSource _regionImage;
        private readonly IBoundingBox _boundingBox;
        private readonly IImage _originalImage;
        /// <summary>
        /// Rectangle covering the whole original image, from (0,0) to its width and height, used by
        /// IsContain.
        /// </summary>
        private readonly Rectangle _roi;
        private readonly Size? _regionCropSize;

        #endregion

        #region constructors

        internal PredictionResultRegion(
            IPredictionTaskResult predictionTaskResult,
            IBoundingBox boundingBox,
            string name,
            IImage originalImage,
            Size? regionCropSize,
            Color color)
        {
            PredictionTaskResult = predictionTaskResult ?? throw new ArgumentNullException(nameof(predictionTaskResult));
            _boundingBox = boundingBox ?? throw new ArgumentNullException(nameof(boundingBox));
            TaskType = predictionTaskResult.TaskType;
            Name = name;
            _originalImage = originalImage;
            _regionCropSize = regionCropSize;
            Color = color;

            _roi = new Rectangle(0, 0, _originalImage.Width, _originalImage.Height);
        }

        #endregion

        #region properties

        public TaskType TaskType { get; private set; }

        public IPredictionTaskResult PredictionTaskResult { get; private set; }

        public virtual string InspectionValue { get; protected set; }

        public int X => _boundingBox.X;

        public int Y => _boundingBox.Y;

        public int Width => _boundingBox.Width;

        public int Height => _boundingBox.Height;

        public string Name { get; private set; }

        public string Description
        {
            // Falls back to Name when no description was set or it was set to an empty string.
            get => string.IsNullOrEmpty(_description) ? Name : _description;
            internal set => _description = value;
        }

        public Color Color
        {
            get => _color;
            private set
            {
                _color = value;
                // Assigning Color always rebuilds ColorBrush, so the two stay in step.
                ColorBrush = new SolidColorBrush(value);
            }
        }

        public Brush ColorBrush { get; private set; }

        /// <summary>
        /// Crops and caches on the first read. A null crop result leaves the cache empty, so a
        /// later read tries again.
        /// </summary>
        public BitmapSource RegionImage
        {
            get
            {
                var image = _regionImage;
                if (image == null && _originalImage != null)
                {
                    using var cropedImage = CropCore();
                    _regionImage = cropedImage?.ToBitmapSource();
                }
                return _regionImage;
            }
        }

        #endregion

        #region methods

        internal async Task PrepareRegionImageAsync()
        {
            if (_originalImage != null)
            {
                IImage cropImage = null;
                // ConfigureAwait(true) resumes on the captured context, so the BitmapSource is
                // created and stored on the calling thread while only the crop runs on the thread
                // pool.
                await Task.Run(() => cropImage = CropCore()).ConfigureAwait(true);
                using (cropImage)
                {
                    _regionImage = cropImage?.ToBitmapSource();
                }
            }
        }

        /// <summary>
        /// The crop is centred on the box, and integer division is used throughout. Example: a box
        /// at X=10, Y=20 with W=30, H=40 has its centre at (25,40) and crops (10,20,30,40). With a
        /// 64x64 crop size it crops (-7,8,64,64) instead. A zero width or height becomes 1 unless a
        /// positive crop size replaces it.
        /// </summary>
        private IImage CropCore()
        {
            var regionWidth = Math.Max(Width, 1);
            var regionHeight = Math.Max(Height, 1);
            var center = new Point(X + (Width / 2), Y + (Height / 2));
            if (_regionCropSize is Size size && size.Width > 0 && size.Height > 0)
            {
                regionWidth = size.Width;
                regionHeight = size.Height;
            }
            return _originalImage.Crop(center.X - (regionWidth / 2), center.Y - (regionHeight / 2), regionWidth, regionHeight);
        }

        /// <summary>
        /// Returns whether the bounding box intersects the full image rectangle captured at
        /// construction.
        /// </summary>
        public bool IsContain()
        {
            var roi2 = new Rectangle(_boundingBox.X, _boundingBox.Y, _boundingBox.Width, _boundingBox.Height);
            return _roi.IntersectsWith(roi2);
        }

        #endregion
    }
}
