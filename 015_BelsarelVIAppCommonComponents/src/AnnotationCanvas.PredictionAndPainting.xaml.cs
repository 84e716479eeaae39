/*
 * Shows prediction results on the annotation canvas and drives the segmentation painting tools and
 * class selection of this partial AnnotationCanvas. For segmentation, text detection and
 * classification results it reads EditImage.PredictionData and EditImage.TaskData, fills the
 * detail panels and draws overlays onto HighLightingCanvas or ClassificationCanvas. The
 * super-pixel tool is steered through PaintingCanvas.PaintingMode: the tool button only starts a
 * prediction when the mode is not Idling, and the cancel path only restores the canvases when it
 * is Idling. Toolbar handlers switch the painting mode or edit the painting, and zoom changes
 * switch every stacked image canvas between small and original resolution. The class list code
 * keeps _classColorMap, which the SelectedClass setter uses to colour the cursor and class swatch.
 */
using Belsarel.VI.App.Common.Components.Model;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using ScottPlot;
using CallerMemberNameAttribute = System.Runtime.CompilerServices.CallerMemberNameAttribute;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Drawing.Size;
using Microsoft.Win32;
using System.Globalization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// AnnotationCanvas.xaml の相互作用ロジック
    /// </summary>
    public partial class AnnotationCanvas : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region Segmentation

        private void SetSegmentationPredictionDetail(SegmentationPredictionData predictionData)
        {
            // Both result sub-panels start collapsed, and exactly one of them is shown again once
            // the max score has been compared with the threshold below.
            SegmentationPredictionDetailPanel.Visibility = Visibility.Visible;
            SegmentationPredictionDetailDetectPanel.Visibility = Visibility.Collapsed;
            SegmentationPredictionDetailNotDetectPanel.Visibility = Visibility.Collapsed;

            // The loaded score map is owned here and disposed in the finally block, after the
            // heatmap built from it has been disposed by its own using block.
            var imagePaths = predictionData.LoadScoreMapImage();

            try
            {
                var processingParameters = (SegmentationProcessingParameters)EditImage.TaskData.ProcessingParameters;

                // The heatmap is thresholded with the task's segmentation threshold, and its out
                // parameter supplies the blobs. The boolean is true only when both heatmap and
                // rectangle drawing are selected.
                using (var heatmapImage = imagePaths.CreateHeatmapImage(processingParameters.Threshold, SelectedSegmentationDrawingHeatmap && SelectedSegmentationDrawingRectangle, out var blobs))
                {
                    // A positive minimum area makes the blob list come from GetBlobs with the full
                    // processing parameters instead, so the area filter is applied. With a value
                    // of zero the blobs from the heatmap call are kept.
                    if (processingParameters.MinAreaThreshold > 0)
                    {
                        blobs = SegmentationPredictionData.GetBlobs(imagePaths, processingParameters);
                    }

                    HeatmapImage.SetImage(heatmapImage, null);

                    // The region count uses the current culture, while the score is always shown
                    // with three decimals, for example 0.87654 becomes "0.877".
                    SegmentationPredictionRegionCountTextBlock.Text = blobs.Count.ToString(CultureInfo.CurrentCulture);
                    SegmentationPredictionScoreTextBlock.Text = predictionData.MaxScore.ToString("F3");

                    // The blob list is stored and the index is reset to the first blob, so
                    // stepping through detections starts again for each new result.
                    DetectedBlobs = blobs;
                    CurrentIndex = 0;

                    // The comparison is strict, so a max score exactly equal to the threshold
                    // takes the else branch.
                    if (predictionData.MaxScore > processingParameters.Threshold)
                    {
                        SegmentationPredictionDetailDetectPanel.Visibility = Visibility.Visible;
                        SegmentationPredictionDetailNotDetectPanel.Visibility = Visibility.Collapsed;
                        SegmentationDetectStatus = DetectStatus.Normal;
                    }
                    else
                    {
                        SegmentationPredictionDetailDetectPanel.Visibility = Visibility.Collapsed;
                        SegmentationPredictionDetailNotDetectPanel.Visibility = Visibility.Visible;
                        SegmentationDetectStatus = DetectStatus.Detect;
                    }

                    // With the heatmap selected it is drawn half transparent over the image. With
                    // only rectangles selected it is made fully transparent below, so only the
                    // boxes show.
                    if (SelectedSegmentationDrawingHeatmap)
                    {
                        HeatmapImage.Opacity = 0.5;
                    }

                    string toolTip = null;

                    if (SelectedSegmentationDrawingRectangle)
                    {
                        if (!SelectedSegmentationDrawingHeatmap)
                        {
                            HeatmapImage.Opacity = 0.0;
                        }

                        // Each box grows by 10% of the blob size on every side, and each margin is
                        // truncated to whole pixels. For a blob at Left 100 with Width 55 the
                        // margin is (int)5.5 = 5, so the box starts at 95 and is 65 wide.
                        var expansionRate = 0.1;
                        // The line width scales with the longer image side: a 4000x3000 image
                        // gives 4000 / 1000 + 1 = 5, so boxes stay visible on large images.
                        var strokeThickness = Math.Max(ImageSize.Width, ImageSize.Height) / 1000 + 1;

                        foreach (var blob in blobs)
                        {
                            var expansionSize = (int)(blob.Width * expansionRate);
                            var expansionHeight = (int)(blob.Height * expansionRate);

                            var rectPositionX = blob.Left - expansionSize;
                            var rectPositionY = blob.Top - expansionHeight;

                            var rectWidth = blob.Width + expansionSize * 2;
                            var rectHeight = blob.Height + expansionHeight * 2;

                            var rect = new Rectangle { Width = rectWidth, Height = rectHeight };

                            rect.Stroke = new SolidColorBrush(Color.FromArgb(200, 255, 10, 10));
                            rect.StrokeThickness = strokeThickness;

                            // The rectangles are added to HighLightingCanvas without clearing it
                            // first, so any earlier children stay on the canvas.
                            HighLightingCanvas.Children.Add(rect);

                            Canvas.SetLeft(rect, rectPositionX);
                            Canvas.SetTop(rect, rectPositionY);

                            // The tooltip lists the blob's position, size and area, one value per
                            // line, followed by a hint text about double-clicking.
                            rect.ToolTip = $"X:{blob.Left}{System.Environment.NewLine}Y:{blob.Top}{System.Environment.NewLine}W:{blob.Width}{System.Environment.NewLine}H:{blob.Height}{System.Environment.NewLine}A:{blob.Area}{System.Environment.NewLine}ダブルクリックで画像をクリップボードにコピー";

                            // A new WPF shape starts at full opacity, so a box only drops to 0.3
                            // after the pointer has entered and left it once.
                            rect.MouseEnter += (o, e) => rect.Opacity = 0.8;
                            rect.MouseLeave += (o, e) => rect.Opacity = 0.3;
                        }
                    }

                    // The summary tooltip stays null when no blob was found. The Max and Min calls
                    // below would throw on an empty list, and this check keeps them from running.
                    if (blobs.Any())
                    {
                        var mm = Properties.Resources.SegmentationPredictionDetailToolTipDisplayUnit;

                        // Width is taken as the longer side of each blob. The resource unit string
                        // is inserted between each label and its number, and the lines are joined
                        // with the platform newline.
                        toolTip = _localizer.GetValue<string>("SegmentationPredictionDetailToolTipMaxWidth") + mm + blobs.Max(blob => Math.Max(blob.Width, blob.Height));
                        toolTip += System.Environment.NewLine + _localizer.GetValue<string>("SegmentationPredictionDetailToolTipMinWidth") + mm + blobs.Min(blob => Math.Max(blob.Width, blob.Height));
                        toolTip += System.Environment.NewLine + _localizer.GetValue<string>("SegmentationPredictionDetailToolTipMaxArea") + mm + blobs.Max(blob => blob.Area);
                        toolTip += System.Environment.NewLine + _localizer.GetValue<string>("SegmentationPredictionDetailToolTipMinArea") + mm + blobs.Min(blob => blob.Area);
                    }

                    SegmentationPredictionDetailInfomationToolTipText = toolTip;

                    // The detect flag is refreshed only after the status, blob list and tooltip
                    // have all been set.
                    UpdateDetectFlagStatus();
                }
            }
            finally
            {
                // The null-conditional dispose also runs when the heatmap or blob calls throw.
                imagePaths?.Dispose();
            }
        }

        #endregion

        #region Classification

        private void SetClassificationDetail()
        {
            // The prediction is forwarded only while predictions are being displayed. Otherwise
            // null is passed together with the task data, so the classification canvas gets no
            // predicted boxes.
            if (IsDisplayPredictResult)
            {
                ClassificationCanvas.SetPredictedClassedBoundingBoxes(EditImage.PredictionData, EditImage.TaskData);
            }
            else
            {
                ClassificationCanvas.SetPredictedClassedBoundingBoxes(null, EditImage.TaskData);
            }
        }

        #endregion

        #region Ocr

        private void SetTextDetectionDetail(TextDetectionPredictionData predictionData)
        {
            var recognizedTextCount = 0;

            // Earlier overlays are removed first, so each call shows only this prediction's boxes.
            HighLightingCanvas.Children.Clear();

            var items = new List<object>();
            foreach (var region in predictionData.Regions)
            {
                // The count adds up the items of every region, so it matches the number of rows
                // added to the list.
                recognizedTextCount += region.Items.Count;

                foreach (var item in region.Items)
                {
                    // Each recognized item becomes an anonymous row for the list view.
                    // OriginalText is left empty when it equals the recognized text, so only texts
                    // that differ show a value.
                    items.Add(new
                    {
                        item.Text,
                        X = item.Rect.X,
                        Y = item.Rect.Y,
                        Width = item.Rect.Width,
                        Height = item.Rect.Height,
                        item.Score,
                        OriginalText = item.Text == item.OriginalText ? "" : item.OriginalText
                    });

                    // One violet box per item is placed on the highlighting canvas, with the
                    // recognized text as its label.
                    var rect = new BoundingBoxRectangleLight();
                    rect.BoundingBoxBorderColor = Colors.BlueViolet;
                    rect.BoundingBox = item;
                    rect.BoundingBoxText = item.Text;
                    HighLightingCanvas.Children.Add(rect);
                }
            }

            DetectedTextListView.ItemsSource = items;

            DetectedTextCountTextBox.Text = recognizedTextCount.ToString();
        }

        #endregion

        #region Segmentation

        private void CancelSuperPixelPrediction()
        {
            // The token source is cancelled before it is disposed, and the field is then set to
            // null, so a repeated call skips this block.
            if (CancellationTokenSourceForSuperPixel != null)
            {
                CancellationTokenSourceForSuperPixel.Cancel();
                CancellationTokenSourceForSuperPixel.Dispose();
            }

            CancellationTokenSourceForSuperPixel = null;

            WaitingCircle.Visibility = Visibility.Collapsed;
            SuperPixelButton.Background = Brushes.Transparent;
            SuperPixelParameterStackPanel.Visibility = Visibility.Visible;
            SuperPixelCancelStackPanel.Visibility = Visibility.Collapsed;
            Fill.Visibility = Visibility.Visible;
            Line.Visibility = Visibility.Visible;

            // The UI controls above are always reset. The image canvases and the SuperPixel mode
            // are only restored when the painting mode is Idling, so any other mode is left as it
            // is.
            if (PaintingCanvas.PaintingMode != PaintingModes.Idling)
            {
                return;
            }

            ImageSwitchingCanvas.Visibility = Visibility.Visible;
            ContourMaskImageCanvas.Visibility = Visibility.Visible;
            PaintingCanvas.PaintingMode = PaintingModes.SuperPixel;
        }

        private void UpdateSuperPixelParameter()
        {
            // Each parameter is clamped into a fixed range before use: RegionSize 10 to 200, Ruler
            // 0.1 to 10, NumIterations 1 to 100 and MinElementSize 1 to 100. For example, a
            // RegionSize of 250 is written back as 200 and a Ruler of 0 as 0.1.
            var regionSize = Math.Max(Math.Min(SuperPixelParameter.RegionSize, 200), 10);
            SuperPixelParameter.RegionSize = regionSize;
            var ruler = Math.Max(Math.Min(SuperPixelParameter.Ruler, 10.0f), 0.1f);
            SuperPixelParameter.Ruler = ruler;
            var numIterations = Math.Max(Math.Min(SuperPixelParameter.NumIterations, 100), 1);
            SuperPixelParameter.NumIterations = numIterations;
            var minElementSize = Math.Max(Math.Min(SuperPixelParameter.MinElementSize, 100), 1);
            SuperPixelParameter.MinElementSize = minElementSize;

            // The same object is assigned back through null, so a setter that skips equal values
            // still sees two changes and the clamped values reach anything listening to the
            // property.
            var tmpSuperPixelParameterControl = SuperPixelParameter;
            SuperPixelParameter = null;

            SuperPixelParameter = tmpSuperPixelParameterControl;
        }

        private ISuperPixel CreateSuperPixel()
        {
            try
            {
                // Parameters are clamped before they are read, so the super-pixel call only
                // receives values inside the ranges above.
                UpdateSuperPixelParameter();

                switch (EditImage)
                {
                    // Only a dataset image of a segmentation task produces a super pixel. Any
                    // other EditImage falls through to return null.
                    case IDatasetImage { TaskType: TaskType.Segmentation }:
                        using (var imageCore = EditImage.LoadImage())
                        {
                            var regionSize = SuperPixelParameter.RegionSize;
                            var ruler = SuperPixelParameter.Ruler;
                            var numIterations = SuperPixelParameter.NumIterations;
                            var minElementSize = SuperPixelParameter.MinElementSize;

                            // Large images are scaled down to about four million pixels. A
                            // 4000x2000 image (8,000,000 pixels) gives a ratio of 0.5, and any
                            // image at or below the limit gets 1.0, so it is never scaled up.
                            const int maxPixelSize = 4000 * 1000;
                            var resizeRatio = Math.Min((double)maxPixelSize / (imageCore.Width * imageCore.Height), 1.0);

                            return imageCore.CreateSuperPixel(regionSize, ruler, numIterations, minElementSize, resizeRatio);
                        }
                }

                return null;
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown unchanged, so callers still receive the
                // original exception.
                LogManager.Logger.Error("Failed to create super pixel.", ex);
                throw;
            }
        }

        #endregion

        #region Painting

        private void ScrollWheelViewer_ScaleChanged(object sender, EventArgs e)
        {
            var scrollViewer = ((ScrollWheelViewer)sender).ScrollViewer;

            // The canvases switch to full resolution as soon as the zoomed extent is larger than
            // the small image in either direction.
            var isOriginalSize = scrollViewer.ExtentWidth > OriginalImage.SmallImageSize.Width
                || scrollViewer.ExtentHeight > OriginalImage.SmallImageSize.Height;

            if (isOriginalSize)
            {
                OriginalImage.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
                AnnotationImage.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
                settingImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
                ScoreMapImage.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
                PredictionImage.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
                ContourMaskImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
                HeatmapImage.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
                roiImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
                finalImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
            }
            else
            {
                OriginalImage.ChangeImageSizeType(ImageCanvas.ImageSizeType.Small);
                AnnotationImage.ChangeImageSizeType(ImageCanvas.ImageSizeType.Small);
                settingImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Small);
                ScoreMapImage.ChangeImageSizeType(ImageCanvas.ImageSizeType.Small);
                PredictionImage.ChangeImageSizeType(ImageCanvas.ImageSizeType.Small);
                ContourMaskImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Small);
                HeatmapImage.ChangeImageSizeType(ImageCanvas.ImageSizeType.Small);
                roiImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Small);
                finalImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
            }

            // Only the canvas used by the current task type gets the new scale. For segmentation
            // and anomaly detection the painted layer also follows the size switch chosen above.
            switch (TaskType)
            {
                case TaskType.Classification:
                    ClassificationCanvas.CanvasScale = ScrollWheelViewer.Scale;
                    break;
                case TaskType.Segmentation:
                case TaskType.AnomalyDetection:
                    PaintingCanvas.CanvasScale = ScrollWheelViewer.Scale;
                    if (isOriginalSize)
                    {
                        PaintingCanvas.PaintedImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
                    }
                    else
                    {
                        PaintingCanvas.PaintedImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Small);
                    }
                    break;
            }

            // Elements that depend on scale are refreshed last, after every canvas has its new
            // size type and scale.
            UpdateScaleDependentElements();
        }

        private void UndoButton_Click(object sender, RoutedEventArgs e)
        {
            // Undo and redo act on PaintingCanvas's own history, and like the tool handlers they
            // end with ForceFocus on the painting canvas.
            PaintingCanvas.UndoPainting();
            PaintingCanvas.ForceFocus();
        }

        private void RedoButton_Click(object sender, RoutedEventArgs e)
        {
            PaintingCanvas.RedoPainting();
            PaintingCanvas.ForceFocus();
        }

        private void PaintButton_Click(object sender, RoutedEventArgs e)
        {
            // Each tool handler sets the painting mode and, in most cases, the icon shown for the
            // selected tool.
            PaintingCanvas.PaintingMode = PaintingModes.Paint;
            SelectedSegmentationToolImage = PaintButtonImage.Source;
            PaintingCanvas.ForceFocus();
        }

        private void EraseButton_Click(object sender, RoutedEventArgs e)
        {
            PaintingCanvas.PaintingMode = PaintingModes.Erase;
            SelectedSegmentationToolImage = EraseButtonImage.Source;
            PaintingCanvas.ForceFocus();
        }

        private void PaintFillButton_Click(object sender, RoutedEventArgs e)
        {
            PaintingCanvas.PaintingMode = PaintingModes.PaintFill;
            PaintingCanvas.ForceFocus();
        }

        private void EraseFillButton_Click(object sender, RoutedEventArgs e)
        {
            PaintingCanvas.PaintingMode = PaintingModes.EraseFill;
            SelectedSegmentationToolImage = EraseFillButtonImage.Source;
            PaintingCanvas.ForceFocus();
        }

        private void EraseBlobButton_Click(object sender, RoutedEventArgs e)
        {
            PaintingCanvas.PaintingMode = PaintingModes.EraseBlob;
            SelectedSegmentationToolImage = EraseBlobButtonImage.Source;
            PaintingCanvas.ForceFocus();
        }

        private void SuperPixelButton_Click(object sender, RoutedEventArgs e)
        {
            // No super-pixel work starts while the mode is Idling, which is the state in which the
            // cancel handler below acts.
            if (PaintingCanvas.PaintingMode == PaintingModes.Idling)
            {
                return;
            }

            PaintingCanvas.PaintingMode = PaintingModes.SuperPixel;
            SelectedSegmentationToolImage = SuperPixelButtonImage.Source;
            PaintingCanvas.ForceFocus();

            // A new super-pixel prediction runs only when the parameters have changed or no super
            // pixel exists yet. Otherwise the existing one is reused.
            if (IsSuperPixelParameterChanged || PaintingCanvas.SuperPixel == null)
            {
                PredictSuperPixel();
            }
        }

        private void SuperPixelCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling only acts in the Idling mode, matching the guard in the super-pixel
            // button handler.
            if (PaintingCanvas.PaintingMode != PaintingModes.Idling)
            {
                return;
            }

            CancelSuperPixelPrediction();
        }

        private void FillButton_Click(object sender, RoutedEventArgs e)
        {
            PaintingCanvas.PaintingMode = PaintingModes.Fill;
            SelectedSegmentationToolImage = FillButtonImage.Source;
            PaintingCanvas.ForceFocus();
        }

        /// <summary>
        /// Does the same as the fill button, for the menu entry.
        /// </summary>
        private void FillMenuItem_Click(object sender, RoutedEventArgs e)
        {
            PaintingCanvas.PaintingMode = PaintingModes.Fill;
            SelectedSegmentationToolImage = FillButtonImage.Source;
            PaintingCanvas.ForceFocus();
        }

        private void FillAutoButton_Click(object sender, RoutedEventArgs e)
        {
            PaintingCanvas.PaintingMode = PaintingModes.FillAuto;
            SelectedSegmentationToolImage = FillAutoButtonImage.Source;
            PaintingCanvas.ForceFocus();
        }

        private void InverseButton_Click(object sender, RoutedEventArgs e)
        {
            PaintingCanvas.InversePainting();
            PaintingCanvas.ForceFocus();
        }

        private void LoadPaintingButton_Click(object sender, RoutedEventArgs e)
        {
            var title = (string)FindResource("LoadPaintingImageTitle");

            using (var dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.Title = title;
                dialog.Multiselect = false;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Multiselect is off, so FileNames holds the single chosen file and First
                    // picks it.
                    var fileName = new List<string>(dialog.FileNames).First();
                    PaintingCanvas.AddPainting(fileName);
                }
            }

            PaintingCanvas.ForceFocus();
        }

        private void ClearPaintingButton_Click(object sender, RoutedEventArgs e)
        {
            PaintingCanvas.ClearPainting(false);
            PaintingCanvas.ForceFocus();
        }

        private void AddPredictionPaintingButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a segmentation prediction can be added. Its score map is thresholded with the
            // task threshold, handed to AddPainting and then disposed by the using block.
            if (EditImage.PredictionData != null && EditImage.PredictionData is SegmentationPredictionData predictionData)
            {
                using (var scoreMapImage = predictionData.LoadScoreMapImage())
                {
                    var processingParameters = (SegmentationProcessingParameters)EditImage.TaskData.ProcessingParameters;
                    scoreMapImage.Threshold(processingParameters.Threshold, false);
                    PaintingCanvas.AddPainting(scoreMapImage);
                }
            }

            PaintingCanvas.ForceFocus();
        }

        private void PenSizeComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Only a positive integer is accepted as pen size. Any other text, for example "0" or
            // "abc", leaves the pen size unchanged and puts the canvas's optimal pen size back
            // into the box.
            if (int.TryParse(PenSizeComboBox.Text, out var penSize) && penSize > 0)
            {
                PaintingCanvas.PenSize = penSize;
                return;
            }

            PenSizeComboBox.Text = PaintingCanvas.GetOptimalPenSize().ToString();
        }

        private void PenColorButton_Click(object sender, RoutedEventArgs e)
        {
            var currentColor = ColorConverter.ToMediaColor(EditImage.TaskData.AnnotationColor);

            var parameters = new DialogParameters();
            parameters.Add("SelectedColor", currentColor);

            // The current annotation colour is passed to the Prism colour picker dialog, and
            // nothing changes unless the dialog returns OK.
            var result = Prism.DialogServices.ShowDialog("ColorPickerDialog", parameters);

            if (result.Result != ButtonResult.OK)
            {
                return;
            }

            var selectedColor = result.Parameters.GetValue<Color>("SelectedColor");

            // Pure black is replaced by the nearly identical 1,1,1, so the pen colour is never
            // exactly Colors.Black.
            if (selectedColor == Colors.Black)
            {
                selectedColor = Color.FromArgb(255, 1, 1, 1);
            }

            // The new colour is written to the pen, to the task's annotation colour and to the
            // swatch ellipse before the annotation colours are refreshed.
            PaintingCanvas.PenColor = selectedColor;
            EditImage.TaskData.AnnotationColor = ColorConverter.ToDrawingColor(selectedColor);

            PenColorEllipse.Fill = new SolidColorBrush(selectedColor);
            UpdateAnnotationColors();

            // An existing super pixel gets its contour mask rebuilt in the new colour, so the
            // outline matches the pen.
            if (PaintingCanvas.SuperPixel != null)
            {
                ContourMaskImage = PaintingCanvas.SuperPixel.CreateColorContourMaskImage(EditImage.TaskData.AnnotationColor);
            }
        }

        #endregion

        #region Class

        private void SetClassList(IDictionary<ClassData, System.Drawing.Color> classColors, ClassData selectedClass)
        {
            // A new map is built on each call from the given colours, and the unknown class is
            // added with its fixed colour. Dictionary.Add throws if the unknown class is already
            // among the keys.
            _classColorMap = new Dictionary<ClassData, System.Drawing.Color>();

            foreach (var classColor in classColors)
            {
                _classColorMap.Add(classColor.Key, classColor.Value);
            }

            _classColorMap.Add(_unknownClass, TaskColor.UnknownColor);

            // A requested class missing from the task's class list falls back to the first key of
            // the map. The unknown class is kept even though it is not in the list, and a null
            // request is checked against the list the same way.
            if (selectedClass == null)
            {
                if (!EditImage.TaskData.ClassList.Contains(selectedClass))
                {
                    selectedClass = _classColorMap.Keys.First();
                }
            }
            else if (!selectedClass.IsUnknownClass && !EditImage.TaskData.ClassList.Contains(selectedClass))
            {
                selectedClass = _classColorMap.Keys.First();
            }

            // The combo box lists class names rather than ClassData objects, so the selection is
            // made by name.
            ClassComboBox.ItemsSource = _classColorMap.Keys.ToList().ConvertAll(x => x.ClassName);
            ClassComboBox.SelectedItem = selectedClass.ClassName;

            UpdateAnnotationColors();

            // The pending selection is cleared before Escape is processed, after the colours have
            // been updated for the new list.
            _pendingClassSelection = null;
            ProcessKey(Key.Escape);
        }

        /// <summary>
        /// Setting the colours also pushes them to the classification canvas, so the two stay in
        /// step.
        /// </summary>
        private IReadOnlyDictionary<ClassData, System.Drawing.Color> ClassColors
        {
            get
            {
                return _classColors;
            }
            set
            {
                _classColors = value;
                ClassificationCanvas.SetClassColors(_classColors);
            }
        }

        private ClassData SelectedClass
        {
            get
            {
                return _selectedClass;
            }
            set
            {
                // The classification canvas is updated first. A null value leaves the edit, delete
                // and colour buttons in their previous state.
                _selectedClass = value;
                ClassificationCanvas.SelectedClass = _selectedClass;

                if (_selectedClass != null)
                {
                    // The unknown class, and any class while IsLimitedEdit is set, cannot be
                    // renamed, deleted or recoloured.
                    if (_selectedClass.IsUnknownClass || IsLimitedEdit)
                    {
                        ClassNameEditButton.IsEnabled = false;
                        ClassDeleteButton.IsEnabled = false;
                        ClassColorChangeButton.IsEnabled = false;
                    }
                    else
                    {
                        ClassNameEditButton.IsEnabled = true;
                        ClassDeleteButton.IsEnabled = true;
                        ClassColorChangeButton.IsEnabled = true;
                    }
                }

                if (_selectedClass == null)
                {
                    CursorClassNameText.Text = _noClassText;
                }
                else
                {
                    CursorClassNameText.Text = _selectedClass.ClassName;
                }

                // The cursor border and the swatch are only recoloured when the class has an entry
                // in _classColorMap. Otherwise they keep their previous brush.
                if (SelectedClass != null && _classColorMap.ContainsKey(SelectedClass))
                {
                    var brush = new SolidColorBrush(ColorConverter.ToMediaColor(_classColorMap[SelectedClass]));
                    CursorImage.BorderBrush = brush;
                    ClassColorRectangle.Fill = brush;
                }
            }
        }

        #endregion
    }
}
