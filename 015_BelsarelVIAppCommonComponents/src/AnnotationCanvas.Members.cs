using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Members the pieces of AnnotationCanvas call and none of them declares. Most call a piece's
    /// own method under the name the caller uses; the rest are written from their callers.
    /// </summary>
    public partial class AnnotationCanvas
    {
        bool _canNotifyChange = true;

        bool ROIImageCanvasLightVisibility { get; set; }

        /// <summary>
        /// The sub image's stored box is drawn as it is; no caller turns it.
        /// </summary>
        bool PositionRotation { get; set; }

        ClassData SelectedClassData { get => SelectedClass; set => SelectedClass = value; }

        ClassData targetClass => SelectedClass;

        ref DetectStatus SegmentationDetectStatus => ref segmentationDetectStatus;

        ref IList<IBlob> DetectedBlobs => ref predictionBlobs;

        ref int CurrentIndex => ref selectedBlobIndex;

        Button Fill => FillButton;

        Button Line => PaintButton;

        ImageCanvas ScoreMapImage => subImageCanvas;

        public ImageSource Thumnail => ThumbnailNavigateImage?.Source;

        /// <summary>
        /// True while the painting canvas holds a painted region.
        /// </summary>
        public bool IsEditedPaintedImage => paintingCanvas?.HasAnnotationRegion == true;

        private void OnPropertyChanged([CallerMemberName] string propertyName = "") => RaisePropertyChanged(propertyName);

        #region Other names of the pieces' methods

        private void InitializeCanvas()
        {
            RegisterCircleEvents();
            UpdateDragableCanvasMouseEvents(true);
            SetBaseRenderTransformOrigin();
        }

        private void InitImageContent()
        {
            Reset();
            CommandInitialize();
        }

        private void TargetImageLoadCompleted(object sender, EventArgs e) => DatasetImage_SubImageUpdated(sender, e);

        private void ProcessingSettingsParameterUpdated(object sender, UpdateTaskEventArgs e) => OnProcessingTaskChanged(sender, e);

        private void SelectionTaskChanged(object sender, EventArgs e) => SelectLabelObjectDescriptionsChanged(sender, e);

        private void SelectTypeUpdated(object sender, EventArgs e) => UserSettingsChanged(sender, e);

        private void SuperPixelParameter_SuperPixelParameterUpdated(object sender, EventArgs e) => SuperPixelParameter_OnSuperPixelParameterUpdated(sender, e);

        private void OnMultiSegmentationImageUpdated(object sender, EventArgs e) => paintingCanvas.SetMultiSegmentationImage(TaskImageViewModelList?.MultiSegmentationImage);

        private void PaintedImageCanvas_PaintedImageChanged(object sender, EventArgs e) => RaisePropertyChanged(nameof(IsEditedPaintedImage));

        private string GetStatusName(DetectStatus detectStatus) => GetDetectStatusText(detectStatus);

        private string StatusToString(DetectStatus detectStatus) => GetDetectStatusText(detectStatus);

        private DetectStatus GetStatusFlag(string detectStatus) => GetDetectStatus(detectStatus);

        private void UpdateSubImages() => UpdateSubImageCanvas();

        private void UpdateStatusView() => SetClassificationDetail();

        private void ShowSegmentationPrediction(SegmentationPredictionData predictionData) => SetSegmentationPredictionDetail(predictionData);

        private void ShowTextDetectionPrediction(TextDetectionPredictionData predictionData) => SetTextDetectionDetail(predictionData);

        private void SetROIs(IReadOnlyList<IBoundingBox> rois, IBoundingBox selectedROI) => SetROIBackgroundImageAsync(rois, selectedROI);

        private void SetMaskImage(IImage image) => UpdateMaskImage(image);

        private void ResetCursorPoint(double x, double y) => PaintMyCursor(x, y);

        private void MoveAnnotationCanvasPosition(Point position) => SetDragPosition(position);

        private void ProcessKey(Key key) => PreviewKeyDownProcess(key);

        private void RefreshClassComboBox() => SyncSelectClassValues();

        private void Refresh() => RefreshEditImage();

        private void SelectNextItem() => MoveNextImage();

        private void SelectBackItem() => MovePrevImage();

        private void SelectNextROIItem() => SelectNextROI();

        private void SelectBackROIItem() => SelectPreviousROI();

        private void ClearCanvasFocus() => ResetSelectedROI();

        private void SetPaintMode() => PaintButton_Click(PaintButton, null);

        private void SetEraseMode() => EraseButton_Click(EraseButton, null);

        private void PredictSuperPixel() => SuperPixelSegmentationAsync();

        private void ExecuteSuperPixel() => SuperPixelSegmentationAsync();

        private ISuperPixel CalculateUndefinedSuperPixel() => CreateSuperPixel();

        private void ExecutePredictRequest() => AnnotationCanvasChangedCommandBind();

        private void ScrollWheelViewer_Scrolled() => UpdateNavigateFocusRect();

        private void UpdateScaleDependentElements() => UpdateNavigateFocusRect();

        private void UpdateImageFocusCanvas() => UpdateNavigateFocusRect();

        private void SetThumbnailRects() => UpdateNavigateFocusRect();

        private void Info(string message) => LogManager.Logger.Information(message);

        #endregion

        #region Written from their callers

        /// <summary>
        /// Shows the class list of the edited image's task in the class combo box, keeping the
        /// selected class where the task still has it.
        /// </summary>
        private void SyncSelectClassValues()
        {
            if (EditImage?.TaskData == null)
            {
                return;
            }

            SetClassList(EditImage.TaskData.GetClassColors(), SelectedClass);
        }

        /// <summary>
        /// Passes the task's current class colours to the classing canvas.
        /// </summary>
        private void UpdateAnnotationColors()
        {
            if (EditImage?.TaskData == null)
            {
                return;
            }

            ClassColors = EditImage.TaskData.GetClassColors();
        }

        /// <summary>
        /// The cursor frame takes the colour of the given class; a class without a colour keeps the
        /// previous frame.
        /// </summary>
        private void SetCursorColor(IReadOnlyDictionary<ClassData, System.Drawing.Color> classColors, ClassData classData)
        {
            if (classData != null && classColors.TryGetValue(classData, out var color))
            {
                CursorImage.BorderBrush = new SolidColorBrush(ColorConverter.ToMediaColor(color));
            }
        }

        /// <summary>
        /// Shows the mask of the selected regions, or hides it while a region is pointed at.
        /// </summary>
        private void SetROIMaskVisibility(bool isVisible)
        {
            roiImageCanvas.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows or hides the painting tools.
        /// </summary>
        private void UpdatePaintToolVisibility(bool isVisible)
        {
            var visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            foreach (var button in new[] { PaintButton, EraseButton, FillButton, FillAutoButton, PaintFillButton, EraseFillButton, EraseBlobButton, SuperPixelButton })
            {
                button.Visibility = visibility;
            }
        }

        /// <summary>
        /// The blob viewer shows the loaded background image; UpdateImages clears it when the image
        /// changes.
        /// </summary>
        private void UpdateOverrideBackgroundImage()
        {
            BlobImageViewer?.SetCurrentValue(BlobImageViewer.TargetImageProperty, _backgroundImage);
        }

        /// <summary>
        /// Redraws the prediction with the chosen drawing methods.
        /// </summary>
        private void ImageNavigateChangeFrameVisibility()
        {
            if (EditImage != null)
            {
                UpdatePredictionResult();
            }
        }

        /// <summary>
        /// Redraws the annotated regions and the prediction of the edited image.
        /// </summary>
        private void UpdateDetectedTextAndAnnotationRegions()
        {
            if (EditImage == null)
            {
                return;
            }

            UpdateAnnotationRegionCanvas();
            UpdatePredictionResult();
        }

        /// <summary>
        /// Shows the status image that matches the judged status of the edited image.
        /// </summary>
        private void UpdateDetectFlagStatus()
        {
            var status = SelectedDetectStatus;
            DetectStatus_DetectImage.Visibility = status == DetectStatus.Detect ? Visibility.Visible : Visibility.Collapsed;
            DetectStatus_NotDetectImage.Visibility = status == DetectStatus.Normal ? Visibility.Visible : Visibility.Collapsed;
            DetectStatus_UnknownImage.Visibility = status != DetectStatus.Detect && status != DetectStatus.Normal ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Re-reads the train flag and the judged status of the edited image.
        /// </summary>
        private void UpdateAnnotationState()
        {
            RaisePropertyChanged(nameof(IsTrainFlagChecked));
            RaisePropertyChanged(nameof(SelectedDetectStatusText));
        }

        #endregion
    }
}
