/*
 * Holds the state and bindable surface of a WPF user control that shows one dataset image in
 * stacked canvases so it can be annotated, and that reports train-flag, ROI and display choices
 * back to bound view models. Setting the DatasetImage dependency property copies a newly supplied
 * image into EditImage, whose setter raises a change notification and calls InitImageContent. The
 * image's task type, read through EditImage, decides which canvas responds to display toggles and
 * whether BackgroundImage is also handed to the painting canvas. The ROI, mask and contour image
 * properties dispose the image they replace and push a rendering into their own canvas. Many
 * setters write straight to canvas fields, so those canvases must be assigned before the setters
 * run.
 */
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Prism;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using IImage = Belsarel.VI.Core.Data.IImage;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Drawing.Size;

namespace Belsarel.VI.App.Common.Components
{
    public partial class AnnotationCanvas : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region DependencyProperties

        /// <summary>
        /// Registered with default metadata and no change callback, so the command is only stored
        /// and read back through EditSubImageCommand.
        /// </summary>
        public static readonly DependencyProperty EditSubImageCommandProperty =
            DependencyProperty.Register(nameof(EditSubImageCommand), typeof(DelegateCommand), typeof(AnnotationCanvas), new PropertyMetadata());

        /// <summary>
        /// Executed by the IsTrainFlagChecked setter with the current EditImage after IsTrain has
        /// been written. This lets the owner refresh the state of that image, because the flag
        /// change bypasses the normal state handling.
        /// </summary>
        public static readonly DependencyProperty AnnotationStateChangedCommandProperty =
            DependencyProperty.Register(nameof(AnnotationStateChangedCommand), typeof(DelegateCommand<IDatasetImage>), typeof(AnnotationCanvas), new PropertyMetadata());

        /// <summary>
        /// The default of UserLevel.None applies until a binding or caller supplies a level.
        /// </summary>
        public static readonly DependencyProperty UserLevelProperty =
            DependencyProperty.Register(nameof(UserLevel), typeof(UserLevel), typeof(AnnotationCanvas), new PropertyMetadata(UserLevel.None));

        /// <summary>
        /// Defaults to true, and the DatasetImage change callback sets it back to true whenever a
        /// different image arrives.
        /// </summary>
        public static readonly DependencyProperty UseTrainFlagProperty =
            DependencyProperty.Register(nameof(UseTrainFlag), typeof(bool), typeof(AnnotationCanvas), new PropertyMetadata(true));

        /// <summary>
        /// Flip flags default to false; nothing else in this part of the class reads them.
        /// </summary>
        public static readonly DependencyProperty IsImageHorizontalFlipProperty =
            DependencyProperty.Register(nameof(IsImageHorizontalFlip), typeof(bool), typeof(AnnotationCanvas), new PropertyMetadata(false));

        public static readonly DependencyProperty IsImageVerticalFlipProperty =
            DependencyProperty.Register(nameof(IsImageVerticalFlip), typeof(bool), typeof(AnnotationCanvas), new PropertyMetadata(false));

        /// <summary>
        /// OverlayImagePropertyChanged runs whenever the bound overlay image changes.
        /// HasOverlayImage is computed from this property's current value.
        /// </summary>
        public static readonly DependencyProperty OverlayImageProperty =
            DependencyProperty.Register(nameof(OverlayImage), typeof(IImage), typeof(AnnotationCanvas), new PropertyMetadata(null, OverlayImagePropertyChanged));

        /// <summary>
        /// The callback is an async lambda and acts only when the new value is an IDatasetImage
        /// that is not the instance already being edited. Assigning null therefore leaves
        /// EditImage, and everything shown, on the previous image.
        /// </summary>
        public static readonly DependencyProperty DatasetImageProperty =
            DependencyProperty.Register(nameof(DatasetImage), typeof(IDatasetImage), typeof(AnnotationCanvas),
                new PropertyMetadata(null, async (d, e) =>
                {
                    if (e.NewValue is IDatasetImage dsi)
                    {
                        // The reference comparison is made against the editImage backing field.
                        // Re-binding the image the control already edits does not re-run
                        // InitImageContent.
                        if (d is AnnotationCanvas cvs &&
                            e.NewValue != cvs.editImage)
                        {
                            // The flag is reset before EditImage is assigned, so it is already
                            // true when InitImageContent runs from the EditImage setter.
                            cvs.UseTrainFlag = true;
                            cvs.EditImage = dsi;
                        }
                    }
                }));

