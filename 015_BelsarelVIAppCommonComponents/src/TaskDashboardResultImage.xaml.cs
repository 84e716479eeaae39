/*
 * Shows one dataset image region's prediction result as a WPF tile. A change to DatasetImageRegion
 * or ProcessingParameters runs Update, which clears the tile and checks that the prediction type
 * matches the task type. It then sends the work to either the classification/detection path
 * (rotated crop plus class pie chart) or the segmentation/anomaly path (heatmap overlay, blob
 * statistics and defect thumbnails). Both paths load images on a background task and write
 * controls back through the Dispatcher. A CancellationTokenSource, replaced on every Update, keeps
 * an earlier load from overwriting a newer one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Image = System.Windows.Controls.Image;
using ResizeMode = Belsarel.VI.Core.Data.ResizeMode;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Interaction logic for TaskDashboardResultImage.xaml
    /// </summary>
    public partial class TaskDashboardResultImage : UserControl
    {
        /// <summary>
        /// Changing either dependency property reruns Update, so setting both properties causes two
        /// Updates; the first one's background work is cancelled by the second.
        /// </summary>
        public static readonly DependencyProperty DatasetImageRegionProperty = DependencyProperty.Register(
            nameof(DatasetImageRegion), typeof(DatasetImageRegion),
            typeof(TaskDashboardResultImage), new FrameworkPropertyMetadata(null,
                (s, e) =>
                {
                    if (s is TaskDashboardResultImage control) control.Update();
                }));

        public DatasetImageRegion DatasetImageRegion
        {
            get => (DatasetImageRegion) GetValue(DatasetImageRegionProperty);
            set => SetValue(DatasetImageRegionProperty, value);
        }

        public static readonly DependencyProperty ProcessingParametersProperty = DependencyProperty.Register(
            nameof(ProcessingParameters), typeof(IProcessingParameters),
            typeof(TaskDashboardResultImage), new FrameworkPropertyMetadata(null,
                (s, e) =>
                {
                    if (s is TaskDashboardResultImage control) control.Update();
                }));

        public IProcessingParameters ProcessingParameters
        {
            get => (IProcessingParameters) GetValue(ProcessingParametersProperty);
            set => SetValue(ProcessingParametersProperty, value);
        }

        /// <summary>
        /// imageSize is the longer side, in pixels, of the displayed image and of each defect
        /// thumbnail; margin multiplies a blob's larger side to get its square crop; minBlobSize is
        /// the smallest allowed crop side.
        /// </summary>
        private int imageSize = 200;
        private double margin = 5;
        private int minBlobSize = 64;

        /// <summary>
        /// Flipped on every left-button release over the control; true means the overlay image is
        /// visible.
        /// </summary>
        private bool previewMode = true;

        /// <summary>
        /// Cancelled by each Update, so a background load started for the previous region or
        /// parameters writes nothing into the tile.
        /// </summary>
        private CancellationTokenSource updateTokenSource;

        public TaskDashboardResultImage()
        {
            InitializeComponent();
        }

        private void Update()
        {
            // Cancel comes before Dispose so that tasks holding the old token see cancellation
            // when they reach their Dispatcher callbacks; the new source serves only this pass.
            updateTokenSource?.Cancel();
            updateTokenSource?.Dispose();
            updateTokenSource = new CancellationTokenSource();
            // Reset every visible part first, so a region that fails the checks below leaves an
            // empty tile rather than the previous region's result.
            ImageNameTextBlock.Text = null;
            SourceImage.Source = null;
            OverlayImage.Source = null;
            OverlayImage.Opacity = 1.0;
            SegmentationResultPanel.Visibility = Visibility.Collapsed;
            ClassificationResultPanel.Visibility = Visibility.Collapsed;
            TrainStatePanel.Visibility = Visibility.Collapsed;

            // Also returns when ProcessingParameters is null, because the null task type never
            // equals the prediction's type.
            if (DatasetImageRegion?.PredictionData == null ||
                DatasetImageRegion?.PredictionData?.PredictionType != ProcessingParameters?.TaskType) return;

            ImageNameTextBlock.Text = Path.GetFileNameWithoutExtension(DatasetImageRegion.ImagePath);

            // Both Update methods are async void and return at their first await, so the
            // train-state check below runs before any image has loaded. Other prediction types
            // show only the image name.
            switch (DatasetImageRegion?.PredictionData.PredictionType)
            {
                case TaskType.Classification:
                case TaskType.Detection:
                    UpdateClassificationResult();
                    break;
                case TaskType.Segmentation:
                case TaskType.AnomalyDetection:
                    UpdateSegmentationResult();
                    break;
            }

            if (DatasetImageRegion.AnnotationData == null) return;

            // The train badge appears only when annotation data exists and is marked as training
            // data.
            if (DatasetImageRegion.AnnotationData .IsTrain) TrainStatePanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The casts below rely on Update having matched the prediction type to the task type, so
        /// the data and parameters are the segmentation kinds.
        /// </summary>
        private async void UpdateSegmentationResult()
        {
            if (ProcessingParameters == null) return;

            // 0.4 opacity lets the heatmap blend over the source image instead of hiding it.
            OverlayImage.Opacity = 0.4;
            SegmentationResultPanel.Visibility = Visibility.Visible;

            var segmentationPredictionData = (SegmentationPredictionData) DatasetImageRegion.PredictionData;
            var segmentationProcessingParameters = (SegmentationProcessingParameters) ProcessingParameters;
            var detectedCountText = (string) FindResource("DetectedCountText");
            SegmentationRegionWrapPanel.Children.Clear();
            // Two decimals, e.g. a score of 0.8765 shows as "0.88".
            SegmentationScoreTextBlock.Text = DatasetImageRegion.Score.ToString("F2");

            // The path and token are read here on the UI thread because dependency property
            // getters cannot be called from the Task.Run thread.
            var imagePath = DatasetImageRegion.ImagePath;
            var token = updateTokenSource.Token;
            // Image loading and blob analysis run off the UI thread; controls are touched only
            // inside Dispatcher.Invoke, and not at all once a later Update has cancelled the token.
            await Task.Run(() =>
            {
                var defects = new List<IImage>();
                try
                {
                    // With no score map file, the tile keeps only the name and score text.
                    if (File.Exists(segmentationPredictionData.ScoreMapImageFilePath))
                    {
                        using var image = new OpenCvImage(imagePath);
                        using var heatmap = new OpenCvImage(segmentationPredictionData.ScoreMapImageFilePath);
                        var originalBlobs = heatmap.GetConnectedComponetBlobs(segmentationProcessingParameters.Threshold);
                        // Only blobs with area strictly greater than MinAreaThreshold are counted
                        // and cropped.
                        var filteredBlobs = originalBlobs.Where(blob => blob.Area > segmentationProcessingParameters.MinAreaThreshold).ToList();
                        foreach (var blob in filteredBlobs)
                        {
                            // Example: a 20x10 blob gives 20*5 = 100; an 8x8 blob gives 40, raised
                            // to 64; in a 640x480 image a 120x30 blob gives 600, which is clamped
                            // to the shorter side, 480.
                            var defectRectSize = (int) (Math.Max(blob.Width, blob.Height) * margin);
                            if (defectRectSize < minBlobSize) defectRectSize = minBlobSize;

                            if (defectRectSize > image.Width || defectRectSize > image.Height)
                            {
                                defectRectSize = Math.Min(image.Width, image.Height);
                            }

                            // The square crop is centred on the blob centre, using the
                            // full-resolution image before any resize.
                            var defect = image.Crop(
                                (int) (blob.Center.X - (defectRectSize * 0.5)),
                                (int) (blob.Center.Y - (defectRectSize * 0.5)),
                                defectRectSize, defectRectSize);
                            // Each thumbnail is scaled so its longer side is imageSize.
                            var defectResizeSize = GetResizedSize(imageSize, defect.Width, defect.Height);
                            defect.Resize(defectResizeSize.Width, defectResizeSize.Height, ResizeMode.CenterCrop);
                            defects.Add(defect);
                        }

                        // "Size" is each blob's larger dimension; all statistics stay 0 when no
                        // blob passes the area filter.
                        var regionCount = filteredBlobs.Count;
                        var maxSize = 0;
                        var minSize = 0;
                        var totalArea = 0;
                        var maxArea = 0;
                        var minArea = 0;
                        if (regionCount > 0)
                        {
                            maxSize = filteredBlobs.Select(x => Math.Max(x.Width, x.Height)).Max();
                            minSize = filteredBlobs.Select(x => Math.Max(x.Width, x.Height)).Min();
                            totalArea = filteredBlobs.Sum(x => x.Area);
                            maxArea = filteredBlobs.Select(x => x.Area).Max();
                            minArea = filteredBlobs.Select(x => x.Area).Min();
                        }

                        // Resizing happens only after blob analysis and cropping, so those used
                        // full-resolution coordinates; the heatmap is resized to the same size so
                        // it lines up under the overlay.
                        var imageResizeSize = GetResizedSize(imageSize, image.Width, image.Height);
                        image.Resize(imageResizeSize.Width, imageResizeSize.Height);
                        heatmap.Resize(imageResizeSize.Width, imageResizeSize.Height);
                        using var heatMap = heatmap.CreateHeatmapImage();
                        // Invoke is synchronous, so image, heatMap and the defects are still
                        // undisposed while their bitmaps are created; disposal follows after the
                        // callback returns.
                        Dispatcher.Invoke(() =>
                        {
                            if (token.IsCancellationRequested) return;
                            SourceImage.Source = image.ToBitmapSource();
                            OverlayImage.Source = heatMap.ToBitmapSource();
                            SegmentationRegionCountTextBlock.Text = regionCount.ToString();
                            SegmentationMaxSizeTextBlock.Text = maxSize.ToString();
                            SegmentationMinSizeTextBlock.Text = minSize.ToString();
                            SegmentationTotalAreaTextBlock.Text = totalArea.ToString();
                            SegmentationMaxAreaTextBlock.Text = maxArea.ToString();
                            SegmentationMinAreaTextBlock.Text = minArea.ToString();
                            // SetBlobs receives every blob, not just the filtered ones, together
                            // with the parameters.
                            DatasetImageRegion.SetBlobs(originalBlobs, segmentationProcessingParameters);
                            if (regionCount > 0)
                            {
                                foreach (var defect in defects)
                                {
                                    var bitmapSource = defect.ToBitmapSource();
                                    // Each defect becomes a small image whose tooltip shows the
                                    // same bitmap at 200x200.
                                    var regionImage = new Image();
                                    regionImage.Source = bitmapSource;

                                    var defectGrid = new Grid();
                                    var defectImage = new Image();
                                    defectImage.Width = 200;
                                    defectImage.Height = 200;
                                    defectImage.Source = bitmapSource;
                                    defectGrid.Children.Add(defectImage);
                                    regionImage.ToolTip = defectGrid;
                                    SegmentationRegionWrapPanel.Children.Add(regionImage);
                                }
                            }
                        });
                    }
                }
                finally
                {
                    // Runs whether the load finished, failed or was skipped, so thumbnails are
                    // disposed in every case.
                    foreach (var defect in defects)
                        defect.Dispose();
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Shows the annotated class, the best predicted class and its score, the image cropped to
        /// the region, and a pie chart of the class scores.
        /// </summary>
        private async void UpdateClassificationResult()
        {
            if (DatasetImageRegion == null) return;

            var taskData = DatasetImageRegion.DatasetImage.TaskData;
            var colors = taskData.GetClassColors();

            OverlayImage.Opacity = 0.0;
            ClassificationResultPanel.Visibility = Visibility.Visible;
            var classificationPredictionData = (ClassificationPredictionData)DatasetImageRegion.PredictionData;
            var classificationAnnotationData = (ClassificationAnnotationData) DatasetImageRegion.AnnotationData;
            var unknownText = (string)FindResource("UnknownText");
            var imageName = Path.GetFileNameWithoutExtension(DatasetImageRegion.ImagePath);
            // The first predicted region's ROI is the default; the region's own Region replaces it
            // when set, and both lookups below use this box.
            var bb = classificationPredictionData.Regions[0].ROI;
            if (DatasetImageRegion.Region != null)
            {
                bb = DatasetImageRegion.Region;
            }
            // With no annotation, or no class data near the box, the annotation text shows the
            // UnknownText resource.
            var annotationClassData = classificationAnnotationData?.GetNearestClassData(bb);
            if (annotationClassData == null)
            {
                ClassificationAnnotationClassNameTextBlock.Text = unknownText;
            }
            else
            {
                ClassificationAnnotationClassNameTextBlock.Text = annotationClassData.ClassName;
            }

            var regionClassData = classificationPredictionData.GetNearestClassificationRegionPredictionData(bb);
            ClassificationBestClassNameTextBlock.Text = regionClassData?.BestClassName;
            // Example: a best score of 0.9312 shows as "93.12%"; with no nearby prediction the
            // text is just "%".
            ClassificationBestClassScoreTextBlock.Text = (regionClassData?.BestScore * 100)?.ToString("F2") + "%";

            // Filled on the background task but read only after the await, back on the UI thread.
            var seriesList = new List<PieChartSeries>();
            var imagePath = DatasetImageRegion.ImagePath;
            var token = updateTokenSource.Token;
            await Task.Run(() =>
            {
                if (regionClassData != null)
                {
                    var index = 0;
                    foreach (var score in regionClassData.ClassScores)
                    {
                        // A class listed in the task uses its assigned colour; otherwise the
                        // palette colour for its position among the scores is used.
                        var classDatas = taskData.ClassList.Where(data => data.ClassName == score.Key).ToList();
                        var classColor = classDatas.Any() ? colors[classDatas.First()] : TaskColor.GetClassColorByIndex(index);
                        var color = System.Windows.Media.Color.FromArgb(classColor.A, classColor.R, classColor.G, classColor.B);
                        seriesList.Add(new PieChartSeries()
                        {
                            SeriesColor = color,
                            Name = score.Key,
                            Value = score.Value,
                        });
                        index++;
                    }
                }

                // When the image file is missing, the source stays empty but the pie chart is
                // still shown after the await.
                if (!File.Exists(imagePath)) return;
                using var mat = new OpenCvImage(imagePath);
                // The crop follows the box's rotation angle, so rotated regions come out upright.
                var cropImage = mat.CropRotatedRect(bb.Rect.X, bb.Rect.Y, bb.Rect.Width, bb.Rect.Height, bb.Angle);
                try
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (token.IsCancellationRequested) return;
                        SourceImage.Source = cropImage.ToBitmapSource();
                        OverlayImage.Source = null;
                    });
                }
                finally
                {
                    // The crop is disposed after the synchronous Invoke has already turned it into
                    // a bitmap.
                    cropImage.Dispose();
                }
            }).ConfigureAwait(true);
            // ConfigureAwait(true) resumes on the UI thread, so the pie chart can be set here
            // directly unless a later Update has cancelled the token.
            if (token.IsCancellationRequested) return;
            ClassificationCorrectPieChart.Visibility = Visibility.Visible;
            ClassificationCorrectPieChart.SeriesList = seriesList;
        }

        /// <summary>
        /// Keeps the aspect ratio with the longer side set to expectedImageSize, using integer
        /// division. Example: 200 for 640x480 gives 200x150; 200 for 333x1000 gives 66x200; a
        /// square gives 200x200.
        /// </summary>
        private static System.Drawing.Size GetResizedSize(int expectedImageSize, int imageWidth, int imageHeight)
        {
            var resizedWidth = expectedImageSize;
            var resizedHeight = expectedImageSize;
            if (imageWidth > imageHeight)
            {
                resizedHeight = (expectedImageSize * imageHeight) / imageWidth;
            }
            else
            {
                resizedWidth = (expectedImageSize * imageWidth) / imageHeight;
            }
            return new System.Drawing.Size(resizedWidth, resizedHeight);
        }

        /// <summary>
        /// Any left-button release inside the control toggles the overlay, in either task mode.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            previewMode = !previewMode;
            if (previewMode)
            {
                OverlayImage.Visibility= Visibility.Visible;
            }
            else
            {
                OverlayImage.Visibility= Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Forwards the click to the region, which issues the request for its annotation image.
        /// </summary>
        private void RectTexst_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DatasetImageRegion.RequestSelectAnnotationImage();
        }
    }
}
