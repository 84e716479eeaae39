/*
 * Keeps the annotation canvas in step with the dataset image being edited. It handles keyboard
 * toggles and mouse focus, loads the background and thumbnail images, and rebuilds the editor for
 * the current task type. When DatasetImage changes, its callback copies it into EditImage and
 * moves the parameter-update and sub-image subscriptions from the old image to the new one. Reset
 * runs UpdateImages and UpdateOverlayCanvas, then shows the classification or painting editor,
 * then calls UpdatePredictionResult, which can queue a text-detection prediction on the
 * dispatcher. ImageSize is assigned from UpdateImages and sizes mainGrid and the navigation
 * thumbnail box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Model.Information;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// AnnotationCanvas.xaml の相互作用ロジック
    /// </summary>
    public partial class AnnotationCanvas : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Handles shortcuts on key release. Both Shift keys count, and Shift is read from the live
        /// keyboard state rather than from the event. Space, D, N and A act as toggles. Up and Down
        /// act regardless of Shift.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));

            // Any key release unfreezes zoom and pan, including keys the switch below does not
            // handle.
            if (ScrollWheelViewer.IsZoomPanFrozen)
            {
                ScrollWheelViewer.IsZoomPanFrozen = false;
            }

            var isShiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            switch (e.Key)
            {
                case Key.Space:
                    if (isShiftDown)
                    {
                        IsDisplayPredictResult = !IsDisplayPredictResult;
                        return;
                    }

                    // A plain Space released while ClassNameChangeBox has focus does not toggle
                    // the edit canvas.
                    if (ClassNameChangeBox.IsFocused) return;

                    IsDisplayEditCanvas = !IsDisplayEditCanvas;
                    return;

                // Without Shift, D, N and A reach the return and change nothing.
                case Key.D:
                    if (isShiftDown)
                    {
                        IsDisplayPreprocessing = !IsDisplayPreprocessing;
                    }

                    return;

                case Key.N:
                    if (isShiftDown)
                    {
                        IsDisplayImageNavigateCanvas = !IsDisplayImageNavigateCanvas;
                    }

                    return;

                case Key.A:
                    if (isShiftDown)
                    {
                        IsTrainFlagChecked = !IsTrainFlagChecked;
                    }

                    return;

                // Down and Up simulate clicks on the item navigation buttons, so they follow the
                // same path as the buttons.
                case Key.Down:
                    PerformClick(NextItemButton);
                    return;

                case Key.Up:
                    PerformClick(BackItemButton);
                    return;
            }
        }

        /// <summary>
        /// With no background image nothing happens. Otherwise the editor for the task type takes
        /// focus when the mouse enters: classingCanvas for Classification, paintingCanvas for the
        /// three painting tasks. Other task types are ignored.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (BackgroundImage == null) return;

            switch (TaskType)
            {
                case TaskType.Classification:
                    classingCanvas.ForceFocus();
                    if (BackgroundImage != null) return;

                    classingCanvas.IsSetableClass = false;
                    return;

                case TaskType.Segmentation:
                case TaskType.AnomalyDetection:
                case TaskType.TextDetection:
                    paintingCanvas.ForceFocus();
                    if (BackgroundImage != null) return;

                    if (paintingCanvas.PaintingMode != PaintingModes.None)
                    {
                        paintingCanvas.PaintingMode = PaintingModes.None;
                    }

                    return;
            }
        }

        /// <summary>
        /// Example: ToSizeText(640, 480) returns "640×480".
        /// </summary>
        private static string ToSizeText(int width, int height)
        {
            return width + "×" + height;
        }

        #region サムネイルパネル

        public Size ImageSize
        {
            // The size text is refreshed on every set. The thumbnail box is recomputed only when
            // mainGrid does not already have this size.
            get => previousVirtualOriginalImageSize;
            private set
            {
                previousVirtualOriginalImageSize = value;

                ImageInformationText.Text = ToSizeText(ImageSize.Width, ImageSize.Height);

                if (mainGrid.Width == ImageSize.Width && mainGrid.Height == ImageSize.Height) return;

                mainGrid.Width = ImageSize.Width;
                mainGrid.Height = ImageSize.Height;

                var boundingBox = (FrameworkElement) NavigateFocusRect.Parent;

                // The thumbnail box keeps the image's aspect ratio. Example: a 1000×500 image with
                // a navigate canvas 200 wide gives a 200×100 box. A tall or square image fills the
                // canvas height instead.
                if (ImageSize.Width > ImageSize.Height)
                {
                    boundingBox.Width = ImageNavigateCanvas.Width;
                    boundingBox.Height = boundingBox.Width * ((double) ImageSize.Height / ImageSize.Width);
                }
                else
                {
                    boundingBox.Height = ImageNavigateCanvas.Height;
                    boundingBox.Width = boundingBox.Height * ((double) ImageSize.Width / ImageSize.Height);
                }

                previousVirtualImageWidth = boundingBox.Width;
                previousVirtualImageHeight = boundingBox.Height;
            }
        }

        #endregion // サムネイルパネル

        /// <summary>
        /// EditImage is always replaced by DatasetImage. The event subscriptions move only when the
        /// new EditImage has annotation data.
        /// </summary>
        private static void DatasetImagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is AnnotationCanvas accsGrid)) return;

            accsGrid.EditImage = accsGrid.DatasetImage;
            if (accsGrid.EditImage?.AnnotationData == null) return;

            // Detaches from the previous image so its parameter and sub-image events no longer
            // reach this canvas.
            if (e.OldValue is IDatasetImage oldValue)
            {
                if (oldValue.TaskData != null)
                {
                    oldValue.TaskData.ProcessingParametersValueUpdated -= accsGrid.OnProcessingTaskChanged;
                }

                oldValue.SubImageUpdated -= accsGrid.DatasetImage_SubImageUpdated;
            }

            if (e.NewValue is IDatasetImage newValue)
            {
                var taskData = newValue.TaskData;
                if (taskData != null)
                {
                    taskData.ProcessingParametersValueUpdated += accsGrid.OnProcessingTaskChanged;
                }

                newValue.SubImageUpdated += accsGrid.DatasetImage_SubImageUpdated;
            }
        }

        /// <summary>
        /// Rebuilds the editing state for EditImage. UpdateImages must run first, because imageSize
        /// below is read from backgroundImageCanvas after it has loaded the new image. All editors are hidden, then
        /// only the one matching TaskType is shown.
        /// </summary>
        private void Reset()
        {
            UpdateImages();
            UpdateOverlayCanvas();
            // The image size is read once and shared by the classification and painting branches
            // below.
            var imageSize = backgroundImageCanvas.ImageSize;

            // Every editor layer starts collapsed. Only the branch matching TaskType makes one
            // visible again.
            paintingCanvas.Visibility = Visibility.Collapsed;
            annotationImageCanvas.Visibility = Visibility.Collapsed;
            overlayImageCanvas.Visibility = Visibility.Collapsed;
            classingCanvas.Visibility = Visibility.Collapsed;
            CursorImage.Visibility = Visibility.Collapsed;
            SetROIs(EditImage?.ROIs, null);
            if (EditImage != null)
            {
                // The mask image is disposed as soon as SetMaskImage returns.
                using (var maskImage = EditImage.CreateMaskImage())
                {
                    SetMaskImage(maskImage);
                }
            }

            if (EditImage?.AnnotationData != null)
            {
                IsTrainFlagChecked = EditImage.AnnotationData.IsTrain;
                switch (TaskType)
                {
                    case TaskType.Classification:
                    {
                        // For Classification, AnnotationData must be ClassificationAnnotationData,
                        // otherwise this cast throws InvalidCastException.
                        var data = (ClassificationAnnotationData) EditImage.AnnotationData;

                        classingCanvas.Visibility = Visibility.Visible;
                        if (backgroundImageCanvas != null)
                        {
                            classingCanvas.ImageSize = imageSize;
                        }

                        // Each ROI becomes one key, so an ROI instance listed twice would make Add
                        // throw.
                        var classBoundingBoxes = new Dictionary<IBoundingBox, ClassData>();

                        if (EditImage?.ROIs != null)
                        {
                            foreach (var boundingBox in EditImage.ROIs)
                            {
                                // The nearest class is swapped for the ClassList entry with the
                                // same name, so the canvas gets the task's own class object. It
                                // becomes null when no name matches.
                                var classData = data.GetNearestClassData(boundingBox);
                                if (classData != null)
                                {
                                    classData = EditImage.TaskData.ClassList.FirstOrDefault(classItem => classItem.ClassName == classData.ClassName);
                                }

                                classBoundingBoxes.Add(boundingBox, classData);
                            }
                        }
                        else
                        {
                            // Without ROIs the whole image is a single box at (0,0) of imageSize.
                            // A class is assigned only when the annotation holds exactly one entry
                            // with a non-null value. Two or more entries leave the box
                            // unclassified.
                            ClassData classData = null;
                            if (data.Classes != null &&
                                data.Classes.Count > 0)
                            {
                                var first = data.Classes.First();
                                if (first.Value != null && data.Classes.Count == 1)
                                {
                                    first = data.Classes.First();
                                    classData = GetClassData(first.Value.ClassName);
                                }
                            }

                            classBoundingBoxes.Add(new BoundingBox
                                {
                                    Rect = new Rectangle
                                    {
                                        Width = imageSize.Width,
                                        Height = imageSize.Height
                                    }
                                },
                                classData);
                        }

                        // GetClassColors is called here and again for SetCursorColor.
                        ClassColors = EditImage.TaskData.GetClassColors();
                        classingCanvas.ClassedBoundingBoxes = classBoundingBoxes;

                        UpdateStatusView();
                        SyncSelectClassValues();
                        SetCursorColor(EditImage.TaskData.GetClassColors(), selectedPredictDetectClass);

                        classingCanvas.CanvasScale = ScrollWheelViewer.Scale;
                        
                        // Cursor and swatch are recoloured only when the class under the mouse has
                        // a colour in addedClasses.
                        if (_mouseLocateClass != null && addedClasses.ContainsKey(_mouseLocateClass))
                        {
                            var brush = new SolidColorBrush(ColorConverter.ToMediaColor(addedClasses[_mouseLocateClass]));
                            CursorImage.BorderBrush = brush;
                            ClassColorRectangle.Fill = brush;
                        }

                        contourCanvas.Visibility = Visibility.Collapsed;
                        contourMaskImageCanvas.Visibility = Visibility.Collapsed;
                        break;
                    }

                    case TaskType.Segmentation:
                    case TaskType.AnomalyDetection:
                    case TaskType.TextDetection:
                    {
                        // For the painting tasks, AnnotationData must be
                        // SegmentationAnnotationData, otherwise this cast throws.
                        var data = (SegmentationAnnotationData) EditImage.AnnotationData;

                        paintingCanvas.Visibility = Visibility.Visible;
                        // The handler is detached while the stored annotation is loaded and the
                        // canvas is configured, then attached again. This keeps exactly one
                        // subscription however often Reset runs.
                        paintingCanvas.PaintedImageChanged -= PaintedImageCanvas_PaintedImageChanged;
                        if (backgroundImageCanvas != null)
                        {
                            paintingCanvas.ImageSize = imageSize;
                        }

                        // A clone is passed rather than the stored annotation image. A null
                        // annotation image passes null.
                        paintingCanvas.SetBinaryPaintedImage(data.AnnotationImage?.Clone());
                        SetThumbnailRects();

                        SelectedDetectStatusText = StatusToString(data.DetectStatus);

                        SyncSelectClassValues();

                        paintingCanvas.CanvasScale = ScrollWheelViewer.Scale;

                        paintingCanvas.PenColor = ColorConverter.ToMediaColor(EditImage.TaskData.AnnotationColor);
                        PenColorEllipse.Fill = new SolidColorBrush(paintingCanvas.PenColor);
                        paintingCanvas.PaintedImageChanged += PaintedImageCanvas_PaintedImageChanged;

                        // The contour layers are shown only when SuperPixel is the current
                        // painting mode.
                        if (paintingCanvas.PaintingMode == PaintingModes.SuperPixel)
                        {
                            contourCanvas.Visibility = Visibility.Visible;

                            contourMaskImageCanvas.Visibility = Visibility.Visible;
                        }

                        break;
                    }
                }

                // Reassigns the stored flag through the property so it applies to the editor just
                // made visible.
                IsDisplayEditCanvas = isDisplayEditCanvas;
            }
            else
            {
                // Without annotation data, only the class values are synced and every editor stays
                // collapsed.
                SyncSelectClassValues();
            }

            UpdatePredictionResult();

            RaisePropertyChanged(nameof(IsEditedPaintedImage));

            RaisePropertyChanged(nameof(SelectedClass));
            // Superpixel results of the previous image are discarded on every reset, before a new
            // run may be started below.
            ContourMaskImage?.Dispose();
            ContourMaskImage = null;

            paintingCanvas.SuperPixel?.Dispose();
            paintingCanvas.SuperPixel = null;

            // Automatic superpixel runs only for Segmentation and TextDetection, not for
            // AnomalyDetection. It checks EditImage.TaskType, not the control's TaskType.
            if (SuperPixelParameter.IsAuto &&
                EditImage != null &&
                (EditImage.TaskType == TaskType.Segmentation || EditImage.TaskType == TaskType.TextDetection)
            )
            {
                ExecuteSuperPixel();
                // Returning here leaves contourCanvas and contourMaskImageCanvas as they are. Every other path collapses them.
                return;
            }

            contourCanvas.Visibility = Visibility.Collapsed;
            contourMaskImageCanvas.Visibility = Visibility.Collapsed;
        }

        private void DatasetImage_SubImageUpdated(object sender, EventArgs e)
        {
            UpdateSubImages();
        }
        
        /// <summary>
        /// A null list does nothing. Otherwise handlers are attached to the list, and its current
        /// MultiSegmentationImage is passed to paintingCanvas.
        /// </summary>
        private static void TaskImageViewModelListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is AnnotationCanvas accsGrid)) return;

            if (accsGrid.TaskImageViewModelList == null) return;

            accsGrid.TaskImageViewModelList.MultiSegmentationImageUpdated += accsGrid.OnMultiSegmentationImageUpdated;
            accsGrid.TaskImageViewModelList.SelectionTaskChanged += accsGrid.SelectionTaskChanged;
            accsGrid.paintingCanvas.SetMultiSegmentationImage(accsGrid.TaskImageViewModelList.MultiSegmentationImage);
        }

        /// <summary>
        /// Copies BackgroundType and the superpixel parameters from UserCustom and subscribes to
        /// their update events. When UserCustom has no SuperPixelParameter, the control keeps the
        /// one it already had.
        /// </summary>
        private static void UserCustomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is AnnotationCanvas colorDictionaryTool)) return;
            if (colorDictionaryTool.UserCustom == null) return;
            colorDictionaryTool.BackgroundType = colorDictionaryTool.UserCustom.BackgroundType;
            colorDictionaryTool.UserCustom.BackgroundTypeUpdated += colorDictionaryTool.SelectTypeUpdated;

            if (colorDictionaryTool.UserCustom.SuperPixelParameter == null) return;
            colorDictionaryTool.SuperPixelParameter = colorDictionaryTool.UserCustom.SuperPixelParameter;
            colorDictionaryTool.SuperPixelParameter.SuperPixelParameterUpdated += colorDictionaryTool.SuperPixelParameter_SuperPixelParameterUpdated;
        }

        /// <summary>
        /// 背景画像とサムネイル画像を更新する
        /// </summary>
        private void UpdateImages()
        {
            // The background is reloaded only when the path differs from loadedImageFilePath. For
            // the same path, _backgroundImage, SetImage and UpdateSubImages are all left alone. A
            // missing file or a null EditImage clears the image.
            var isSameImage = false;
            string selectedImageDirectoryPath = null;
            if (EditImage != null && File.Exists(EditImage.ImageFilePath))
            {
                // Holds the file name without extension; for example, "img01.png" gives "img01".
                selectedImageDirectoryPath = Path.GetFileNameWithoutExtension(EditImage.ImageFilePath);
                if (loadedImageFilePath == EditImage.ImageFilePath)
                {
                    isSameImage = true;
                }
                else
                {
                    _backgroundImage?.Dispose();
                    _backgroundImage = null;
                    // SetCurrentValue clears the viewer's target while leaving any binding on
                    // TargetImageProperty in place.
                    BlobImageViewer.SetCurrentValue(BlobImageViewer.TargetImageProperty, null);
                }
            }
            else
            {
                _backgroundImage?.Dispose();
                _backgroundImage = null;
                BlobImageViewer.SetCurrentValue(BlobImageViewer.TargetImageProperty, null);
            }

            if (!isSameImage)
            {
                // SetImage receives BackgroundImage after _backgroundImage has been cleared, so a
                // changed path is never drawn with the old image.
                backgroundImageCanvas.SetImage(BackgroundImage, null);
                UpdateSubImages();
            }

            // The path is recorded even when it is null or the file is missing, and the next call
            // compares against it.
            loadedImageFilePath = EditImage?.ImageFilePath;
            BackgroundImageFileNameTextBox.Text = selectedImageDirectoryPath;
            BackgroundImageFileNameTextBox.ToolTip = BackgroundImageFileNameTextBox.Text;
            // The common tools are shown only when the file exists, because only then is the name
            // set.
            if (selectedImageDirectoryPath != null)
                AnnotationCommonTool.Visibility = Visibility.Visible;
            else
                AnnotationCommonTool.Visibility = Visibility.Collapsed;

            switch (TaskType)
            {
                case TaskType.Classification:
                    classingCanvas.ImageSize = backgroundImageCanvas.ImageSize;
                    break;

                case TaskType.Segmentation:
                case TaskType.AnomalyDetection:
                case TaskType.TextDetection:
                    paintingCanvas.ImageSize = backgroundImageCanvas.ImageSize;
                    break;
            }

            // Set after backgroundImageCanvas.SetImage so it reads the new image's size.
            ImageSize = backgroundImageCanvas.ImageSize;

            if (EditImage != null)
            {
                // The thumbnail is reloaded on every call, even for the same image. The
                // OpenCvImage is disposed once it has been converted.
                using (var bitmapImage = new OpenCvImage(EditImage.ThumbnailImageFilePath))
                {
                    ThumbnailNavigateImage.Source = BitmapSourceConverter.ToBitmapSource(bitmapImage);
                }
            }
            else
            {
                ThumbnailNavigateImage.Source = null;
            }
        }

        /// <summary>
        /// Only processing-parameter updates refresh the prediction display. Other update types are
        /// ignored.
        /// </summary>
        private void OnProcessingTaskChanged(object sender, UpdateTaskEventArgs e)
        {
            if (e.UpdateType == UpdateTaskEventArgs.UpdateTypes.ProcessingParameters)
            {
                UpdatePredictionResult();
            }
        }

        /// <summary>
        /// Returns the first class whose name matches exactly, or null when ClassList is null or
        /// nothing matches. EditImage must not be null.
        /// </summary>
        private ClassData GetClassData(string className)
        {
            if (EditImage.TaskData.ClassList == null) return null;

            foreach (var classData in EditImage.TaskData.ClassList)
            {
                if (classData.ClassName == className)
                {
                    return classData;
                }
            }

            return null;
        }

        private static void OverlayImagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is AnnotationCanvas accsGrid)) return;

            accsGrid.UpdateOverlayCanvas();
        }

        private void UpdateOverlayCanvas()
        {
            // The resized-size label is updated before the overlay is drawn.
            UpdateResizedInformation();

            if (BackgroundImage != null && OverlayImage != null)
            {
                // The overlay is drawn at _backgroundImage's size, not its own. UpdateResizedInformation shows
                // the overlay's own size when the two differ.
                finalImageCanvas.SetImage(OverlayImage, new Size(_backgroundImage.Width, _backgroundImage.Height));
            }
            else
            {
                finalImageCanvas.SetImage(null, null);
            }

            RaisePropertyChanged("");
        }

        /// <summary>
        /// Example: a 1920×1080 background with a 960×540 overlay shows the label "960×540". Equal
        /// sizes, or a missing image on either side, hide it.
        /// </summary>
        private void UpdateResizedInformation()
        {
            if (_backgroundImage == null || OverlayImage == null)
            {
                ImageResizedInformation.Visibility = Visibility.Collapsed;
                return;
            }

            if (_backgroundImage.Width != OverlayImage.Width || _backgroundImage.Height != OverlayImage.Height)
            {
                ImageResizedInformation.Visibility = Visibility.Visible;
                ImageInformationResizedText.Text = ToSizeText(OverlayImage.Width, OverlayImage.Height);
                return;
            }

            ImageResizedInformation.Visibility = Visibility.Collapsed;
        }

        private void UpdatePredictionResult()
        {
            // Every prediction view is cleared and hidden first. Only the panel for the current
            // prediction type is then shown again.
            predictionResultImageCanvas.SetImage(null, null);
            roiCanvas.Children.Clear();
            DisplayPredictResultCheckBox.Visibility = Visibility.Visible;
            ApplyPredictionButton.Visibility = Visibility.Collapsed;
            PredictionDetailPanel.Visibility = Visibility.Collapsed;
            SegmentationPredictionDetailPanel.Visibility = Visibility.Collapsed;
            ClassPredictApplyButton.Visibility = Visibility.Collapsed;
            DetectedTextCountTextBox.Text = "";
            DetectedTextListView.ItemsSource = null;

            // Auto-prediction applies only to TextDetection images with auto-run enabled and an
            // executable PredictRequestCommand. A null command counts as not executable.
            var requestsPrediction = IsTextDetectionAutoRun &&
                                     (PredictRequestCommand?.CanExecute() ?? false) &&
                                     EditImage?.TaskType == TaskType.TextDetection;

            if (EditImage?.PredictionData is SegmentationPredictionData segmentationPrediction)
            {
                PredictionDetailPanel.Visibility = Visibility.Visible;
                ApplyPredictionButton.Visibility = Visibility.Visible;
                ShowSegmentationPrediction(segmentationPrediction);
            }
            else if (EditImage?.PredictionData is ClassificationPredictionData)
            {
                PredictionDetailPanel.Visibility = Visibility.Visible;
                ClassPredictApplyButton.Visibility = Visibility.Visible;
                UpdateStatusView();
            }
            else if (EditImage?.PredictionData is TextDetectionPredictionData textDetectionPrediction)
            {
                // An existing text-detection result cancels the request, so a prediction is
                // requested only while the image has none.
                requestsPrediction = false;
                PredictionDetailPanel.Visibility = Visibility.Visible;
                ShowTextDetectionPrediction(textDetectionPrediction);
            }

            if (requestsPrediction)
            {
                // BeginInvoke queues ExecutePredictRequest on the dispatcher, so it runs after
                // UpdatePredictionResult and its caller return.
                Dispatcher.BeginInvoke(new Action(ExecutePredictRequest));
            }
        }

        /// <summary>
        /// Steps the zoom through the blobs in predictionBlobs, one per click. selectedBlobIndex is the next index and wraps to
        /// 0 once it reaches the count, which also covers a list that shrank since the last click.
        /// </summary>
        private void BackTopItemButton_OnClick(object sender, RoutedEventArgs e)
        {
            var blobs = predictionBlobs;
            if (blobs == null) return;

            if (!blobs.Any()) return;

            if (selectedBlobIndex >= blobs.Count)
            {
                selectedBlobIndex = 0;
            }

            // Example: a 1000×800 image gives a margin of 80. A 30×20 blob grows to 90×60 below,
            // so the side is 90. A 10×10 blob grows to 30×30 and is raised to the margin of 80.
            var margin = (int) (Math.Min(ImageSize.Width, ImageSize.Height) * 0.1);
            var cvBlob = blobs[selectedBlobIndex];

            // できるだけ広く取る
            var examineWidth = cvBlob.Rect.Width + (int) (cvBlob.Rect.Width * 2.0);
            var examineHeight = cvBlob.Rect.Height + (int) (cvBlob.Rect.Height * 2.0);

            var length = Math.Max(examineWidth, examineHeight);
            if (length < margin)
                length = margin;

            examineWidth = examineHeight = length;

            // The square is centred on the blob's centre. Example: a side of 90 centred at
            // (500,400) starts at (455,355), and it can extend past the image edge.
            var examineX = (int) (cvBlob.Center.X - length * 0.5);
            var examineY = (int) (cvBlob.Center.Y - length * 0.5);

            var rectangle = new Rectangle(examineX, examineY, examineWidth, examineHeight);

            // The selected ROI is cleared before zooming to the blob.
            SelectedROI = null;
            ScrollWheelViewer.Zoom(new BoundingBox()
            {
                Rect = rectangle,
                Angle = 0.0
            });

            // The index advances only after a zoom, so the first click after a reset shows blob 0.
            selectedBlobIndex++;
        }

        /// <summary>
        /// Refreshes the status text from segmentationDetectStatus, not from the annotation data
        /// that Reset reads.
        /// </summary>
        private void DetectStatusCheck_Click(object sender, RoutedEventArgs e)
        {
            SelectedDetectStatusText = StatusToString(segmentationDetectStatus);
        }
    }
}