        /// <summary>
        /// Backing field for EditImage. Only the EditImage setter writes it, and the DatasetImage
        /// callback compares against it.
        /// </summary>
        private IDatasetImage editImage;

        /// <summary>
        /// Defaults to false, so the navigation canvas starts hidden until something sets it.
        /// </summary>
        public static readonly DependencyProperty IsDisplayImageNavigateCanvasProperty =
            DependencyProperty.Register(nameof(IsDisplayImageNavigateCanvas), typeof(bool), typeof(AnnotationCanvas), new PropertyMetadata(false));

        #endregion DependencyProperties

        #region Fields

        /// <summary>
        /// Cache for the BackgroundImage getter; null means the image has not been loaded from
        /// EditImage yet.
        /// </summary>
        IImage _backgroundImage;

        /// <summary>
        /// Used only by the MaskImage setter, which first prepares a background of BackgroundType
        /// at the mask's size and then asks this painter to render the mask over it.
        /// </summary>
        Model.Background.BackgroundPainter painter;

        /// <summary>
        /// 編集対象の画像ファイル名
        /// </summary>
        IList<string> selectedClassTagNames = new List<string>();

        /// <summary>
        /// AIを使用可否
        /// </summary>
        bool IsEnableAI = false;

        /// <summary>
        /// AIを使用可否
        /// </summary>
        bool isEnableButtonAI;

        /// <summary>
        /// Layered display canvases. Setters such as IsDisplayPreprocessing, SubImageOpacity,
        /// ROIImage and MaskImage write Visibility, Opacity or images to them without null checks,
        /// so each must be assigned before those setters are used.
        /// </summary>
        Grid mainGrid;
        PaintingCanvas paintingCanvas;
        ImageCanvas annotationImageCanvas;
        ImageCanvas overlayImageCanvas;
        ClassingCanvas classingCanvas;
        ImageCanvas backgroundImageCanvas;
        ImageCanvas subImageCanvas;
        ImageCanvas finalImageCanvas;
        Canvas predictionImageCanvas;
        ImageCanvas predictionResultImageCanvas;
        Canvas roiCanvas;
        ImageCanvas roiImageCanvas;
        Canvas annotationRegionCanvas;
        Canvas imageOverlayCanvas;
        ImageCanvas settingImageCanvas;
        Canvas contourCanvas;
        ImageCanvas contourMaskImageCanvas;

        /// <summary>
        /// ローカルリソース辞書
        /// </summary>
        ResourceDictionaryReader resource;

        /// <summary>
        /// タスク別表示言語リソース
        /// </summary>
        string notJudgedText;

        SuperPixelParameter superPixelParameter;

        CancellationTokenSource superPixelTokenSource = null;                           // タスクのスーパーピクセル用トークン

        bool classPredictRequesting;

        ClassData selectedPredictDetectClass;

        /// <summary>
        /// 編集対象の画像ファイル名
        /// </summary>
        string lastShownTaskName;

        /// <summary>
        /// ボタンのキャンセルトークン
        /// </summary>
        CancellationTokenSource superPixelCancelTokenSource;

        CancellationTokenSource predictTokenSource;

        /// <summary>
        /// These start at -1, a value distinct from any real zoom factor or image dimension.
        /// </summary>
        double previousImageZoom = -1;
        double previousVirtualImageWidth = -1;
        double previousVirtualImageHeight = -1;
        Size previousVirtualOriginalImageSize = new Size(-1, -1);

        string loadedImageFilePath;

        IList<Belsarel.VI.Core.Data.IBlob> predictionBlobs;

        int selectedBlobIndex;

        /// <summary>
        /// Segmentation detect status starts as NotDetect.
        /// </summary>
        DetectStatus segmentationDetectStatus = DetectStatus.NotDetect;

