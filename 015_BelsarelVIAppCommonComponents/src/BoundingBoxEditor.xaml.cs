/*
 * A WPF editor control draws each class's bounding boxes as rectangles on DrawCanvas and lets the
 * user add boxes by dragging, select them, nudge them with the arrow keys and remove them with
 * Delete. Assigning ClassBoundingBoxes starts RenderBoundingBoxRectangleAysnc, which cancels any
 * earlier render, clears the canvas and runs a background task that hands each box to
 * LoadRectangle on the UI thread. LoadRectangle creates the rectangle and hooks its change and
 * selection events, which write back into the shared box lists and raise BoundingBoxesUpdated.
 * Adding a box relies on the mouse handlers running in order (down, move, up), linked by
 * isRressed_, startpoint_ and selectedBoundingBox_. Holding Ctrl turns adding off until the next
 * key release and lets selections stack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace Belsarel.VI.App.Common.Components {
    /// <summary>
    /// バウンディングボックス編集コントロール
    /// </summary>
    public partial class BoundingBoxEditor : UserControl, INotifyPropertyChanged, IDisposable {

        #region プロパティ定義

        #region イベント定義

        /// <summary>
        /// バウンディングボックス更新通知
        /// </summary>
        public event EventHandler<BoundingBoxChangedEventArgs> BoundingBoxesUpdated;

        #endregion

        #region 依存プロパティ

        /// <summary>
        /// 描画遅延オプションプロパティ
        /// </summary>
        public static readonly DependencyProperty RenderingDelayOptionProperty =
            DependencyProperty.Register("RenderingDelayOption", typeof(bool), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.None,
                    (s, e) => { /* no op. */}));

        /// <summary>
        /// バウンディングボックス描画イメージプロパティ
        /// </summary>
        public static readonly DependencyProperty BoundingBoxImageSourceProperty =
            DependencyProperty.Register("BoundingBoxImageSource", typeof(BitmapSource), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default(BitmapSource), FrameworkPropertyMetadataOptions.None,
                    (s, e) => { /* no op. */}));

        /// <summary>
        /// 選択中の表示ボックスプロパティ
        /// </summary>
        public static readonly DependencyProperty SelectedBoundingBoxProperty =
            DependencyProperty.Register("SelectedBoundingBox", typeof(IBoundingBox), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default(IBoundingBox), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => {
                    // Runs when SelectedBoundingBox takes a new value, so clicking the box that is
                    // already selected does not come through here.
                    if (s is not BoundingBoxEditor editor) {
                        return;
                    }
                    // Looks only at full BoundingBoxRectangle children and matches them by
                    // reference to the new selection. At most one match is handled, because both
                    // branches leave the loop.
                    foreach (var rect in
                        (from UIElement elm in editor.DrawCanvas.Children where elm is BoundingBoxRectangle select elm as BoundingBoxRectangle)
                        .Where(rect => rect.BoundingBox == editor.SelectedBoundingBox)) {
                        rect.IsSelected = true;
                        // With Ctrl held, the other rectangles keep their selection, which is how
                        // several boxes come to be selected at once for arrow moves and Delete.
                        if (IsKeyDown()) {
                            break;
                        }

                        // Without Ctrl, every other rectangle is deselected so only this one stays
                        // selected.
                        editor.BringTop(rect.BoundingBox);
                        return;
                    }
                }));
        /// <summary>
        /// バウンディングボックスに物体名表記有無型プロパティ
        /// </summary>
        public static readonly DependencyProperty IsViewBoundingBoxTextProperty =
            DependencyProperty.Register("IsViewBoundingBoxText", typeof(bool), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.None,
                    (s, e) => { /* no op. */}));
        /// <summary>
        /// バウンディングボックスに物体名を非表示にするターゲットクラスデータ型プロパティ
        /// </summary>
        public static readonly DependencyProperty HiddenBoundingBoxTextTargetClassDataProperty =
            DependencyProperty.Register("HiddenBoundingBoxTextTargetClassData", typeof(IReadOnlyList<ClassData>), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default(IReadOnlyList<ClassData>), FrameworkPropertyMetadataOptions.None,
                    (s, e) => { /* no op. */}));
        /// <summary>
        /// バウンディングボックスに位置・サイズ・角度のツールチップをつける有無型プロパティ
        /// </summary>
        public static readonly DependencyProperty IsViewToolTipProperty =
            DependencyProperty.Register("IsViewToolTip", typeof(bool), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,
                    (s, e) => { /* no op. */}));
        /// <summary>
        /// バウンディングボックスに角度をつける有無型プロパティ
        /// </summary>
        public static readonly DependencyProperty IsEditableAngleProperty =
            DependencyProperty.Register("IsEditableAngle", typeof(bool), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.None,
                    (s, e) => { /* no op. */}));
        /// <summary>
        /// バウンディングボックスを編集可能か型プロパティ
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,
                    (s, e) => { /* no op. */}));
        /// <summary>
        /// バウンディングボックスの編集時、縦横を同サイズにするか型プロパティ
        /// </summary>
        public static readonly DependencyProperty IsSameWHProperty =
            DependencyProperty.Register("IsSameWH", typeof(bool), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.None,
                    (s, e) => { /* no op. */}));
        /// <summary>
        /// バウンディングボックスを移動可能型プロパティ
        /// </summary>
        public static readonly DependencyProperty IsMovableProperty =
            DependencyProperty.Register("IsMovable", typeof(bool), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,
                    (s, e) => { /* no op. */}));
        /// <summary>
        /// バウンディングボックスを同じサイズ(クラスごと）にするかのプロパティ
        /// </summary>
        public static readonly DependencyProperty IsSameSizeProperty =
            DependencyProperty.Register("IsSameSize", typeof(bool), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.None, (s, e) => {
                    // Turning this option on or off also resets a non-positive MinBoundingBoxSize
                    // to 1, so the size floor used by drawing and adding is always at least 1.
                    if ((s is BoundingBoxEditor editor) && (editor.MinBoundingBoxSize <= 0)) {
                        //初期化
                        editor.MinBoundingBoxSize = 1;
                    }
                }));

        /// <summary>
        /// 編集対象バウンディングボックス最小サイズプロパティ
        /// </summary>
        public static readonly DependencyProperty MinBoundingBoxSizeProperty =
            DependencyProperty.Register("MinBoundingBoxSize", typeof(int), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(10, FrameworkPropertyMetadataOptions.None, (s, e) => {
                    // Any value of 0 or less is replaced by 1. That second set runs this callback
                    // again, sees 1 and stops. For example, setting -5 leaves 1.
                    if ((s is BoundingBoxEditor editor) && (editor.MinBoundingBoxSize <= 0)) {
                        //初期化
                        editor.MinBoundingBoxSize = 1;
                    }
                }));

        /// <summary>
        /// 編集対象バウンディングボックス追加可能型プロパティ
        /// </summary>
        public static readonly DependencyProperty AddableBoundingBoxProperty =
            DependencyProperty.Register("AddableBoundingBox", typeof(bool), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (s, e) => { /* no op. */}));

        /// <summary>
        /// キャンパスサイズ型プロパティ
        /// </summary>
        public static readonly DependencyProperty CanvasSizeProperty =
            DependencyProperty.Register("CanvasSize", typeof(Size), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default(Size), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => {
                    // Keeps DrawCanvas the same size as CanvasSize. The render step also reads
                    // CanvasSize to decide whether to draw anything.
                    if (s is BoundingBoxEditor editor) {
                        editor.DrawCanvas.Width = editor.CanvasSize.Width;
                        editor.DrawCanvas.Height = editor.CanvasSize.Height;
                    }
                }));

        /// <summary>
        /// クラスカラーマップ型プロパティ
        /// </summary>
        public static readonly DependencyProperty ClassColorsProperty =
            DependencyProperty.Register("ClassColors", typeof(IReadOnlyDictionary<ClassData, System.Windows.Media.Color>),
                typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => { /* no op. */}));
        /// <summary>
        /// 編集クラスプロパティ
        /// </summary>
        public static readonly DependencyProperty SelectedClassDataProperty =
            DependencyProperty.Register("SelectedClassData", typeof(ClassData), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => { /* no op. */}));
        /// <summary>
        /// クラス別BoundingBoxesプロパティ
        /// </summary>
        public static readonly DependencyProperty ClassBoundingBoxesProperty =
            DependencyProperty.Register("ClassBoundingBoxes",
                typeof(IReadOnlyDictionary<ClassData, IList<IBoundingBox>>), typeof(BoundingBoxEditor),
                new FrameworkPropertyMetadata(default, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => {
                    // The callback fires only when a different dictionary is assigned, not when a
                    // list inside it changes. Code that edits the lists in place therefore calls
                    // the render method itself.
                    if (s is BoundingBoxEditor view) {
                        view.RenderBoundingBoxRectangleAysnc();
                    }
                }));

        /// <summary>
        /// 軽量レンダリングモードの有無型プロパティ
        /// </summary>
        public static readonly DependencyProperty IsLightWeightProperty =
            DependencyProperty.Register("IsLightWeight", typeof(bool), typeof(BoundingBoxEditor),
                new PropertyMetadata(false));

        /// <summary>
        /// バウンディングボックス描画イメージの水平反転値を取得・設定するプロパティ
        /// </summary>
        public static readonly DependencyProperty ImageHorizontalFlipValueProperty =
            DependencyProperty.Register("ImageHorizontalFlipValue", typeof(double), typeof(BoundingBoxEditor),
                new PropertyMetadata((double)1));

        /// <summary>
        /// バウンディングボックス描画イメージの垂直反転値を取得・設定するプロパティ
        /// </summary>
        public static readonly DependencyProperty ImageVerticalFlipValueProperty =
            DependencyProperty.Register("ImageVerticalFlipValue", typeof(double), typeof(BoundingBoxEditor),
                new PropertyMetadata((double)1));

        #endregion

        /// <summary>
        /// 描画遅延オプションを取得・設定します
        /// </summary>
        public bool RenderingDelayOption {
            // Read once when a render starts, so changing it has no effect on a render that is
            // already running.
            get => (bool)GetValue(RenderingDelayOptionProperty);
            set => SetValue(RenderingDelayOptionProperty, value);
        }

        /// <summary>
        /// バウンディングボックス描画イメージを取得・設定します
        /// </summary>
        public BitmapSource BoundingBoxImageSource {
            get => (BitmapSource)GetValue(BoundingBoxImageSourceProperty);
            set => SetValue(BoundingBoxImageSourceProperty, value);
        }

        /// <summary>
        /// 選択中の表示ボックスを取得設定します
        /// </summary>
        public IBoundingBox SelectedBoundingBox {
            // Two-way by default. The rectangle selection handler in LoadRectangle sets it when a
            // box is clicked.
            get => (IBoundingBox)GetValue(SelectedBoundingBoxProperty);
            set => SetValue(SelectedBoundingBoxProperty, value);
        }

        /// <summary>
        /// バウンディングボックスに物体名表記有無を取得設定します
        /// </summary>
        public bool IsViewBoundingBoxText {
            // Read only when a rectangle is created and its callback does nothing, so changing it
            // shows up after the next render.
            get => (bool)GetValue(IsViewBoundingBoxTextProperty);
            set => SetValue(IsViewBoundingBoxTextProperty, value);
        }

        /// <summary>
        /// バウンディングボックスに物体名を非表示にするターゲットクラスデータを取得設定します
        /// </summary>
        public IReadOnlyList<ClassData> HiddenBoundingBoxTextTargetClassData {
            // Checked with Contains, which uses ClassData's own equality, while ClassColors is
            // matched by ClassName. A null or empty list hides no labels.
            get => (IReadOnlyList<ClassData>)GetValue(HiddenBoundingBoxTextTargetClassDataProperty);
            set => SetValue(HiddenBoundingBoxTextTargetClassDataProperty, value);
        }

        /// <summary>
        /// バウンディングボックスに位置・サイズ・角度のツールチップをつける有無を取得設定します
        /// </summary>
        public bool IsViewToolTip {
            get => (bool)GetValue(IsViewToolTipProperty);
            set => SetValue(IsViewToolTipProperty, value);
        }

        /// <summary>
        /// バウンディングボックスに角度をつける有無を取得設定します
        /// </summary>
        public bool IsEditableAngle {
            get => (bool)GetValue(IsEditableAngleProperty);
            set => SetValue(IsEditableAngleProperty, value);
        }

        /// <summary>
        /// バウンディングボックスを編集可能か取得設定します
        /// </summary>
        public bool IsEditable {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }

        /// <summary>
        /// バウンディングボックスの編集時、縦横編集値が省略されたときに同値にするか取得設定します
        /// </summary>
        public bool IsSameWH {
            get => (bool)GetValue(IsSameWHProperty);
            set => SetValue(IsSameWHProperty, value);
        }

        /// <summary>
        /// バウンディングボックスを移動可能か取得設定します
        /// </summary>
        public bool IsMovable {
            // Checked only by the arrow-key branch of DrawCanvas_KeyUp. When it is false, arrow
            // releases do not move anything.
            get => (bool)GetValue(IsMovableProperty);
            set => SetValue(IsMovableProperty, value);
        }

        /// <summary>
        /// バウンディングボックスを同じサイズにするか取得設定します
        /// </summary>
        public bool IsSameSize {
            // When on, resizing one box resizes every other box in every class to the same width
            // and height, each keeping its own centre.
            get => (bool)GetValue(IsSameSizeProperty);
            set => SetValue(IsSameSizeProperty, value);
        }

        /// <summary>
        /// 編集対象バウンディングボックス最小サイズプロパティを取得・設定します
        /// </summary>
        public int MinBoundingBoxSize {
            // Defaults to 10. Boxes with width or height below this value are not drawn, and a
            // drag smaller than this in either direction adds no box.
            get => (int)GetValue(MinBoundingBoxSizeProperty);
            set => SetValue(MinBoundingBoxSizeProperty, value);
        }

        /// <summary>
        /// 編集対象バウンディングボックスを追加可能型を取得・設定します
        /// </summary>
        public bool AddableBoundingBox {
            // Delete removes boxes only while this is true. Ctrl forces it to false until the next
            // key release, when the saved value is restored.
            get => (bool)GetValue(AddableBoundingBoxProperty);
            set => SetValue(AddableBoundingBoxProperty, value);
        }

        /// <summary>
        /// キャンパスサイズ型を取得・設定します
        /// </summary>
        public Size CanvasSize {
            // The default (0,0) makes a render stop right after clearing the canvas.
            get => (Size)GetValue(CanvasSizeProperty);
            set => SetValue(CanvasSizeProperty, value);
        }

        /// <summary>
        /// クラスカラーマップ型を取得・設定します
        /// </summary>
        public IReadOnlyDictionary<ClassData, System.Windows.Media.Color> ClassColors {
            // Looked up by class name. A class with no entry is drawn in blue.
            get => (IReadOnlyDictionary<ClassData, System.Windows.Media.Color>)GetValue(ClassColorsProperty);
            set => SetValue(ClassColorsProperty, value);
        }
        /// <summary>
        /// 編集クラスを取得・設定します
        /// </summary>
        public ClassData SelectedClassData {
            // New boxes from a drag go into this class's list. When it is null, releasing the
            // mouse discards the drag.
            get => (ClassData)GetValue(SelectedClassDataProperty);
            set => SetValue(SelectedClassDataProperty, value);
        }
        /// <summary>
        /// クラス別バウンディングボックスコレクションを取得・設定します。
        /// </summary>
        public IReadOnlyDictionary<ClassData, IList<IBoundingBox>> ClassBoundingBoxes {
            // The inner lists are changed in place by adding, deleting and same-size resizing, so
            // the caller's lists see those edits.
            get => (IReadOnlyDictionary<ClassData, IList<IBoundingBox>>)GetValue(ClassBoundingBoxesProperty);
            set => SetValue(ClassBoundingBoxesProperty, value);
        }
        /// <summary>
        /// 軽量レンダリングモードの有無を取得・設定します。
        /// </summary>
        /// <remarks>
        /// いくつかの機能を中断して表示の軽量化を図った描画を行う。
        /// </remarks>
        public bool IsLightWeight {
            // In this mode LoadRectangle creates BoundingBoxRectangleLight elements and attaches
            // no value-change or selection handlers to them.
            get => (bool)GetValue(IsLightWeightProperty);
            set => SetValue(IsLightWeightProperty, value);
        }

        /// <summary>
        /// バウンディングボックス描画イメージの水平反転値を取得・設定します
        /// </summary>
        public double ImageHorizontalFlipValue {
            // Defaults to 1 and is copied into a rectangle only when that rectangle's label is
            // shown, so a change affects only rectangles created afterwards.
            get => (double)GetValue(ImageHorizontalFlipValueProperty);
            set => SetValue(ImageHorizontalFlipValueProperty, value);
        }

        /// <summary>
        /// バウンディングボックス描画イメージの垂直反転値を取得します
        /// </summary>
        public double ImageVerticalFlipValue {
            // Defaults to 1 and, like the horizontal value, is copied only into labelled
            // rectangles when they are created.
            get => (double)GetValue(ImageVerticalFlipValueProperty);
            set => SetValue(ImageVerticalFlipValueProperty, value);
        }

        /// <summary>
        /// プロパティ変更通知イベント。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更通知を行います。（呼び出し埋め込み対象：プロパティ）
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "") {
            // When no argument is given, CallerMemberName fills propertyName with the calling
            // member's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Used with RenderingDelayOption as a box count: once more than this many boxes of one
        /// class are drawn, the render pauses.
        /// </summary>
        private readonly int MinimumBoundingBoxDrawingThresholdSize = 4;
        /// <summary>
        /// Used with RenderingDelayOption as the pause length in milliseconds before drawing the
        /// next group of boxes.
        /// </summary>
        private readonly int MaximumBoundingBoxDrawingThresholdSize = 200;
        bool disposed = false;
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public BoundingBoxEditor() {
            // InitializeComponent must come first because it creates DrawCanvas, which Init
            // clears.
            InitializeComponent();
            Init();
        }


        /// <summary>
        /// Cancels the current background render. Each render replaces it, and Dispose disposes it.
        /// </summary>
        CancellationTokenSource cts_ = null;

        /// <summary>
        /// The running render task. Later renders wait on it before clearing the canvas, so two
        /// renders never add rectangles at the same time.
        /// </summary>
        Task renderBoundingBoxRectangleTask = null;

        /// <summary>
        /// The preview box drawn while dragging. It is replaced on each mouse move and turned into
        /// a stored box on release.
        /// </summary>
        IBoundingBox selectedBoundingBox_ = null;

        /// <summary>
        /// True from a left-button press until release or Escape. The move, up and Escape handlers
        /// do nothing while it is false.
        /// </summary>
        bool isRressed_ = false;

        /// <summary>
        /// The drag start in the Parent element's coordinates, cut to whole pixels.
        /// </summary>
        Point startpoint_;

        /// <summary>
        /// Holds AddableBoundingBox as it was before Ctrl went down. It is null when nothing is
        /// saved.
        /// </summary>
        bool? isAddableBoundingBoxBeforeF_ = null;

        /// <summary>
        /// Rebuilds every rectangle on the canvas from ClassBoundingBoxes. It is async void, so
        /// callers go on at once and errors inside the background task are not seen by them.
        /// </summary>
        [SuppressMessage("ReSharper", "AsyncVoidMethod")]
        private async void RenderBoundingBoxRectangleAysnc() {
            // 前回処置をキャンセルレンダリング実施中の可能性があるため
            cts_?.Cancel();
            // The wait loop runs again because another call can replace
            // renderBoundingBoxRectangleTask while this one waits. The newest task is cancelled
            // and awaited too, until no task remains.
            while (renderBoundingBoxRectangleTask != null) {
                var task = renderBoundingBoxRectangleTask;
                try {
                    // ConfigureAwait(true) brings the code back to the UI thread, which the later
                    // Init and property reads need. A task whose token was cancelled ends here
                    // with TaskCanceledException, which is ignored.
                    await task.ConfigureAwait(true);
                    task?.Dispose();
                }
                catch (TaskCanceledException) {
                }
                catch (InvalidOperationException e) {
                    LogManager.Logger.Error("矩形描画タスクDispose異常。", e);
                }

                // Only the call whose awaited task is still the current one clears the shared
                // fields. Otherwise a newer render exists and is cancelled on the next pass.
                if (renderBoundingBoxRectangleTask == task) {
                    cts_ = null;
                    renderBoundingBoxRectangleTask = null;
                }
                else {
                    cts_?.Cancel();
                }
            }

            // キャンパスの矩形情報のクリア
            Init();
            // Stops after clearing when CanvasSize is the empty size or when the smaller of
            // CanvasSize.Width and the control's Height is below 1, leaving the canvas blank.
            if (CanvasSize.Equals(new Size()) || Math.Min(CanvasSize.Width, Height) < 1) {
                return;
            }

            // The old source is disposed before it is replaced. Its token is held only by a task
            // that has already finished.
            cts_?.Dispose();
            cts_ = new CancellationTokenSource();
            var token = cts_.Token;
            // These values are copied on the UI thread because the background task cannot read
            // dependency properties.
            var renderingDelayOption = RenderingDelayOption;
            var classBoundingBoxesList = ClassBoundingBoxes;
            //非同期・キャンバスの編集
            renderBoundingBoxRectangleTask = Task.Run(async () => {
                // A null or empty dictionary gives an empty canvas. Classes whose list is null or
                // empty are skipped.
                if (classBoundingBoxesList?.Any() == true) {
                    foreach (var classBoundingBoxes in classBoundingBoxesList) {
                        if (classBoundingBoxes.Value?.Any() != true) {
                            continue;
                        }
                        // Works on a copy, so sorting does not reorder the caller's list, and
                        // edits to the list during the render do not affect this loop.
                        var boundingBoxes = classBoundingBoxes.Value.ToList();
                        var boundingBoxCounter = 0;
                        if (renderingDelayOption) {
                            // Sorts from largest area to smallest, so large boxes are drawn first.
                            // For example, areas 100, 400 and 50 come out as 400, 100, 50.
                            boundingBoxes.Sort((Comparison<IBoundingBox>)((a, b) => {
                                return (b.Height * b.Width) - (a.Height * a.Width);
                            }));
                        }

                        foreach (var boundingBox in boundingBoxes) {
                            // The count starts again for each class. With delay on, five boxes are
                            // drawn, then about 200 ms pass in 20 ms steps before the sixth, and
                            // so on.
                            if (renderingDelayOption && boundingBoxCounter > MinimumBoundingBoxDrawingThresholdSize) {
                                var start = DateTime.Now;
                                // 一定時間が経過するまで描画を待機する
                                while ((DateTime.Now - start).TotalMilliseconds <= MaximumBoundingBoxDrawingThresholdSize) {
                                    // Polling the token every 20 ms lets a new render stop this
                                    // one part way through the pause.
                                    await Task.Delay(20).ConfigureAwait(false);
                                    if (token.IsCancellationRequested) {
                                        return;
                                    }
                                }
                                // Starts the next group of boxes after the pause.
                                boundingBoxCounter = 0;
                            }

                            // いくつかの描画を実行したのちに描画中断している場合、
                            // ここから実行して描画途中を描画縮小等一瞬の表示されるのを防ぐ
                            if (token.IsCancellationRequested) {
                                // Checked again right before drawing, so a cancelled render adds
                                // no more rectangles to a canvas that the newer render has already
                                // cleared.
                                return;
                            }
                            // The rectangle must be created on the UI thread. Awaiting the
                            // dispatcher operation makes the rectangles appear one at a time, in
                            // sorted order.
                            await Dispatcher.BeginInvoke(new Action(() => {
                                LoadRectangle(boundingBox, classBoundingBoxes.Key);
                            }));
                            // The short delay between boxes gives the UI thread time to handle
                            // other work during long renders.
                            await Task.Delay(5).ConfigureAwait(false);
                            boundingBoxCounter++;
                        }

                    }
                }
            }, token);
        }

        /// <summary>
        /// Creates one rectangle element for a box on DrawCanvas. It serves both the full render
        /// and the drag preview, and it hooks the editing events that write changes back to the
        /// shared lists.
        /// </summary>
        private void LoadRectangle(IBoundingBox box, ClassData classData) {
            var color = System.Windows.Media.Colors.Blue;
            // Matches colours by class name, and the first match wins. The cast to a nullable
            // Color lets "no match" come out as null rather than an all-zero colour, so blue stays
            // the fallback.
            var data = ClassColors?.Where(data => data.Key?.ClassName == classData?.ClassName).Select(data => (System.Windows.Media.Color?)data.Value).FirstOrDefault();
            if (data.HasValue) {
                color = data.Value;
            }

            // Both sides must reach MinBoundingBoxSize. For example, with 10, a 30×8 box is not
            // drawn.
            if (Math.Min(box.Width, box.Height) < MinBoundingBoxSize) {
                return;
            }
            // Light rectangles are added with no event handlers, so they raise no value-change or
            // selection events through this control.
            if (IsLightWeight) {
                var rect = new BoundingBoxRectangleLight {
                    BoundingBoxBorderColor = color,
                    BoundingBox = box

                };
                // The label appears only when labels are turned on and the class is not in the
                // hidden list. The flip values and centre are set only in that case.
                if (IsViewBoundingBoxText && (HiddenBoundingBoxTextTargetClassData?.Any() != true || !HiddenBoundingBoxTextTargetClassData.Contains(classData))) {
                    rect.BoundingBoxText = classData?.ClassName;
                    rect.ImageHorizontalFlipValue = ImageHorizontalFlipValue;
                    rect.ImageVerticalFlipValue = ImageVerticalFlipValue;
                    rect.CenterX = rect.Width * 0.5;
                    rect.CenterY = rect.Height * 0.5;
                }
                DrawCanvas.Children.Add(rect);
                return;
            }
            else {
                var rect = new BoundingBoxRectangle {
                    BoundingBoxBorderColor = color,
                    BoundingBox = box,
                };

                if (IsViewBoundingBoxText && (HiddenBoundingBoxTextTargetClassData?.Any() != true || !HiddenBoundingBoxTextTargetClassData.Contains(classData))) {
                    rect.BoundingBoxText = classData?.ClassName;
                    rect.ImageHorizontalFlipValue = ImageHorizontalFlipValue;
                    rect.ImageVerticalFlipValue = ImageVerticalFlipValue;
                    rect.CenterX = rect.Width * 0.5;
                    rect.CenterY = rect.Height * 0.5;
                }

                // In the full mode the rectangle is added before its handlers are attached.
                DrawCanvas.Children.Add(rect);

                // Runs after the user edits this rectangle's box. The edit has already been
                // written to the box, and this handler spreads it to other boxes and notifies
                // listeners.
                rect.BoundingBoxValueChanged += (sender, e) => {
                    var isSameSize = false;
                    // For every other box, the new rectangle keeps that box's centre. Integer
                    // division is used. Example: a box at (10,10) sized 20×20 has its centre at
                    // (20,20). If the edited box is 30×10, that box becomes (5,15) sized 30×10.
                    if (IsSameSize) {
                        isSameSize = true;
                        foreach (var classBoundingBoxes in ClassBoundingBoxes) {
                            if (classBoundingBoxes.Value?.Any() != true) {
                                continue;
                            }
                            foreach (var boundingBox in classBoundingBoxes.Value) {
                                if (boundingBox == e.BoundingBox) {
                                    continue;
                                }
                                var center = new Point(boundingBox.X + (boundingBox.Width / 2), boundingBox.Y + (boundingBox.Height / 2));
                                boundingBox.Rect = new Rectangle(center.X - (e.BoundingBox.Width / 2), center.Y - (e.BoundingBox.Height / 2),
                                    e.BoundingBox.Width, e.BoundingBox.Height);
                            }
                        }
                    }
                    // Other boxes changed size but their rectangles did not, so the whole canvas
                    // is rebuilt.
                    if (isSameSize) {
                        RenderBoundingBoxRectangleAysnc();
                    }
                    // The event carries the edited box, not the other boxes that were resized.
                    BoundingBoxesUpdated?.Invoke(this, new BoundingBoxChangedEventArgs(rect.BoundingBox));
                };
                rect.BoundingBoxSelected += (sender, e) => {
                    // With Ctrl held, other selections stay, which allows several boxes to be
                    // selected at once.
                    if (!IsKeyDown()) {
                        BringTop(e.BoundingBox);
                    }
                    // If the value actually changes, setting it also runs the SelectedBoundingBox
                    // callback.
                    SelectedBoundingBox = e.BoundingBox;
                };
            }
        }

        /// <summary>
        /// Ctrlキーが押されているか
        /// </summary>
        /// <returns></returns>
        private static bool IsKeyDown() => (Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == KeyStates.Down || (Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down;

        /// <summary>
        /// 選択中のバウンディングボックス以外全て非選択状態にする。
        /// </summary>
        /// <param name="selectedBox"> 選択中のバウンディングボックス </param>
        private void BringTop(IBoundingBox selectedBox) {
            // Deselects every full rectangle except the one that holds selectedBox. Passing null
            // deselects them all. Only BoundingBoxRectangle children are touched.
            foreach (var child in DrawCanvas.Children) {
                if (child is not BoundingBoxRectangle element || element.BoundingBox == selectedBox) {
                    continue;
                }
                element.IsSelected = false;
            }
        }
        /// <summary>
        /// コンポーネント初期化。
        /// </summary>
        private void Init() {
            // Removes every rectangle. This includes any drag preview, so renders and previews
            // start from an empty canvas.
            DrawCanvas.Children.Clear();
        }

        /// <summary>
        /// バウンディングボックス追加時、クリック開始したとき。
        /// </summary>
        /// <param name="sender"> sender</param>
        /// <param name="e"> MouseEventArgs </param>
        private void _addBoxCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Starts a drag. Ctrl+click is left to the rectangles for selecting several boxes, so
            // no drag begins while either Ctrl key is down.
            if (sender is UIElement elm) {
                if ((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down || (Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == KeyStates.Down) {
                    return;
                }
                isRressed_ = true;
                selectedBoundingBox_ = null;
                // The point is measured against the Parent element, the same frame MouseMove uses,
                // so the start and end points can be compared.
                var element = (FrameworkElement)Parent;
                var clickPoint = Mouse.GetPosition(element);

                startpoint_ = new Point((int)clickPoint.X, (int)clickPoint.Y);
                // Capturing the mouse keeps move and up events coming to this element even when
                // the pointer leaves it during the drag.
                elm.CaptureMouse();
            }

        }

        /// <summary>
        /// バウンディングボックス追加後、クリック完了したとき。
        /// </summary>
        /// <param name="sender"> sender </param>
        /// <param name="e"> MouseEventArgs </param>
        private void _addBoxCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (isRressed_) {
                if (sender is UIElement elm) {
                    // Capture is released first, so the mouse goes back to normal whichever way
                    // this handler ends.
                    elm.ReleaseMouseCapture();
                }
                // With no target class the preview is removed and nothing is stored.
                if (SelectedClassData == null) {
                    RemoveBrigngTopCanvas(selectedBoundingBox_);
                    selectedBoundingBox_ = null;
                    isRressed_ = false;
                    return;
                }

                RemoveBrigngTopCanvas(selectedBoundingBox_);
                // A drag smaller than MinBoundingBoxSize in either direction adds nothing. Its
                // preview has already been removed.
                if (selectedBoundingBox_ != null && selectedBoundingBox_.Width >= MinBoundingBoxSize && selectedBoundingBox_.Height >= MinBoundingBoxSize) {
                    // A copy is stored, not the preview object, so the stored box is a separate
                    // object from the preview rectangle that was just removed.
                    var addedBox = selectedBoundingBox_.Clone();
                    ClassBoundingBoxes[SelectedClassData].Add(addedBox);

                    // Adding to the list does not run the ClassBoundingBoxes callback, so a render
                    // is started by hand to draw the new box with its event handlers.
                    RenderBoundingBoxRectangleAysnc();
                    BoundingBoxesUpdated?.Invoke(this, new BoundingBoxChangedEventArgs(addedBox));
                    selectedBoundingBox_ = null;
                }
                isRressed_ = false;
            }
        }

        /// <summary>
        /// バウンディングボックス示す矩形追加時。
        /// </summary>
        /// <param name="sender"> sender </param>
        /// <param name="e"> MouseEventArgs </param>
        private void _addBoxCanvas_MouseMove(object sender, MouseEventArgs e) {
            // Redraws the preview on every move while the button is down.
            if (isRressed_) {
                var element = (FrameworkElement)Parent;
                var endPoint = Mouse.GetPosition(element);
                var endpoint = new Point((int)endPoint.X, (int)endPoint.Y);
                var startpoint = startpoint_;
                // Builds the rectangle from the smaller coordinates and the absolute differences,
                // so any drag direction works. For example, a start of (50,40) and a current point
                // of (20,70) give a box at (20,40) sized 30×30.
                var rectPoint = new Point(Math.Min(startpoint.X, endpoint.X), Math.Min(startpoint.Y, endpoint.Y));
                var newBox = new BoundingBox() { Angle = 0, Rect = new Rectangle(rectPoint.X,
                    rectPoint.Y,
                    Math.Abs(startpoint.X - endpoint.X),
                    Math.Abs(startpoint.Y - endpoint.Y))
                };
                // The previous preview is removed before the new one is drawn, so only one preview
                // is ever on the canvas.
                RemoveBrigngTopCanvas(selectedBoundingBox_);
                selectedBoundingBox_ = newBox;

                // The preview uses the selected class's colour. Like any box, it is not shown
                // while either side is below MinBoundingBoxSize.
                LoadRectangle(selectedBoundingBox_, SelectedClassData);
            }
        }

        /// <summary>
        /// バウンディングボックスキャンバス矩形削除。
        /// </summary>
        /// <param name="box"> 削除対象の矩形</param>
        private void RemoveBrigngTopCanvas(IBoundingBox box) {
            // Finds the first full rectangle whose box is the same object as box, matched by
            // reference.
            BoundingBoxRectangle removeTarget = null;
            foreach (var element in DrawCanvas.Children) {
                if (element is not BoundingBoxRectangle rect) {
                    continue;
                }
                if (rect.BoundingBox == box) {
                    removeTarget = rect;
                    break;
                }
            }
            // Removal waits until after the loop, because changing Children while it is being
            // enumerated would break the enumeration.
            if (removeTarget != null) {
                DrawCanvas.Children.Remove(removeTarget);
            }
        }

        /// <summary>
        /// バウンディングボックス示す矩形の矢印キー押下移動。
        /// </summary>
        /// <param name="BoundingBoxChangedTargetValue"> 移動量 </param>
        private void MoveSelectedRectangle(Point BoundingBoxChangedTargetValue) {
            // boundingBox is never assigned in this method, so both BoundingBoxesUpdated events
            // raised here carry null.
            IBoundingBox boundingBox = null;
            BoundingBoxRectangle activedRectangle = null;
            var activedRectangleList = new List<BoundingBoxRectangle>();
            foreach (var element in DrawCanvas.Children) {
                if (element is not BoundingBoxRectangle rect) {
                    continue;
                }
                // Keeps the first full rectangle in child order. It is moved only when nothing is
                // selected.
                activedRectangle ??= rect;
                if (!rect.IsSelected) {
                    continue;
                }
                activedRectangleList.Add(rect);
            }

            // Passed to each rectangle's Update as its second argument, together with the moved
            // rectangle.
            var delay = 3000;
            // When any rectangles are selected, each one moves by the same offset and keeps its
            // size. For example, an offset of (10,0) takes X from 100 to 110.
            if (activedRectangleList.Any()) {
                foreach (var activedRectangleTarget in activedRectangleList) {
                    var _rect = new Rectangle(activedRectangleTarget.Rect.X + BoundingBoxChangedTargetValue.X,
                        activedRectangleTarget.Rect.Y + BoundingBoxChangedTargetValue.Y,
                        activedRectangleTarget.Rect.Width,
                        activedRectangleTarget.Rect.Height);

                    activedRectangleTarget.Update(_rect, delay);
                }
                BoundingBoxesUpdated?.Invoke(this, new BoundingBoxChangedEventArgs(boundingBox));
                return;
            }
            else {
                // An empty canvas leaves nothing to move and raises no event.
                if (activedRectangle == null) {
                    return;
                }
                var rect = new Rectangle(activedRectangle.Rect.X + BoundingBoxChangedTargetValue.X,
                    activedRectangle.Rect.Y + BoundingBoxChangedTargetValue.Y,
                    activedRectangle.Rect.Width,
                    activedRectangle.Rect.Height);

                activedRectangle.Update(rect, delay);
            }
            BoundingBoxesUpdated?.Invoke(this, new BoundingBoxChangedEventArgs(boundingBox));
        }

        /// <summary>
        /// Deleteキーが押下されたとき
        /// </summary>
        private void DeleteActivedBoxCanvase() {
            // Deletion is allowed only while adding is allowed. This also blocks it while Ctrl is
            // held, since Ctrl sets AddableBoundingBox to false.
            if (!AddableBoundingBox) {
                return;
            }
            IBoundingBox deleteBox = null;
            foreach (var element in DrawCanvas.Children) {
                if (element is not BoundingBoxRectangle rect) {
                    continue;
                }

                if (!rect.IsSelected) {
                    continue;
                }
                // Each selected box is removed, by reference, from the first class list that holds
                // it.
                foreach (var classBoundingBoxes in ClassBoundingBoxes) {
                    var targetBox = classBoundingBoxes.Value?.FirstOrDefault(data => data == rect.BoundingBox);
                    if (targetBox != null) {
                        classBoundingBoxes.Value.Remove(targetBox);
                        deleteBox = targetBox;
                        break;
                    }
                }
            }
            // Only one event is raised even when several boxes are deleted, and it carries the
            // last box removed.
            if (deleteBox != null) {
                BoundingBoxesUpdated?.Invoke(this, new BoundingBoxChangedEventArgs(deleteBox));
            }
            // Always rebuilds the canvas from the lists, so deleted boxes disappear and the rest
            // come back unselected.
            RenderBoundingBoxRectangleAysnc();
        }

        /// <summary>
        /// キーダウン時処理。
        /// 
        ///     1．Ctrlキーが押下されたとき
        ///         押下前の追加可否を保持し、追加を無効にする
        ///     2．矢印キーが押下されたとき
        ///         イベントを処理済みにする
        /// </summary>
        /// <param name="sender"> sender </param>
        /// <param name="e"> KeyEventArgs </param>
        private void DrawCanvas_KeyDown(object sender, KeyEventArgs e) {
            //Control押下時は追加を無効化
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) {
                // Key repeat fires KeyDown many times while Ctrl is held. Saving only when nothing
                // is saved keeps the value from before Ctrl, instead of the false set here.
                if (isAddableBoundingBoxBeforeF_ == null) {
                    isAddableBoundingBoxBeforeF_ = AddableBoundingBox;
                }
                AddableBoundingBox = false;
                return;
            }
            // Arrow presses are marked handled so they go no further up the tree. The move itself
            // happens on key release.
            if (e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Down) {
                e.Handled = true;
            }
        }

        /// <summary>
        /// キーアップ時処理。
        /// 
        ///     1．Deleteキーが離されたとき
        ///         選択中の矩形を削除
        ///     2．Escが離されたとき
        ///         選択解除
        ///     3．矢印キーが離されたとき
        ///         Sキーと一緒に押すと10pxの移動量、それ以外は1px移動量
        ///     Ctrlキー押下前の追加可否を復元する
        /// </summary>
        /// <param name="sender"> sender </param>
        /// <param name="e"> KeyEventArgs </param>
        private void DrawCanvas_KeyUp(object sender, KeyEventArgs e) {
            // Each branch acts once per key release, so holding a key down does not repeat it.
            if (e.Key == Key.Delete) {
                DeleteActivedBoxCanvase();
            }
            else if (e.Key == Key.Escape) {
                // Escape during a drag throws away the preview and ends the mouse capture taken on
                // button down.
                if (isRressed_) {
                    RemoveBrigngTopCanvas(selectedBoundingBox_);
                    selectedBoundingBox_ = null;
                    isRressed_ = false;
                    Mouse.Capture(null);
                }
                // Deselects every rectangle.
                BringTop(null);
            }
            else if (e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Down || e.Key == Key.Right) {
                if (!IsMovable) {
                    return;
                }
                var moveScale = 1;
                var moveAmountLarge = 10;
                var lateralMovement = 0;
                var verticalMovement = 0;
                // S, not Shift, picks the larger step.
                var keyshift = (Keyboard.GetKeyStates(Key.S) & KeyStates.Down) == KeyStates.Down;
                switch (e.Key) {
                    case Key.Up:
                        verticalMovement = -1;
                        break;
                    case Key.Left:
                        lateralMovement = -1;
                        break;
                    case Key.Down:
                        verticalMovement = 1;
                        break;
                    case Key.Right:
                        lateralMovement = 1;
                        break;
                }
                // The offset is one pixel in the key's direction, or 10 pixels while S is held.
                // For example, Left with S gives (-10,0).
                var movePoint = new Point(lateralMovement * moveScale, verticalMovement * moveScale);
                if (keyshift) {
                    movePoint = new Point(lateralMovement * moveAmountLarge, verticalMovement * moveAmountLarge);
                }

                MoveSelectedRectangle(movePoint);
            }
            // Any key release, not only Ctrl, restores the value saved when Ctrl went down and
            // then clears it. Adding can therefore come back while Ctrl is still held.
            if (isAddableBoundingBoxBeforeF_.HasValue) {
                AddableBoundingBox = isAddableBoundingBoxBeforeF_.Value;
            }

            isAddableBoundingBoxBeforeF_ = null;

        }

        private void DrawCanvase_Mouse(object sender, MouseEventArgs e) {
            // Gives DrawCanvas keyboard focus on mouse input, so later key presses go to it.
            Keyboard.Focus(DrawCanvas);
        }


        /// <summary>
        /// Dispose本体
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing) {
            // Repeated calls do nothing.
            if (disposed) {
                return;
            }
            if (disposing) {
                // Only the cancellation source is disposed. A running render task is neither
                // cancelled nor awaited here.
                cts_?.Dispose();
                cts_ = null;
            }

            disposed = true;
        }
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose() {
            // The standard dispose pattern: release managed resources, then tell the garbage
            // collector not to finalize this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
