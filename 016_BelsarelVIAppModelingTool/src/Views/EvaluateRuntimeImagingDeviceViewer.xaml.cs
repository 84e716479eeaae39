/*
 * Runs live inference from an imaging device. A background loop captures composite images, shows
 * each frame, passes frames to the current PredictRuntime and publishes the result, the timing and
 * a combined inspection string for binding. The dependency properties for tasks, runtime, capture
 * config and standby drive the session. Turning standby on, or replacing the runtime or config
 * while in standby, calls StartCaptureAsync; that cancels the previous session's token and starts
 * a new one. Turning standby off only cancels. The loop reads UI-bound state and writes results
 * only through the Dispatcher, and display toggles are turned into drawing modes and lists of
 * names to hide.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommonServiceLocator;
using Belsarel.Rennemex.Runtime;
using Belsarel.Rennemex.Runtime.Core;
using Belsarel.Rennemex.Runtime.ViewControls;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Prism;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Imaging.CompositeImage;
using Belsarel.VI.Core.Imaging.Devices;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Services.Dialogs;
using TaskType = Belsarel.VI.App.Common.TaskType;
using RuntimeTaskType = Belsarel.Rennemex.Runtime.TaskType;

// ReSharper disable AsyncVoidLambda

namespace Belsarel.VI.App.ModelingTool.Views {
    /// <summary>
    /// EvaluateRuntimeImagingDeviceViewer.xaml の相互作用ロジック
    /// </summary>
    public partial class EvaluateRuntimeImagingDeviceViewer : INotifyPropertyChanged, IDisposable {
        #region Constructor

        /// <summary>
        /// Gets the dialog service from the service locator, which gives null when no locator is
        /// current. Then it links the embedded result viewer to this control, so the viewer binds
        /// against the properties here and draws its regions through RegionsViewer.
        /// </summary>
        public EvaluateRuntimeImagingDeviceViewer() {
            this.InitializeComponent();

            _resourceReader = new ResourceDictionaryReader(null);
            _dialogService = CommonServiceLocator.ServiceLocator.Current?.TryResolve<IDialogService>();

            // The pattern match skips this wiring when the scroll viewer holds other content; the
            // result viewer then gets neither the data context nor the regions viewer from here.
            if (this.ResultViewerScrollWheelViewer.ContentElement is PredictionResultViewer resultViewer) {
                resultViewer.DataContext = this;
                resultViewer.PredictionResultRegionsViewer = this.RegionsViewer;
            }

            // The script name lists start empty rather than null, because the capture loop calls
            // ToList and Count on ScriptViewNames when it merges script result names.
            _scriptViewNames = new List<string>();
            _scriptHiddenNames = new List<string>();
            _scriptRegionHiddenNames = new List<string>();
        }

        #endregion

        #region DependencyProperty

        /// <summary>
        /// 推論タスク情報
        /// </summary>
        public static readonly DependencyProperty TasksProperty =
                DependencyProperty.Register(
                        nameof(Tasks),
                        typeof(IReadOnlyList<TaskViewModel>),
                        typeof(EvaluateRuntimeImagingDeviceViewer),
                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) => {
                            if (!(s is EvaluateRuntimeImagingDeviceViewer sender)) {
                                return;
                            }

                            // Each viewer gets its own TaskViewModel instances built from the same
                            // entities, so the task-level display flags of the two lists are
                            // separate objects. A null Tasks gives two empty lists, and both
                            // viewers then show nothing.
                            var resultViewerTasks = sender.Tasks?.Select(task => new TaskViewModel(task.Entity)).ToList() ?? new List<TaskViewModel>();
                            var regionViewerTasks = sender.Tasks?.Select(task => new TaskViewModel(task.Entity)).ToList() ?? new List<TaskViewModel>();

                            // Every task and every class entry starts as displayed, so the
                            // hidden-name lists are empty right after Tasks is set. Tasks with a
                            // null or empty ClassList skip the inner loop.
                            resultViewerTasks.ForEach(task => {
                                task.IsFixedDisplay = true;
                                if (task.ClassList?.Any() != true) {
                                    return;
                                }

                                foreach (var results in task.ClassList) {
                                    results.IsFixedDisplay = true;
                                }
                            });

                            regionViewerTasks.ForEach(task => {
                                task.IsFixedDisplay = true;
                                if (task.ClassList?.Any() != true) {
                                    return;
                                }

                                foreach (var results in task.ClassList) {
                                    results.IsFixedDisplay = true;
                                }
                            });

                            // These go through the setters so that each task's
                            // IsFixedDisplayPropertyChanged is subscribed and the hidden-name
                            // notifications are raised for the new sets.
                            sender.ResultViewerTasks = resultViewerTasks;
                            sender.ResultRegionViewerTasks = regionViewerTasks;

                            // スクリプト関連を初期化
                            sender.UseScript = sender.Tasks?.Any(task => task.TaskType == TaskType.Script || task.TaskType == TaskType.FixedScript) == true;
                        }));

        /// <summary>
        /// 推論ハンドル
        /// </summary>
        public static readonly DependencyProperty PredictRuntimeProperty =
                DependencyProperty.Register(
                        nameof(PredictRuntime),
                        typeof(PredictRuntime),
                        typeof(EvaluateRuntimeImagingDeviceViewer),
                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) => {
                            if (!(s is EvaluateRuntimeImagingDeviceViewer sender)) {
                                return;
                            }

                            // A new runtime makes the last shown result and images stale, so they
                            // are cleared even when no capture session is running.
                            sender.PredictionResult = null;
                            sender.CaptureImageSource = null;
                            sender.RealTimeViewSource = null;
                            sender.CaptureImageSourceForRegion = null;

                            // The capture loop holds the runtime it started with, which a reload
                            // disposes, so a new runtime restarts capture while in standby.
                            if (sender.IsImagingStandBy) {
                                sender.StartCaptureAsync();
                            }
                        }));

        /// <summary>
        /// 撮像条件
        /// </summary>
        public static readonly DependencyProperty CaptureConfigProperty =
                DependencyProperty.Register(
                        nameof(CaptureConfig),
                        typeof(CaptureConfig),
                        typeof(EvaluateRuntimeImagingDeviceViewer),
                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) => {
                            if (!(s is EvaluateRuntimeImagingDeviceViewer sender)) {
                                return;
                            }

                            // A new capture config restarts the session while in standby, so the
                            // device and parameter are chosen again from it. Outside standby the
                            // value is only stored until standby is next turned on.
                            if (sender.IsImagingStandBy) {
                                sender.StartCaptureAsync();
                            }
                        }));

        /// <summary>
        /// Two-way by default, so when StartCaptureAsync writes false because no imaging device was
        /// found, the value reaches a bound source.
        /// </summary>
        public static readonly DependencyProperty IsImagingStandByProperty =
                DependencyProperty.Register(
                        nameof(IsImagingStandBy),
                        typeof(bool),
                        typeof(EvaluateRuntimeImagingDeviceViewer),
                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => {
                            if (!(s is EvaluateRuntimeImagingDeviceViewer sender)) {
                                return;
                            }

                            // Turning standby on starts a new session; StartCaptureAsync itself
                            // cancels any earlier one first. Turning it off only signals the
                            // token, and the running loop exits at its next check and stops the
                            // device in its finally blocks.
                            if (sender.IsImagingStandBy) {
                                sender.StartCaptureAsync();
                            }
                            else {
                                sender.CancelCapture();
                            }
                        }));

        /// <summary>
        /// リアルタイム表示の表示有無
        /// </summary>
        public static readonly DependencyProperty IsShowRealTimeViewProperty =
                DependencyProperty.Register(
                        nameof(IsShowRealTimeView),
                        typeof(bool),
                        typeof(EvaluateRuntimeImagingDeviceViewer),
                        new PropertyMetadata(true));

        #endregion

        #region Property

        /// <summary>
        /// 撮像用的ビューアの展開フラグ
        /// </summary>
        private bool _isOpenedImagingDevicePanel;

        /// <summary>
        /// 撮像中フラグ
        /// </summary>
        private bool _isCapturing;

        /// <summary>
        /// リアルタイム表示の待機時間
        /// </summary>
        private uint _liveViewPauseTime = 100;

        /// <summary>
        /// 待機時間の選択肢
        /// </summary>
        private IEnumerable<uint> _liveViewPauseTimeList;

        /// <summary>
        /// 推論タスク情報
        /// </summary>
        public IReadOnlyList<TaskViewModel> Tasks {
            get => (IReadOnlyList<TaskViewModel>)this.GetValue(TasksProperty);
            set => this.SetValue(TasksProperty, value);
        }

        /// <summary>
        /// 推論ハンドル
        /// </summary>
        public PredictRuntime PredictRuntime {
            get => (PredictRuntime)this.GetValue(PredictRuntimeProperty);
            set => this.SetValue(PredictRuntimeProperty, value);
        }

        /// <summary>
        /// 撮像条件
        /// </summary>
        public CaptureConfig CaptureConfig {
            get => (CaptureConfig)this.GetValue(CaptureConfigProperty);
            set => this.SetValue(CaptureConfigProperty, value);
        }

        /// <summary>
        /// 撮像待機の有無
        /// </summary>
        public bool IsImagingStandBy {
            get => (bool)this.GetValue(IsImagingStandByProperty);
            set => this.SetValue(IsImagingStandByProperty, value);
        }

        /// <summary>
        /// リアルタイム表示の表示有無
        /// </summary>
        public bool IsShowRealTimeView {
            get => (bool)this.GetValue(IsShowRealTimeViewProperty);
            set => this.SetValue(IsShowRealTimeViewProperty, value);
        }

        /// <summary>
        /// 撮像用的ビューアの展開フラグ
        /// </summary>
        public bool IsOpenedImagingDevicePanel {
            get => this._isOpenedImagingDevicePanel;
            set {
                this._isOpenedImagingDevicePanel = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 合成画像の撮像フラグ
        /// </summary>
        public bool IsCapturing {
            // IsCapturing gates the capture loop: while it is false, each pass only sleeps 200 ms.
            // StartCaptureAsync resets it to false, so every new session waits until it is set
            // true again.
            get => this._isCapturing;
            set {
                this._isCapturing = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// リアルタイム表示の待機時間
        /// </summary>
        public uint LiveViewPauseTime {
            // Milliseconds the capture loop sleeps after each frame. The loop refreshes its copy
            // from the UI thread once per captured frame, so a change applies from the next frame,
            // and 0 becomes a 1 ms sleep.
            get => this._liveViewPauseTime;
            set {
                this._liveViewPauseTime = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 待機時間の選択肢
        /// </summary>
        public IEnumerable<uint> LiveViewPauseTimeList {
            get {
                // The option list is built on first read, and rebuilt only if it is null or empty.
                // Its values are the millisecond pauses offered for LiveViewPauseTime, from 0 to
                // 10000.
                if (this._liveViewPauseTimeList == null || !this._liveViewPauseTimeList.Any()) {
                    this._liveViewPauseTimeList = new List<uint> {
                            0,
                            50,
                            100,
                            200,
                            300,
                            400,
                            500,
                            1000,
                            2000,
                            3000,
                            5000,
                            8000,
                            10000
                    };
                }

                return this._liveViewPauseTimeList;
            }
        }

        /// <summary>
        /// 画像入力停止の有無
        /// </summary>
        public bool IsPauseImageing {
            // When true, the loop stops grabbing frames and sleeps 200 ms per pass, but keeps the
            // composite device it already created. A later capture reuses that device unless the
            // parameter object has changed.
            get => this._isPauseImageing;
            set {
                this._isPauseImageing = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 推論で使用した最新の撮像画像
        /// </summary>
        public BitmapSource CaptureImageSource {
            // Holds the frame whose prediction is shown now. It can lag RealTimeViewSource,
            // because frames captured while a prediction is still running are shown live but never
            // predicted.
            get => this._captureImageSource;
            set {
                this._captureImageSource = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 最新の撮像画像 (リアルタイム)
        /// </summary>
        public BitmapSource RealTimeViewSource {
            // Set for every captured frame on the UI thread, whether or not a prediction is
            // started for that frame.
            get => (BitmapSource)this.GetValue(RealTimeViewSourceProperty);
            set => this.SetValue(RealTimeViewSourceProperty, value);
        }

        /// <summary>
        /// 推論で使用した最新の撮像画像
        /// </summary>
        public BitmapSource CaptureImageSourceForRegion {
            get => this._captureImageSourceForRegion;
            set {
                this._captureImageSourceForRegion = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 推論結果
        /// </summary>
        public IPredictionResult PredictionResult {
            // Setting a result drops the cached PredictionTaskResults, so the next read rebuilds
            // it from the new value. It then notifies every property derived from the result. A
            // null result also resets ImagingTime to "0".
            get => this._predictionResult;
            set {
                this._predictionResult = value;
                this.OnPropertyChanged();
                this._predictionTaskResults = null;
                this.OnPropertyChanged(nameof(this.PredictionTaskResults));
                this.OnPropertyChanged(nameof(this.HasPredictionTaskResultRegion));
                this.OnPropertyChanged(nameof(this.TotalPredictTime));
                this.OnPropertyChanged(nameof(this.TotalResult));

                if (value == null) {
                    this.ImagingTime = "0";
                }
            }
        }

        /// <summary>
        /// 推論結果表示部の表示用データ
        /// </summary>
        public IEnumerable<TaskViewModel> ResultViewerTasks {
            get => this._resultViewerTasks;
            set {
                this._resultViewerTasks = value;
                this.OnPropertyChanged();
                // Each task in the new collection gets a handler that raises HiddenTaskNames again
                // whenever its fixed-display flag changes. The binding then re-reads the names
                // through GetHiddenTaskNames.
                if (value?.Any() == true) {
                    foreach (var task in value) {
                        task.IsFixedDisplayPropertyChanged += (sender, e) => {
                            this.OnPropertyChanged(nameof(this.HiddenTaskNames));
                        };
                    }
                }

                // Raised once more so that bindings pick up the names for the new set, including
                // the empty list when the set is null or empty.
                this.OnPropertyChanged(nameof(this.HiddenTaskNames));
            }
        }

        /// <summary>
        /// マスクする名前一覧
        /// </summary>
        public IReadOnlyList<string> HiddenTaskNames => GetHiddenTaskNames(this.ResultViewerTasks);

        /// <summary>
        /// 推論結果領域表示部の表示用データ
        /// </summary>
        public IEnumerable<TaskViewModel> ResultRegionViewerTasks {
            get => this._resultRegionViewerTasks;
            set {
                this._resultRegionViewerTasks = value;
                this.OnPropertyChanged();
                // Same wiring as ResultViewerTasks, but for the region viewer's own copies.
                // HasPredictionTaskResultRegion depends on these flags through
                // HiddenTaskRegionNames.
                if (value?.Any() == true) {
                    foreach (var task in value) {
                        task.IsFixedDisplayPropertyChanged += (sender, e) => {
                            this.OnPropertyChanged(nameof(this.HiddenTaskRegionNames));
                        };
                    }
                }

                this.OnPropertyChanged(nameof(this.HiddenTaskRegionNames));
            }
        }

        /// <summary>
        /// マスクする名前一覧
        /// </summary>
        public IReadOnlyList<string> HiddenTaskRegionNames => GetHiddenTaskNames(this.ResultRegionViewerTasks);

        /// <summary>
        /// 推論結果タスクリスト
        /// </summary>
        public IReadOnlyCollection<IPredictionTaskResult> PredictionTaskResults {
            get {
                // The list is cached until the PredictionResult setter clears it. With no result,
                // or a result without tasks, an empty list is cached instead, so callers never
                // receive null.
                if (this._predictionTaskResults != null) {
                    return this._predictionTaskResults;
                }

                if (this.PredictionResult?.Tasks?.Any() == true) {
                    this._predictionTaskResults = this.PredictionResult.Tasks;
                }
                else {
                    this._predictionTaskResults = new List<IPredictionTaskResult>();
                }

                return this._predictionTaskResults;
            }
        }

        /// <summary>
        /// 推論結果の描画対象の有無
        /// </summary>
        public bool HasPredictionTaskResultRegion {
            get {
                // Returns true as soon as one task whose name is not in HiddenTaskRegionNames has
                // something to draw. Example: if a segmentation task with blobs is named in the
                // hidden list and every other task has empty collections, the result is false.
                if (this.PredictionTaskResults?.Any() != true) {
                    return false;
                }

                foreach (var predictionTaskResult in this.PredictionTaskResults) {
                    if (this.HiddenTaskRegionNames.Contains(predictionTaskResult.TaskName)) {
                        continue;
                    }

                    // The stacked case labels share one return. A result of another type, or one
                    // whose collection is null or empty, falls through to the next task.
                    switch (predictionTaskResult) {
                        case IClassificationTaskResult classification when classification.Regions?.Any() == true:
                        case ISegmentationTaskResult segmentation when segmentation.Blobs?.Any() == true:
                        case IShapeExtractionTaskResult shape when shape.Blobs?.Any() == true:
                        case IScriptTaskResult script when script.BlobsDictionary?.Any() == true:
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// 推論時間
        /// </summary>
        public string ImagingTime {
            get => this._imagingTime;
            set {
                this._imagingTime = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 推論の実行時間
        /// </summary>
        public string TotalPredictTime {
            get {
                // The value is EndTime minus StartTime, cut to whole milliseconds by the int cast;
                // for example 12.8 ms shows as "12". With no result it shows "0".
                if (this.PredictionResult == null) {
                    return "0";
                }

                var time = this.PredictionResult.EndTime - this.PredictionResult.StartTime;
                var value = (int)time.TotalMilliseconds;

                return value.ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// 結果
        /// </summary>
        public string TotalResult {
            get {
                // Collects each task's InspectionValue in task order, skipping empty values and
                // repeats, and joins them with commas. Example: values NG, OK, NG give "NG,OK".
                // Task types not listed add nothing, and no values at all give an empty string.
                var values = new List<string>();

                if (this.PredictionTaskResults?.Any() == true) {
                    foreach (var predictionTaskResult in this.PredictionTaskResults) {
                        var value = "";
                        switch (predictionTaskResult) {
                            case IClassificationTaskResult classificationTaskResult:
                                value = classificationTaskResult.InspectionValue;
                                break;
                            case ISegmentationTaskResult segmentationTaskResult:
                                value = segmentationTaskResult.InspectionValue;
                                break;
                            case IShapeExtractionTaskResult shapeExtractionTaskResult:
                                value = shapeExtractionTaskResult.InspectionValue;
                                break;
                            case IScriptTaskResult scriptTaskResult:
                                value = scriptTaskResult.InspectionValue;
                                break;
                            case ITextDetectionTaskResult textDetectionTaskResult:
                                value = textDetectionTaskResult.InspectionValue;
                                break;
                        }

                        if (!string.IsNullOrEmpty(value) && !values.Contains(value)) {
                            values.Add(value);
                        }
                    }
                }

                return values.Any()
                        ? string.Join(",", values)
                        : "";
            }
        }

        /// <summary>
        /// タスクの判定出力データ
        /// </summary>
        public ITaskInspectionOutput TaskInspectionOutput {
            get => this._taskInspectionOutput;
            set {
                this._taskInspectionOutput = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 撮像デバイスのマネージャ
        /// </summary>
        public DeviceManager ImagingDeviceManager {
            get => this._imagingDeviceManager;
            set {
                this._imagingDeviceManager = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 選択中の合成画像パラメータ
        /// </summary>
        public CompositeImageParameter SelectedCompositeImageParameter {
            get => this._selectedCompositeImageParameter;
            set {
                this._selectedCompositeImageParameter = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 結果の描画有無
        /// </summary>
        public bool IsDrawResult {
            get => this._isDrawResult;
            // Each drawing flag notifies the four drawing-mode properties, because those modes are
            // recomputed from all flags through TaskDrawingModeConverter on every read.
            set {
                this._isDrawResult = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.SegmentationDrawingMode));
                this.OnPropertyChanged(nameof(this.ClassificationDrawingMode));
                this.OnPropertyChanged(nameof(this.ShapeExtractionDrawingMode));
                this.OnPropertyChanged(nameof(this.ScriptDrawingMode));
            }
        }

        /// <summary>
        /// 結果矩形描画の表示有無
        /// </summary>
        public bool IsDrawRectangle {
            get => this._isDrawRectangle;
            set {
                this._isDrawRectangle = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.SegmentationDrawingMode));
                this.OnPropertyChanged(nameof(this.ClassificationDrawingMode));
                this.OnPropertyChanged(nameof(this.ShapeExtractionDrawingMode));
                this.OnPropertyChanged(nameof(this.ScriptDrawingMode));
            }
        }

        /// <summary>
        /// 結果矩形に項目名を表示する描画の有無
        /// </summary>
        public bool IsDrawBoundingBoxName {
            get => this._isDrawBoundingBoxName;
            set {
                this._isDrawBoundingBoxName = value;
                this.OnPropertyChanged();
                // Setting the name flag, on or off, also turns rectangles on by writing the field
                // directly and notifying, because names are shown on the result rectangles.
                this._isDrawRectangle = true;
                this.OnPropertyChanged(nameof(this.IsDrawRectangle));
                this.OnPropertyChanged(nameof(this.SegmentationDrawingMode));
                this.OnPropertyChanged(nameof(this.ClassificationDrawingMode));
                this.OnPropertyChanged(nameof(this.ShapeExtractionDrawingMode));
                this.OnPropertyChanged(nameof(this.ScriptDrawingMode));
            }
        }

        /// <summary>
        /// 分類タスクのヒートマップ描画の有無
        /// </summary>
        public bool IsDrawHeatmap {
            get => this._isDrawHeatmap;
            set {
                this._isDrawHeatmap = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.ClassificationDrawingMode));
            }
        }

        /// <summary>
        /// 分類タスクのヒートマップ描画の不透明度
        /// </summary>
        public double HeatmapOpacity {
            // Opacity for the heatmap overlay, 0.4 at start. It is not passed to the drawing-mode
            // converter, so no mode is notified here.
            get => this._heatmapOpacity;
            set {
                this._heatmapOpacity = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 結果の形状描画の有無
        /// </summary>
        public bool IsDrawShape {
            get => this._isDrawShape;
            set {
                this._isDrawShape = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.SegmentationDrawingMode));
            }
        }

        /// <summary>
        /// 領域分類タスクの描画設定
        /// </summary>
        public SegmentationDrawingMode SegmentationDrawingMode => new TaskDrawingModeConverter {
                IsDrawBoundingBoxName = this.IsDrawBoundingBoxName,
                IsDrawHeatmap = this.IsDrawHeatmap,
                IsDrawRectangle = this.IsDrawRectangle,
                IsDrawResult = this.IsDrawResult,
                IsDrawShape = this.IsDrawShape
        }.GetSegmentationDrawingMode();

        /// <summary>
        /// 分類タスクの描画設定
        /// </summary>
        public ClassificationDrawingMode ClassificationDrawingMode => new TaskDrawingModeConverter {
                IsDrawBoundingBoxName = this.IsDrawBoundingBoxName,
                IsDrawHeatmap = this.IsDrawHeatmap,
                IsDrawRectangle = this.IsDrawRectangle,
                IsDrawResult = this.IsDrawResult,
                IsDrawShape = this.IsDrawShape
        }.GetClassificationDrawingMode();

        /// <summary>
        /// 形状抽出タスクの描画設定
        /// </summary>
        public ShapeExtractionDrawingMode ShapeExtractionDrawingMode => new TaskDrawingModeConverter {
                IsDrawBoundingBoxName = this.IsDrawBoundingBoxName,
                IsDrawHeatmap = this.IsDrawHeatmap,
                IsDrawRectangle = this.IsDrawRectangle,
                IsDrawResult = this.IsDrawResult,
                IsDrawShape = this.IsDrawShape
        }.GetShapeExtractionDrawingMode();

        /// <summary>
        /// スクリプトタスクの描画設定
        /// </summary>
        public ScriptDrawingMode ScriptDrawingMode => new TaskDrawingModeConverter {
                IsDrawBoundingBoxName = this.IsDrawBoundingBoxName,
                IsDrawHeatmap = this.IsDrawHeatmap,
                IsDrawRectangle = this.IsDrawRectangle,
                IsDrawResult = this.IsDrawResult,
                IsDrawShape = this.IsDrawShape
        }.GetScriptDrawingMode();

        /// <summary>
        /// 結果描画矩形毎の色
        /// </summary>
        public IReadOnlyDictionary<string, Color> BoundingBoxColors {
            get => (IReadOnlyDictionary<string, Color>)this.GetValue(BoundingBoxColorsProperty);
            set => this.SetValue(BoundingBoxColorsProperty, value);
        }

        /// <summary>
        /// スクリプトを利用するかどうか
        /// </summary>
        public bool UseScript {
            // The Tasks callback sets this to true when any task is of type Script or FixedScript,
            // and to false otherwise, including when Tasks is null.
            get => this._useScript;
            set {
                this._useScript = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// スクリプトの描画対象となる項目名リスト
        /// </summary>
        public IReadOnlyCollection<string> ScriptViewNames {
            // The capture loop only appends to this list: it adds new blob, point-pair and
            // line-pair names from each script result, and reassigns the property only when the
            // count changes.
            get => this._scriptViewNames;
            set {
                this._scriptViewNames = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// スクリプトの描画をマスクする項目名リスト
        /// </summary>
        public IReadOnlyCollection<string> ScriptHiddenNames {
            get => this._scriptHiddenNames;
            set {
                this._scriptHiddenNames = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// スクリプトの領域の描画をマスクする項目名リスト
        /// </summary>
        public IReadOnlyCollection<string> ScriptRegionHiddenNames {
            get => this._scriptRegionHiddenNames;
            set {
                this._scriptRegionHiddenNames = value;
                this.OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// 画像入力停止の有無
        /// </summary>
        private bool _isPauseImageing;

        /// <summary>
        /// 撮像画像表示用ソース
        /// </summary>
        private BitmapSource _captureImageSource;
        public static readonly DependencyProperty RealTimeViewSourceProperty =
                DependencyProperty.Register(
                        nameof(RealTimeViewSource),
                        typeof(BitmapSource),
                        typeof(EvaluateRuntimeImagingDeviceViewer),
                        new PropertyMetadata(null));

        /// <summary>
        /// 撮像画像表示用ソース
        /// </summary>
        private BitmapSource _captureImageSourceForRegion;

        /// <summary>
        /// 推論結果
        /// </summary>
        private IPredictionResult _predictionResult;

        /// <summary>
        /// 推論結果表示部の表示用データ
        /// </summary>
        private IEnumerable<TaskViewModel> _resultViewerTasks;

        /// <summary>
        /// 推論結果領域表示部の表示用データ
        /// </summary>
        private IEnumerable<TaskViewModel> _resultRegionViewerTasks;

        /// <summary>
        /// 推論結果タスクリスト
        /// </summary>
        private IReadOnlyCollection<IPredictionTaskResult> _predictionTaskResults;

        /// <summary>
        /// 推論時間
        /// </summary>
        private string _imagingTime;

        /// <summary>
        /// タスクの判定出力データ
        /// </summary>
        private ITaskInspectionOutput _taskInspectionOutput;

        /// <summary>
        /// 撮像デバイスのマネージャ
        /// </summary>
        private DeviceManager _imagingDeviceManager;

        /// <summary>
        /// 選択中の合成画像パラメータ
        /// </summary>
        private CompositeImageParameter _selectedCompositeImageParameter;

        /// <summary>
        /// 結果の描画有無
        /// </summary>
        private bool _isDrawResult = true;

        /// <summary>
        /// 結果矩形描画の表示有無
        /// </summary>
        private bool _isDrawRectangle = true;

        /// <summary>
        /// 結果矩形に項目名を表示する描画の有無
        /// </summary>
        private bool _isDrawBoundingBoxName;

        /// <summary>
        /// 結果描画矩形毎の色
        /// </summary>
        public static readonly DependencyProperty BoundingBoxColorsProperty =
                DependencyProperty.Register(
                        nameof(BoundingBoxColors),
                        typeof(IReadOnlyDictionary<string, Color>),
                        typeof(EvaluateRuntimeImagingDeviceViewer),
                        new PropertyMetadata(null));

        /// <summary>
        /// 分類タスクのヒートマップ描画の有無
        /// </summary>
        private bool _isDrawHeatmap = true;

        /// <summary>
        /// 分類タスクのヒートマップ描画の不透明度
        /// </summary>
        private double _heatmapOpacity = 0.4d;

        /// <summary>
        /// 結果の形状描画の有無
        /// </summary>
        private bool _isDrawShape = true;

        /// <summary>
        /// リソースリーダー
        /// </summary>
        private ResourceDictionaryReader _resourceReader;

        /// <summary>
        /// ダイアログサービス
        /// </summary>
        private IDialogService _dialogService;

        /// <summary>
        /// スクリプトを利用するかどうか
        /// </summary>
        private bool _useScript;

        /// <summary>
        /// スクリプトの描画対象となる項目名リスト
        /// </summary>
        private IReadOnlyCollection<string> _scriptViewNames;

        /// <summary>
        /// スクリプトの描画をマスクする項目名リスト
        /// </summary>
        private IReadOnlyCollection<string> _scriptHiddenNames;

        /// <summary>
        /// スクリプトの領域の描画をマスクする項目名リスト
        /// </summary>
        private IReadOnlyCollection<string> _scriptRegionHiddenNames;

        /// <summary>
        /// キャンセルトークンソース
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Dispose完了フラグ
        /// </summary>
        private bool _disposed;

        #region public event メソッド

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region private メソッド

        /// <summary>
        /// 変更通知
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "") {
            // Setters call this without an argument to raise their own name, and pass explicit
            // names for the derived properties they affect.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// マスク対象の名前リストを取得する
        /// </summary>
        /// <param name="tasks"></param>
        /// <returns></returns>
        private static IReadOnlyList<string> GetHiddenTaskNames(IEnumerable<TaskViewModel> tasks) {
            // Builds the names to mask. For classification tasks these are the classes whose
            // display flag is off; for any other type, the task name if the task's own flag is
            // off. Example: classification classes A shown and B hidden, plus a hidden
            // segmentation task S, give [B, S]. Null or empty input gives an empty list.
            var hiddenTaskNames = new List<string>();

            if (tasks?.Any() != true) {
                return hiddenTaskNames;
            }

            foreach (var task in tasks) {
                switch (task.Entity.TaskType) {
                    case TaskType.Classification:
                        // For classification tasks only the class-level flags are checked; the
                        // task's own IsFixedDisplay does not add the task name.
                        foreach (var classWithColor in task.ClassList) {
                            if (!classWithColor.IsFixedDisplay) {
                                hiddenTaskNames.Add(classWithColor.ClassName);
                            }
                        }

                        continue;
                    default:
                        if (!task.IsFixedDisplay) {
                            hiddenTaskNames.Add(task.Name);
                        }

                        continue;
                }
            }

            return hiddenTaskNames;
        }

        /// <summary>
        /// リアルタイム表示の推論を開始する
        /// </summary>
        private async void StartCaptureAsync() {
            // Cancelling first makes an earlier session's loop exit. That session's finally then
            // finds a newer token in the field and leaves IsCapturing and the field alone.
            this._cancellationTokenSource?.Cancel();
            // The display state is reset so nothing from the previous session or runtime stays
            // visible. IsCapturing false means the new loop idles until it is switched on.
            this.IsOpenedImagingDevicePanel = true;
            this.IsCapturing = false;
            this.CaptureImageSource = null;
            this.RealTimeViewSource = null;
            this.CaptureImageSourceForRegion = null;
            this.PredictionResult = null;
            this.SelectedCompositeImageParameter = null;

            // These locals are shared with the outer finally, so it can dispose what this call
            // created on whichever path exits, including the early return.
            DeviceManager imagingDeviceManager = null;
            CompositeImageParameter compositeImageParameter = null;
            CancellationTokenSource tokenSource = null;
            try {
                LogManager.Logger.Debug("撮像デバイス取得開始。");
                // デバイスマネージャ作成
                var progressParameters = new ProgressMessageParameter {
                        Message = this._resourceReader.GetValue<string>("LoadingImagingDevicesMessage"),
                        IsIndeterminate = true,
                        Cancellable = false,
                        Worker = (cancellationToken, update) => {
                            // The manager is created and initialized inside the progress dialog's
                            // worker and stored in the captured local. The check below reads that
                            // local after ShowDialog returns.
                            imagingDeviceManager = new DeviceManager();
                            imagingDeviceManager.Initialize();
                            return Task.CompletedTask;
                        }
                };

                var dialogParameters = new DialogParameters();
                dialogParameters.Add("ProgressMessageParameter", progressParameters);
                DialogServices.ShowDialog("ProgressMessageViewModel", dialogParameters);

                // With no manager or no devices, a message is shown and standby is turned off,
                // which runs the standby callback's cancel path. The return still passes through
                // the finally, which disposes the manager.
                if (imagingDeviceManager?.Devices?.Any() != true) {
                    dialogParameters = new DialogParameters();
                    var messageParameter = new MessageParameter {
                            Message = this._resourceReader.GetValue<string>("NoImageingDeviceAvailableMessage")
                    };
                    dialogParameters.Add("MessageParameter", messageParameter);
                    DialogServices.ShowDialog("MessageViewModel", dialogParameters);
                    LogManager.Logger.Debug("利用可能なデバイスなし。");
                    this.IsImagingStandBy = false;
                    return;
                }

                IImagingDevice device = null;
                // The last used composite parameter is preferred while its device is still listed.
                // Otherwise the first device and its first usable parameter are taken, which
                // requires that device to have at least one usable parameter.
                compositeImageParameter = this.CaptureConfig.LatestCompositeImageParameter;
                if (compositeImageParameter != null) {
                    device = imagingDeviceManager.Devices.FirstOrDefault(d => d.Name == compositeImageParameter.DeviceName);
                }

                if (device == null) {
                    device = imagingDeviceManager.Devices[0];
                    compositeImageParameter = this.CaptureConfig.GetUsableCompositeImageParameters(device).First();
                }

                // Published so the panel can show the devices and the selection. The loop reads
                // SelectedCompositeImageParameter back on every frame, so a selection made in the
                // panel replaces the parameter used for capture.
                this.ImagingDeviceManager = imagingDeviceManager;
                this.SelectedCompositeImageParameter = compositeImageParameter;

                LogManager.Logger.Debug("撮像処理開始取得開始。");
                // Stored in the field so CancelCapture, a later StartCaptureAsync or Dispose can
                // cancel this session. The local copy lets the finally tell whether this session
                // is still the current one.
                tokenSource = new CancellationTokenSource();
                this._cancellationTokenSource = tokenSource;
                var token = tokenSource.Token;

                // Snapshots are taken on the UI thread, because dependency properties can only be
                // read on the thread that owns them. The loop refreshes them through the
                // Dispatcher once per captured frame.
                var predictRuntime = this.PredictRuntime;
                var isDrawResult = this.IsDrawResult;
                var isImagingStandBy = this.IsImagingStandBy;
                var liveViewPauseTime = this.LiveViewPauseTime;

                // The whole loop runs on a thread-pool thread. It returns false after a caught
                // exception and true after a normal exit. Because of ConfigureAwait(true), the
                // code after the await resumes on the UI thread.
                var isSuccess = await Task.Run(async () => {
                    // 推論入力用の撮像関数
                    CompositeImageDevice compositeImageDevice = null;
                    Task drawTask = null;
                    try {
                        try {
                            // The loop ends when the token is cancelled or when the last UI read
                            // found standby off. isImagingStandBy is only refreshed after a
                            // capture, so while the loop idles only cancellation ends it.
                            while (!token.IsCancellationRequested && isImagingStandBy) {
                                // IsCapturing and IsPauseImageing are plain fields behind
                                // properties, so the worker thread can read them directly without
                                // the Dispatcher.
                                if (this.IsCapturing && !this.IsPauseImageing) {
                                    // 合成画像撮像デバイスを作成 (変更が加えられた場合は作り直し)
                                    if (compositeImageDevice?.CompositeImageParameter != compositeImageParameter) {
                                        // The old device is kept so the preparing worker can stop
                                        // it before the new one starts. The comparison is by
                                        // reference, so only assigning a different parameter
                                        // object triggers a rebuild. On the first frame the device
                                        // is null, so a device is always created then.
                                        var stopDevice = compositeImageDevice;
                                        // The device is found again by name from the current
                                        // parameter, because the selected parameter may name a
                                        // different device than the one picked at session start.
                                        device = imagingDeviceManager.Devices.FirstOrDefault(deviceProperty => deviceProperty.Name == compositeImageParameter.DeviceName);
                                        compositeImageDevice = new CompositeImageDevice(device, compositeImageParameter);
                                        var preparingParameters = new ProgressMessageParameter {
                                                Message = this._resourceReader.GetValue<string>("PreparingImagingDevicesMessage"),
                                                IsIndeterminate = true,
                                                Cancellable = false,
                                                Worker = (innerToken, update) => {
                                                    stopDevice?.StopCapturing(10000);
                                                    compositeImageDevice.StartCapturing();
                                                    return Task.CompletedTask;
                                                }
                                        };

                                        var preparingDialogParameters = new DialogParameters();
                                        preparingDialogParameters.Add("ProgressMessageParameter", preparingParameters);
                                        // Prism's ShowDialog is modal, so this Invoke returns only
                                        // after the dialog closes, and the worker thread waits for
                                        // it before the first capture with the new device.
                                        this.Dispatcher.Invoke(() => {
                                            this._dialogService.ShowDialog("ProgressMessageViewModel", preparingDialogParameters, result => { });
                                        });
                                    }

                                    // The runtime is fetched again on the UI thread before each
                                    // capture, so a swapped model is used from the next frame.
                                    this.Dispatcher.Invoke(() => { predictRuntime = this.PredictRuntime; });

                                    IImage capturedImage = null;
                                    // 撮像
                                    LogManager.Logger.Debug("合成画像撮像開始。");
                                    // Only CompositeCapture is timed here. The value is cut to
                                    // whole milliseconds later when ImagingTime is set, and only
                                    // for frames whose prediction produces output.
                                    var startTime = DateTime.Now;
                                    capturedImage = compositeImageDevice.CompositeCapture();
                                    var imagingTime = (DateTime.Now - startTime).TotalMilliseconds;

                                    LogManager.Logger.Debug("合成画像撮像終了。");

                                    // 画像表示用のソースを作成
                                    BitmapSource capturedImageSource = null;
                                    // BitmapSource creation and the reads of UI-bound settings run
                                    // on the UI thread. Awaiting the operation's Task keeps this
                                    // frame's settings in step with the rest of the pass. The
                                    // parameter read here is what the rebuild check compares on
                                    // the next frame.
                                    await this.Dispatcher.BeginInvoke(new Action(() => {
                                        capturedImageSource = capturedImage?.ToBitmapSource();
                                        this.RealTimeViewSource = capturedImageSource;
                                        isDrawResult = this.IsDrawResult;
                                        liveViewPauseTime = this.LiveViewPauseTime;
                                        isImagingStandBy = this.IsImagingStandBy;
                                        compositeImageParameter = this.SelectedCompositeImageParameter;
                                    })).Task;

                                    // Only one prediction runs at a time: a new one starts only if
                                    // none is pending or the previous one has finished. Frames
                                    // captured meanwhile are shown live but not predicted.
                                    // Example: with a 100 ms pause and a prediction taking 300 ms,
                                    // the two or so frames captured in between are only shown
                                    // live.
                                    var isDrawSuccess = false;
                                    if (isDrawResult) {
                                        if (drawTask != null) {
                                            if (drawTask.IsCompleted || drawTask.IsFaulted || drawTask.IsCanceled) {
                                                // Awaiting the finished task rethrows any exception
                                                // from the previous prediction. The outer catch then
                                                // turns it into the capture error dialog and ends
                                                // the loop.
                                                await drawTask.ConfigureAwait(false);
                                                drawTask = null;
                                                isDrawSuccess = true;
                                            }
                                        }
                                        else {
                                            isDrawSuccess = true;
                                        }
                                    }
                                    else {
                                        // With result drawing off, the reference to any running
                                        // prediction is dropped. The next frame with drawing back
                                        // on starts a new prediction at once, without waiting for
                                        // the dropped one.
                                        drawTask = null;
                                    }

                                    if (isDrawSuccess) {
                                        var capturedImageSourceForRegion = capturedImageSource;
                                        // Prediction runs on its own task so that capture
                                        // continues meanwhile. predictRuntime is the value fetched
                                        // for this frame. Only a non-null output updates the shown
                                        // frame, time and result together on the UI thread.
                                        drawTask = Task.Run(async () => {
                                            // 推論を実行
                                            var predictOutput = predictRuntime.Predict(capturedImage, null);
                                            if (predictOutput != null) {
                                                await this.Dispatcher.BeginInvoke(new Action(() => {
                                                    this.CaptureImageSource = capturedImageSource;
                                                    this.ImagingTime = ((int)imagingTime).ToString(CultureInfo.CurrentCulture);
                                                    this.CaptureImageSourceForRegion = capturedImageSourceForRegion;
                                                    // Assigning the result clears the cached task list,
                                                    // so PredictionTaskResults below reads the new
                                                    // result's tasks.
                                                    this.PredictionResult = new PredictionResult(predictOutput);

                                                    // スクリプトの描画対象となる項目名リストを更新
                                                    if (!(this.PredictionTaskResults.FirstOrDefault(task => task.TaskType == RuntimeTaskType.Script) is IScriptTaskResult scriptTaskResult)) {
                                                        return;
                                                    }

                                                    // New blob, point-pair and line-pair keys are
                                                    // appended in that order, each name at most once.
                                                    // Example: list [a], blob keys {a, b} and point-pair
                                                    // keys {c} give [a, b, c].
                                                    var nameList = this.ScriptViewNames.ToList();
                                                    var blobNames = scriptTaskResult.BlobsDictionary.Keys.Where(name => !nameList.Contains(name)).ToList();
                                                    if (blobNames.Any()) {
                                                        nameList.AddRange(blobNames);
                                                    }

                                                    var pointPairNames = scriptTaskResult.PointPairsDictionary.Keys.Where(name => !nameList.Contains(name)).ToList();
                                                    if (pointPairNames.Any()) {
                                                        nameList.AddRange(pointPairNames);
                                                    }

                                                    var linePairNames = scriptTaskResult.LinePairsDictionary.Keys.Where(name => !nameList.Contains(name)).ToList();
                                                    if (linePairNames.Any()) {
                                                        nameList.AddRange(linePairNames);
                                                    }

                                                    // Because names are only appended, a changed count
                                                    // means new names; only then is the property
                                                    // reassigned and its change notified.
                                                    if (this.ScriptViewNames.Count != nameList.Count) {
                                                        this.ScriptViewNames = nameList;
                                                    }
                                                })).Task;
                                            }

                                            // The image is disposed only after the UI update
                                            // finishes. Its bitmap source was already made in the
                                            // earlier UI call, so the shown frame does not depend
                                            // on it.
                                            capturedImage?.Dispose();
                                        });
                                    }
                                    else {
                                        // Frames that are not predicted are disposed at once,
                                        // since their bitmap source for the live view already
                                        // exists.
                                        capturedImage?.Dispose();
                                    }

                                    // The sleep blocks the pool thread for the chosen pause. A
                                    // pause of 0 still sleeps 1 ms so the loop gives up the
                                    // processor between frames.
                                    if (liveViewPauseTime != 0) {
                                        Thread.Sleep((int)liveViewPauseTime);
                                    }
                                    else {
                                        Thread.Sleep(1);
                                    }
                                }
                                else {
                                    // Idle polling every 200 ms while capture is off or paused.
                                    // Cancellation is noticed at the next loop check.
                                    Thread.Sleep(200);
                                }
                            }
                        }
                        finally {
                            // Runs on cancellation and on errors, so the composite device is
                            // stopped before the parameter is stored or the error is reported.
                            compositeImageDevice?.StopCapturing(10000);
                        }

                        // Reached only when the loop ended without an exception. The last selected
                        // parameter is registered with the capture config on the UI thread, which
                        // owns that dependency property.
                        if (compositeImageParameter != null) {
                            this.Dispatcher.Invoke(() => this.CaptureConfig.RegisterCompositeImageParameter(compositeImageParameter));
                        }
                    }
                    catch (Exception ex) {
                        // The error dialog appears only while standby is still on. Errors that
                        // surface after standby was turned off are only logged.
                        this.Dispatcher.Invoke(() => {
                            if (!this.IsImagingStandBy) {
                                return;
                            }

                            var errorParameters = new DialogParameters();
                            errorParameters.Add("MessageParameter", new MessageParameter {
                                    Message = this._resourceReader.GetValue<string>("ImageingDeviceCaptureErrorMessage")
                            });
                            DialogServices.ShowDialog("MessageViewModel", errorParameters);
                        });
                        LogManager.Logger.Error("撮像エラー。", ex);
                        return false;
                    }

                    return true;
                }, token).ConfigureAwait(true);
            }
            finally {
                // This runs on the UI thread because of ConfigureAwait(true). It releases this
                // session's token and the device manager on every exit, including the no-device
                // return, and clears the capturing flag only if no newer session has started.
                if (this._cancellationTokenSource == tokenSource) {
                    this.IsCapturing = false;
                    this._cancellationTokenSource = null;
                }

                // The await above means the loop and its own finally have already run, so the
                // composite device is stopped before the manager is disposed here.
                tokenSource?.Dispose();
                imagingDeviceManager?.Dispose();
                imagingDeviceManager = null;

                LogManager.Logger.Debug("撮像デバイス使用処理終了。");
            }
        }

        /// <summary>
        /// リアルタイム表示の推論をキャンセルする
        /// </summary>
        private void CancelCapture() {
            // Only signals the token. The loop sees it at its next check, and StartCaptureAsync's
            // finally blocks do the cleanup.
            this._cancellationTokenSource?.Cancel();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposeパターンの実装。
        /// </summary>
        /// <param name="disposing">trueの場合のみ、マネージリソースが解放されます。</param>
        protected virtual void Dispose(bool disposing) {
            // Calls after the first are ignored, so the token source is cancelled and disposed at
            // most once from here.
            if (this._disposed) {
                return;
            }

            if (disposing) {
                // Cancelling stops a running capture loop. Since the field becomes null, that
                // session's finally finds no match and leaves IsCapturing alone, but it still
                // disposes its own token source.
                this._cancellationTokenSource?.Cancel();
                this._cancellationTokenSource?.Dispose();
                this._cancellationTokenSource = null;
            }

            this._disposed = true;
        }

        /// <summary>
        /// マネージリソースを解放します。
        /// </summary>
        public void Dispose() {
            // Passes disposing true so that the capture token is cancelled and released along with
            // the managed resources.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