        /// <summary>
        /// Starts empty and maps each ClassData to the drawing colour paired with it.
        /// </summary>
        Dictionary<ClassData, System.Drawing.Color> addedClasses = new Dictionary<ClassData, System.Drawing.Color>();

        /// <summary>
        /// 未分類
        /// </summary>
        ClassData noneCategoryClass = new ClassData("", System.Drawing.Color.FromArgb(0, 244, 244, 244));

        /// <summary>
        /// カテゴライズ済みクラスリスト
        /// </summary>
        IReadOnlyDictionary<ClassData, System.Drawing.Color> classes;

        ClassData selectedClass;

        bool isDisplayAnnotationBeforeEdit = false;

        /// <summary>
        /// 変更中のクラス
        /// </summary>
        ClassData changingClass = null;

        ClassData previousSelectedClass;

        /// <summary>
        /// 画像切り替えの操作中
        /// </summary>
        bool isPreviewMouseDown_Tray;

        /// <summary>
        /// 画像切り替え台形のマウス位置
        /// </summary>
        Point mousePoint_Tray;

        /// <summary>
        /// For each ROI bounding box, holds a pair of rectangles. The SelectedROI setter shows or
        /// collapses the Key rectangle of each pair, and the Value rectangle is not touched there.
        /// </summary>
        Dictionary<Core.Data.IBoundingBox, KeyValuePair<Rectangle, Rectangle>> roiButtonCanvasMap;

        /// <summary>
        /// Border shown for each ROI's button. The SelectedROI setter paints the selected one with
        /// the ROI expander's background and clears the rest.
        /// </summary>
        Dictionary<Core.Data.IBoundingBox, Border> roiButtonBorderList;

        /// <summary>
        /// 1ピクセルずつ増やす処理中
        /// </summary>
        bool handlingIncreasePixel;

        bool isInitialized;

        bool disposed;

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised for the plain CLR properties below, which are not dependency properties and so
        /// need manual notification for bindings to refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no argument is passed. Most
        /// callers here pass nameof explicitly because they notify for other properties as well.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler<SwitchImageEventArgs> InternallyImageItemChangeRequested;            // 画像の前後変更要求時に発行

        public event EventHandler<EventArgs> SaveSelectedImageAnnotationRequested;                      // アノテーションの保存が必要な際に発行

        #endregion Events

        #region Properties

        /// <summary>
        /// サブ画像編集を開始させるコマンド
        /// </summary>
        public DelegateCommand EditSubImageCommand
        {
            get { return (DelegateCommand)GetValue(EditSubImageCommandProperty); }
            set { SetValue(EditSubImageCommandProperty, value); }
        }

        public DelegateCommand<IDatasetImage> AnnotationStateChangedCommand
        {
            get { return (DelegateCommand<IDatasetImage>)GetValue(AnnotationStateChangedCommandProperty); }
            set { SetValue(AnnotationStateChangedCommandProperty, value); }
        }

        /// <summary>
        /// ユーザーの権限レベル
        /// </summary>
        public UserLevel UserLevel
        {
            get { return (UserLevel)GetValue(UserLevelProperty); }
            set { SetValue(UserLevelProperty, value); }
        }


        /// <summary>
        /// EditImageのTrainフラグ左右に表示するかどうか
        /// </summary>
        public bool UseTrainFlag
        {
            // Bindings write the dependency property directly and skip this setter, so no extra
            // logic belongs here.
            get { return (bool)GetValue(UseTrainFlagProperty); }
            set
            {
                SetValue(UseTrainFlagProperty, value);
            }
        }

        public bool IsImageHorizontalFlip
        {
            get { return (bool)GetValue(IsImageHorizontalFlipProperty); }
            set { SetValue(IsImageHorizontalFlipProperty, value); }
        }


        public bool IsImageVerticalFlip
        {
            get { return (bool)GetValue(IsImageVerticalFlipProperty); }
            set { SetValue(IsImageVerticalFlipProperty, value); }
        }

        public IImage OverlayImage
        {
            get { return (IImage)GetValue(OverlayImageProperty); }
            set { SetValue(OverlayImageProperty, value); }
        }

