/*
 * Shows an image with a paintable binary mask layered over it, inside a zoomable viewer. Four
 * layers are stacked in one Grid: the search image, an optional preprocessing image, a superpixel
 * contour mask and the painting canvas on top. The Image, PreprocessingImage and DrawingImage
 * dependency properties feed those layers. Edits made on the painting canvas flow back out through
 * PaintedImageChanged into DrawingImage, and a flag keeps that write from reloading the canvas.
 * Tool buttons, and a radial command circle opened with the right mouse button, switch painting
 * modes; superpixel mode builds superpixels on a cancellable background task and then shows a
 * coloured contour mask. Shift freezes zoom and pan, Space toggles the painting layer, Shift+D
 * toggles the preprocessing layer, and Dispose releases the contour mask, the superpixel and the
 * token source.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Belsarel.VI.App.Common.Components.Model;
using Prism.Services.Dialogs;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// DrawingCanvas.xaml の相互作用ロジック
    /// </summary>
    public partial class DrawingCanvas : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region Event
        /// <summary>
        /// IPropertyChangedProperty.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Property 更新通知。
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            // Uses the caller's member name unless one is given; UpdatePreprocessingImage passes
            // HasPreprocessingImage explicitly because that computed property has no setter of its
            // own.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Dependency propeties.
        /// <summary>
        /// 設定する画像の依存関係プロパティ。
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register(nameof(Image), typeof(IImage), typeof(DrawingCanvas),
            new FrameworkPropertyMetadata(default, FrameworkPropertyMetadataOptions.None,
            new PropertyChangedCallback((s, e) =>
            {
                (s as DrawingCanvas)?.UpdateImage();
            })));
        /// <summary>
        /// 設定する画像。
        /// </summary>
        public IImage Image
        {
            // Stored in ImageProperty; its change callback runs UpdateImage, and WPF invokes that
            // callback only when the new value differs from the old one.
            get => (IImage)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }
        /// <summary>
        /// 設定する前処理の依存関係プロパティ。
        /// </summary>
        public static readonly DependencyProperty PreprocessingImageProperty =
            DependencyProperty.Register(nameof(PreprocessingImage), typeof(IImage), typeof(DrawingCanvas),
            new FrameworkPropertyMetadata(default, FrameworkPropertyMetadataOptions.None,
            new PropertyChangedCallback((s, e) =>
            {
                (s as DrawingCanvas)?.UpdatePreprocessingImage();
            })));
        /// <summary>
        /// 設定する前処理の画像。
        /// </summary>
        public IImage PreprocessingImage
        {
            // A change runs UpdatePreprocessingImage, which reads Image.Width and Image.Height, so
            // Image has to be set before this property gets a non-null value.
            get => (IImage)GetValue(PreprocessingImageProperty);
            set => SetValue(PreprocessingImageProperty, value);
        }
        /// <summary>
        /// 設定する作画の依存関係プロパティ。
        /// </summary>
        public static readonly DependencyProperty DrawingImageProperty = 
            DependencyProperty.Register(nameof(DrawingImage), typeof(IImage), typeof(DrawingCanvas),
            new FrameworkPropertyMetadata(default, FrameworkPropertyMetadataOptions.None,
            new PropertyChangedCallback((s, e) =>
            {
                // The callback is static, so the owning control has to be recovered from the
                // sender.
                if (!(s is DrawingCanvas canvas))
                {
                    return;
                }
                // isEditedDrawingImage is true only while the CLR setter below is running, which
                // is how the painting canvas publishes its own result. In that case the canvas
                // already holds the image and is not reloaded. A value arriving through a binding
                // or a direct SetValue bypasses the setter, leaves the flag false, and is pushed
                // into the canvas.
                if (!canvas.isEditedDrawingImage)
                {
                    canvas.UpdateDrawingImage();
                }
            })));
        /// <summary>
        /// 設定する作画。
        /// </summary>
        public IImage DrawingImage
        {
            get => (IImage)GetValue(DrawingImageProperty);
            set
            {
                // The change callback runs synchronously inside SetValue, so raising the flag
                // before the call and lowering it afterwards marks exactly this one change as
                // coming from the control itself.
                isEditedDrawingImage = true;
                SetValue(DrawingImageProperty, value);
                isEditedDrawingImage = false;
            }
        }
        /// <summary>
        /// マスク画像の読み込み時に反転するかの依存関係プロパティ。
        /// </summary>
        public static readonly DependencyProperty IsImportInverseProperty = DependencyProperty.Register(
                nameof(IsImportInverse), typeof(bool), typeof(DrawingCanvas),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None)
                );
        /// <summary>
        /// マスク画像の読み込み時に反転するか。
        /// </summary>
        public bool IsImportInverse
        {
            // There is no change callback; AddPaintingButton_Click reads the value when a mask
            // file is loaded and inverts the file's bits when it is true.
            get => (bool)GetValue(IsImportInverseProperty);
            set
            {
                SetValue(IsImportInverseProperty, value);
            }
        }
        #endregion
        #region Public properties.
        /// <summary>
        /// 輪郭マスク画像。
        /// </summary>
        public IImage ContourMaskImage
        {
            get => contourMaskImage;
            set
            {
                // The control owns the assigned image: the previous mask is disposed before being
                // replaced, and Dispose releases the last one.
                contourMaskImage?.Dispose();
                contourMaskImage = value;
                contourMaskImageCanvas.SetImage(contourMaskImage);
            }
        }
        /// <summary>
        /// 作画のUIを表示するか。
        /// </summary>
        public bool IsDisplayDrawingCanvas
        {
            get => isDisplayDrawingCanvas;
            set
            {
                // The backing field is updated and change is notified before the canvas is told,
                // so bindings and the canvas both see the new value. ChangePainingMode and the
                // Space key are the callers in this class.
                isDisplayDrawingCanvas = value;
                NotifyPropertyChanged();
                paintingCanvas.SetIsDisplayInkCanvas(IsDisplayDrawingCanvas);
            }
        }
        /// <summary>
        /// 前処理の画像を表示するか。
        /// </summary>
        public bool IsDisplayPreprocessingCanvas
        {
            get => isDisplayPreprocessingCanvas;
            set
            {
                // Hidden, unlike Collapsed, keeps the layer's slot in the Grid's layout.
                isDisplayPreprocessingCanvas = value;
                NotifyPropertyChanged();
                preprocessingImageCanvas.Visibility = isDisplayPreprocessingCanvas ? Visibility.Visible : Visibility.Hidden;
            }
        }
        /// <summary>
        /// This property has no notification of its own; UpdatePreprocessingImage raises it
        /// whenever PreprocessingImage changes.
        /// </summary>
        public bool HasPreprocessingImage => PreprocessingImage != null;
        /// <summary>
        /// 選択中のツールの画像。
        /// </summary>
        public ImageSource SelectedToolImage { get => selectedToolImage; set { selectedToolImage = value; NotifyPropertyChanged(); } }
        #endregion
        #region Public methods
        /// <summary>
        /// These lists are the fixed choices offered for the superpixel settings. Typed values are
        /// limited separately by CorrectSuperPixelParameter: region size 10–200, ruler 0.1–10,
        /// iterations 1–100 and minimum element size 1–100.
        /// </summary>
        public System.Collections.Generic.List<int> ViewRegionList { get; } = new System.Collections.Generic.List<int>() { 20, 40, 60, 80, 100, 120, 140, 160, 180, 200 };
        public System.Collections.Generic.List<float> ViewRulerList { get; } = new System.Collections.Generic.List<float>() { 0.1f, 0.5f, 1, 2, 5, 10 };
        public System.Collections.Generic.List<int> ViewIterationList { get; } = new System.Collections.Generic.List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        public System.Collections.Generic.List<int> ViewMinElementSizeList { get; } = new System.Collections.Generic.List<int>() { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };
        /// <summary>
        /// The setter notifies on every assignment without comparing values.
        /// CorrectSuperPixelParameter assigns null and then the same instance back to force that
        /// notification.
        /// </summary>
        public SuperPixelParameter SuperPixelParameter { get => superPixelParameter; set { superPixelParameter = value; NotifyPropertyChanged(); } }
        /// <summary>
        /// Set to true by the SuperPixelParameterUpdated handler and cleared after a build
        /// finishes. SuperPixelButton_Click rebuilds when it is true and otherwise reuses the
        /// existing superpixel.
        /// </summary>
        public bool IsSuperPixelParameterChanged { get; set; }
        #endregion

        #region Private fields
        private IImage contourMaskImage;
        private ImageSource selectedToolImage;
        private SuperPixelParameter superPixelParameter;
        /// <summary>
        /// The child order of this Grid sets drawing order. The constructor adds the painting
        /// canvas last so it sits above the three image layers.
        /// </summary>
        private Grid canvasLayer = new Grid();
        private PaintingCanvas paintingCanvas = new PaintingCanvas();
        private ImageCanvas searchImageCanvas = new ImageCanvas();
        private ImageCanvas preprocessingImageCanvas = new ImageCanvas();
        /// <summary>
        /// The 0.7 opacity lets the image underneath show through the contour lines.
        /// </summary>
        private ImageCanvas contourMaskImageCanvas = new ImageCanvas()
        {
            Opacity = 0.7,
        };
        /// <summary>
        /// Used as the contour colour when a mask is built, as the starting colour of the colour
        /// dialog, and as the colour the pen is set to after that dialog.
        /// </summary>
        private System.Windows.Media.Color selectedColor = System.Windows.Media.Colors.Red;

        private bool isDisplayDrawingCanvas = true;
        private bool isDisplayPreprocessingCanvas = true;

        /// <summary>
        /// Each MakeSuperPixel run creates its own source. CancelSuperPixel clears the field, and a
        /// finishing run clears it only if it still holds that run's own source.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;


        /// <summary>
        /// Raised only around SetValue in the DrawingImage setter; read by the DrawingImage change
        /// callback.
        /// </summary>
        private bool isEditedDrawingImage;

        /// <summary>
        /// Vertical scroll offset captured by OnKeyDown when Shift is first pressed, and restored
        /// after a pen size change.
        /// </summary>
        private double canvasSearchOffsetHeight;

        private ResourceDictionaryReader resourceDictionaryReader;

        /// <summary>
        /// Makes Dispose(bool) run its cleanup at most once.
        /// </summary>
        private bool disposed;
        #endregion

        #region Public constructor
        /// <summary>
        /// 初期化。
        /// </summary>
        public DrawingCanvas()
        {
            // This call has to come first, because the steps after it use named XAML elements such
            // as CommandCircle, ImageViewArea, ScrollWheelViewer and PaintButton.
            InitializeComponent();
            resourceDictionaryReader = new ResourceDictionaryReader(null);
            // Image is still null at this point, so the circle is built without its middle group.
            // PaintColorChangeButton_Click rebuilds the circle later.
            InitializeColorPickerCommandCircle();
            InitializeWheel();
            // Clearing first and then adding in this order gives the stack, bottom to top: search
            // image, preprocessing image, contour mask, painting canvas.
            canvasLayer.Children.Clear();
            canvasLayer.Children.Add(searchImageCanvas);
            canvasLayer.Children.Add(preprocessingImageCanvas);
            canvasLayer.Children.Add(contourMaskImageCanvas);
            canvasLayer.Children.Add(paintingCanvas);
            // ペン描画ロジック
            paintingCanvas.InternallyPenSizeChanged += PaintingCanvas_InternallyPenSizeChanged;
            // UpdateDrawingImage temporarily detaches this PaintedImageChanged handler and then
            // attaches it again.
            paintingCanvas.PaintedImageChanged += PaintingCanvas_PaintedImageChanged;
            paintingCanvas.PaintedModeChanged += PaintingCanvas_PaintedModeChanged;

            // Making the Grid the viewer's content means that zoom and scroll apply to all four
            // layers together, so they stay aligned.
            ScrollWheelViewer.ContentElement = canvasLayer;
            ScrollWheelViewer.ScaleChanged += ScrollWheelViewer_ScaleChanged;
            // The command circle stays hidden until the right mouse button is pressed over the
            // view area.
            CommandCircle.Visibility = Visibility.Hidden;
            // Invoking PaintButton through its automation peer raises its Click as if it had been
            // pressed, so the control starts with the paint tool selected.
            ChangePainingMode(PaintButton);
            // The contour mask is shown only in superpixel mode; see
            // PaintingCanvas_PaintedModeChanged.
            contourMaskImageCanvas.Visibility = Visibility.Hidden;

            // The ellipse starts out showing whatever pen colour the painting canvas already has.
            PenColorEllipse.Fill = new SolidColorBrush(paintingCanvas.PenColor);
            // Assigning through the property raises PropertyChanged. The subscription on the next
            // line marks the parameters as changed whenever this instance reports an update.
            SuperPixelParameter = new SuperPixelParameter();
            superPixelParameter.SuperPixelParameterUpdated += SuperPixelParameter_PropertyChanged;
        }
        #endregion

        #region Private methods.
        /// <summary>
        /// 画像を設定する。
        /// </summary>
        private void UpdateImage()
        {
            // The search layer and the painting canvas both receive the bound instance itself; no
            // clone is made here.
            searchImageCanvas.SetImage(Image);
            // Image may be null here; the image size is only updated when Image is set.
            paintingCanvas.TargetImage = Image;
            if (Image != null)
            {
                paintingCanvas.ImageSize = new System.Drawing.Size(Image.Width, Image.Height);
            }
        }
        /// <summary>
        /// 前処理の画像を設定する。
        /// </summary>
        private void UpdatePreprocessingImage()
        {
            // The preprocessing image is placed at the main image's size. This is why Image must
            // be non-null here: a null Image would throw on Width.
            preprocessingImageCanvas.SetImage(PreprocessingImage, new System.Drawing.Size(Image.Width, Image.Height));
            NotifyPropertyChanged(nameof(HasPreprocessingImage));
        }
        /// <summary>
        /// 作画画像を設定する。
        /// </summary>
        private void UpdateDrawingImage()
        {
            // Detaching the handler first means that any PaintedImageChanged raised while the
            // image is loaded does not run PaintingCanvas_PaintedImageChanged. That handler would
            // dispose the bound DrawingImage and overwrite it.
            paintingCanvas.PaintedImageChanged -= PaintingCanvas_PaintedImageChanged;
            // The canvas gets a clone rather than the bound instance, because PaintedImageChanged
            // disposes the previous DrawingImage.
            // A null image clears the canvas to an empty mask.
            paintingCanvas.SetBinaryPaintedImage(DrawingImage?.Clone());
            paintingCanvas.PaintedImageChanged += PaintingCanvas_PaintedImageChanged;
        }
        /// <summary>
        /// 画像のツールバーの内容を設定する。
        /// </summary>
        private void InitializeColorPickerCommandCircle()
        {
            // 色
            var color = System.Windows.Media.Color.FromArgb(128, 0, 0, 0);
            // ツールボタン
            var toolCommandItemGroups = new System.Collections.Generic.List<CommandItemGroup>();
            // ツール変更
            var toolCommandGroup = new CommandItemGroup()
            {
                StartAngle = 30,
                EndAngle = 150,
                CommandItems = new System.Collections.Generic.List<CommandItem>(),
            };
            // The groups share the circle by angle in degrees: tool group 30–150, optional middle
            // group 151–209, painting tools 210–360. The tool group is added with an empty item
            // list.
            toolCommandItemGroups.Add(toolCommandGroup);
            // The middle group is created, with no items, only when an image is loaded at the
            // moment of the call. The constructor runs with Image null, so the group appears only
            // after a later rebuild such as the one after a colour change.
            var prevToobCommandGroup = Image is null
                                     ? null
                                     : new CommandItemGroup()
                                     {
                                         StartAngle = 150+1,
                                         EndAngle = 209,
                                         CommandItems = new System.Collections.Generic.List<CommandItem>()
                                     };
            if (prevToobCommandGroup != null)
            {
                toolCommandItemGroups.Add(prevToobCommandGroup);
            }
            var paintingCommandGroup = new CommandItemGroup()
            {
                StartAngle = 210,
                EndAngle = 360,
                CommandItems = new System.Collections.Generic.List<CommandItem>()
                {
                    new CommandItem()
                    {
                        // Each item copies the name and icon of a toolbar button. Its
                        // MouseUpCommand goes through ChangePainingMode, so choosing from the
                        // circle takes the same path as clicking that button. Only this first item
                        // takes its tooltip from the resource reader; the others use the button's
                        // ToolTip text.
                        Name = PaintButton.Name,
                        TooltipComment = resourceDictionaryReader.GetValue<string>("Paint"),
                        IconImageSource = PaintButtonImage.Source,
                        IconImageMargin = 8,
                        IconBackGroundCornerRadius = 40,
                        IconBackGroundColor = color,
                        MouseUpCommand = new Action(() =>
                        {
                            ChangePainingMode(PaintButton);
                        }),
                    },
                    new CommandItem()
                    {
                        Name = EraseButton.Name,
                        TooltipComment = EraseButton.ToolTip.ToString(),
                        IconImageSource = EraseButtonImage.Source,
                        IconBackGroundCornerRadius = 40,
                        IconBackGroundColor = color,
                        MouseUpCommand = new Action(() =>
                        {
                            ChangePainingMode(EraseButton);
                        }),
                    },
                    new CommandItem()
                    {
                        Name = FillButton.Name,
                        TooltipComment = FillButton.ToolTip.ToString(),
                        IconImageSource = FillButtonImage.Source,
                        IconImageMargin = 8,
                        IconBackGroundCornerRadius = 40,
                        IconBackGroundColor = color,
                        MouseUpCommand = new Action(() =>
                        {
                            ChangePainingMode(FillButton);
                        }),
                    },
                    new CommandItem()
                    {
                        Name = FillAutoButton.Name,
                        TooltipComment = FillAutoButton.ToolTip.ToString(),
                        IconImageSource = FillAutoButtonImage.Source,
                        IconImageMargin = 8,
                        IconBackGroundCornerRadius = 40,
                        IconBackGroundColor = color,
                        MouseUpCommand = new Action(() =>
                        {
                            ChangePainingMode(FillAutoButton);
                        }),
                    },
                    new CommandItem()
                    {
                        Name = EraseFillButton.Name,
                        TooltipComment = EraseFillButton.ToolTip.ToString(),
                        IconImageSource = EraseFillButtonImage.Source,
                        IconBackGroundCornerRadius = 40,
                        IconBackGroundColor = color,
                        MouseUpCommand = new Action(() =>
                        {
                            ChangePainingMode(EraseFillButton);
                        }),
                    },
                    new CommandItem()
                    {
                        Name = EraseBlobButton.Name,
                        TooltipComment = EraseBlobButton.ToolTip.ToString(),
                        IconImageSource = EraseBlobButtonImage.Source,
                        IconBackGroundCornerRadius = 40,
                        IconBackGroundColor = color,
                        MouseUpCommand = new Action(() =>
                        {
                            ChangePainingMode(EraseBlobButton);
                        }),
                    },
                },
            };
            toolCommandItemGroups.Add(paintingCommandGroup);
            // Assigning a new list replaces all groups, so a rebuild discards the previous items
            // completely.
            this.CommandCircle.CommandItemGroups = toolCommandItemGroups;
        }

        /// <summary>
        /// </summary>
        /// <param name="pushedButton"></param>
        /// <exception cref="ArgumentNullException"></exception>
        private void ChangePainingMode(Button pushedButton)
        {
            // Throws ArgumentNullException for a null button.
            if (pushedButton is null)
            {
                throw new ArgumentNullException(nameof(pushedButton));
            }

            // The painting layer is made visible before the tool is switched, so choosing a tool
            // after hiding the layer with Space brings the paintings back into view.
            IsDisplayDrawingCanvas = true;
            // ボタンを押した状態にする。
            var peer = new ButtonAutomationPeer(pushedButton);
            ((IInvokeProvider)peer).Invoke();
        }
        /// <summary>
        /// コンテキストメニューを設定する。
        /// </summary>
        private void InitializeWheel()
        {
            // Preview events tunnel from the outside inward, so these handlers run before the
            // elements inside the view area receive the right-button events.
            ImageViewArea.PreviewMouseRightButtonUp += CanvasImageViewArea_MouseRightButtonUp;
            ImageViewArea.PreviewMouseRightButtonDown += CanvasImageViewArea_MouseRightButtonDown;
        }
        /// <summary>
        /// スーパーピクセルを作成する。
        /// </summary>
        private async void MakeSuperPixel()
        {
            // The earlier run's token is signalled and this class's reference is dropped. That run
            // kept its own reference and disposes it again in its finally block, which
            // CancellationTokenSource allows.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = new CancellationTokenSource();
            // Puts the UI into the busy state: waiting circle visible, parameter panel swapped for
            // the cancel panel, contour mask hidden.
            WaitingCircle.Visibility = Visibility.Visible;
            SuperPixelButton.Background = Brushes.White;
            SuperPixelParameterStackPanel.Visibility = Visibility.Hidden;
            SuperPixelCancelStackPanel.Visibility = Visibility.Visible;
            contourMaskImageCanvas.Visibility = Visibility.Hidden;
            // Idling marks a build in progress. SuperPixelButton_Click ignores clicks in this
            // mode, and the cancel button acts only in this mode. SuperPixelButton_Click sets
            // SuperPixel just before calling here, so a build normally starts from SuperPixel.
            if (paintingCanvas.PaintingMode == PaintingModes.SuperPixel)
            {
                paintingCanvas.PaintingMode = PaintingModes.Idling;
            }

            // The token and its source are copied to locals so the task and the finally block keep
            // working with this run's source even after a newer run has replaced the field.
            IImage image = null;
            var token = cancellationTokenSource.Token;
            var tokenSource = cancellationTokenSource;
            try
            {
                // The worker uses its own clone, which the finally block disposes, so the bound
                // Image can change while the build runs. With no image the method returns without
                // building anything.
                image = Image?.Clone();
                if (image is null)
                {
                    return;
                }
                // The token only stops Task.Run from starting if it is already cancelled; in that
                // case the await throws OperationCanceledException, which the outer catch logs and
                // rethrows. Once the task is running, cancellation is checked only after
                // GetSuperPixel returns.
                await Task.Run(() =>
                {
                    try
                    {
                        // This runs on a thread-pool thread. GetSuperPixel also clamps
                        // SuperPixelParameter from here before reading it.
                        var superPixel = GetSuperPixel(image);
                        // A result that arrives after cancellation, or a null result, is disposed
                        // and dropped, so the canvas keeps its previous superpixel.
                        if (superPixel is null || token.IsCancellationRequested)
                        {
                            superPixel?.Dispose();
                            return;
                        }
                        // 色付き輪郭画像を作成。
                        var colorContourMaskImage = superPixel.CreateColorContourMaskImage(ColorConverter.ToDrawingColor(selectedColor));
                        // The superpixel is handed to the canvas before the UI update, and
                        // clearing the changed flag lets the next button click reuse it without a
                        // rebuild.
                        paintingCanvas.SuperPixel = superPixel;
                        IsSuperPixelParameterChanged = false;
                        // Dispatcher.Invoke runs the UI changes on the UI thread and waits for
                        // them. The ContourMaskImage setter disposes the previous mask.
                        Dispatcher.Invoke(() =>
                        {
                            ContourMaskImage = colorContourMaskImage;
                            WaitingCircle.Visibility = Visibility.Hidden;
                            SuperPixelButton.Background = Brushes.Transparent;
                            SuperPixelParameterStackPanel.Visibility = Visibility.Visible;
                            SuperPixelCancelStackPanel.Visibility = Visibility.Hidden;

                            // 作成中に別のツールへ切り替えられていたら何もしない。
                            if (paintingCanvas.PaintingMode != PaintingModes.Idling)
                            {
                                return;
                            }
                            // スーパーピクセルモードにする。
                            contourMaskImageCanvas.Visibility = Visibility.Visible;
                            // The contour layer is shown and superpixel mode entered only when the
                            // canvas is still Idling, that is, still waiting on this build.
                            paintingCanvas.PaintingMode = PaintingModes.SuperPixel;
                        });
                    }
                    catch (Exception ex)
                    {
                        // Errors inside the worker are logged and swallowed, so the await
                        // completes normally.
                        LogManager.Logger.Error("スーパーピクセルキャンセル異常。", ex);
                    }
                }, token).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Errors from starting or awaiting the task are logged and rethrown. Because the
                // method is async void, the rethrown exception is raised on the UI thread's
                // synchronization context.
                LogManager.Logger.Error("スーパーピクセル処理異常。", ex);
                throw;
            }
            finally
            {
                // The field is cleared only if it still holds this run's source; a newer run or
                // CancelSuperPixel may already have replaced it. This run's own source is disposed
                // either way.
                if (cancellationTokenSource == tokenSource)
                {
                    cancellationTokenSource = null;
                }
                tokenSource.Dispose();
                // Releases the clone that the worker used.
                image?.Dispose();
            }
        }
        /// <summary>
        /// スーパーピクセルの作成を中止する。
        /// </summary>
        private void CancelSuperPixel()
        {
            // Cancel only signals the token. A build already inside GetSuperPixel runs to
            // completion and is then discarded by the token check.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;
            // The UI returns to the idle state at once, without waiting for the worker.
            WaitingCircle.Visibility = Visibility.Hidden;
            SuperPixelButton.Background = Brushes.Transparent;
            SuperPixelParameterStackPanel.Visibility = Visibility.Visible;
            SuperPixelCancelStackPanel.Visibility = Visibility.Hidden;
            // If the canvas is still Idling, it goes back to SuperPixel mode and shows the contour
            // mask it already had; any result the cancelled build produces is discarded.
            if (paintingCanvas.PaintingMode != PaintingModes.Idling)
            {
                return;
            }
            contourMaskImageCanvas.Visibility = Visibility.Visible;
            paintingCanvas.PaintingMode = PaintingModes.SuperPixel;
        }
        /// <summary>
        /// スーパーピクセルのパラメータを範囲内に補正する。
        /// </summary>
        private void CorrectSuperPixelParameter()
        {
            // Each value is clamped into a range by Min and then Max. For example, RegionSize 250
            // becomes Min(250, 200) = 200, and RegionSize 5 becomes Max(5, 10) = 10. Ruler 0.05
            // becomes 0.1.
            SuperPixelParameter.RegionSize = Math.Max(Math.Min(SuperPixelParameter.RegionSize, 200), 10);
            SuperPixelParameter.Ruler = Math.Max(Math.Min(SuperPixelParameter.Ruler, 10f), 0.1f);
            SuperPixelParameter.NumIterations = Math.Max(Math.Min(SuperPixelParameter.NumIterations, 100), 1);
            SuperPixelParameter.MinElementSize = Math.Max(Math.Min(SuperPixelParameter.MinElementSize, 100), 1);
            // 変更を通知するため再設定する。
            var parameter = SuperPixelParameter;
            // Assigning null and then the same instance produces two PropertyChanged
            // notifications, which pushes the clamped values out to bindings.
            SuperPixelParameter = null;
            SuperPixelParameter = parameter;
        }
        /// <summary>
        /// スーパーピクセルを作成する。
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private Belsarel.VI.Core.Data.ISuperPixel GetSuperPixel(Belsarel.VI.Core.Data.IImage image)
        {
            try
            {
                // 入力値補正
                CorrectSuperPixelParameter();
                // The parameters are clamped even when there is no image, and the method then
                // returns null.
                if (image is null)
                {
                    return null;
                }
                // The four values are copied once, so the build uses one consistent set of
                // parameters.
                var regionSize = SuperPixelParameter.RegionSize;
                var ruler = SuperPixelParameter.Ruler;
                var numIterations = SuperPixelParameter.NumIterations;
                var MinElementSize = SuperPixelParameter.MinElementSize;
                // 一度に大量のセルを作成して固まるのを防止。
                var resizeRatio = Math.Min((4000000.0 / (image.Width * image.Height)), 1);
                return image.CreateSuperPixel(regionSize, ruler, numIterations, MinElementSize, resizeRatio);
            }
            catch (Exception ex)
            {
                // Logs and rethrows the error to MakeSuperPixel's worker, which logs it again and
                // swallows it.
                LogManager.Logger.Error("スーパーピクセル作成で異常が発生しました。", ex);
                throw;
            }
        }
        #endregion

        #region Event handler methods.
        /// <summary>
        /// ペン拡縮によるキャンパスサイズ調整で変化する垂直位置を調整する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PaintingCanvas_InternallyPenSizeChanged(object sender, EventArgs e)
        {
            // Restores the vertical offset captured when Shift went down, then shows the sender's
            // text as the pen size.
            this.ScrollWheelViewer.ScrollToVerticalOffset(canvasSearchOffsetHeight);
            PenSizeComboBox.Text = sender.ToString();
        }

        /// <summary>
        /// </summary>
        /// <param name="e"></param>
        /// <exception cref="ArgumentNullException"></exception>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            // Only the Shift keys freeze zooming and panning.
            if (e.Key != Key.LeftShift && e.Key != Key.RightShift)
            {
                return;
            }
            // While Shift is held, key repeat calls this again; returning here keeps the offset
            // from the first press.
            if (ScrollWheelViewer.IsZoomPanFrozen)
            {
                return;
            }
            // The offset is recorded before zoom and pan are frozen, so
            // PaintingCanvas_InternallyPenSizeChanged can scroll back to it.
            canvasSearchOffsetHeight = ScrollWheelViewer.VerticalOffset;
            ScrollWheelViewer.IsZoomPanFrozen = true;
        }

        /// <summary>
        /// </summary>
        /// <param name="e"></param>
        /// <exception cref="ArgumentNullException"></exception>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            // Releasing any key unfreezes zoom and pan, not only Shift.
            var temp = ScrollWheelViewer.IsZoomPanFrozen;
            if (temp)
            {
                ScrollWheelViewer.IsZoomPanFrozen = false;
            }
            switch (e.Key)
            {
                // Space toggles the painting layer; ChangePainingMode turns it back on when a tool
                // is chosen.
                case Key.Space:
                    IsDisplayDrawingCanvas = !IsDisplayDrawingCanvas;
                    return;
                case Key.D:
                    // Shift is checked at the moment D is released. Either Shift key together with
                    // D toggles the preprocessing layer.
                    if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down ||
                        (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
                    {
                        IsDisplayPreprocessingCanvas = !IsDisplayPreprocessingCanvas;
                    }
                    return;
            }
        }
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (!(Image is null))
            {
                // マウスホイール拡縮用にフォーカスを当てる。
                paintingCanvas.ForceFocus();
                return;
            }
            // Without an image the canvas is switched to None, so no tool stays active over an
            // empty view.
            if (paintingCanvas.PaintingMode != PaintingModes.None)
            {
                paintingCanvas.PaintingMode = PaintingModes.None;
            }
        }

        /// <summary>
        /// Runs when the painting changes: the previous bound image is disposed, and the canvas's
        /// new result is published through the CLR setter. The setter raises isEditedDrawingImage,
        /// so the change callback does not load it back into the canvas.
        /// </summary>
        private void PaintingCanvas_PaintedImageChanged(object sender, EventArgs e)
        {
            // 前の作画画像のインスタンスを破棄
            DrawingImage?.Dispose();
            DrawingImage = paintingCanvas.BinaryPaintedImage;
        }
        /// <summary>
        /// The contour mask is visible only in SuperPixel mode. Idling and None leave its
        /// visibility as it is, which keeps the mask hidden during a build; every other mode hides
        /// it.
        /// </summary>
        private void PaintingCanvas_PaintedModeChanged(object sender, EventArgs e)
        {
            if (!(sender is PaintingCanvas canvas))
            {
                return;
            }
            switch (canvas.PaintingMode)
            {
                case PaintingModes.Idling:
                case PaintingModes.None:
                    break;
                case PaintingModes.SuperPixel:
                    contourMaskImageCanvas.Visibility = Visibility.Visible;
                    break;
                default:
                    contourMaskImageCanvas.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void ScrollWheelViewer_ScaleChanged(object sender, EventArgs e)
        {
            // Once the zoomed extent exceeds the small image size in either direction, every layer
            // switches to its original-size image. For example, with a small size of 800×600, an
            // extent of 1000×500 selects Original because the width exceeds 800. All layers and
            // the painted-image canvas switch together so they stay aligned.
            var scrollViewer = ((ScrollWheelViewer)sender).ScrollViewer;
            bool isOriginalSize;
            if (scrollViewer.ExtentWidth > searchImageCanvas.SmallImageSize.Width)
            {
                isOriginalSize = true;
            }
            else if (scrollViewer.ExtentHeight > searchImageCanvas.SmallImageSize.Height)
            {
                isOriginalSize = true;
            }
            else
            {
                isOriginalSize = false;
            }
            if (isOriginalSize)
            {
                searchImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
                preprocessingImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
                contourMaskImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Original);
            }
            else
            {
                searchImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Small);
                preprocessingImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Small);
                contourMaskImageCanvas.ChangeImageSizeType(ImageCanvas.ImageSizeType.Small);
            }
            paintingCanvas.CanvasScale = this.ScrollWheelViewer.Scale;
            paintingCanvas.PaintedImageCanvas.ChangeImageSizeType(isOriginalSize ? ImageCanvas.ImageSizeType.Original : ImageCanvas.ImageSizeType.Small);
        }
        /// <summary>
        /// すべて削除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveAllPaintingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Each toolbar handler ends by returning focus to the painting canvas, so keyboard and
            // wheel input go back to it.
            paintingCanvas.ClearPainting(false);
            paintingCanvas.ForceFocus();
        }
        private void UndoPaintButton_Click(object sender, RoutedEventArgs e)
        {
            paintingCanvas.UndoPainting();
            paintingCanvas.ForceFocus();
        }
        private void RedoPaintingButton_Click(object sender, RoutedEventArgs e)
        {
            paintingCanvas.RedoPainting();
            paintingCanvas.ForceFocus();
        }
        private void PaintColorChangeButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens with the current colour. Cancelling it, or any result other than
            // OK, changes nothing.
            var color = this.selectedColor;
            var param = new DialogParameters();
            param.Add(ViewModels.PaintColorChangeDialogViewModel.ParameterNameColor, color);
            var dialogResult = Prism.DialogServices.ShowDialog(ViewNames.PaintColorChangeDialog, param);
            if (dialogResult.Result != ButtonResult.OK)
            {
                return;
            }
            var selected = dialogResult.Parameters.GetValue<Color>(ViewModels.PaintColorChangeDialogViewModel.ParameterNameColor);
            // Pure black is replaced by ARGB 255,1,1,1, so this handler never passes Colors.Black
            // to the pen.
            if (selected == Colors.Black)
            {
                selected = Color.FromArgb(255, 1, 1, 1);
            }
            paintingCanvas.PenColor = selected;
            selectedColor = selected;
            PenColorEllipse.Fill = new SolidColorBrush(selected);
            // Rebuilds the circle; if an image is loaded by now, the middle group appears.
            InitializeColorPickerCommandCircle();
            if (paintingCanvas.SuperPixel is null)
            {
                return;
            }
            // The contour mask is redrawn in the new colour from the existing superpixel without
            // rebuilding it; the ContourMaskImage setter disposes the old mask.
            ContourMaskImage = paintingCanvas.SuperPixel.CreateColorContourMaskImage(ColorConverter.ToDrawingColor(selectedColor));
        }
        private void PaintButton_Click(object sender, RoutedEventArgs e)
        {
            // Each tool handler sets the mode on the canvas, shows the tool's icon through
            // SelectedToolImage, and returns focus to the canvas.
            paintingCanvas.PaintingMode = PaintingModes.Paint;
            this.SelectedToolImage = PaintButtonImage.Source;
            paintingCanvas.ForceFocus();
        }

        private void EraseButton_Click(object sender, RoutedEventArgs e)
        {
            paintingCanvas.PaintingMode = PaintingModes.Erase;
            this.SelectedToolImage = EraseButtonImage.Source;
            paintingCanvas.ForceFocus();
        }

        /// <summary>
        /// The text is accepted only as a positive integer. "12" sets the pen size to 12; "0",
        /// "-3", "abc" or empty text are replaced by the canvas's optimal pen size.
        /// </summary>
        private void PenSizeComboBox_TextChanged(object sender, EventArgs e)
        {
            if (!(this.PenSizeComboBox.Text is null))
            {
                if (int.TryParse(PenSizeComboBox.Text, out var result))
                {
                    if (result > 0)
                    {
                        paintingCanvas.PenSize = result;
                        return;
                    }
                }
            }
            PenSizeComboBox.Text = paintingCanvas.GetOptimalPenSize().ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private void FillButton_Click(object sender, RoutedEventArgs e)
        {
            paintingCanvas.PaintingMode = PaintingModes.FillPaint;
            this.SelectedToolImage = FillButtonImage.Source;
            paintingCanvas.ForceFocus();
        }
        /// <summary>
        /// 塗りつぶしツールのボタンのイベントハンドル
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FillPaintButton_Click(object sender, RoutedEventArgs e)
        {
            // Sets the same mode and icon as FillButton_Click.
            paintingCanvas.PaintingMode = PaintingModes.FillPaint;
            this.SelectedToolImage = FillButtonImage.Source;
            paintingCanvas.ForceFocus();
        }
        /// <summary>
        /// 自動塗りつぶしツールのボタンのイベントハンドル
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FillAutoButton_Click(object sender, RoutedEventArgs e)
        {
            paintingCanvas.PaintingMode = PaintingModes.AutoFill;
            this.SelectedToolImage = FillAutoButtonImage.Source;
            paintingCanvas.ForceFocus();
        }
        private void EraseFillButton_Click(object sender, RoutedEventArgs e)
        {
            paintingCanvas.PaintingMode = PaintingModes.FillErase;
            this.SelectedToolImage = EraseFillButtonImage.Source;
            paintingCanvas.ForceFocus();
        }
        private void EraseBlobButton_Click(object sender, RoutedEventArgs e)
        {
            paintingCanvas.PaintingMode = PaintingModes.BlobErase;
            this.SelectedToolImage = EraseBlobButtonImage.Source;
            paintingCanvas.ForceFocus();
        }
        /// <summary>
        /// スーパーピクセルボタンのイベントハンドル
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SuperPixelButton_Click(object sender, RoutedEventArgs e)
        {
            // スーパーピクセル作成中は何もしない。
            if (paintingCanvas.PaintingMode == PaintingModes.Idling)
            {
                // Idling means a build is already running, so the click is ignored.
                return;
            }
            // スーパーピクセルのモードにする。
            paintingCanvas.PaintingMode = PaintingModes.SuperPixel;
            this.SelectedToolImage = SuperPixelButtonImage.Source;
            paintingCanvas.ForceFocus();

            // 輪郭マスク画像を再作成する必要がある時、再作成する。
            if (!IsSuperPixelParameterChanged &&
                paintingCanvas.SuperPixel != null)
            {
                // The existing superpixel is reused while the parameters are unchanged; otherwise
                // a build starts. MakeSuperPixel moves the canvas from SuperPixel to Idling for
                // the duration of the build.
                return;
            }
            // スーパーピクセルを作成。
            MakeSuperPixel();
        }
        private void SuperPixelCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling applies only while a build is in progress.
            if (paintingCanvas.PaintingMode != PaintingModes.Idling)
            {
                return;
            }
            CancelSuperPixel();
        }

        private void ReverseAllPaintingButton_Click(object sender, RoutedEventArgs e)
        {
            paintingCanvas.InversePainting();
            paintingCanvas.ForceFocus();
        }

        private void AddPaintingButton_Click(object sender, RoutedEventArgs e)
        {
            // The "Common/Filter/Image" resource is used as the dialog's title; no Filter property
            // is set.
            var filter = (string)FindResource("Common/Filter/Image");
            using (var fileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                fileDialog.Title = filter;
                fileDialog.Multiselect = false;
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Multiselect is off, so FileNames holds the one chosen path.
                    var path = new System.Collections.Generic.List<string>(fileDialog.FileNames).First();
                    if (System.IO.File.Exists(path))
                    {
                        try
                        {
                            // The loaded file is inverted in place when IsImportInverse is true,
                            // passed to AddPainting, and then disposed. A load failure is logged
                            // and the painting is left unchanged.
                            using (var image = new OpenCvImage(path))
                            {
                                if (IsImportInverse)
                                {
                                    image.BitwiseNot();
                                }
                                paintingCanvas.AddPainting(image);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Logger.Error("マスク画像を読み込むで異常が発生しました。", ex);
                        }
                    }
                }
            }
            // Focus returns to the canvas whether or not a file was loaded.
            paintingCanvas.ForceFocus();
        }

        /// <summary>
        /// Diplays context-menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <exception cref="ArgumentNullException"></exception>
        private void CanvasImageViewArea_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            // The circle is centred on the press point in its parent's coordinates. For example, a
            // press at (300, 200) with a 200×200 circle sets Left 200 and Top 100.
            var scope = (FrameworkElement)this.CommandCircle.Parent;
            Point p = e.GetPosition(scope);
            Canvas.SetLeft(this.CommandCircle, p.X - this.CommandCircle.Width / 2);
            Canvas.SetTop(this.CommandCircle, p.Y - this.CommandCircle.Height / 2);
            this.CommandCircle.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Close context-menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanvasImageViewArea_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the right button hides the circle again.
            this.CommandCircle.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Leaving the circle with the mouse also hides it.
        /// </summary>
        private void CommandCircle_MouseLeave(object sender, MouseEventArgs e)
        {
            this.CommandCircle.Visibility = Visibility.Hidden;
        }

        private void SuperPixelParameter_PropertyChanged(object sender, EventArgs e)
        {
            // Only marks the parameters as changed; the rebuild waits for the next
            // SuperPixelButton_Click.
            IsSuperPixelParameterChanged = true;
        }
        #endregion

        #region 破棄パターン実装
        protected virtual void Dispose(bool disposing)
        {
            // Further calls do nothing once the first has run.
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                // Releases what this class owns: the contour mask, the canvas's superpixel and the
                // token source. The bound Image, PreprocessingImage and DrawingImage values are
                // not disposed here.
                contourMaskImage?.Dispose();
                contourMaskImage = null;
                paintingCanvas.SuperPixel?.Dispose();
                paintingCanvas.SuperPixel = null;
                cancellationTokenSource?.Dispose();
                cancellationTokenSource = null;
            }
            disposed = true;
        }
        public void Dispose()
        {
            // There is no finalizer in this class, so the cleanup runs only through this call.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
