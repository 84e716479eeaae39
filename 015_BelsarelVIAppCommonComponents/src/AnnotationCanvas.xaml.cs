/*
 * Hosts a stack of image canvases in one grid inside a zoomable scroll viewer, so the user can
 * paint or box-classify annotations on the current task image and see red highlight overlays for
 * annotated and predicted regions. When the selected image changes, the handlers move event
 * subscriptions from the old EditImage to the new one and play a class-change animation when the
 * task name differs. Edits raised by the painting or classing canvas are written back into the
 * image's annotation data. For segmentation-style tasks, UpdateAnnotationRegionCanvas then
 * rebuilds its overlay on a worker task, and UpdatePredictionRegionCanvas does the same from the
 * prediction score map. Each worker cancels its predecessor through its own token source and
 * applies its result on the UI thread through the Dispatcher. The detect-status text property
 * converts between localized strings and DetectStatus values, and it switches back to Detect while
 * painted regions exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Belsarel.VI.Core.Data;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Model.Background;
using Belsarel.VI.App.Common.Components.Prism;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents;
using Prism.Commands;
using Color = System.Drawing.Color;
using Point = System.Windows.Point;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// アノテーションキャンバス
    /// </summary>
    public partial class AnnotationCanvas : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region プロパティ
        /// <summary>
        /// アノテーション編集可能
        /// </summary>
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public bool IsEditable
        {
            get { return (bool) GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// アノテーション領域表示可否
        /// </summary>
        public bool IsVisibleAnnotationRegion
        {
            get { return (bool)GetValue(IsVisibleAnnotationRegionProperty); }
            set { SetValue(IsVisibleAnnotationRegionProperty, value); }
        }

        /// <summary>
        /// 推論領域表示可否
        /// </summary>
        public bool IsVisiblePredictionRegion
        {
            get { return (bool)GetValue(IsVisiblePredictionRegionProperty); }
            set { SetValue(IsVisiblePredictionRegionProperty, value); }
        }

        /// <summary>
        /// 検出ステータス
        /// </summary>
        public DetectStatus SelectedDetectStatus
        {
            // Falls back to NotDetect when there is no EditImage or when its annotation data is
            // not SegmentationAnnotationData, for example in a classification task.
            get { return (EditImage?.AnnotationData as SegmentationAnnotationData)?.DetectStatus ?? DetectStatus.NotDetect; }
        }

        /// <summary>
        /// 判定ステータステキスト
        /// </summary>
        public string SelectedDetectStatusText
        {
            get { return GetDetectStatusText(SelectedDetectStatus); }
            set
            {
                // A null value or any text that matches neither the Detect nor the Normal string
                // maps to NotDetect in GetDetectStatus.
                DetectStatus status = GetDetectStatus(value?.ToString());

                // Only segmentation-style annotation data stores a status. For other data nothing
                // is stored, but the list notification and the painted-region check below still
                // run.
                if ((EditImage?.AnnotationData as SegmentationAnnotationData) is SegmentationAnnotationData editImageAnnotationData)
                {
                    editImageAnnotationData.DetectStatus = status;
                    AnnotationStateChangedCommand?.Execute(EditImage);
                    OnPropertyChanged(nameof(SelectedDetectStatus));
                    OnPropertyChanged(nameof(SelectedDetectStatusText));
                }

                // Raised on every set, even when nothing was stored, so a bound list control
                // re-reads its items after each selection.
                OnPropertyChanged(nameof(DetectStatusTextList));
                // Leaving Detect while the painting canvas still reports an annotation region
                // shows a message and then sets the text back to Detect. The recursive set passes
                // Detect, so this branch does not run again. Example: choosing the Normal text
                // with strokes present first stores Normal, then the message appears, then Detect
                // is stored and notified.
                if (status != DetectStatus.Detect && paintingCanvas?.HasAnnotationRegion == true)
                {
                    DialogServices.ShowMessageDialog(resource.GetValue<string>("AnnotationCanvas_PaintedAnimationExistsSwitchingWillBePredicted"));

                    SelectedDetectStatusText = this.GetDetectStatusText(DetectStatus.Detect);

                    // After the revert, this clears the anomaly-detection paint-tool hiding flag.
                    IsHiddenPaintToolInAnomalyDetection = false;
                }
            }
        }
        // 判定ステータスのテクストリスト
        public IList<string> DetectStatusTextList
        {
            get { return detectStatusTextList; }
            private set
            {
                detectStatusTextList = value;
                OnPropertyChanged();
            }
        }

        // セグメンテーションタスクの描画方法をヒートマップにするか
        public bool SelectedSegmentationDrawingHeatmap
        {
            get { return selectedSegmentationDrawingHeatmap; }
            set
            {
                selectedSegmentationDrawingHeatmap = value;
                OnPropertyChanged();
                ImageNavigateChangeFrameVisibility();
                // The predict result stays displayed while either heatmap or rectangle drawing is
                // selected, and turns off only when both are off. Example: heatmap false and
                // rectangle true gives true.
                if (SelectedSegmentationDrawingHeatmap || SelectedSegmentationDrawingRectangle)
                {
                    IsDisplayPredictResult = true;
                }
                else
                {
                    IsDisplayPredictResult = false;
                }
            }
        }
        // セグメンテーションタスクの描画方法を矩形にするか
        public bool SelectedSegmentationDrawingRectangle
        {
            get { return selectedSegmentationDrawingRectangle; }
            set
            {
                selectedSegmentationDrawingRectangle = value;
                OnPropertyChanged();
                ImageNavigateChangeFrameVisibility();
                // Same rule as the heatmap setter, so the two drawing flags always decide
                // IsDisplayPredictResult together.
                if (SelectedSegmentationDrawingHeatmap || SelectedSegmentationDrawingRectangle)
                {
                    IsDisplayPredictResult = true;
                }
                else
                {
                    IsDisplayPredictResult = false;
                }
            }
        }

        /// <summary>
        /// 判定ステータスを設定するコマンド
        /// </summary>
        public DelegateCommand<DetectStatus?> SetDetectStatusCommand { get; private set; }

        /// <summary>
        /// 画像リスト
        /// </summary>
        public TaskImageViewModelList TaskImageViewModelList
        {
            get { return (TaskImageViewModelList)GetValue(TaskImageViewModelListProperty); }
            set { SetValue(TaskImageViewModelListProperty, value); }
        }

        /// <summary>
        /// ユーザカスタム
        /// </summary>
        public UserCustom UserCustom
        {
            get { return (UserCustom)GetValue(UserCustomProperty); }
            set { SetValue(UserCustomProperty, value); }
        }

        /// <summary>
        /// 超画素の設定パラメータ
        /// </summary>
        public SuperPixelParameter SuperPixelParameter
        {
            get { return superPixelParameter; }
            set
            {
                // Raises the change so bindings pick up the new instance. The
                // SuperPixelParameterUpdated handler is attached in the constructor to the
                // instance assigned there.
                superPixelParameter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 超画素の設定パラメータが変更されたか
        /// </summary>
        public bool IsSuperPixelParameterChanged { get; set; } = false;

        /// <summary>
        /// 表示領域リスト
        /// </summary>
        public List<int> ViewRegionList { get; } = new List<int>() { 20, 40, 60, 80, 100, 120, 140, 160, 180, 200 };

        /// <summary>
        /// 目盛りのリスト
        /// </summary>
        public List<float> ViewRulerList { get; } = new List<float>() { 0.1f, 0.5f , 1f, 2f, 5f, 10f };

        /// <summary>
        /// 拡大倍率リスト
        /// </summary>
        public List<int> ViewIterationList { get; } = new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

        /// <summary>
        /// 最小変化色数のリスト
        /// </summary>
        public List<int> ViewMinElementSizeList { get; } = new List<int>() { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };

        /// <summary>
        /// セグメンテーション判定時に即時検出を行うか
        /// </summary>
        // ReSharper disable once UnusedProperty.Global
        public bool IsTextDetectionAutoRun
        {
            get { return classPredictRequesting; }
            set
            {
                // Stores into classPredictRequesting and raises the change for this property name.
                classPredictRequesting = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 推論検出実行命令
        /// </summary>
        public DelegateCommand PredictRequestCommand
        {
            get { return (DelegateCommand)GetValue(PredictRequestCommandProperty); }
            set { SetValue(PredictRequestCommandProperty, value); }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AnnotationCanvas()
        {
            // Backing fields are written directly instead of through their setters, so no
            // notifications or setter side effects such as ImageNavigateChangeFrameVisibility run
            // before the XAML elements exist.
            annotationToolHiddenInAnomalyDetection = true;
            isDisplayEditCanvas = true;
            isDisplayPreprocessing = true;
            // Both opacities start at 0.6, which matches the Opacity given to subImageCanvas
            // below.
            cacheSubImageOpacity = 0.6;
            subImageOpacity = 0.6;
            isDisplayPredictResult = true;
            selectedSegmentationDrawingHeatmap = true;
            // All layer canvases are created in code, and the constructor then stacks them into
            // mainGrid itself.
            mainGrid = new Grid();
            paintingCanvas = new PaintingCanvas();
            // The annotationImageCanvas and overlayImageCanvas overlays are translucent and skip hit testing, so mouse input passes
            // through to the canvases beneath them.
            annotationImageCanvas = new ImageCanvas() { Opacity = 0.6, IsHitTestVisible = false };
            overlayImageCanvas = new ImageCanvas() { Opacity = 0.6, IsHitTestVisible = false };
            classingCanvas = new ClassingCanvas();
            backgroundImageCanvas = new ImageCanvas();
            // subImageCanvas stays hit-testable despite its opacity, unlike the two translucent
            // overlays above.
            subImageCanvas = new ImageCanvas() { Opacity = 0.6 };
            finalImageCanvas = new ImageCanvas();
            // predictionImageCanvas is explicitly hit-testable. It hosts the prediction result
            // image and the ROI canvas added below.
            predictionImageCanvas = new Canvas() { IsHitTestVisible = true };
            predictionResultImageCanvas = new ImageCanvas();
            roiCanvas = new Canvas();
            roiImageCanvas = new ImageCanvas() { Opacity = 0.7 };
            annotationRegionCanvas = new Canvas();
            imageOverlayCanvas = new Canvas() { IsHitTestVisible = false };
            settingImageCanvas = new ImageCanvas() { Opacity = 0.7 };
            contourCanvas = new Canvas() { IsHitTestVisible = false };
            contourMaskImageCanvas = new ImageCanvas() { Opacity = 0.7 };
            // -1 values, which no real image width, height or size can have, serve as the starting
            // previous values.
            previousVirtualImageWidth = -1d;
            previousVirtualImageHeight = -1d;
            previousVirtualOriginalImageSize = new System.Drawing.Size(-1, -1);
            isDisplayAnnotationBeforeEdit = true;

            InitializeComponent();
            resource = new ResourceDictionaryReader(null);
            // GetDetectStatusText returns notJudgedText for Idling, so it has to be loaded before the status
            // list and the selected status text are set below.
            notJudgedText = resource.GetValue<string>("AnnotationCanvas_NotJudged");
            // The class used for "none" is built from the same not-judged text that the status
            // list shows.
            noneCategoryClass = TaskData.GetUnknownClass(notJudgedText);

            InitializeCanvas();

            // Child order sets z-order, with later children drawn on top. The base image canvases
            // sit at the bottom, then predictionImageCanvas and the painting canvas. Next come the annotation (annotationImageCanvas)
            // and prediction (overlayImageCanvas) overlays and the classing canvas, and imageOverlayCanvas and contourCanvas go topmost.
            mainGrid.Children.Clear();
            mainGrid.Children.Add(backgroundImageCanvas);
            mainGrid.Children.Add(finalImageCanvas);
            mainGrid.Children.Add(subImageCanvas);
            // Nested canvases share their parent's slot in the z-order. The children of
            // imageOverlayCanvas are not hit-testable either, because their parent has
            // IsHitTestVisible false.
            predictionImageCanvas.Children.Add(predictionResultImageCanvas);
            predictionImageCanvas.Children.Add(roiCanvas);
            imageOverlayCanvas.Children.Add(roiImageCanvas);
            imageOverlayCanvas.Children.Add(settingImageCanvas);
            imageOverlayCanvas.Children.Add(annotationRegionCanvas);
            contourCanvas.Children.Add(contourMaskImageCanvas);
            mainGrid.Children.Add(predictionImageCanvas);
            mainGrid.Children.Add(paintingCanvas);
            mainGrid.Children.Add(annotationImageCanvas);
            mainGrid.Children.Add(overlayImageCanvas);
            mainGrid.Children.Add(classingCanvas);
            mainGrid.Children.Add(imageOverlayCanvas);
            mainGrid.Children.Add(contourCanvas);

            // The painting canvas and the classing canvas both report edits to AnnotationChanged,
            // which chooses what to do by TaskType rather than by sender.
            paintingCanvas.InternallyPenSizeChanged += PaintingCanvas_InternallyPenSizeChanged;
            paintingCanvas.PaintedImageChanged += AnnotationChanged;
            paintingCanvas.PaintedModeChanged += PaintedModeChanged;
            classingCanvas.AnnotationChanged += AnnotationChanged;
            this.classingCanvas.MouseEnter += ClassingCanvas_MouseEnter;
            this.classingCanvas.MouseLeave += ClassingCanvas_MouseLeave;
            this.classingCanvas.MouseMove += ClassingCanvas_MouseMove;

            // Making mainGrid the viewer's content makes zoom and scroll act on the whole canvas
            // stack at once.
            this.ScrollWheelViewer.ContentElement = mainGrid;
            this.ScrollWheelViewer.ScaleChanged += ScrollWheelViewer_ScaleChanged;
            this.ScrollWheelViewer.ScrollChanged += (sender, e) =>
            {
                ScrollWheelViewer_Scrolled();
            };

            UpdatePaintToolVisibility(true);

            this.CommandCircle.Visibility = Visibility.Collapsed;
            this.AnnotationCommonTool.Visibility = Visibility.Collapsed;
            // The segmentation tool image starts as the paint button's image.
            this.SelectedSegmentationToolImage = this.PaintButtonImage.Source;
            // The order here is NotDetect, Normal, Detect. GetDetectStatusText uses FindResource,
            // so these calls come after InitializeComponent has loaded the control's resources.
            this.DetectStatusTextList = new List<string>
            {
                this.GetDetectStatusText(DetectStatus.NotDetect),
                this.GetDetectStatusText(DetectStatus.Normal),
                this.GetDetectStatusText(DetectStatus.Detect)
            };
            // EditImage is still null here, so this set stores no status. It only raises
            // DetectStatusTextList and checks the new, empty painting canvas.
            this.SelectedDetectStatusText = this.GetDetectStatusText(DetectStatus.NotDetect);
            // A null argument becomes default(DetectStatus), the enum's zero value. The command
            // then goes through the SelectedDetectStatusText setter, so the painted-region revert
            // applies to it as well.
            this.SetDetectStatusCommand = new DelegateCommand<DetectStatus?>((detectStatus) =>
            {
                this.SelectedDetectStatusText = this.GetDetectStatusText(detectStatus.GetValueOrDefault());
                return;
            });

            // Raises TaskType once so bindings that depend on it are read with the constructed
            // state.
            this.OnPropertyChanged(nameof(TaskType));

            painter = new BackgroundPainter();
            // The background starts as Stripe and is written to the field, not the property. Later
            // changes come through UserSettingsChanged.
            backgroundType = BackgroundType.Stripe;

            // The contour layers stay hidden until PaintedModeChanged reports SuperPixel mode.
            contourCanvas.Visibility = Visibility.Collapsed;
            contourMaskImageCanvas.Visibility = Visibility.Collapsed;
            SuperPixelParameter = new SuperPixelParameter();
            // Any parameter update only sets IsSuperPixelParameterChanged to true. Nothing in this
            // code sets it back to false.
            SuperPixelParameter.SuperPixelParameterUpdated += SuperPixelParameter_OnSuperPixelParameterUpdated;
        }
        #endregion

        #region メソッド(private)

        /// <summary>
        /// 画像反転を考慮したRenderTransformOriginを設定
        /// </summary>
        private void SetBaseRenderTransformOrigin()
        {
            // A centered origin makes a -1 scale mirror the content in place instead of flipping
            // it around the top-left corner off screen.
            this.mainGrid.RenderTransformOrigin = new Point(0.5, 0.5);
            this.ThumbnailNavigateImage.RenderTransformOrigin = new Point(0.5, 0.5);

            // Comparing with true treats false, and null if the flag is nullable, as no flip
            // (scale 1). Example: horizontal on and vertical off give ScaleX -1 and ScaleY 1.
            int horizontalFlag = (this.IsImageHorizontalFlip == true) == true ? -1 : 1;
            int verticalFlag = (this.IsImageVerticalFlip == true) == true ? -1 : 1;
            this.mainGrid.RenderTransform = new ScaleTransform() { ScaleX = horizontalFlag, ScaleY = verticalFlag };
            // The thumbnail gets the same transform so the navigation image stays mirrored the
            // same way as the main view.
            this.ThumbnailNavigateImage.RenderTransform = new ScaleTransform() { ScaleX = horizontalFlag, ScaleY = verticalFlag };
        }

        /// <summary>
        /// クリップボードへファイル名をコピー
        /// </summary>
        private void CopyClipBoardImageFileName()
        {
            // With no image or an empty file name the clipboard is left untouched.
            if (string.IsNullOrEmpty(EditImage?.FileName))
            {
                return;
            }

            // Copies only the bare name, so a file named sample.png in any folder puts sample on
            // the clipboard.
            Clipboard.SetText(Path.GetFileNameWithoutExtension(this.EditImage.FileName));
        }

        /// <summary>
        /// 矩形アノテーション表示の場合のマウス移動時
        /// </summary>
        private void ClassingCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The position is taken relative to ScrollWheelViewer, not the zoomed canvas, so the
            // cursor image is placed in the viewer's coordinates.
            Point position = e.GetPosition(this.ScrollWheelViewer);
            ResetCursorPoint(position.X, position.Y);
        }

        /// <summary>
        /// 矩形アノテーション表示の場合にマウスキャンバス外に出た時
        /// </summary>
        private void ClassingCanvas_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The custom cursor image is shown only while the pointer is over the classing canvas.
            CursorImage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 矩形アノテーション表示の場合にマウスキャンバス内に入った時
        /// </summary>
        private void ClassingCanvas_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CursorImage.Visibility = Visibility.Visible;
            Point position = e.GetPosition(this.ScrollWheelViewer);
            // The cursor is placed on entry as well, so it does not appear at a stale spot before
            // the first move event.
            ResetCursorPoint(position.X, position.Y);
        }

        /// <summary>
        /// テキストから判定ステータスを取得します。
        /// </summary>
        /// <param name="detectStatus"></param>
        private DetectStatus GetDetectStatus(string detectStatus)
        {
            // Compares with the current localized strings. Anything else, including null and the
            // not-judged text, gives NotDetect.
            if (detectStatus == this.GetDetectStatusText(DetectStatus.Detect))
            {
                return DetectStatus.Detect;
            }
            else if (detectStatus == this.GetDetectStatusText(DetectStatus.Normal))
            {
                return DetectStatus.Normal;
            }

            return DetectStatus.NotDetect;
        }

        /// <summary>
        /// 判定ステータスからテキストを取得します。
        /// </summary>
        /// <param name="detectStatus"></param>
        /// <returns></returns>
        private string GetDetectStatusText(DetectStatus detectStatus)
        {
            // The default branch covers NotDetect and any other enum value.
            switch (detectStatus)
            {
                case DetectStatus.Detect:
                    // FindResource throws when the key is missing. Idling text comes from notJudgedText
                    // instead.
                    return (String)FindResource("AnnotationCanvas_Detected");

                case DetectStatus.Normal:
                    return (String)FindResource("AnnotationCanvas_Rejection");

                default:
                    return notJudgedText;
            }
        }
        
        #endregion

        #region イベントハンドラー
        /// <summary>
        /// アノテーションが変化した
        /// </summary>
        private void AnnotationChanged(object sender, EventArgs e)
        {
            switch (this.TaskType)
            {
                case TaskType.Classification:
                    {
                        // The sender must be a ClassingCanvas, or this cast throws.
                        ClassingCanvas classingCanvas = (ClassingCanvas)sender;
                        ClassificationAnnotationData annotationData = (ClassificationAnnotationData)this.EditImage.AnnotationData;

                        // Classes is cleared and refilled from the canvas's boxes, so deletions on
                        // the canvas are reflected as well.
                        annotationData.Classes.Clear();
                        foreach (KeyValuePair<IBoundingBox, ClassData> pair in this.classingCanvas.ClassedBoundingBoxes)
                        {
                            annotationData.Classes.Add(pair.Key, pair.Value);
                        }
                        AnnotationStateChangedCommand?.Execute(this.EditImage);

                        OnPropertyChanged(nameof(CurrentAnnotationImage));
                        selectedPredictDetectClass = targetClass;
                    }
                    // Classification returns here, so only segmentation-style tasks reach
                    // UpdateAnnotationRegionCanvas below.
                    return;

                case TaskType.Segmentation:
                case TaskType.AnomalyDetection:
                case TaskType.TextDetection:
                    {
                        SegmentationAnnotationData annotationData = (SegmentationAnnotationData)this.EditImage.AnnotationData;
                        // The previous annotation image is disposed before the painting canvas's
                        // current binary image replaces it.
                        annotationData.AnnotationImage?.Dispose();
                        annotationData.AnnotationImage = null;
                        annotationData.AnnotationImage = this.paintingCanvas.BinaryPaintedImage;
                        // Status is raised to Detect whenever a painted region exists. Nothing
                        // here lowers it when the region becomes empty.
                        if (annotationData.AnnotationImage != null && annotationData.HasAnnotationImageRegion == true)
                        {
                            annotationData.DetectStatus = DetectStatus.Detect;
                        }
                    }
                    break;

                default:
                    return;
            }
            UpdateAnnotationRegionCanvas();
        }

        /// <summary>
        /// ペイントボタンの表示処理
        /// </summary>
        private void PaintedModeChanged(object sender, EventArgs e)
        {
            if (!(sender is PaintingCanvas paintingCanvas))
            {
                return;
            }

            PaintingModes paintingMode = paintingCanvas.PaintingMode;
            // Paint, Eraser and Idling leave the contour layers as they are. SuperPixel shows
            // them, and any other mode hides them.
            switch (paintingMode)
            {
                case PaintingModes.Paint:
                case PaintingModes.Eraser:
                case PaintingModes.Idling:
                    return;

                case PaintingModes.SuperPixel:
                    {
                        contourCanvas.Visibility = Visibility.Visible;
                        contourMaskImageCanvas.Visibility = Visibility.Visible;
                    }
                    break;

                default:
                    {
                        contourCanvas.Visibility = Visibility.Collapsed;
                        contourMaskImageCanvas.Visibility = Visibility.Collapsed;
                    }
                    break;
            }
        }

        /// <summary>
        /// 選択アノテーションタスクビューモデルを変更
        /// </summary>
        private void SelectLabelObjectDescriptionsChanged(object sender, EventArgs e)
        {
            TaskImageViewModelList taskImageViewModelList = sender as TaskImageViewModelList;
            if (taskImageViewModelList == null)
            {
                return;
            }

            // Dispatcher.Invoke runs the switch synchronously on the UI thread, so the raiser
            // waits until EditImage and the subscriptions have been replaced.
            this.Dispatcher.Invoke(() =>
            {
                if (this.EditImage != null)
                {
                    // The outgoing image is passed to AnnotationStateChangedCommand before its
                    // handlers are removed, so it no longer drives this control afterwards.
                    this.AnnotationStateChangedCommand?.Execute(this.EditImage);
                    // Removing a delegate built from the same target and method matches the one
                    // added earlier. If none was added, the removal does nothing.
                    this.EditImage.TaskData.ProcessingParametersValueUpdated -= new EventHandler<UpdateTaskEventArgs>(this.ProcessingSettingsParameterUpdated);
                    this.EditImage.SubImageUpdated -= this.TargetImageLoadCompleted;
                }

                this.EditImage = taskImageViewModelList.SelectedTaskImageViewModel.Image;

                // Handlers are attached only when the new image has annotation data.
                if (this.EditImage?.AnnotationData != null)
                {
                    this.EditImage.TaskData.ProcessingParametersValueUpdated += new EventHandler<UpdateTaskEventArgs>(this.ProcessingSettingsParameterUpdated);

                    this.EditImage.SubImageUpdated += this.TargetImageLoadCompleted;
                }

                // lastShownTaskName holds the last shown task name. The class-change animation plays only when
                // the name differs.
                if (this.lastShownTaskName == this.EditImage?.TaskData.Name)
                {
                    return;
                }
                ((Storyboard)this.Resources["AnnotationCanvasClassChangingAnimation"]).Begin();
                this.lastShownTaskName = this.EditImage?.TaskData.Name;
            });
        }

        /// <summary>
        /// 選択画像を変更
        /// </summary>
        private void SelectedTaskImageChanged(object sender, EventArgs e)
        {
            // Unlike the description-change handler, this one runs on the caller's thread and
            // stops early while EditImage is null.
            TaskImageViewModelList taskImageViewModelList = sender as TaskImageViewModelList;
            if (taskImageViewModelList == null)
            {
                return;
            }

            if (this.EditImage == null)
            {
                return;
            }

            this.AnnotationStateChangedCommand?.Execute(this.EditImage);
            this.EditImage.TaskData.ProcessingParametersValueUpdated -= new EventHandler<UpdateTaskEventArgs>(this.ProcessingSettingsParameterUpdated);
            this.EditImage.SubImageUpdated -= this.TargetImageLoadCompleted;

            // The same steps as the description-change handler follow: report the old image, move
            // the subscriptions, and animate only when the task name changes.
            this.EditImage = taskImageViewModelList.SelectedTaskImageViewModel.Image;

            if (this.EditImage?.AnnotationData != null)
            {
                this.EditImage.TaskData.ProcessingParametersValueUpdated += new EventHandler<UpdateTaskEventArgs>(this.ProcessingSettingsParameterUpdated);

                this.EditImage.SubImageUpdated += this.TargetImageLoadCompleted;
            }

            if (this.lastShownTaskName == this.EditImage?.TaskData.Name)
            {
                return;
            }
            ((Storyboard)this.Resources["AnnotationCanvasClassChangingAnimation"]).Begin();
            this.lastShownTaskName = this.EditImage?.TaskData.Name;
        }

        private void UserSettingsChanged(object sender, EventArgs e)
        {
            if (!(sender is UserCustom userCustom))
            {
                return;
            }
            // Takes the background type from the user settings through the BackgroundType
            // property.
            this.BackgroundType = userCustom.BackgroundType;
        }

        // super pixel params是更新しています。
        private void SuperPixelParameter_OnSuperPixelParameterUpdated(object sender, EventArgs e)
        {
            IsSuperPixelParameterChanged = true;
        }

        /// <summary>
        /// アノテーション領域のキャンバスを更新
        /// </summary>
        private void UpdateAnnotationRegionCanvas()
        {
            // Cancels any region build still running, so only the latest edit's overlay is
            // computed to completion.
            this.superPixelCancelTokenSource?.Cancel();
            this.superPixelCancelTokenSource = new CancellationTokenSource();
            CancellationToken token = this.superPixelCancelTokenSource.Token;

            Color renderColor = Color.Red;
            Task.Run(() =>
            {
                IImage zoomedMaskImage = null;
                // A clone lets the worker use a snapshot while painting continues. The clone is
                // disposed in the finally block.
                IImage paintedImage = this.paintingCanvas?.BinaryPaintedImage?.Clone();
                try
                {
                    // An empty or all-zero image returns early. The finally block still runs and
                    // sets a null image, so the overlay is cleared and the region element
                    // collapses.
                    if (paintedImage == null || paintedImage.Max() <= 0)
                    {
                        // ReSharper disable once NotDisposedResourceIsReturned
                        return;
                    }

                    // The minimum box side is one twelfth of the shorter image side. Example: 1200
                    // by 900 gives 75.
                    int expandPixelSize = Math.Min(paintedImage.Width, paintedImage.Height);
                    expandPixelSize /= 12;
                    using (IImage zoomedMask = Belsarel.VI.Core.Data.OpenCv.OpenCvImage.CreateZeroedImage(new System.Drawing.Size(paintedImage.Width, paintedImage.Height), 1))
                    {
                        foreach (IBlob iBlob in paintedImage.GetConnectedComponetBlobs(0.5))
                        {
                            if (token.IsCancellationRequested)
                            {
                                break;
                            }

                            // Each blob gets a square at least that large. If its longer side
                            // exceeds the minimum, the square is 1.2 times that side. Example: a
                            // 100 by 40 blob with a minimum of 75 gets a 120 square centered on
                            // the blob center.
                            int expandPixelSizeEachRect = expandPixelSize;
                            int maxLength = Math.Max(iBlob.Width, iBlob.Height);
                            if (maxLength > expandPixelSize)
                            {
                                expandPixelSizeEachRect = (int)(maxLength * 1.2);
                            }
                            zoomedMask.DrawRect(
                                (int)(iBlob.Center.X - expandPixelSizeEachRect * 0.5),
                                (int)(iBlob.Center.Y - expandPixelSizeEachRect * 0.5),
                                expandPixelSizeEachRect, expandPixelSizeEachRect, Color.White);
                        }
                        // A cancelled run leaves the image null. The finally block then sets an
                        // empty overlay and collapses the region element.
                        if (token.IsCancellationRequested)
                        {
                            zoomedMaskImage?.Dispose();
                            zoomedMaskImage = null;
                            return;
                        }

                        // After thresholding, the rectangle mask becomes a solid color image in
                        // renderColor for the overlay.
                        zoomedMask.Threshold(0.5, false);
                        zoomedMaskImage = zoomedMask.CreateColorImage(renderColor.R, renderColor.G, renderColor.B);
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions are logged and swallowed. The finally block still pushes whatever
                    // image exists to the UI.
                    Core.Logging.LogManager.Logger.Error("アノテーション領域強調表キャンバス描画異常", exception);
                }
                finally
                {
                    this.superPixelCancelTokenSource = null;
                    // Invoke is synchronous, so the overlay and the visibility have been set on
                    // the UI thread before the images are disposed below.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.annotationImageCanvas.SetImage(zoomedMaskImage, null);
                        if (zoomedMaskImage == null)
                        {
                            this.AnnotationRegionElement.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this.AnnotationRegionElement.Visibility = Visibility.Visible;
                        }
                        // Raised after the overlay changes so bindings on CurrentAnnotationImage
                        // re-read.
                        this.OnPropertyChanged(nameof(CurrentAnnotationImage));
                    });

                    zoomedMaskImage?.Dispose();
                    paintedImage?.Dispose();
                }
            });
        }

        /// <summary>
        /// 推論領域のキャンバスを更新
        /// </summary>
        private void UpdatePredictionRegionCanvas()
        {
            // Works like UpdateAnnotationRegionCanvas, but uses its own token source, so
            // prediction and annotation updates do not cancel each other.
            this.predictTokenSource?.Cancel();
            this.predictTokenSource = new CancellationTokenSource();
            CancellationToken token = this.predictTokenSource.Token;

            Color renderColor = Color.Red;
            // Prediction data and parameters are read on the calling thread before Task.Run. The
            // cast needs a non-null EditImage whose task uses SegmentationProcessingParameters.
            IPredictionData predictionData = this.EditImage?.PredictionData;
            SegmentationProcessingParameters processingParameters = (SegmentationProcessingParameters)this.EditImage.TaskData.ProcessingParameters;
            Task.Run(() =>
            {
                IImage rectImage = null;
                try
                {
                    // Non-segmentation prediction data, a missing score map or an all-zero score
                    // map leave rectImage null, so the overlay is cleared.
                    SegmentationPredictionData predictionResult = predictionData as SegmentationPredictionData;
                    if (predictionResult != null)
                    {
                        using (IImage scoreMap = predictionResult.LoadScoreMapImage())
                        {
                            if (scoreMap != null && scoreMap.Max() > 0)
                            {
                                int expandPixelSize = Math.Min(scoreMap.Width, scoreMap.Height);
                                expandPixelSize /= 12;

                                using (IImage zoomedScoreMap = Core.Data.OpenCv.OpenCvImage.CreateZeroedImage(new System.Drawing.Size(scoreMap.Width, scoreMap.Height), 1))
                                {
                                    // Blobs come from SegmentationPredictionData.GetBlobs with the
                                    // task's processing parameters, not from a fixed 0.5 component
                                    // split as for painted images.
                                    foreach (IBlob iBlob in SegmentationPredictionData.GetBlobs(scoreMap, processingParameters))
                                    {
                                        if (token.IsCancellationRequested)
                                        {
                                            break;
                                        }

                                        // Uses the same one-twelfth minimum and 1.2 enlargement as
                                        // the annotation overlay, so both highlight styles match.
                                        int expandPixelSizeEachRect = expandPixelSize;
                                        int maxLength = Math.Max(iBlob.Width, iBlob.Height);
                                        if (maxLength > expandPixelSize)
                                        {
                                            expandPixelSizeEachRect = (int)(maxLength * 1.2);
                                        }
                                        zoomedScoreMap.DrawRect(
                                            (int)(iBlob.Center.X - expandPixelSizeEachRect * 0.5),
                                            (int)(iBlob.Center.Y - expandPixelSizeEachRect * 0.5),
                                            expandPixelSizeEachRect, expandPixelSizeEachRect, Color.White);
                                    }
                                    if (token.IsCancellationRequested)
                                    {
                                        rectImage?.Dispose();
                                        rectImage = null;
                                        // ReSharper disable once NotDisposedResourceIsReturned
                                        return;
                                    }

                                    zoomedScoreMap.Threshold(0.5, false);
                                    rectImage = zoomedScoreMap.CreateColorImage(renderColor.R, renderColor.G, renderColor.B);
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Core.Logging.LogManager.Logger.Error("推論領域強調表キャンバス描画異常", exception);
                }
                finally
                {
                    this.predictTokenSource = null;
                    // Only the image is set here. This overlay has no separate visibility element
                    // to toggle.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.overlayImageCanvas.SetImage(rectImage,null);
                    });

                    rectImage?.Dispose();
                    rectImage?.Dispose();
                }
            });
        }

        private void PaintingCanvas_InternallyPenSizeChanged(object sender, EventArgs e)
        {
            // Restores the vertical offset saved when Shift froze zoom and pan, then shows the new
            // pen size, taken from the sender's text, in the combo box.
            this.ScrollWheelViewer.ScrollToVerticalOffset(previousImageZoom);
            PenSizeComboBox.Text = sender.ToString();
        }

        #endregion

        /// <summary>
        /// Shiftキー押下時にズーム・パンを固定します。
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Either Shift key freezes zoom and pan.
            if (e.Key == System.Windows.Input.Key.LeftShift || e.Key == System.Windows.Input.Key.RightShift)
            {
                // The offset is saved only on the first press, so key-repeat events while Shift is
                // held do not overwrite it.
                if (!this.ScrollWheelViewer.IsZoomPanFrozen)
                {
                    previousImageZoom = this.ScrollWheelViewer.VerticalOffset;
                    this.ScrollWheelViewer.IsZoomPanFrozen = true;
                }
            }
        }
    }
}