        /// <summary>
        /// Derived from the OverlayImage dependency property at each read; it stores no state of
        /// its own.
        /// </summary>
        public bool HasOverlayImage
        {
            get
            {
                return this.OverlayImage != null;
            }
        }

        /// <summary>
        /// datasetの該当画像
        /// </summary>
        public IDatasetImage DatasetImage
        {
            get { return (IDatasetImage)GetValue(DatasetImageProperty); }
            set { SetValue(DatasetImageProperty, value); }
        }

        /// <summary>
        /// 編集中の画像
        /// </summary>
        public IDatasetImage EditImage
        {
            get { return editImage; }
            set
            {
                // There is no equality check, so every assignment re-runs InitImageContent even
                // when the same image is assigned. Duplicate filtering only happens in the
                // DatasetImage callback.
                editImage = value;
                RaisePropertyChanged(nameof(EditImage));
                InitImageContent();
            }
        }

        public bool IsDisplayImageNavigateCanvas
        {
            get { return (bool)GetValue(IsDisplayImageNavigateCanvasProperty); }
            set { SetValue(IsDisplayImageNavigateCanvasProperty, value); }
        }


        /// <summary>
        /// 背景画像
        /// </summary>
        public IImage BackgroundImage
        {
            // Each read has side effects: it may load the image, it always calls
            // UpdateOverrideBackgroundImage, and for painting tasks it re-assigns the painting
            // canvas target.
            get
            {
                if (_backgroundImage is null)
                {
                    // With no EditImage the cache stays null and the getter returns null; the next
                    // read tries to load again.
                    if (EditImage is not null)
                    {
                        _backgroundImage = EditImage.LoadImage();
                        // The thumbnail notification is raised only when an image has actually
                        // just been loaded into the cache.
                        RaisePropertyChanged(nameof(Thumnail));
                    }
                }
                UpdateOverrideBackgroundImage();
                // Only Segmentation and AnomalyDetection paint on the painting canvas, so only
                // they receive the background as its target image.
                if (TaskType == TaskType.Segmentation || TaskType == TaskType.AnomalyDetection)
                {
                    paintingCanvas.TargetImage = _backgroundImage;
                }

                return _backgroundImage;
            }
        }

        /// <summary>
        /// 現在のアノテーション情報。AI学習に使用される
        /// </summary>
        public IImage CurrentAnnotationImage
        {
            get
            {
                // The null-conditional returns null instead of throwing when the painting canvas
                // has not been assigned.
                return this.paintingCanvas?.BinaryPaintedImage;
            }
        }

        /// <summary>
        /// 現在のタスクタイプ
        /// </summary>
        TaskType TaskType
        {
            // Returns TaskType.None when no image is being edited. The switches below then fall to
            // their defaults: a panel height of 42 and no canvas updates.
            get
            {
                if (EditImage is null)
                {
                    return TaskType.None;
                }
                return EditImage.TaskType;
            }
        }


        private bool annotationToolHiddenInAnomalyDetection = false;

        /// <summary>
        /// 線などの大きなお絵描きツールを非表示にする設定。現在は異常検出のみ
        /// </summary>
        public bool IsHiddenPaintToolInAnomalyDetection
        {
            get
            {
                // Returns true only for AnomalyDetection images. The stored flag survives switches
                // to other task types and takes effect again when an AnomalyDetection image is
                // loaded.
                return TaskType == TaskType.AnomalyDetection && annotationToolHiddenInAnomalyDetection;
            }
            set
            {
                annotationToolHiddenInAnomalyDetection = value;
                RaisePropertyChanged(nameof(IsHiddenPaintToolInAnomalyDetection));
                // The panel height depends on this flag, so its binding is notified too.
                RaisePropertyChanged(nameof(AnnotationToolPanelHeight));
            }
        }

        public double AnnotationToolPanelHeight
        {
            get
            {
                // For example, an AnomalyDetection image with tools hidden gives 56 and with tools
                // shown gives 84, while Segmentation, Detection or no image gives 42.
                switch (TaskType)
                {
                    case TaskType.AnomalyDetection:
                        return IsHiddenPaintToolInAnomalyDetection ? 56 : 84;
                }
                return 42;
            }
        }


        bool isDisplayEditCanvas;

