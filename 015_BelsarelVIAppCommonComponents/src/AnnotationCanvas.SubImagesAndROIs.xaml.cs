/*
 * Three async UI routines of the annotation canvas each do heavy image work on a thread-pool task
 * and then update WPF elements on the UI thread. One draws the stored sub-image over a clone of
 * the background image, one runs superpixel segmentation under a cancellation source while
 * swapping panels and painting mode, and one builds ROI outlines, a scaled navigation overview and
 * a thumbnail list for a set of bounding boxes. The sub-image and thumbnail workers read clones of
 * BackgroundImage that are disposed in finally blocks. All three are async void, so callers cannot
 * await them and overlapping calls can interleave.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Belsarel.VI.App.Common.Components
{
    public partial class AnnotationCanvas : UserControl, INotifyPropertyChanged, IDisposable
    {
        private async void UpdateSubImageCanvas()
        {
            // File.Exists returns false for a null path, so a missing EditImage or sub-image path
            // also takes the else branch, which clears the sub-image view.
            if (File.Exists(this.EditImage?.SubImageFilePath) && this.BackgroundImage != null)
            {
                // HasSubImage stays false while loading and becomes true only if the worker task
                // finishes without throwing.
                this.HasSubImage = false;
                // Path, position and a background clone are captured before the await, so the
                // worker keeps using these values even if EditImage or BackgroundImage change
                // meanwhile.
                var subImageFilePath = this.EditImage.SubImageFilePath;
                var positionBoundingBox = this.EditImage.SubImagePosition;
                var backgroundImageClone = this.BackgroundImage.Clone();
                try
                {
                    BitmapImage subImage = null;
                    ImageSource canvasImage = null;
                    try
                    {
                        await Task.Run(() =>
                        {
                            subImage = new BitmapImage();
                            subImage.BeginInit();
                            subImage.UriSource = new Uri(subImageFilePath, UriKind.RelativeOrAbsolute);
                            subImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                            // OnLoad reads the whole file during EndInit, so the file is not held
                            // open, and Freeze lets the bitmap created on the worker be drawn and
                            // used elsewhere.
                            subImage.CacheOption = BitmapCacheOption.OnLoad;
                            subImage.EndInit();
                            subImage.Freeze();

                            var backgroundSource = backgroundImageClone.ToBitmapSource();
                            var drawingGroup = new DrawingGroup();

                            using (var dc = drawingGroup.Open())
                            {
                                // The background fills a rectangle of ImageSize, so the composite
                                // uses image-pixel coordinates, and the sub-image rectangle below
                                // is placed in the same space.
                                dc.DrawRectangle(new ImageBrush(backgroundSource), null, new System.Windows.Rect(0, 0, this.ImageSize.Width, this.ImageSize.Height));

                                if (positionBoundingBox != null)
                                {
                                    var size = positionBoundingBox.Rect;
                                    if (this.PositionRotation)
                                    {
                                        // With PositionRotation the width and height are swapped
                                        // about the same center. Example: X=10, Y=20, W=100, H=40
                                        // becomes X=40, Y=-10, W=40, H=100; the center stays at
                                        // (60,40). Odd differences are halved with integer
                                        // division.
                                        size = new System.Drawing.Rectangle(size.X + (size.Width - size.Height) / 2, size.Y + (size.Height - size.Width) / 2, size.Height, size.Width);
                                    }

                                    // The stored box gives the top-left corner and the size.
                                    int x = size.X;
                                    int y = size.Y;
                                    var subImageRect = new System.Windows.Rect(x, y, size.Width, size.Height);

                                    dc.DrawImage(subImage, subImageRect);
                                }
                            }

                            var drawingImage = new DrawingImage(drawingGroup);
                            RenderOptions.SetBitmapScalingMode(drawingImage, BitmapScalingMode.LowQuality);
                            // The drawing image is frozen so the UI thread can use it after the
                            // task returns it.
                            drawingImage.Freeze();

                            canvasImage = drawingImage;
                        });
                        // Not reached if the task throws; that exception leaves the async void
                        // method after the finally blocks run.
                        this.HasSubImage = true;
                    }
                    finally
                    {
                        // Runs even on failure. canvasImage is then still null, so the previous
                        // sub-image is replaced by an empty Image.
                        this.subImageCanvas.Content = new System.Windows.Controls.Image { Source = canvasImage };
                    }
                }
                finally
                {
                    // The clone is disposed only after the worker has finished or failed.
                    backgroundImageClone?.Dispose();
                }
            }
            else
            {
                this.HasSubImage = false;
                this.subImageCanvas.Content = null;
            }
        }

        /// <summary>
        /// Runs superpixel calculation off the UI thread, shows a waiting state with a Cancel panel
        /// while it runs, then publishes the contour mask and restores the panels.
        /// </summary>
        async void SuperPixelSegmentationAsync()
        {
            // Cancelling and replacing the source makes any earlier run see its token cancelled,
            // and its finally block skips cleanup because the field no longer holds its own
            // source.
            this.CancellationTokenSource?.Cancel();
            this.CancellationTokenSource?.Dispose();
            this.CancellationTokenSource = new CancellationTokenSource();
            // Kept locally so the finally block clears the field only when no later request has
            // replaced it with a newer source.
            var tokenSource = this.CancellationTokenSource;
            CancellationToken token = tokenSource.Token;

            // Waiting state: spinner shown, parameter panel swapped for the cancel panel, Fill and
            // Line tools hidden.
            WaitingCircle.Visibility = Visibility.Visible;
            this.SuperPixelButton.Background = Brushes.White;

            this.SuperPixelParameterStackPanel.Visibility = Visibility.Hidden;
            this.SuperPixelCancelStackPanel.Visibility = Visibility.Visible;
            Fill.Visibility = Visibility.Hidden;
            Line.Visibility = Visibility.Hidden;
            // Superpixel painting is parked at Idling while the result is missing. It is switched
            // back only if the mode is still Idling when the run ends, so a mode picked meanwhile
            // is kept.
            if (this.CalculationTarget.PaintingMode == PaintingModes.SuperPixel)
            {
                this.CalculationTarget.PaintingMode = PaintingModes.Idling;
            }

            try
            {
                // If the token is already cancelled, Task.Run throws TaskCanceledException. The
                // catch below only logs it and any other error, because an exception escaping an
                // async void method is rethrown on the UI thread.
                await Task.Run(() =>
                {
                    // The calculation runs before the token is checked, so a run cancelled during
                    // the calculation still computes and then discards its result.
                    var superPixel = this.CalculateUndefinedSuperPixel();
                    try
                    {
                        // A null result or a cancelled token ends the run after disposing the
                        // result; the finally block below then restores the UI.
                        if (superPixel == null || token.IsCancellationRequested)
                        {
                            superPixel?.Dispose();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("スーパーピクセルキャンセル異常。", ex);
                        return;
                    }

                    if (this.EditImage == null)
                    {
                        return;
                    }

                    // The contour mask is built on the worker with the task's annotation color, so
                    // only the assignment reaches the UI thread.
                    var colorContourMaskImage = superPixel.CreateColorContourMaskImage(this.EditImage!.TaskData.AnnotationColor);
#pragma warning disable CS8602
                    // The result is stored and the parameter-changed flag cleared on the worker,
                    // before the UI update runs.
                    this.CalculationTarget.SuperPixel = superPixel;
                    this.IsSuperPixelParameterChanged = false;

                    // Invoke blocks the worker until the UI update completes, so the task ends
                    // only after the mask is shown.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.ContourMaskImage = colorContourMaskImage;
                        WaitingCircle.Visibility = Visibility.Hidden;
                        this.SuperPixelButton.Background = Brushes.Transparent;

                        this.SuperPixelParameterStackPanel.Visibility = Visibility.Visible;
                        this.SuperPixelCancelStackPanel.Visibility = Visibility.Hidden;
                        if (this.CalculationTarget.PaintingMode == PaintingModes.Idling)
                        {
                            Fill.Visibility = Visibility.Visible;
                            Line.Visibility = Visibility.Visible;
                            this.CalculationTarget.PaintingMode = PaintingModes.SuperPixel;
                        }
#pragma warning restore CS8602
                    });
                }, token);
            }
            catch (Exception ex)
            {
                // Cancellation and calculation errors are logged and not rethrown.
                LogManager.Logger.Error("スーパーピクセル処理異常。", ex);
            }
            finally
            {
                // While the source is still this run's own, the run releases it and leaves the
                // waiting state as the Cancel button does. This also covers an empty or failed run
                // and a missing EditImage, where no result reached the UI.
                if (this.CancellationTokenSource == tokenSource)
                {
                    this.CancelSuperPixelPrediction();
                }
            }
        }

        /// <summary>
        /// Rebuilds all ROI display state for the given boxes. Null, empty or one box covering the
        /// whole image hides navigation and the thumbnail expander; otherwise each box gets an
        /// outline, a navigation rectangle and a thumbnail.
        /// </summary>
        private async void SetROIBackgroundImageAsync(IReadOnlyList<IBoundingBox>? rois = null, IBoundingBox? selectedROI = null)
        {
            // Elements from the previous call are removed before new ones are added.
            this.NavigateROIsCanvas.Children.Clear();
            this.ROIRegionMarginCanvas.Children.Clear();
            this.ROIImageListCnavas.Children.Clear();

            // Passing no selectedROI clears the current selection; a given one is applied only at
            // the end, after the mappings are rebuilt.
            if (this.SelectedROI != null && selectedROI == null)
            {
                this.SelectedROI = null;
            }

            // Keys are the boxes themselves; a box that compares equal to an earlier one makes Add
            // throw.
            this.roiNavigationMapping = new Dictionary<IBoundingBox, KeyValuePair<Rectangle, Rectangle>>();
            this.roiImageMapping = new Dictionary<IBoundingBox, Border>();

            this.ROIImage = null;

            bool isFullImageRoi = false;
            // Example: ImageSize 640x480 and a single box at (0,0) sized 640x480 with angle 0
            // counts as the full image, so no navigation is shown.
            if (rois != null && rois.Count == 1)
            {
                var roi = rois[0];
                if (roi.Angle == 0 && roi.Rect.Width == this.ImageSize.Width && roi.Rect.Height == this.ImageSize.Height &&
                    roi.Rect.X == 0 && roi.Rect.Y == 0)
                {
                    isFullImageRoi = true;
                }
            }

            if (rois != null && rois.Any() && !isFullImageRoi)
            {
                this.ROIImageCanvas.Visibility = Visibility.Visible;
                this.ROIImage = this.BackgroundImage.CreateROIMaskImage(rois);

                this.NextROIFocusButton.Visibility = Visibility.Visible;
                this.BackROIFocusButton.Visibility = Visibility.Visible;
                this.NavigateROIsCanvas.Visibility = Visibility.Visible;
                // One scale serves both axes, so shapes keep their aspect. Example: navigation
                // width 200 and image width 1000 give 0.2; a box at X=500, width 100 appears at
                // left 100, width 20.
                var scale = this.ImageNavigateCanvas.Width / this.ImageSize.Width;
                foreach (var roi in rois)
                {
                    var nRect = new Rectangle()
                    {
                        Width = scale * roi.Rect.Width,
                        Height = scale * roi.Rect.Height
                    };

                    // The outline is drawn at full image coordinates on the margin canvas with a
                    // half-transparent white stroke.
                    var bmp = new Rectangle()
                    {
                        Width = roi.Rect.Width,
                        Height = roi.Rect.Height,
                        Stroke = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255)),
                        StrokeThickness = 2.0,
                    };

                    // The pair holds the full-size outline as Key and the navigation rectangle as
                    // Value.
                    this.roiNavigationMapping.Add(roi, new KeyValuePair<Rectangle, Rectangle>(bmp, nRect));

                    this.NavigateROIsCanvas.Children.Add(nRect);
                    Canvas.SetLeft(nRect, roi.Rect.X * scale);
                    Canvas.SetTop(nRect, roi.Rect.Y * scale);

                    // Both rectangles rotate about their own center by the box angle, matching how
                    // the box is placed on the image.
                    nRect.RenderTransform = new RotateTransform
                    {
                        Angle = roi.Angle,
                        CenterX = nRect.Width / 2.0,
                        CenterY = nRect.Height / 2.0,
                    };

                    this.ROIRegionMarginCanvas.Children.Add(bmp);
                    Canvas.SetLeft(bmp, roi.Rect.X);
                    Canvas.SetTop(bmp, roi.Rect.Y);
                    bmp.RenderTransform = new RotateTransform
                    {
                        Angle = roi.Angle,
                        CenterX = bmp.Width / 2.0,
                        CenterY = bmp.Height / 2.0,
                    };

                    nRect.ToolTip = "P (" + roi.Rect.X + "," + roi.Rect.Y + ")  S (" + roi.Rect.Width + "," + roi.Rect.Height + ")  A (" + roi.Angle + "°)";

                    // These local handlers capture this iteration's nRect and roi, so each
                    // rectangle highlights and selects its own box.
                    void onRegionMouseEnter(object o, MouseEventArgs e)
                    {
                        // Hovering hides the ROI mask and brightens the rectangle; leaving shows
                        // the mask again and dims it to 0.3.
                        this.SetROIMaskVisibility(false);
                        nRect.Opacity = 0.8;
                    }

                    void onRegionMouseLeave(object o, MouseEventArgs e)
                    {
                        this.SetROIMaskVisibility(true);
                        nRect.Opacity = 0.3;
                    }

                    nRect.MouseEnter += onRegionMouseEnter;
                    nRect.MouseLeave += onRegionMouseLeave;

                    void roiSelect(object o, MouseButtonEventArgs e)
                    {
                        this.SelectedROI = roi;
                    }

                    nRect.MouseLeftButtonUp += roiSelect;
                }

                // Thumbnails are cut from a background clone on the worker; the clone is disposed
                // in the finally block.
                var roiImages = new List<IImage>();
                var image = this.BackgroundImage?.Clone();
                try
                {
                    await Task.Run(() =>
                    {
                        foreach (var roi in rois)
                        {
                            var region = new System.Drawing.Size(roi.Rect.Width, roi.Rect.Height);
                            // The longer side becomes 150 and the shorter side is scaled with
                            // integer division but kept at least 1. Example: 300x100 gives 150x50,
                            // 10x4000 gives 1x150, and a square gives 150x150.
                            int nW = 150;
                            int nH = 150;
                            if (region.Width > region.Height)
                            {
                                nH = Math.Max(150 * region.Height / region.Width, 1);
                            }
                            else
                            {
                                nW = Math.Max(150 * region.Width / region.Height, 1);
                            }

                            // The negative angle undoes the box rotation so the thumbnail is
                            // upright; the crop is disposed once the resized copy exists.
                            using var cropRotatedImage = image.CropRotatedRect(roi.Rect.X, roi.Rect.Y, roi.Rect.Width, roi.Rect.Height, -roi.Angle);
                            var resizedImage = cropRotatedImage.CreateResizedImage(nW, nH, Belsarel.VI.Core.Data.ResizeMode.CropToAspect);
                            // Thumbnails are added in the order of rois, so index i below pairs
                            // each image with rois[i].
                            roiImages.Add(resizedImage);
                        }
                    });
                }
                finally
                {
                    image?.Dispose();
                }

                // Cleared again after the await so elements added during the wait do not stay
                // beside the new list.
                this.roiImageMapping.Clear();
                this.ROIImageListCnavas.Children.Clear();
                for (int i = 0; i < roiImages.Count; i++)
                {
                    var roiImage = roiImages[i];

                    var roi = rois[i];
                    var imageBox = new Border();
                    imageBox.MouseLeftButtonUp += (o, e) =>
                    {
                        this.SelectedROI = roi;
                    };

                    var grid = new Grid();
                    var uiImage = new System.Windows.Controls.Image();
                    var tb = new TextBlock
                    {
                        Text = "W " + roi.Rect.Width + " : H " + roi.Rect.Height,
                        FontSize = 8
                    };

                    uiImage.Stretch = Stretch.Uniform;
                    uiImage.Source = BitmapSourceConverter.ToBitmapSource(roiImage);

                    imageBox.Child = grid;
                    grid.Children.Add(uiImage);
                    grid.Children.Add(tb);

                    // Only classification tasks get an overlay; detection and segmentation show
                    // the plain thumbnail.
                    switch (this.TaskType)
                    {
                        case TaskType.Classification:
                            var classRectangle = new ClassedRectangle();
                            // Size and bindings are set in Loaded; Color and Class bind to the
                            // classed region that ROIClassCanvas returns for this box.
                            classRectangle.Loaded += (o, e) =>
                            {
                                classRectangle.IsBorderVisible = false;
                                classRectangle.Opacity = 0.9;
                                classRectangle.Width = (int)imageBox.Width;
                                classRectangle.Height = (int)imageBox.Height;

                                var region = this.ROIClassCanvas.GetClassedRegion(roi);
                                var colorBind = new Binding("Color");
                                colorBind.Source = region;
                                var classBind = new Binding("Class");
                                classBind.Source = region;

#pragma warning disable CS8602
                                classRectangle.SetBinding(ClassedRectangle.ColorProperty, colorBind);
                                classRectangle.SetBinding(ClassedRectangle.ClassProperty, classBind);
#pragma warning restore CS8602
                            };
                            grid.Children.Add(classRectangle);
                            break;

                        case TaskType.Detection:
                            break;

                        case TaskType.Segmentation:
                            break;
                    }

                    this.roiImageMapping.Add(roi, imageBox);

                    this.ROIImageListCnavas.Children.Add(imageBox);
                    // These are set on every iteration with the same values; the count text uses
                    // the RegionCountText resource and the total number of boxes.
                    this.ROIExpander.IsEnabled = true;
                    this.ROIExpander.IsExpanded = true;
                    var centent = (string)this.FindResource("RegionCountText");

                    ROIInformationText.Text = centent + " : " + rois.Count;
                }
            }
            else
            {
                // No ROIs or one full-image ROI: the mask is still built from rois when a
                // background exists, and navigation is hidden.
                this.ROIImageCanvas.Visibility = Visibility.Visible;
                if (this.BackgroundImage != null)
                {
                    this.ROIImage = this.BackgroundImage.CreateROIMaskImage(rois);
                }
                else
                {
                    this.ROIImage = null;
                }

                this.NextROIFocusButton.Visibility = Visibility.Hidden;
                this.BackROIFocusButton.Visibility = Visibility.Hidden;
                this.NavigateROIsCanvas.Visibility = Visibility.Hidden;

                this.ROIExpander.IsEnabled = false;
                this.ROIExpander.IsExpanded = false;
            }

            // When the expander state differs from the state recorded by the previous call, the
            // full-image focus button is clicked and the focus canvas is refreshed on the UI
            // thread 800 ms later by a task that is not awaited.
            if (this.ROIImageCanvasLightVisibility != this.ROIExpander.IsExpanded)
            {
                this.PerformClick(this.ImageFullFocusButton);
                Task.Run(() =>
                {
                    Thread.Sleep(800);
                    this.Dispatcher.Invoke(() =>
                    {
                        this.UpdateImageFocusCanvas();
                    });
                });
            }

            // Recorded for the comparison in the next call.
            this.ROIImageCanvasLightVisibility = this.ROIExpander.IsExpanded;

            // Setting the selection after the rebuild restores a given box on top of the new
            // mappings.
            if (selectedROI != null)
            {
                this.SelectedROI = selectedROI;
            }
        }
    }
}