        /// <summary>
        /// 編集関連を表示するかどうか
        /// </summary>
        public bool IsDisplayEditCanvas
        {
            get { return isDisplayEditCanvas; }
            set
            {
                isDisplayEditCanvas = value;
                RaisePropertyChanged(nameof(IsDisplayEditCanvas));

                // The flag is routed by task type: Detection toggles the classing canvas
                // annotations, and Segmentation or AnomalyDetection toggles the ink layer of the
                // painting canvas. Other task types only store the value.
                switch (TaskType)
                {
                    case TaskType.Detection:
                        classingCanvas.IsDisplayAnnotation = IsDisplayEditCanvas;
                        break;

                    case TaskType.Segmentation:
                    case TaskType.AnomalyDetection:
                        this.paintingCanvas.SetIsDisplayInkCanvas(IsDisplayEditCanvas);
                        break;
                }
            }
        }

        private bool isDisplayPreprocessing;
        public bool IsDisplayPreprocessing
        {
            get { return isDisplayPreprocessing; }
            set
            {
                isDisplayPreprocessing = value;
                RaisePropertyChanged(nameof(IsDisplayPreprocessing));

                // One flag drives four canvases together: the image overlay, the ROI image, the
                // setting (mask) image and the final image.
                this.imageOverlayCanvas.Visibility = IsDisplayPreprocessing ? Visibility.Visible : Visibility.Collapsed;
                this.roiImageCanvas.Visibility = IsDisplayPreprocessing ? Visibility.Visible : Visibility.Collapsed;
                this.settingImageCanvas.Visibility = IsDisplayPreprocessing ? Visibility.Visible : Visibility.Collapsed;
                this.finalImageCanvas.Visibility = IsDisplayPreprocessing ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private bool hasSubImage;
        public bool HasSubImage
        {
            get { return hasSubImage; }
            set
            {
                hasSubImage = value;
                RaisePropertyChanged(nameof(HasSubImage));
                // NoSubImage is the negation of HasSubImage and has no field of its own, so its
                // binding must be told when HasSubImage changes.
                RaisePropertyChanged(nameof(NoSubImage));
            }
        }
        public bool NoSubImage
        {
            get
            {
                return !HasSubImage;
            }
        }


        /// <summary>
        /// Holds the last opacity in effect before the sub image was hidden, and restores it when
        /// the sub image is shown again. For example, with opacity 0.6, setting IsSubImageVisibile
        /// to false stores 0.6 and sets 0; setting it to true brings back 0.6. It starts at 0, so
        /// showing before any hide leaves opacity at 0.
        /// </summary>
        private double cacheSubImageOpacity = 0;

        private double subImageOpacity;

        public bool IsSubImageVisibile
        {
            get
            {
                // Visibility is defined purely as opacity greater than zero; there is no separate
                // visible flag.
                if (subImageOpacity > 0)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value)
                {
                    // The cached value is restored only while the opacity is at or below zero.
                    // Showing an already visible sub image keeps its current opacity.
                    if (SubImageOpacity <= 0)
                    {
                        subImageOpacity = cacheSubImageOpacity;
                        RaisePropertyChanged(nameof(IsSubImageVisibile));
                    }
                }
                else
                {
                    cacheSubImageOpacity = subImageOpacity;
                    subImageOpacity = 0;
                    RaisePropertyChanged(nameof(IsSubImageVisibile));
                }
                // Applied after either branch, so the canvas always matches the stored opacity.
                this.subImageCanvas.Opacity = subImageOpacity;
            }
        }

        public double SubImageOpacity
        {
            get
            {
                return subImageOpacity;
            }
            set
            {
                subImageOpacity = value;
                // The canvas opacity is written immediately. IsSubImageVisibile is also notified
                // because it is derived from this value.
                this.subImageCanvas.Opacity = value;
                RaisePropertyChanged(nameof(SubImageOpacity));
                RaisePropertyChanged(nameof(IsSubImageVisibile));
            }
        }

        bool isDisplayPredictResult = false;

        /// <summary>
        /// 予測結果を表示するかどうか
        /// </summary>
        public bool IsDisplayPredictResult
        {
            get { return isDisplayPredictResult; }
            set
            {
                isDisplayPredictResult = value;
                RaisePropertyChanged(nameof(IsDisplayPredictResult));

                var vis = isDisplayPredictResult ? Visibility.Visible : Visibility.Collapsed;

                // Only Detection refreshes its detected text and annotation regions. This happens
                // on every assignment, even when the value does not change.
                if(this.TaskType == TaskType.Detection)
                {
                    UpdateDetectedTextAndAnnotationRegions();
                }

                this.predictionImageCanvas.Visibility = vis;

                // When results are turned on with neither heatmap nor rectangle drawing selected,
                // heatmap is forced on so that something is actually drawn.
                if (IsDisplayPredictResult)
                {
                    if (!SelectedSegmentationDrawingHeatmap &&
                        !SelectedSegmentationDrawingRectangle)
                    {
                        SelectedSegmentationDrawingHeatmap = true;
                    }
                }
            }
        }

        public bool IsTrainFlagChecked
        {
            get
            {
                // Reads false when there is no edited image or it has no annotation data.
                return EditImage?.AnnotationData?.IsTrain ?? false;
            }
            set
            {
                // Without annotation data nothing is stored. The notification at the end still
                // fires, so a bound checkbox re-reads false.
                if (EditImage?.AnnotationData is not null)
                {
                    // Unchecking always succeeds because isOk stays false. Checking succeeds
                    // directly when the annotation data reports IsTrainable; otherwise the
                    // task-specific branches below decide.
                    bool isOk = false;
                    if (value)
                    {
                        isOk = EditImage.AnnotationData.IsTrainable;
                        if (isOk == false)
                        {
                            // An anomaly detection image with status NotDetect is accepted even
                            // though it is not trainable, and the displayed status text is updated
                            // to NotDetect.
                            if (EditImage.AnnotationData is AnomalyDetectionAnnotationData andt)
                            {
                                if (andt.DetectStatus == DetectStatus.NotDetect)
                                {
                                    isOk = true;
                                    SelectedDetectStatusText = GetDetectStatusText(DetectStatus.NotDetect);
                                }
                                else if (andt.DetectStatus == DetectStatus.NotDetect)
                                {
                                    DialogServices.ShowMessageDialog(resource.GetValue<string>("LabelingViewModel_Total8_Unknowned"), "", MessageStyle.OK);
                                }
                            }
                            else if (EditImage.AnnotationData is SegmentationAnnotationData sgd)
                            {
                                // A segmentation image with status NotDetect cannot be checked; a
                                // message explains why, and IsTrain is written as false.
                                if (sgd.DetectStatus == DetectStatus.NotDetect)
                                {
                                    DialogServices.ShowMessageDialog(resource.GetValue<string>("Segmentation_NotDetect_DefectiveCannotChecked"), "", MessageStyle.OK);
                                }
                                else if (sgd.DetectStatus == DetectStatus.NotDetect)
                                {
                                    if (sgd.HasAnnotationImageRegion == false)
                                    {
                                        DialogServices.ShowMessageDialog(resource.GetValue<string>("Segmentation_Unknowned_NoAnnotationRegion_CannotChecked"), "", MessageStyle.OK);
                                    }
                                }
                            }
                            else if (EditImage.AnnotationData is ClassificationAnnotationData)
                            {
                                // A classification image that is not trainable shows a message
                                // asking for a classification first, and stays unchecked.
                                DialogServices.ShowMessageDialog(resource.GetValue<string>("LabelingViewModel_ClassificationImageRequireClassification"), "", MessageStyle.OK);
                            }
                        }
                    }

                    // 指定されたチェック状態に変更可能の場合はそちらを設定
                    EditImage.AnnotationData.IsTrain = isOk;

                    // 値が状態表示のため、TaskChangeにおいて通常の状態処理がされていないため、強制的にここで更新する
                    AnnotationStateChangedCommand?.Execute(EditImage);
                }
                // Raised even when the requested value was refused, so a checkbox bound to this
                // property snaps back to the stored state.
                RaisePropertyChanged(nameof(IsTrainFlagChecked));
            }
        }

        /// <summary>
        /// 選択領域
        /// </summary>
        private Core.Data.IBoundingBox selectedROI = null;
        public Core.Data.IBoundingBox SelectedROI
        {
            get { return selectedROI; }
            set
            {
                selectedROI = value;

                // Reading BackgroundImage here may load the image from EditImage as a side effect.
                // The full-image ROI uses the background canvas size cast to int: for example, a
                // 1024.7 by 768 canvas gives the rectangle (0, 0, 1024, 768).
                if (SelectedROI == null)
                {
                    if (BackgroundImage != null)
                    {
                        // ROI未選択の場合は、範囲を画像すべてにする
                        ScrollWheelViewer.ROI = new Core.Data.BoundingBox
                        {
                            Angle = 0,
                            Rect = new System.Drawing.Rectangle(0, 0, (int)this.backgroundImageCanvas.Width, (int)this.backgroundImageCanvas.Height)
                        };

                        // ROIをすべて表示する
                        foreach (var item in roiButtonCanvasMap)
                        {
                            // With no ROI selected, every ROI rectangle is made visible.
                            item.Value.Key.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // ROI切り替え、画像も当然切り替える
                    ScrollWheelViewer.ROI = SelectedROI;

                    // Keys are compared by reference, because == on an interface type is reference
                    // equality. Only the selected ROI's rectangle stays visible and all others are
                    // collapsed.
                    foreach (var item in roiButtonCanvasMap)
                    {
                        if (item.Key == SelectedROI)
                        {
                            item.Value.Key.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            item.Value.Key.Visibility = Visibility.Collapsed;
                        }
                    }
                }

                // ボタン色変更
                foreach (var item in roiButtonBorderList)
                {
                    // With a null selection no key matches, so every button background is cleared.
                    if (item.Key == SelectedROI)
                    {
                        // チェックされた
                        item.Value.Background = this.ROIExpander.Background;
                    }
                    else
                    {
                        item.Value.Background = null;
                    }
                }
            }
        }


        /// <summary>
        /// ROIイメージ
        /// </summary>
        IImage roiImage = null;
        public IImage ROIImage
        {
            get { return roiImage; }
            set
            {
                // The setter takes ownership: the previously held image is disposed before the new
                // one is stored.
                roiImage?.Dispose();
                roiImage = value;
                if (roiImage == null)
                {
                    roiImageCanvas.SetImage(null);
                }
                else
                {
                    // The coloured image is a temporary and is disposed as soon as SetImage
                    // returns; the ROI image itself is kept in the field.
                    using (var image = roiImage.CreateColorImage(20, 20, 20, false))
                    {
                        roiImageCanvas.SetImage(image);
                    }
                }
            }
        }


        /// <summary>
        /// マスクイメージ。アノテーション画像編集に使用する
        /// </summary>
        IImage maskImage = null;
        public IImage MaskImage
        {
            get { return maskImage; }
            set
            {
                // The old mask is disposed first. Assigning null clears the setting canvas and
                // returns before the painter is used.
                maskImage?.Dispose();
                maskImage = value;
                if (value == null)
                {
                    this.settingImageCanvas.SetImage(null);
                    return;
                }
                var size = new Size(MaskImage.Width, MaskImage.Height);
                // The painter's background is rebuilt at the mask's size with the current
                // BackgroundType before the painted image is created. The painted image is then
                // disposed once the canvas has been given it.
                painter.CreateBackgroundImage(BackgroundType, size);
                using (var iimg = this.painter.CreatePaintedImage(maskImage))
                {
                    this.settingImageCanvas.SetImage(iimg);
                }
            }
        }

        /// <summary>
        /// 輪郭検出結果画像。マスク画像と一致する場合、マスク画像が輪郭検出済みの場合は正しく処理されている。
        /// </summary>
        IImage contourMaskImage = null;
        public IImage ContourMaskImage
        {
            get
            {
                return contourMaskImage;
            }
            set
            {
                // The previous image is disposed. The new one goes to the canvas directly, without
                // a temporary copy, and null clears the canvas.
                contourMaskImage?.Dispose();

                this.contourMaskImage = value;

                this.contourMaskImageCanvas.SetImage(contourMaskImage);
            }
        }

        /// <summary>
        /// 背景の表示用パターン
        /// </summary>
        Model.Background.BackgroundType backgroundType;
        public Model.Background.BackgroundType BackgroundType
        {
            get { return backgroundType; }
            set
            {
                // Changing the pattern only raises a notification. The mask is not repainted here;
                // the pattern is applied the next time MaskImage is assigned.
                backgroundType = value;
                RaisePropertyChanged(nameof(BackgroundType));
            }
        }



        string segmentationPredictionRegionInfomation = "";

        /// <summary>
        /// マスクの予測結果の表示情報のツールチップ
        /// </summary>
        public string SegmentationPredictionDetailInfomationToolTipText
        {
            get
            {
                return this.segmentationPredictionRegionInfomation;
            }
            set
            {
                // Plain storage for the tooltip text, with a notification so the bound tooltip
                // refreshes.
                this.segmentationPredictionRegionInfomation = value;
                RaisePropertyChanged(nameof(SegmentationPredictionDetailInfomationToolTipText));
            }
        }


        ImageSource selectedSegmentationToolImage;
        public ImageSource SelectedSegmentationToolImage
        {
            get
            {
                return selectedSegmentationToolImage;
            }
            set
            {
                // Stores the icon of the selected segmentation tool and notifies the binding; no
                // other state changes.
                selectedSegmentationToolImage = value;
                RaisePropertyChanged(nameof(SelectedSegmentationToolImage));
            }
        }

        #endregion Properties


        #region Annotation関連

        /// <summary>
        /// アノテーションメインエリアが編集可能
        /// </summary>
        public bool IsLimitedEdit
        {
            get { return (bool)GetValue(IsLimitedEditProperty); }
            set { SetValue(IsLimitedEditProperty, value); }
        }


        #region DependencyProperties


        /// <summary>
        /// 編集可能フラグ
        /// </summary>
        public static readonly DependencyProperty IsLimitedEditProperty =
            DependencyProperty.Register(nameof(IsLimitedEdit), typeof(bool), typeof(AnnotationCanvas), new PropertyMetadata(false));


        /// <summary>
        /// Registered with a default of false.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register(nameof(IsEditable), typeof(bool), typeof(AnnotationCanvas), new PropertyMetadata(false));

        public static readonly DependencyProperty IsVisibleAnnotationRegionProperty =
            DependencyProperty.Register(nameof(IsVisibleAnnotationRegion), typeof(bool), typeof(AnnotationCanvas), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true, unlike the annotation region visibility just above, which defaults to
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsVisiblePredictionRegionProperty =
            DependencyProperty.Register(nameof(IsVisiblePredictionRegion), typeof(bool), typeof(AnnotationCanvas), new PropertyMetadata(true));

        #endregion DependencyProperties

        #endregion Annotation関連


        #region ClassBuildings

        /// <summary>
        /// Registered as an attached property owned by AnnotationCanvas.
        /// TaskImageViewModelListPropertyChanged runs whenever the list instance changes.
        /// </summary>
        public static readonly DependencyProperty TaskImageViewModelListProperty =
            DependencyProperty.RegisterAttached(nameof(TaskImageViewModelList), typeof(TaskImageViewModelList), typeof(AnnotationCanvas), new PropertyMetadata(null, TaskImageViewModelListPropertyChanged));

        #endregion ClassBuildings


        #region CommandCircle

        /// <summary>
        /// Attached property whose changes are handled by UserCustomPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty UserCustomProperty =
            DependencyProperty.RegisterAttached(nameof(UserCustom), typeof(UserCustom), typeof(AnnotationCanvas), new PropertyMetadata(null, UserCustomPropertyChanged));

        #endregion CommandCircle


        #region Command Event

        /// <summary>
        /// Attached command with default metadata and no change callback, so it is only stored
        /// until read.
        /// </summary>
        public static readonly DependencyProperty PredictRequestCommandProperty =
            DependencyProperty.RegisterAttached(nameof(PredictRequestCommand), typeof(DelegateCommand), typeof(AnnotationCanvas), new PropertyMetadata());

        #endregion Command Event
    }
}
