/*
 * Builds a WPF dashboard for one prediction run: a training-information table and pie chart, a
 * per-image processing-time chart with its median, and a result summary. The summary is a
 * segmentation/detection table with a score histogram, or a classification confusion matrix.
 * Setting PredictionInformation, or the Loaded handler, calls TaskDashboardPreset, which throttles
 * itself and then has a worker thread run each builder on the UI thread in turn. Clicking a
 * summary cell passes a set of regions to ShowDatasetImageRegionGroups. That assigns
 * FilterSortDatasetImageRegions, which sorts through UpdateOrderByFilterSortDatasetImageRegions
 * and pages through UpdatePages, SelectedPageIndex and DatasetImageRegions. Nothing is built until
 * Loaded has set isLoadRequested.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Imaging.VideoCapture;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Belsarel.VI.Core.Package;
using Color = System.Windows.Media.Color;
using System.Threading;
using System.IO;
using System.Runtime.CompilerServices;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Task Dashboard最大化した際に表示される対象学習結果
    /// </summary>
    public partial class TaskDashboardCanvas : UserControl, INotifyPropertyChanged
    {
        // ==============
        // Fields
        // ==============


        #region Fields.キャンバス部分

        /// <summary>
        /// 1ページに表示できる画像の数(これ以上は描画処理が遅くなるため制限している)
        /// </summary>
        private const int displayCount = 21;
        /// <summary>
        /// 読込時のデータセット画像数
        /// </summary>
        private int loadedImageCount = -1;
        /// <summary>
        /// 総ページ数
        /// </summary>
        private int totalPageCount = 0;
        /// <summary>
        /// 表示しているページ番号
        /// </summary>
        private int selectedPageIndex;
        /// <summary>
        /// 選択している並び順
        /// </summary>
        private string selectedSortOrderType = null;

        /// <summary>
        /// 昇順
        /// </summary>
        bool isAscendingOrder = true;
        /// <summary>
        /// 降順
        /// </summary>
        bool isDescendingOrder = false;

        /// <summary>
        /// When true, SelectedPageIndex is held at -1, so the whole filtered list becomes one page
        /// and both page buttons are hidden.
        /// </summary>
        private bool isViewAllImages;
        /// <summary>
        /// Set only by the Loaded handler. TaskDashboardPreset returns at once while this is false,
        /// so PredictionInformation changes that arrive before the control's first load build
        /// nothing.
        /// </summary>
        private bool isLoadRequested;
        /// <summary>
        /// True until the first Loaded run has shown the loading state and slept 2000 ms. Later
        /// loads call TaskDashboardPreset without that wait.
        /// </summary>
        private bool isInitializingPage = true;
        /// <summary>
        /// Time of the last TaskDashboardPreset call, whether or not it did any work. Calls made
        /// less than 2000 ms after it are skipped. The constructor sets it too, so a preset
        /// requested within 2 s of construction is ignored.
        /// </summary>
        private DateTime dateTimeTimerTrigger;

        /// <summary>
        /// Colour of the measured processing-time series; the median series uses the colour on the
        /// next line.
        /// </summary>
        Color processingLineColor = Colors.White;
        Color medianLineColor = Colors.Yellow;

        /// <summary>
        /// Keys of sortOrderTypeLabels. UpdateOrderByFilterSortDatasetImageRegions turns the
        /// selected label back into a kind by searching the dictionary values. The area and
        /// region-count kinds are offered by SortOrderTypes only for segmentation and detection.
        /// </summary>
        private enum SortOrderKind
        {
            /// <summary>
            /// 名前順
            /// </summary>
            Name = 0,
            /// <summary>
            /// スコア順
            /// </summary>
            Score = 1,
            /// <summary>
            /// 最大領域順
            /// </summary>
            MaxArea = 2,
            /// <summary>
            /// 最小領域順
            /// </summary>
            MinArea = 3,
            /// <summary>
            /// 合計領域順
            /// </summary>
            TotalArea = 4,
            /// <summary>
            /// 領域数順
            /// </summary>
            RegionCount = 5,
        }
        /// <summary>
        /// 並び順と表示名
        /// </summary>
        private readonly IReadOnlyDictionary<SortOrderKind, string> sortOrderTypeLabels;
        /// <summary>
        /// Reads the sort labels in the constructor and the summary tooltip messages.
        /// </summary>
        private ResourceDictionaryReader labels;

        /// <summary>
        /// Annotated Normal images whose top score is below the threshold, or every Normal image
        /// when the threshold is exactly 1. The six region lists here are filled on a worker thread
        /// by UpdateSegmentationResultSummary and read by the cell click actions and the tooltip
        /// step.
        /// </summary>
        private IReadOnlyList<DatasetImageRegion> correctNotDetectRegions;
        /// <summary>
        /// Annotated Normal images whose top score is at or above the threshold.
        /// </summary>
        private IReadOnlyList<DatasetImageRegion> overDetectedRegions;
        /// <summary>
        /// Annotated Detect images whose top score is at or below a nonzero threshold.
        /// </summary>
        private IReadOnlyList<DatasetImageRegion> missedDetectRegions;
        /// <summary>
        /// Annotated Detect images scoring above the threshold, or every Detect image when the
        /// threshold is 0.
        /// </summary>
        private IReadOnlyList<DatasetImageRegion> correctDetectRegions;
        /// <summary>
        /// Images annotated NotDetect, shown in the unknown row, whose score is at or below a
        /// nonzero threshold.
        /// </summary>
        private IReadOnlyList<DatasetImageRegion> unknownNotDetectedRegions;
        /// <summary>
        /// Unknown-row images scoring above the threshold, or all of them when the threshold is 0.
        /// </summary>
        private IReadOnlyList<DatasetImageRegion> unknownDetectedRegions;

        /// <summary>
        /// Only the histories with IsTrainFinished, built by OnChangeTrainingHistories.
        /// </summary>
        private IReadOnlyList<TrainingHistory> runtimeableTrainingHistories;
        /// <summary>
        /// Written directly by RuntimeableTrainingHistories, so that path raises no
        /// ChangeTrainingHistoryRequested.
        /// </summary>
        private TrainingHistory selectedTrainingHistory;
        private bool isLoadingDashboard = false;
        /// <summary>
        /// Backing field of IsLoadingRegionImages, true only while LoadRegionBlobs runs.
        /// </summary>
        private bool isLoadedDashboardRegionImages = false;
        /// <summary>
        /// The first series is measured times and the second is a flat median line of the same
        /// length.
        /// </summary>
        private IReadOnlyList<LineSeries> processingTimeLineSeries;
        private double medianProcessingTime = 0;
        /// <summary>
        /// The slider value. It can differ from the task's stored threshold until
        /// ApplyScoreThresholdButton_Click copies it across.
        /// </summary>
        private double segmentationScoreThreshold = 0.5;
        private IReadOnlyList<LineSeries> scoreHistogramLineSeries;
        /// <summary>
        /// Upper bound of the histogram's Y axis, chosen after the curves are counted. It falls
        /// back to 10 when no curve exceeds 1.
        /// </summary>
        private double scoreHistogramMaxY = 10;
        private IReadOnlyList<CellValue> segmentationScoreCellValues;
        private IReadOnlyList<CellValue> classificationCellValues;
        /// <summary>
        /// The regions of the page being shown, a slice of the sorted filter list or the whole
        /// list.
        /// </summary>
        private ObservableCollection<DatasetImageRegion> datasetImageRegions;
        /// <summary>
        /// Refreshed from the task data by ShowDatasetImageRegionGroups. LoadRegionBlobs reads its
        /// threshold.
        /// </summary>
        private IProcessingParameters processingParameters;
        /// <summary>
        /// Changing it makes the bindings re-read SortOrderTypes.
        /// </summary>
        private TaskType loadingTaskType;

        /// <summary>
        /// 領域の順位付けリスト
        /// </summary>
        private IReadOnlyList<DatasetImageRegion> filterSortDatasetImageRegions;

        #endregion


        // ==============
        // Events
        // ==============

        public event EventHandler<SelectImageEventArgs> SelectAnnotationImageRequested;
        /// <summary>
        /// Raised by the SelectedTrainingHistory setter when a different history is picked.
        /// </summary>
        public event EventHandler<ChangeTrainingHistoryEventArgs> ChangeTrainingHistoryRequested;
        /// <summary>
        /// Raised by the recount button with the distinct image paths of the current filter list.
        /// </summary>
        public event EventHandler<ApplyFilterEventArgs> ApplyFilterRequested;
        /// <summary>
        /// Raised through NotifyPropertyChanged for the plain CLR properties below; the dependency
        /// properties notify through WPF.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        // ==============
        // Properties
        #region DependencyProperty

        public static readonly DependencyProperty UserLevelProperty = DependencyProperty.Register(
            "UserLevel", typeof(UserLevel), typeof(TaskDashboardCanvas),
            new PropertyMetadata((sender, e) =>
            {
                
            }));

        /// <summary>
        /// 領域選択command
        /// </summary>
        public static readonly DependencyProperty SelectAnnotationImageCommandProperty = DependencyProperty.Register(
            "SelectAnnotationImageCommand", typeof(DelegateCommand<SelectImageEventArgs>), typeof(TaskDashboardCanvas),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
            {

            }));
        /// <summary>
        /// Recount, export and start commands have empty change callbacks and bind two-way by
        /// default, so the host supplies them.
        /// </summary>
        public static readonly DependencyProperty RecountCommandProperty = DependencyProperty.Register(
            "RecountCommand", typeof(DelegateCommand), typeof(TaskDashboardCanvas),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
            {

            }));
        public static readonly DependencyProperty ExportReportCommandProperty = DependencyProperty.Register(
            "ExportReportCommand", typeof(DelegateCommand), typeof(TaskDashboardCanvas),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
            {

            }));

        public static readonly DependencyProperty StartProcessingCommandProperty = DependencyProperty.Register(
            "StartProcessingCommand", typeof(DelegateCommand), typeof(TaskDashboardCanvas),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
            {

            }));
        /// <summary>
        /// Stop-loaded-reload を指定する
        /// </summary>
        public static readonly DependencyProperty StopLoadedReloadProperty = DependencyProperty.Register(
            "StopLoadedReload", typeof(bool), typeof(TaskDashboardCanvas),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
            {

            }));
        /// <summary>
        /// Stored only; no callback logic is attached.
        /// </summary>
        public static readonly DependencyProperty ImageCountProperty = DependencyProperty.Register(
            "ImageCount", typeof(int), typeof(TaskDashboardCanvas),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
            {
                
            }));
        /// <summary>
        /// When the host reports a filtered count, the no-prediction note is cleared. The
        /// counting-result message is shown only when the count differs from loadedImageCount. For
        /// example, 120 images loaded and a filter leaving 40 shows it. Because loadedImageCount
        /// starts at -1, any count set before the first preset shows the message.
        /// </summary>
        public static readonly DependencyProperty FilteredImageCountProperty = DependencyProperty.Register(
            "FilteredImageCount", typeof(int), typeof(TaskDashboardCanvas),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
            {
                if (s is TaskDashboardCanvas dashboard)
                {
                    dashboard.NoCountImageText.Text = null;
                    if (dashboard.loadedImageCount != dashboard.FilteredImageCount)
                    {
                        dashboard.CountingResultMessageTextBlock.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dashboard.CountingResultMessageTextBlock.Visibility = Visibility.Collapsed;
                    }
                }
            }));

        /// <summary>
        /// Each new history list is filtered again, which also re-picks the selected history.
        /// </summary>
        public static readonly DependencyProperty TrainingHistoriesProperty = DependencyProperty.Register(
            "TrainingHistories", typeof(IReadOnlyList<TrainingHistory>), typeof(TaskDashboardCanvas),
            new FrameworkPropertyMetadata(null, (s, e) =>
            {
                if (s is TaskDashboardCanvas dashboard)
                {
                    dashboard.OnChangeTrainingHistories();
                }
            }));

        /// <summary>
        /// A new prediction triggers the dashboard rebuild through TaskDashboardPreset. That
        /// rebuild is subject to its load and 2 s guards. The handler is then moved from the old
        /// task data to the new one.
        /// </summary>
        public static readonly DependencyProperty PredictionInformationProperty = DependencyProperty.Register(
            "PredictionInformation", typeof(PredictionInformation), typeof(TaskDashboardCanvas),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
            {
                if (s is TaskDashboardCanvas dashboard)
                {
                    // The images shown start as those of the prediction's that have a prediction, for
                    // every task type; the summaries (segmentation, detection, classification) narrow
                    // them when they page.
                    dashboard.DashboardDatasetImages = (e.NewValue as PredictionInformation)?.DatasetImages.Where(i => i.PredictionData is not null).ToList();
                    // Dashboardを読込
                    dashboard.TaskDashboardPreset();

                    // ProcessingParametersValueUpdatedにハンドラーを追加
                    if (e.OldValue is PredictionInformation oldValue)
                    {
                        // Detaching from the old task data stops its parameter updates from
                        // rebuilding this control's summary after the prediction has been
                        // replaced.
                        var oldTaskData = oldValue.TaskData;
                        if (oldTaskData is not null)
                        {
                            oldTaskData.ProcessingParametersValueUpdated -= dashboard.ProcessingParameters_ProcessingParametersValueUpdated;
                        }
                    }
                    // LoadingTaskType is set only after TaskDashboardPreset has already run, so
                    // its SortOrderTypes notification comes second.
                    if (e.NewValue is PredictionInformation newValue)
                    {
                        var newTaskData = newValue.TaskData;
                        if (newTaskData is not null)
                        {
                            newTaskData.ProcessingParametersValueUpdated += dashboard.ProcessingParameters_ProcessingParametersValueUpdated;
                            dashboard.LoadingTaskType = newTaskData.TaskType;
                        }
                    }
                }
            }));

        /// <summary>
        /// Written twice: from the prediction callback with every image that has a prediction, and
        /// by UpdatePages with the distinct images behind the current filter list.
        /// </summary>
        public static readonly DependencyProperty DashboardDatasetImagesProperty = DependencyProperty.Register(
            "DashboardDatasetImages", typeof(IReadOnlyList<IDatasetImage>), typeof(TaskDashboardCanvas),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Defaults to true; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
            "IsEditable", typeof(bool), typeof(TaskDashboardCanvas),
            new PropertyMetadata(true));

        #endregion

        #region Properties

        public UserLevel UserLevel
        {
            get { return (UserLevel)GetValue(UserLevelProperty); }
            set { SetValue(UserLevelProperty, value); }
        }
        /// <summary>
        /// 領域選択command
        /// </summary>
        public DelegateCommand<SelectImageEventArgs> SelectAnnotationImageCommand
        {
            get { return (DelegateCommand<SelectImageEventArgs>)GetValue(SelectAnnotationImageCommandProperty); }
            set { SetValue(SelectAnnotationImageCommandProperty, value); }
        }
        public DelegateCommand RecountCommand
        {
            get { return (DelegateCommand)GetValue(RecountCommandProperty); }
            set { SetValue(RecountCommandProperty, value); }
        }
        public DelegateCommand ExportReportCommand
        {
            get { return (DelegateCommand)GetValue(ExportReportCommandProperty); }
            set { SetValue(ExportReportCommandProperty, value); }
        }

        public DelegateCommand StartProcessingCommand
        {
            get { return (DelegateCommand)GetValue(StartProcessingCommandProperty); }
            set { SetValue(StartProcessingCommandProperty, value); }
        }
        /// <summary>
        /// Stop-loaded-reload を指定する
        /// </summary>
        public bool StopLoadedReload
        {
            get { return (bool)GetValue(StopLoadedReloadProperty); }
            set { SetValue(StopLoadedReloadProperty, value); }
        }
        public int ImageCount
        {
            get { return (int)GetValue(ImageCountProperty); }
            set { SetValue(ImageCountProperty, value); }
        }
        public int FilteredImageCount
        {
            get { return (int)GetValue(FilteredImageCountProperty); }
            set { SetValue(FilteredImageCountProperty, value); }
        }

        public IReadOnlyList<TrainingHistory> TrainingHistories
        {
            get
            {
                return (IReadOnlyList<TrainingHistory>)GetValue(TrainingHistoriesProperty);
            }
            set
            {
                SetValue(TrainingHistoriesProperty, value);
            }
        }

        public IReadOnlyList<TrainingHistory> RuntimeableTrainingHistories
        {
            get => runtimeableTrainingHistories;
            // Selects the first history marked UseRuntime, or null when the list is null, empty or
            // has none marked. The field is written directly, so no change request is raised here.
            set
            {
                runtimeableTrainingHistories = value;
                this.NotifyPropertyChanged("RuntimeableTrainingHistories");
                TrainingHistory sth = null;
                if (value != null)
                {
                    if (value.Count > 0)
                    {
                        foreach (var th in value)
                        {
                            if (th.UseRuntime == true)
                            {
                                sth = th;
                                break;
                            }
                        }
                    }
                }
                selectedTrainingHistory = sth;
                this.NotifyPropertyChanged("SelectedTrainingHistory");
            }
        }
        public TrainingHistory SelectedTrainingHistory
        {
            get
            {
                return selectedTrainingHistory;
            }
            set
            {
                // A request goes out only when the new history is non-null and its Location
                // differs from the previous one. Setting null, or re-picking the same location,
                // only notifies the binding.
                var sth = selectedTrainingHistory;
                selectedTrainingHistory = value;
                this.NotifyPropertyChanged("SelectedTrainingHistory");
                if (value != null && sth?.Location != value.Location)
                {
                    ChangeTrainingHistoryRequested?.Invoke(this, new ChangeTrainingHistoryEventArgs(value));
                }
            }
        }

        public PredictionInformation PredictionInformation
        {
            get { return (PredictionInformation)GetValue(PredictionInformationProperty); }
            set { SetValue(PredictionInformationProperty, value); }
        }
        public IReadOnlyList<IDatasetImage> DashboardDatasetImages
        {
            get { return (IReadOnlyList<IDatasetImage>)GetValue(DashboardDatasetImagesProperty); }
            set { SetValue(DashboardDatasetImagesProperty, value); }
        }
        public bool IsLoadingDashboard
        {
            get => isLoadingDashboard;
            set
            {
                isLoadingDashboard = value;
                NotifyPropertyChanged("IsLoadingDashboard");
            }
        }
        public bool IsLoadingRegionImages
        {
            get => isLoadedDashboardRegionImages;
            set
            {
                isLoadedDashboardRegionImages = value;
                NotifyPropertyChanged("IsLoadingRegionImages");
            }
        }

        public IReadOnlyList<LineSeries> ProcessingTimeLineSeries
        {
            get => processingTimeLineSeries;
            set
            {
                // A null or empty value is replaced by one flat series of two zeros, so the chart
                // still has a line to draw. These branches leave MedianProcessingTime unchanged.
                if (value is null)
                {
                    var series = ProcessingLineSeriesCreater();
                    series.Values.Add(0);
                    series.Values.Add(0);
                    processingTimeLineSeries = new List<LineSeries>
                    {
                        series
                    };
                }
                else if (value.Count == 0)
                {
                    var series = ProcessingLineSeriesCreater();
                    series.Values.Add(0);
                    series.Values.Add(0);
                    processingTimeLineSeries = new List<LineSeries>
                    {
                        series
                    };
                }
                else
                {
                    // Only the first series is kept. A median series is built with one point per
                    // measured point, each at the median. For example, 10, 30 and 20 ms give a
                    // median of 20 and a line of 20, 20, 20.
                    MedianProcessingTime = CalculationMedian(value[0].Values);
                    var newMedianLineSeries = MedianLineSeriesCreater();
                    foreach (var numlist in value[0].Values)
                    {
                        newMedianLineSeries.Values.Add(MedianProcessingTime);
                    }
                    var result = new List<LineSeries>()
                    {
                        value[0],
                        newMedianLineSeries
                    };
                    processingTimeLineSeries = result;
                }
                // The min and max are computed from the series, so they are announced with it.
                NotifyPropertyChanged("ProcessingTimeLineSeries");
                NotifyPropertyChanged("MinimumProcessingTime");
                NotifyPropertyChanged("MaximumProcessingTime");
            }
        }
        /// <summary>
        /// Builds the line-only series style for measured times; the method below does the same for
        /// the median line.
        /// </summary>
        private LineSeries ProcessingLineSeriesCreater()
        {
            return new LineSeries()
            {
                LineColor = processingLineColor,
                IsDrawLine = true,
                IsDrawDot = false
            };
        }
        private LineSeries MedianLineSeriesCreater()
        {
            return new LineSeries()
            {
                LineColor = medianLineColor,
                IsDrawLine = true,
                IsDrawDot = false
            };
        }
        public double MedianProcessingTime
        {
            get => medianProcessingTime;
            set
            {
                // Notifies the Y-axis bounds as well, since both are derived from the median.
                medianProcessingTime = value;
                NotifyPropertyChanged("MedianProcessingTime");
                NotifyPropertyChanged("MaximumProcessingTimeAxisY");
                NotifyPropertyChanged("MinimumProcessingTimeAxisY");
            }
        }

        public double MaximumProcessingTime
        {
            get
            {
                // Returns 1 rather than 0 when there is no data, so the axis still spans a nonzero
                // range. Otherwise the largest value of the first series is used, with LINQ Max
                // skipping null points.
                if (ProcessingTimeLineSeries is null || ProcessingTimeLineSeries.Count == 0)
                {
                    return 1;
                }
                if (ProcessingTimeLineSeries[0].Values.Count == 0)
                {
                    return 1;
                }
                var max = ProcessingTimeLineSeries[0].Values.Max(x => x);
                return (double)max;
            }
        }

        public double MinimumProcessingTime
        {
            get
            {
                // Returns 0 when there is no data. Otherwise the smallest value of the first
                // series is used.
                if (ProcessingTimeLineSeries is null || ProcessingTimeLineSeries.Count == 0)
                {
                    return 0;
                }
                if (ProcessingTimeLineSeries[0].Values.Count == 0)
                {
                    return 0;
                }
                var max = ProcessingTimeLineSeries[0].Values.Min(x => x);
                return (double)max;
            }
        }


        /// <summary>
        /// The axis spans 70% to 130% of the median. A median of 200 ms gives 140 to 260 ms.
        /// </summary>
        public double MaximumProcessingTimeAxisY => MedianProcessingTime * 1.3;
        public double MinimumProcessingTimeAxisY => MedianProcessingTime * 0.7;

        public double SegmentationScoreThreshold
        {
            get => segmentationScoreThreshold;
            set
            {
                segmentationScoreThreshold = value;
                // Compares the slider value with the threshold stored in the task's parameters and
                // shows the apply message only while they differ. This expects
                // PredictionInformation and its TrainingInformation to be set. Non-segmentation
                // parameters leave the message as it was.
                var sg = (this.PredictionInformation.TrainingInformation.TaskData.ProcessingParameters as SegmentationProcessingParameters);
                if (sg is not null)
                {
                    if (sg.Threshold != SegmentationScoreThreshold)
                    {
                        ApplyScoreThresholdMessageTextBlock.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ApplyScoreThresholdMessageTextBlock.Visibility = Visibility.Collapsed;
                    }
                }
                NotifyPropertyChanged("SegmentationScoreThreshold");
            }
        }

        public IReadOnlyList<LineSeries> ScoreHistogramLineSeries
        {
            get => scoreHistogramLineSeries;
            set
            {
                scoreHistogramLineSeries = value;
                NotifyPropertyChanged("ScoreHistogramLineSeries");
            }
        }
        public double ScoreHistogramMaxY
        {
            get => scoreHistogramMaxY;
            set
            {
                scoreHistogramMaxY = value;
                NotifyPropertyChanged("ScoreHistogramMaxY");
            }
        }
        public IReadOnlyList<CellValue> SegmentationScoreCellValues
        {
            get => segmentationScoreCellValues;
            set
            {
                segmentationScoreCellValues = value;
                NotifyPropertyChanged("SegmentationScoreCellValues");
            }
        }
        public IReadOnlyList<CellValue> ClassificationCellValues
        {
            get => classificationCellValues;
            set
            {
                classificationCellValues = value;
                NotifyPropertyChanged("ClassificationCellValues");
            }
        }
        /// <summary>
        /// 表示中のページの領域
        /// </summary>
        public ObservableCollection<DatasetImageRegion> DatasetImageRegions
        {
            // The page's items forward their image-selection requests to this control.
            get => datasetImageRegions;
            private set
            {
                // Detaching from the old page before attaching to the new one keeps each region at
                // one subscription. Without it, repeated paging would raise duplicate selection
                // events.
                if (datasetImageRegions is not null)
                {
                    foreach (var v in datasetImageRegions)
                    {
                        v.SelectAnnotationImageRequested -= DatasetImageRegions_SelectAnnotationImageRequested;
                    }
                }
                datasetImageRegions = value;
                if (datasetImageRegions is not null)
                {
                    foreach (var v in datasetImageRegions)
                    {
                        v.SelectAnnotationImageRequested += DatasetImageRegions_SelectAnnotationImageRequested;
                    }
                }
                NotifyPropertyChanged("DatasetImageRegions");
            }
        }

        private void DatasetImageRegions_SelectAnnotationImageRequested(object sender, SelectImageEventArgs e)
        {
            // Re-raises with this control as sender and the region's arguments unchanged.
            this.SelectAnnotationImageRequested?.Invoke(this, e);
        }

        public IProcessingParameters ProcessingParameters
        {
            get => processingParameters;
            private set
            {
                // Segmentation parameters reset the slider to their stored threshold, which also
                // hides the apply message. Other parameter types leave the slider as it was.
                processingParameters = value;
                if ((processingParameters as SegmentationProcessingParameters) is { } threshold)
                {
                    SegmentationScoreThreshold = threshold.Threshold;
                }
                NotifyPropertyChanged("ProcessingParameters");
            }
        }

        public TaskType LoadingTaskType
        {
            get => loadingTaskType;
            set
            {
                // Notifies only on a real change. SortOrderTypes is re-read, and that resets the
                // selected sort order.
                if (loadingTaskType != value)
                {
                    loadingTaskType = value;
                    NotifyPropertyChanged("LoadingTaskType");
                    NotifyPropertyChanged("SortOrderTypes");
                }
            }
        }
        /// <summary>
        /// Holds the full sorted filter list behind the pages. Assigning it first sorts and then
        /// pages. For the area and region-count sorts the sort awaits blob loading, so UpdatePages
        /// here first shows the unsorted list, and the sort pages again when it finishes. Name and
        /// score sorts finish before the call returns.
        /// </summary>
        private IReadOnlyList<DatasetImageRegion> FilterSortDatasetImageRegions
        {
            get => filterSortDatasetImageRegions;
            set
            {
                filterSortDatasetImageRegions = value;
                UpdateOrderByFilterSortDatasetImageRegions();
                UpdatePages();
            }
        }
        /// <summary>
        /// 全画像表示モード
        /// </summary>
        public bool IsViewAllImages
        {
            get => isViewAllImages;
            set
            {
                // Switching the mode always resets the page: -1 shows everything and false returns
                // to page 1.
                isViewAllImages = value;
                NotifyPropertyChanged("IsViewAllImages");
                if (value)
                {
                    SelectedPageIndex = -1;
                }
                else
                {
                    SelectedPageIndex = 1;
                }
            }
        }
        /// <summary>
        /// 表示しているページ番号
        /// </summary>
        public int SelectedPageIndex
        {
            get => selectedPageIndex;
            set
            {
                // With no regions only the index is stored, and the shown page keeps its previous
                // content.
                selectedPageIndex = value;
                NotifyPropertyChanged("SelectedPageIndex");
                if (FilterSortDatasetImageRegions is not null && FilterSortDatasetImageRegions.Any())
                {
                    var allDatasetImageRegions = new ObservableCollection<DatasetImageRegion>();
                    // Pages are 1-based and hold displayCount (21) regions each. With 50 regions,
                    // page 2 takes indices 21 to 41 and page 3 takes 42 to 49. The back button
                    // hides on page 1 and the next button on the last page.
                    if (selectedPageIndex > 0)
                    {
                        BackPageButton.Visibility = Visibility.Visible;
                        NextPageButton.Visibility = Visibility.Visible;
                        if (selectedPageIndex == 1)
                        {
                            BackPageButton.Visibility = Visibility.Collapsed;
                        }
                        else if (selectedPageIndex == totalPageCount)
                        {
                            NextPageButton.Visibility = Visibility.Collapsed;
                        }

                        // First index of the page; the loop below stops at the page end or the
                        // list end, whichever comes first.
                        int index = (selectedPageIndex - 1) * displayCount;

                        while (index < selectedPageIndex * displayCount)
                        {
                            if (index >= FilterSortDatasetImageRegions.Count)
                            {
                                break;
                            }
                            allDatasetImageRegions.Add(FilterSortDatasetImageRegions[index]);
                            index++;
                        }
                    }
                    else
                    {
                        // Zero or a negative index means show every region, with both buttons
                        // hidden.
                        BackPageButton.Visibility = Visibility.Collapsed;
                        NextPageButton.Visibility = Visibility.Collapsed;
                        foreach (var v in FilterSortDatasetImageRegions)
                        {
                            allDatasetImageRegions.Add(v);
                        }
                    }
                    this.DatasetImageRegions = allDatasetImageRegions;
                }
            }
        }


        /// <summary>
        /// 昇順
        /// </summary>
        public bool IsAscendingOrder
        {
            // Delegates to IsDescendingOrder, which re-sorts. When the flags already agree, that
            // setter returns early and nothing is re-sorted.
            get => isAscendingOrder;
            set
            {
                isAscendingOrder = value;
                NotifyPropertyChanged("IsAscendingOrder");
                IsDescendingOrder = !IsAscendingOrder;
            }
        }
        /// <summary>
        /// 降順
        /// </summary>
        public bool IsDescendingOrder
        {
            get => isDescendingOrder;
            set
            {
                // Returning on an unchanged value keeps the two order setters from calling each
                // other without end. The ascending field is written directly for the same reason.
                if (isDescendingOrder == value)
                {
                    return;
                }
                isDescendingOrder = value;
                NotifyPropertyChanged("IsDescendingOrder");
                isAscendingOrder = !isDescendingOrder;
                NotifyPropertyChanged("IsAscendingOrder");
                UpdateOrderByFilterSortDatasetImageRegions();
            }
        }

        /// <summary>
        /// 選択している並び順
        /// </summary>
        public string SelectedSortOrderType
        {
            // Re-sorts on every assignment, even when the same label is set again.
            get => selectedSortOrderType;
            set
            {
                selectedSortOrderType = value;
                NotifyPropertyChanged("SelectedSortOrderType");
                UpdateOrderByFilterSortDatasetImageRegions();
            }
        }
        /// <summary>
        /// 選択できる並び順
        /// </summary>
        public IReadOnlyList<string> SortOrderTypes
        {
            get
            {
                // Builds a new list on each read. Name and Score are always offered; area and
                // region count are added for segmentation or detection tasks.
                var result = new List<string>();
                if (sortOrderTypeLabels is null)
                {
                    return result;
                }
                result.Add(sortOrderTypeLabels[SortOrderKind.Name]);
                result.Add(sortOrderTypeLabels[SortOrderKind.Score]);
                if (PredictionInformation?.TaskData?.TaskType == TaskType.Segmentation
                    || PredictionInformation?.TaskData?.TaskType == TaskType.Detection)
                {
                    result.Add(sortOrderTypeLabels[SortOrderKind.MaxArea]);
                    result.Add(sortOrderTypeLabels[SortOrderKind.MinArea]);
                    result.Add(sortOrderTypeLabels[SortOrderKind.TotalArea]);
                    result.Add(sortOrderTypeLabels[SortOrderKind.RegionCount]);
                }
                // Reading the list also resets the selection to its first entry, the name order,
                // which re-sorts the current regions. Any notification of SortOrderTypes therefore
                // discards a chosen sort.
                SelectedSortOrderType = result.FirstOrDefault();
                return result;
            }
        }

        /// <summary>
        /// 編集機能付与編集モード
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }
        #endregion

        // ==============
        // Constructors
        // ==============

        /// <summary>
        /// TaskDashboardCanvasの新しい画面を初期化します
        /// </summary>
        public TaskDashboardCanvas()
        {
            // Assigning null creates the flat placeholder processing-time series before any data
            // exists. The sort labels are read once from resources here.
            this.InitializeComponent();
            this.labels = new ResourceDictionaryReader(null);
            this.ProcessingTimeLineSeries = null;
            this.dateTimeTimerTrigger = DateTime.Now;
            this.sortOrderTypeLabels = new Dictionary<SortOrderKind, string>()
            {
                {SortOrderKind.Name, labels.GetValue<string>("NameOrderText") },
                {SortOrderKind.Score, labels.GetValue<string>("ScoreOrderText")},
                {SortOrderKind.TotalArea, labels.GetValue<string>("TotalAreaOrderText")},
                {SortOrderKind.MaxArea, labels.GetValue<string>("MaxAreaOrderText")},
                {SortOrderKind.MinArea, labels.GetValue<string>("MinAreaOrderText")},
                {SortOrderKind.RegionCount, labels.GetValue<string>("RegionCountOrderText")},
            };
        }

        // ==============
        // Methods
        // ==============

        #region Methods.表示

        private void ProcessingParameters_ProcessingParametersValueUpdated(object sender, UpdateTaskEventArgs e)
        {
            // Only ProcessingParameters updates carrying segmentation parameters are handled. They
            // adopt the new stored threshold and rebuild the segmentation summary. Other update
            // types and task types are ignored.
            switch(e.UpdateType)
            {
                case UpdateTaskEventArgs.UpdateTypes.ProcessingParameters:
                    var processingParameters = e.TaskData.ProcessingParameters as SegmentationProcessingParameters;
                    if(processingParameters is not null)
                    {
                        SegmentationScoreThreshold = processingParameters.Threshold;
                        this.UpdateSegmentationResultSummary();
                    }
                    break;
            }
        }

        private string GetResourceText(string key)
        {
            // The text passed in is returned unchanged. Only null or empty text is replaced by the
            // NoItemText resource.
            if (key is null || key.Length < 1)
            {
                // 未設定
                return (string)this.FindResource("NoItemText");
            }
            return key;
        }

        /// <summary>
        /// ページ表示を更新する
        /// </summary>
        private void UpdatePages()
        {
            // With no filter list the page is cleared and nothing else changes.
            if (filterSortDatasetImageRegions is null)
            {
                DatasetImageRegions = null;
                return;
            }
            // Keeps the bound image list in step with the filter, one entry per distinct image.
            DashboardDatasetImages = BuildListDatasetImage(FilterSortDatasetImageRegions).ToList();
            var count = displayCount;
            // The page count rounds up: 50 regions give 50/21 = 2 with a remainder of 8, so 3
            // pages. In view-all mode the method returns before the round-up and shows everything.
            totalPageCount = FilterSortDatasetImageRegions.Count / count;
            if (IsViewAllImages)
            {
                SelectedPageIndex = -1;
                return;
            }
            if (FilterSortDatasetImageRegions.Count % count > 0)
            {
                totalPageCount++;
            }
            // Up to 21 regions fit on one page, so the page selector is hidden and everything is
            // shown at index -1.
            if (FilterSortDatasetImageRegions.Count <= count)
            {
                SelectPagePanel.Visibility = Visibility.Collapsed;
                SelectedPageIndex = -1;
                return;
            }
            SelectPagePanel.Visibility = Visibility.Visible;
            AllPageCountText.Text = totalPageCount.ToString();
            // Any repaging, including after each re-sort, returns to page 1.
            SelectedPageIndex = 1;
        }

        /// <summary>
        /// Skips the rebuild when there is no prediction, when Loaded has not run yet, or within
        /// 2000 ms of the previous call. The finally block restarts that window on every call,
        /// including skipped ones. Calls at 0, 1.5 and 3.0 s therefore skip both later ones, since
        /// each gap from the previous call is under 2 s.
        /// </summary>
        private void TaskDashboardPreset()
        {
            try
            {
                if (this.PredictionInformation is null)
                {
                    return;
                }
                if (isLoadRequested == false)
                {
                    return;
                }
                var tick = (DateTime.Now - dateTimeTimerTrigger);
                if (tick.TotalMilliseconds < 2000)
                {
                    return;
                }
                // Shows the summary grid for the training task type. Other task types leave both
                // grids as they were; CalculationResultSummaryCell later decides again from the
                // first image's type.
                switch (this.PredictionInformation.TrainingInformation.TaskData.TaskType)
                {
                    case TaskType.Segmentation:
                    case TaskType.Detection:
                        {
                            SegmentationResultSummaryGrid.Visibility = Visibility.Visible;
                            ClassificationResultSummaryGrid.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case TaskType.Classification:
                        {
                            SegmentationResultSummaryGrid.Visibility = Visibility.Collapsed;
                            ClassificationResultSummaryGrid.Visibility = Visibility.Visible;
                            break;
                        }
                }
                NotifyPropertyChanged("SortOrderTypes");
                // Snapshot compared against FilteredImageCount to decide whether the
                // counting-result message shows.
                loadedImageCount = this.PredictionInformation.DatasetImages.Count;
                // 読込遅延アニメーションを起動
                Task.Run(new Action(() =>
                {
                    // Runs on a worker thread. Each Dispatcher.Invoke blocks it until that builder
                    // has started on the UI thread, and the sleeps let the loading transition
                    // render between steps. The builders are async void and return at their first
                    // await, so their background parts can still be running when the next step
                    // begins.
                    try
                    {
                        Thread.Sleep(10);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            CountingResultMessageTextBlock.Visibility = Visibility.Collapsed;
                            this.IsLoadingDashboard = true;
                        }));
                        // ここで処理を遅延させてトランジションを起動する
                        Thread.Sleep(100);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Training Information
                            BuildTrainingInformationCell();
                        }));
                        Thread.Sleep(20);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // ProcessingTime
                            CalculationProcessingTime();
                        }));
                        Thread.Sleep(20);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Result of summary
                            CalculationResultSummaryCell();
                        }));
                        // Keeps the loading state up for a further second before clearing it.
                        Thread.Sleep(1000);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            this.IsLoadingDashboard = false;
                        }));
                    }
                    finally
                    {
                        // Clears the loading state even when a step throws, since
                        // Dispatcher.Invoke rethrows into this thread. The exception then ends the
                        // task.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            this.IsLoadingDashboard = false;
                        }));
                    }
                }));
            }
            finally
            {
                dateTimeTimerTrigger = DateTime.Now;
            }
        }

        /// <summary>
        /// トレーニング情報を表示する
        /// </summary>
        private async void BuildTrainingInformationCell()
        {
            // トレーニング情報
            var trainingInformation = this.PredictionInformation?.TrainingInformation;
            // Column 0 holds the total training-sample count and each further column one entry of
            // TrainingDataInformations. Row 0 holds names and row 1 counts. With no training
            // information, the grid and pie chart receive empty lists.
            var cells = new List<CellValue>();
            var seriesList = new List<PieChartSeries>();
            if (trainingInformation is not null)
            {
                var taskData = this.PredictionInformation.TrainingInformation.TaskData;
                var colors = taskData.GetClassColors();
                // The header labels are set before the await, so they change at once. The table
                // and pie lists are assigned only after the worker finishes.
                this.TrainStartTimeTextBlock.Text = this.GetResourceText(trainingInformation.StartTime.ToString());
                this.TrainUserNameTextBlock.Text = this.GetResourceText(trainingInformation.UserName);
                this.TrainComputerTextBlock.Text = this.GetResourceText(trainingInformation.ComputerName);
                this.TrainUseDeviceTextBlock.Text = this.GetResourceText(trainingInformation.TaskData.TrainingParameters.TrainingDeviceName);
                await Task.Run(() =>
                {
                    var valueCellColor = (Color)this.FindResource("BaseColor1");
                    var titleCellColor = (Color)this.FindResource("MainColor2");
                    int column = 0;
                    var allCountText = (string)this.FindResource("TrainDataAllCountText");
                    cells.Add(new CellValue()
                    {
                        BackgroundColor = titleCellColor,
                        Column = column,
                        Row = 0,
                        Text = allCountText
                    });
                    cells.Add(new CellValue()
                    {
                        BackgroundColor = titleCellColor,
                        Column = column,
                        Row = 1,
                        Text = trainingInformation.TrainingDataInformations.Sum(v => v.Value).ToString()
                    });
                    IEnumerable<KeyValuePair<string, int>> trainingDataCounts = trainingInformation.TrainingDataInformations;
                    // For segmentation and detection, only two columns are shown. The detect count
                    // is the last entry's value and the not-detect count the first entry's value.
                    if (trainingInformation.TaskData.TaskType == TaskType.Segmentation
                        || trainingInformation.TaskData.TaskType == TaskType.Detection)
                    {
                        var segmentationNotDetect = (string)this.FindResource("SegmentationNotDetectNameText");
                        var segmentationDetect = (string)this.FindResource("SegmentationDetectNameText");
                        trainingDataCounts = new Dictionary<string, int>()
                        {
                            { segmentationDetect, trainingInformation.TrainingDataInformations.Last().Value },
                            { segmentationNotDetect, trainingInformation.TrainingDataInformations.First().Value }
                        };
                    }
                    foreach (var v in trainingDataCounts)
                    {
                        column++;
                        cells.Add(new CellValue()
                        {
                            BackgroundColor = titleCellColor,
                            Column = column,
                            Row = 0,
                            Text = v.Key
                        });
                        cells.Add(new CellValue()
                        {
                            BackgroundColor = valueCellColor,
                            Column = column,
                            Row = 1,
                            Text = v.Value.ToString()
                        });
                        // Uses the colour of the class with the same name. Failing that, the
                        // palette colour at index column - 1 is used, so the first data column
                        // takes index 0.
                        var datas = taskData.ClassList.Where(data => data.ClassName == v.Key).ToList();
                        var color = datas.Any() ? colors[datas.First()] : TaskColor.GetClassColorByIndex(column - 1);
                        var tcolor = Color.FromArgb(color.A, color.R, color.G, color.B);
                        seriesList.Add(new PieChartSeries()
                        {
                            SeriesColor = tcolor,
                            Name = v.Key,
                            Value = v.Value
                        });
                    }
                });
            }
            this.TrainingInformationCellGrid.Cells = cells;
            this.TrainingInformationPieChart.SeriesList = seriesList;
        }

        /// <summary>
        /// 処理時間を計算する
        /// </summary>
        private async void CalculationProcessingTime()
        {
            // The speed panel stays disabled, and the chart gets the flat placeholder, when there
            // are no images.
            var datasetImages = this.PredictionInformation?.DatasetImages;
            var seriesList = new List<LineSeries>();
            this.PredictSpeedExpander.IsEnabled = false;
            this.NoCountImageText.Text = "";
            var noCount = 0;
            if ((datasetImages is not null) && datasetImages.Count > 0)
            {
                this.PredictSpeedExpander.IsEnabled = true;
                await Task.Run(() =>
                {
                    var lineSeries = ProcessingLineSeriesCreater();

                    // Only images with a prediction become points, in image order. The rest are
                    // counted, so 10 images with 2 lacking a prediction give 8 points and a note
                    // ending in ": 2".
                    foreach (var diData in datasetImages)
                    {
                        if (diData.PredictionData is not null)
                        {
                            lineSeries.Values.Add(diData.PredictionData.ProcessingTime.TotalMilliseconds);
                        }
                        else
                        {
                            noCount++;
                        }
                    }
                    seriesList.Add(lineSeries);
                });
            }
            this.ProcessingTimeLineSeries = seriesList;

            if (noCount > 0)
            {
                var noROIText = (string)this.FindResource("NoROIImagesText");
                this.NoCountImageText.Text = noROIText + " : " + noCount.ToString();
            }
        }

        /// <summary>
        /// タスクの種類に応じて結果の集計を表示する
        /// </summary>
        private void CalculationResultSummaryCell()
        {
            // Both summary grids are hidden first. They stay hidden when there are no images or
            // the first image's task type is neither handled kind.
            var datasetImages = this.PredictionInformation?.DatasetImages;
            ResultSummaryExpander.IsEnabled = false;
            SegmentationResultSummaryGrid.Visibility = Visibility.Collapsed;
            ClassificationResultSummaryGrid.Visibility = Visibility.Collapsed;
            if (datasetImages is null || datasetImages.Count <= 0)
            {
                return;
            }
            ResultSummaryExpander.IsEnabled = true;
            // The kind of summary is chosen from the first image alone.
            switch (datasetImages[0].TaskType)
            {
                case TaskType.Segmentation:
                case TaskType.Detection:
                    SegmentationResultSummaryGrid.Visibility = Visibility.Visible;
                    UpdateSegmentationResultSummary();
                    return;
                case TaskType.Classification:
                    ClassificationResultSummaryGrid.Visibility = Visibility.Visible;
                    CalculationClassificationResultSummary();
                    return;
            }
        }

        /// <summary>
        /// 検出結果の集計を行う
        /// </summary>
        private async void UpdateSegmentationResultSummary()
        {
            // Classification uses the threshold stored in the task's parameters, not the slider,
            // and casts those parameters to segmentation parameters. The slider value affects this
            // summary only after it has been applied.
            var datasetImages = this.PredictionInformation.DatasetImages;
            var processingParameters = (SegmentationProcessingParameters)this.PredictionInformation.TaskData.ProcessingParameters;
            double threshold = processingParameters.Threshold;
            var cells = new List<CellValue>();
            var valueCellColor = (Color)this.FindResource("BaseColor1");
            var titleCellColor = (Color)this.FindResource("MainColor2");
            var hightitleCellColor = (Color)this.FindResource("MainColor3");
            var noItemText = (string)this.FindResource("NoItemText");
            var segmentationNotDetect = (string)this.FindResource("SegmentationNotDetectNameText");
            var segmentationDetect = (string)this.FindResource("SegmentationDetectNameText");
            var unknownText = (string)this.FindResource("UnknownText");
            var totalText = (string)this.FindResource("TotalText");
            var accuracyRateText = (string)this.FindResource("AccuracyRateText");
            var exceptUnknownAccuracyRateText = (string)this.FindResource("ExceptUnknownAccuracyRateText");
            var missmuchTextColor = Colors.Red;
            var unknownTextColor = Colors.Yellow;
            // The table has rows 1 to 3 for annotated not-detect, detect and unknown, and row 4
            // for totals. Columns 1 and 2 hold not-detected and detected results, column 3 the row
            // total and column 4 the accuracy rate.
            cells.Add(new CellValue()
            {
                BackgroundColor = Colors.Transparent,
                Column = 0,
                Row = 0,
                Text = "",
                HasBorder = false
            });
            cells.Add(new CellValue()
            {
                BackgroundColor = titleCellColor,
                Column = 0,
                Row = 1,
                Text = segmentationNotDetect,
                HasBorder = true
            });
            cells.Add(new CellValue()
            {
                BackgroundColor = titleCellColor,
                Column = 0,
                Row = 2,
                Text = segmentationDetect,
                HasBorder = true
            });
            cells.Add(new CellValue()
            {
                BackgroundColor = titleCellColor,
                Column = 0,
                Row = 3,
                Text = unknownText,
                HasBorder = true
            });
            cells.Add(new CellValue()
            {
                BackgroundColor = hightitleCellColor,
                Column = 0,
                Row = 4,
                Text = totalText,
                HasBorder = true
            });

            cells.Add(new CellValue()
            {
                BackgroundColor = titleCellColor,
                Column = 1,
                Row = 0,
                Text = segmentationNotDetect,
                HasBorder = true
            });
            cells.Add(new CellValue()
            {
                BackgroundColor = titleCellColor,
                Column = 2,
                Row = 0,
                Text = segmentationDetect,
                HasBorder = true
            });
            cells.Add(new CellValue()
            {
                BackgroundColor = titleCellColor,
                Column = 3,
                Row = 0,
                Text = totalText,
                HasBorder = true
            });
            cells.Add(new CellValue()
            {
                BackgroundColor = titleCellColor,
                Column = 4,
                Row = 0,
                Text = accuracyRateText,
                HasBorder = true
            });

            // Histogram
            var notDetectLineColor = Colors.Green;
            // Each curve has a translucent fill twin whose alpha is 80 of 255, so the area under
            // the curve is shaded.
            var detectLineColor = Colors.Red;
            var unknownLineColor = Colors.Yellow;
            byte fillAlpha = 80;
            var notDetectLineSeries = new LineSeries()
            {
                IsDrawDot = false,
                IsDrawLine = true,
                LineColor = notDetectLineColor,
                IsBezierCurve = true
            };
            var notDetectLineFillSeries = new LineSeries()
            {
                IsFill = true,
                IsDrawDot = notDetectLineSeries.IsDrawDot,
                IsBezierCurve = notDetectLineSeries.IsBezierCurve,
                IsDrawLine = notDetectLineSeries.IsDrawLine,
                LineColor = Color.FromArgb(fillAlpha, notDetectLineSeries.LineColor.R, notDetectLineSeries.LineColor.G, notDetectLineSeries.LineColor.B)
            };
            var detectLineSeries = new LineSeries()
            {
                IsDrawDot = notDetectLineSeries.IsDrawDot,
                IsDrawLine = notDetectLineSeries.IsDrawLine,
                LineColor = detectLineColor,
                IsBezierCurve = notDetectLineSeries.IsBezierCurve
            };
            var detectLineFillSeries = new LineSeries()
            {
                IsFill = true,
                IsDrawDot = detectLineSeries.IsDrawDot,
                IsBezierCurve = notDetectLineSeries.IsBezierCurve,
                IsDrawLine = detectLineSeries.IsDrawLine,
                LineColor = Color.FromArgb(fillAlpha, detectLineSeries.LineColor.R, detectLineSeries.LineColor.G, detectLineSeries.LineColor.B),
            };
            // Unknown images are plotted as dots only, with no connecting line.
            var unknowunLineSeries = new LineSeries()
            {
                IsDrawDot = true,
                DotSize = 3,
                IsDrawLine = false,
                DotType = LineChartDotType.Circle,
                LineColor = unknownLineColor
            };

            await Task.Run(() =>
            {
                var notDetectList = new List<DatasetImageRegion>();
                var detectList = new List<DatasetImageRegion>();
                var unknownList = new List<DatasetImageRegion>();
                foreach (var datasetImage in datasetImages)
                {
                    // Only images annotated for segmentation with a segmentation prediction are
                    // counted. Others are left out of every bucket and total. Each image becomes
                    // one region with no ROI.
                    if (datasetImage.AnnotationData is SegmentationAnnotationData data
                        && datasetImage.PredictionData is SegmentationPredictionData)
                    {
                        switch (data.DetectStatus)
                        {
                            // Normal (no defect) is the not-detected row; NotDetect (not judged yet) the unknown one.
                            case DetectStatus.Normal:
                                notDetectList.Add(new DatasetImageRegion(datasetImage, null));
                                break;
                            case DetectStatus.Detect:
                                detectList.Add(new DatasetImageRegion(datasetImage, null));
                                break;
                            case DetectStatus.NotDetect:
                                unknownList.Add(new DatasetImageRegion(datasetImage, null));
                                break;
                        }
                    }
                }
                var correctNotDetectList = new List<DatasetImageRegion>();
                var overDetectedList = new List<DatasetImageRegion>();
                var missedDetectList = new List<DatasetImageRegion>();
                var correctDetectList = new List<DatasetImageRegion>();
                var unknownNotDetectedList = new List<DatasetImageRegion>();
                var unknownDetectedList = new List<DatasetImageRegion>();

                // At a threshold of 0 every unknown image counts as detected. Otherwise a score at
                // or below the threshold counts as not detected. With 0.5, a score of 0.5 is not
                // detected and 0.51 is detected.
                foreach (var dataDatasetImageRegion in unknownList)
                {
                    if (threshold == 0)
                    {
                        unknownDetectedList.Add(dataDatasetImageRegion);
                    }
                    else if (GetDoubtableScore(dataDatasetImageRegion) <= threshold)
                    {
                        unknownNotDetectedList.Add(dataDatasetImageRegion);
                    }
                    else
                    {
                        unknownDetectedList.Add(dataDatasetImageRegion);
                    }
                }
                // Uses the same boundary as the unknown row: a Detect image scoring 0.5 against a
                // threshold of 0.5 is counted as missed.
                foreach (var detectDatas in detectList)
                {
                    if (threshold == 0)
                    {
                        correctDetectList.Add(detectDatas);
                    }
                    else if (GetDoubtableScore(detectDatas) <= threshold)
                    {
                        missedDetectList.Add(detectDatas);
                    }
                    else
                    {
                        correctDetectList.Add(detectDatas);
                    }
                }
                // Here the comparison is strict, so a Normal image scoring exactly 0.5 against 0.5
                // is over-detected. A threshold of 1 counts every Normal image correct. At a
                // threshold of 0 a score of 0 is over-detected.
                foreach (var notDetectDatas in notDetectList)
                {
                    if (GetDoubtableScore(notDetectDatas) < threshold || threshold == 1)
                    {
                        correctNotDetectList.Add(notDetectDatas);
                    }
                    else
                    {
                        overDetectedList.Add(notDetectDatas);
                    }
                }
                // The fields are replaced only once all six lists are complete. The click actions
                // read whichever lists are current when the cell is clicked.
                correctNotDetectRegions = correctNotDetectList;
                overDetectedRegions = overDetectedList;
                missedDetectRegions = missedDetectList;
                correctDetectRegions = correctDetectList;
                unknownNotDetectedRegions = unknownNotDetectedList;
                unknownDetectedRegions = unknownDetectedList;

                // Column 3 holds each row's total. Clicking one shows the images of that
                // annotation status, and the row-4 total shows all three rows together.
                cells.Add(new CellValue()
                {
                    BackgroundColor = valueCellColor,
                    Column = 3,
                    Row = 1,
                    Text = notDetectList.Count.ToString(),
                    HasBorder = true,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(notDetectList);
                    })
                });
                cells.Add(new CellValue()
                {
                    BackgroundColor = valueCellColor,
                    Column = 3,
                    Row = 2,
                    Text = detectList.Count.ToString(),
                    HasBorder = true,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(detectList);
                    })
                });
                cells.Add(new CellValue()
                {
                    BackgroundColor = valueCellColor,
                    Column = 3,
                    Row = 3,
                    Text = unknownList.Count.ToString(),
                    HasBorder = true,
                    TextColor = unknownTextColor,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(unknownList);
                    })
                });
                cells.Add(new CellValue()
                {
                    BackgroundColor = hightitleCellColor,
                    Column = 3,
                    Row = 4,
                    Text = (notDetectList.Count + detectList.Count + unknownList.Count).ToString(),
                    HasBorder = true,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegionGroups(new List<IList<DatasetImageRegion>>() { notDetectList, detectList, unknownList });
                    })
                });

                // Cross cells pair an annotation row with a result column. Errors (over-detected,
                // missed) are red and unknown cells yellow. Each click shows the matching bucket.
                cells.Add(new CellValue()
                {
                    BackgroundColor = valueCellColor,
                    Column = 1,
                    Row = 1,
                    Text = correctNotDetectRegions.Count.ToString(),
                    HasBorder = true,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(correctNotDetectRegions.ToList());
                    })
                });
                cells.Add(new CellValue()
                {
                    BackgroundColor = valueCellColor,
                    Column = 2,
                    Row = 1,
                    Text = overDetectedRegions.Count.ToString(),
                    HasBorder = true,
                    TextColor = missmuchTextColor,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(overDetectedRegions.ToList());
                    })
                });
                cells.Add(new CellValue()
                {
                    BackgroundColor = valueCellColor,
                    Column = 1,
                    Row = 2,
                    Text = missedDetectRegions.Count.ToString(),
                    HasBorder = true,
                    TextColor = missmuchTextColor,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(missedDetectRegions.ToList());
                    })
                });
                cells.Add(new CellValue()
                {
                    BackgroundColor = valueCellColor,
                    Column = 2,
                    Row = 2,
                    Text = correctDetectRegions.Count.ToString(),
                    HasBorder = true,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(correctDetectRegions.ToList());
                    })
                });
                cells.Add(new CellValue()
                {
                    BackgroundColor = valueCellColor,
                    Column = 1,
                    Row = 3,
                    Text = unknownNotDetectedRegions.Count.ToString(),
                    HasBorder = true,
                    TextColor = unknownTextColor,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(unknownNotDetectedRegions.ToList());
                    })
                });
                cells.Add(new CellValue()
                {
                    BackgroundColor = valueCellColor,
                    Column = 2,
                    Row = 3,
                    Text = unknownDetectedRegions.Count.ToString(),
                    HasBorder = true,
                    TextColor = unknownTextColor,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(unknownDetectedRegions.ToList());
                    })
                });
                // Column totals in row 4: the not-detected column adds its three buckets, as does
                // the detected column.
                cells.Add(new CellValue()
                {
                    BackgroundColor = hightitleCellColor,
                    Column = 1,
                    Row = 4,
                    Text = (correctNotDetectRegions.Count +
                    missedDetectRegions.Count +
                    unknownNotDetectedRegions.Count).ToString(),
                    HasBorder = true,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegionGroups(new List<IList<DatasetImageRegion>>()
                        {
                            correctNotDetectRegions.ToList(),
                            missedDetectRegions.ToList(),
                            unknownNotDetectedRegions.ToList()
                        });
                    })
                });
                cells.Add(new CellValue()
                {
                    BackgroundColor = hightitleCellColor,
                    Column = 2,
                    Row = 4,
                    Text = (overDetectedRegions.Count +
                    correctDetectRegions.Count +
                    unknownDetectedRegions.Count).ToString(),
                    HasBorder = true,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegionGroups(new List<IList<DatasetImageRegion>>()
                        {
                            overDetectedRegions.ToList(),
                            correctDetectRegions.ToList(),
                            unknownDetectedRegions.ToList()
                        });
                    })
                });

                // The not-detect accuracy is correct / (correct + over-detected). For example, 18
                // and 2 give 90.0%. An empty row shows NoItemText.
                double notDetectTotal = correctNotDetectRegions.Count + overDetectedRegions.Count;
                var notDetectAccuracyText = noItemText;
                if (notDetectTotal > 0)
                {
                    notDetectAccuracyText = string.Format("{0:F1}", correctNotDetectRegions.Count / notDetectTotal * 100) + "%";
                }
                cells.Add(new CellValue()
                {
                    BackgroundColor = valueCellColor,
                    Column = 4,
                    Row = 1,
                    Text = notDetectAccuracyText
                });
                // The detect accuracy is correct / (correct + missed), or NoItemText when there
                // are no Detect images.
                double detectTotal = correctDetectRegions.Count + missedDetectRegions.Count;
                var detectAccuracyText = noItemText;
                if (detectTotal > 0)
                {
                    detectAccuracyText = string.Format("{0:F1}", correctDetectRegions.Count / detectTotal * 100) + "%";
                }
                cells.Add(new CellValue()
                {
                    BackgroundColor = valueCellColor,
                    Column = 4,
                    Row = 2,
                    Text = detectAccuracyText,
                    HasBorder = true
                });
                // The unknown row has no ground truth, so its accuracy cell always shows
                // NoItemText.
                cells.Add(new CellValue()
                {
                    BackgroundColor = valueCellColor,
                    Column = 4,
                    Row = 3,
                    Text = noItemText,
                    HasBorder = true
                });
                // Overall accuracy leaves out unknown images. With 18 correct not-detect, 2
                // over-detected, 9 correct detect and 1 missed, it is 27/30 = 90.0%.
                double val = correctNotDetectRegions.Count + overDetectedRegions.Count +
                    correctDetectRegions.Count + missedDetectRegions.Count;
                var totalAccuracyText = noItemText;
                if (val > 0)
                {
                    totalAccuracyText = string.Format("{0:F1}",
                        (correctDetectRegions.Count + correctNotDetectRegions.Count) / val * 100) + "%";
                }
                cells.Add(new CellValue()
                {
                    BackgroundColor = hightitleCellColor,
                    Column = 4,
                    Row = 4,
                    Text = totalAccuracyText,
                    HasBorder = true,
                    ToolTipText = exceptUnknownAccuracyRateText
                });
                // Controls must be touched on the UI thread. The count shown is the sum of all six
                // buckets, that is every image that passed the type check.
                this.Dispatcher.Invoke(() =>
                {
                    ViewImageCountText.Text = (correctNotDetectRegions.Count
                        + overDetectedRegions.Count
                        + correctDetectRegions.Count
                        + missedDetectRegions.Count
                        + unknownDetectedRegions.Count
                        + unknownNotDetectedRegions.Count).ToString();
                    AllImageCountText.Text = ViewImageCountText.Text;
                    this.SegmentationScoreCellValues = cells;
                });

                // Points are taken at i = 0, 0.05, 0.10 and so on. Because i grows by repeated
                // addition it drifts from exact multiples of the step, so the unknown match
                // recovers the index with Math.Round.
                const double step = 0.05;
                double setMaxYdetect = 1;
                double setMaxYnotDetect = 1;
                for (double i = 0; i <= 1 + step; i += step)
                {
                    double cnt = 0;
                    foreach (var d in unknownList)
                    {
                        // Floors the score to the step below it and counts a match with this
                        // point's index. For example, 0.37 gives (int)7.4 = 7, so it is counted at
                        // the point for 0.35, whose accumulated i rounds to index 7. Each Unknown
                        // image adds to at most one point, which makes this series a per-bucket
                        // count rather than a running total.
                        if ((int)(GetDoubtableScore(d) / step) == (int)Math.Round(i / step))
                        {
                            cnt++;
                        }
                    }
                    // A null point leaves a gap, so empty buckets draw no dot.
                    if (cnt == 0)
                    {
                        unknowunLineSeries.Values.Add(null);
                    }
                    else
                    {
                        unknowunLineSeries.Values.Add(cnt);
                    }
                    cnt = 0;
                    // A rising running count: the Detect images scoring at or below i. With scores
                    // 0.2, 0.6 and 0.9 the point at i = 0.5 is 1, and from 0.9 on it is 3.
                    foreach (var d in detectList)
                    {
                        if (GetDoubtableScore(d) <= i)
                        {
                            cnt++;
                        }
                    }
                    detectLineSeries.Values.Add(cnt);
                    detectLineFillSeries.Values.Add(cnt);
                    // The largest count reached is tracked from a floor of 1 to choose the Y-axis
                    // range below.
                    if (cnt > setMaxYdetect)
                    {
                        setMaxYdetect = cnt;
                    }
                    cnt = 0;
                    // A falling running count: the Normal images scoring at or above i. With
                    // scores 0.1 and 0.3 the point at i = 0.2 is 1.
                    foreach (var d in notDetectList)
                    {
                        if (GetDoubtableScore(d) >= i)
                        {
                            cnt++;
                        }
                    }
                    notDetectLineSeries.Values.Add(cnt);
                    notDetectLineFillSeries.Values.Add(cnt);
                    if (cnt > setMaxYnotDetect)
                    {
                        setMaxYnotDetect = cnt;
                    }
                }
                var lineSeries = new List<LineSeries>()
                {
                    notDetectLineSeries,
                    notDetectLineFillSeries,
                    detectLineSeries,
                    detectLineFillSeries,
                    unknowunLineSeries
                };

                Dispatcher.Invoke(() =>
                {
                    // When neither curve exceeds 1 the axis uses 10. When both exceed 1 and detect
                    // is higher, the lower not-detect peak is used. Otherwise a detect peak above
                    // 1 is used, and else 10. Peaks of 40 and 12 give 12; 5 and 30 give 5; 1 and
                    // 30 give 10.
                    if (setMaxYdetect == 1 && setMaxYnotDetect == 1)
                    {
                        ScoreHistogramMaxY = 10;
                    }
                    else if (setMaxYdetect > setMaxYnotDetect && setMaxYnotDetect > 1)
                    {
                        ScoreHistogramMaxY = setMaxYnotDetect;
                    }
                    else if (setMaxYdetect > 1)
                    {
                        ScoreHistogramMaxY = setMaxYdetect;
                    }
                    else
                    {
                        ScoreHistogramMaxY = 10;
                    }
                    ScoreHistogramLineSeries = lineSeries;
                });
            });

            // Runs back on the UI thread after the worker. The tooltip reports whether any
            // over-detected or missed images exist.
            var hasOverDetected = overDetectedRegions.Count > 0;
            var hasNotDetected = missedDetectRegions.Count > 0;
            if (hasOverDetected && hasNotDetected)
            {
                SegmentationResultSummaryTip.ToolTip = labels.GetValue<string>("SegmentationResultTipOverDetectedAndNotDetectedMessage")
                    + Environment.NewLine + labels.GetValue<string>("SegmentationResultMissTipMessage");
            }
            else if (hasOverDetected)
            {
                SegmentationResultSummaryTip.ToolTip = labels.GetValue<string>("SegmentationResultTipOverDetectedMessage")
                    + Environment.NewLine + labels.GetValue<string>("SegmentationResultMissTipMessage");
            }
            else if (hasNotDetected)
            {
                SegmentationResultSummaryTip.ToolTip = labels.GetValue<string>("SegmentationResultTipNotDetectedMessage")
                    + Environment.NewLine + labels.GetValue<string>("SegmentationResultMissTipMessage");
            }
            else
            {
                SegmentationResultSummaryTip.ToolTip = labels.GetValue<string>("SegmentationResultCorrectTipMessage");
            }
            // Fills the image grid with the six buckets in this order. Images skipped by the type
            // check are not included.
            ShowDatasetImageRegionGroups(new List<IList<DatasetImageRegion>>()
            {
                correctNotDetectRegions.ToList(),
                overDetectedRegions.ToList(),
                correctDetectRegions.ToList(),
                missedDetectRegions.ToList(),
                unknownDetectedRegions.ToList(),
                unknownNotDetectedRegions.ToList()
            });
        }

        /// <summary>
        /// 分類結果の集計を行う
        /// </summary>
        private async void CalculationClassificationResultSummary()
        {
            // The grid is 50 px per class plus 40, with a floor of 200. Three classes give 190,
            // raised to 200; five give 290. The cell grid is 40 px shorter.
            var taskData = this.PredictionInformation.TrainingInformation.TaskData;
            var datasetImages = this.PredictionInformation.DatasetImages;
            var colors = taskData.GetClassColors();
            var cells = new List<CellValue>();
            var valueCellColor = (Color)this.FindResource("BaseColor1");
            var titleCellColor = (Color)this.FindResource("MainColor2");
            var hightitleCellColor = (Color)this.FindResource("MainColor3");
            var noItemText = (string)this.FindResource("NoItemText");
            var unknownText = (string)this.FindResource("UnknownText");
            var totalText = (string)this.FindResource("TotalText");
            var accuracyRateText = (string)this.FindResource("AccuracyRateText");
            var missmuchTextColor = Colors.Red;
            var unknownTextColor = Colors.Yellow;
            var aggregateDictionary = new Dictionary<string, ClassificationAggregateCell>();
            var classNames = taskData.ClassList.Select(s => s.ClassName).ToList();
            var height = classNames.Count * 50 + 40;
            if (height > 200)
            {
                ClassificationResultSummaryGrid.Height = height;
            }
            else
            {
                ClassificationResultSummaryGrid.Height = 200;
            }
            ClassificationCellGrid.Height = ClassificationResultSummaryGrid.Height - 40;
            var allDatasetImageRegions = new List<DatasetImageRegion>();
            var correctDatasetImageRegions = new List<DatasetImageRegion>();
            var correctSeriesList = new List<PieChartSeries>();
            var incorrectSeriesList = new List<PieChartSeries>();
            int hasAnnotationCount = 0;
            await Task.Run(() =>
            {
                cells.Add(new CellValue()
                {
                    BackgroundColor = Colors.Transparent,
                    Column = 0,
                    Row = 0,
                    Text = "",
                    HasBorder = false
                });
                // Class r - 1 labels both row r (annotation) and column r (prediction). For each
                // row an aggregate is made for every prediction class, plus one with a null
                // annotation for the unknown row.
                int row;
                for (row = 1; row <= taskData.ClassList.Count; row++)
                {
                    var classData = taskData.ClassList[row - 1];
                    cells.Add(new CellValue()
                    {
                        BackgroundColor = titleCellColor,
                        Column = 0,
                        Row = row,
                        Text = classData.ClassName,
                        HasBorder = true
                    });
                    cells.Add(new CellValue()
                    {
                        BackgroundColor = titleCellColor,
                        Column = row,
                        Row = 0,
                        Text = classData.ClassName,
                        HasBorder = true
                    });
                    foreach (var data in taskData.ClassList)
                    {
                        var anno = ClassificationAggregateCell.CreateClassificationAggregate(
                            classNames,
                            classData.ClassName,
                            data.ClassName);
                        aggregateDictionary.Add(
                            anno.Name,
                            anno);
                    }
                    var col = ClassificationAggregateCell.CreateClassificationAggregate(
                        classNames,
                        null,
                        classData.ClassName);
                    aggregateDictionary.Add(col.Name, col);
                }
                // With N classes, row N + 1 is unknown and row N + 2 holds totals. Column N + 1
                // holds totals and column N + 2 accuracy; three classes give unknown row 4 and
                // total row 5.
                cells.Add(new CellValue()
                {
                    BackgroundColor = titleCellColor,
                    Column = 0,
                    Row = taskData.ClassList.Count + 1,
                    Text = unknownText,
                    HasBorder = true
                });
                cells.Add(new CellValue()
                {
                    BackgroundColor = hightitleCellColor,
                    Column = 0,
                    Row = taskData.ClassList.Count + 2,
                    Text = totalText,
                    HasBorder = true
                });
                cells.Add(new CellValue()
                {
                    BackgroundColor = hightitleCellColor,
                    Column = taskData.ClassList.Count + 1,
                    Row = 0,
                    Text = totalText,
                    HasBorder = true
                });
                cells.Add(new CellValue()
                {
                    BackgroundColor = hightitleCellColor,
                    Column = taskData.ClassList.Count + 2,
                    Row = 0,
                    Text = accuracyRateText,
                    HasBorder = true
                });

                foreach (var datasetImage in datasetImages)
                {
                    if (datasetImage.AnnotationData is ClassificationAnnotationData annotationData)
                    {
                        if (datasetImage.PredictionData is ClassificationPredictionData predictionData)
                        {
                            // Each predicted ROI is matched to the first annotated region whose
                            // key contains the ROI's centre. Without a match its annotation is
                            // null and it joins the unknown row. A region whose name pair has no
                            // aggregate is dropped.
                            foreach (var roiPrediction in predictionData.Regions)
                            {
                                string predictionClassName = roiPrediction.BestClassName;
                                string? annotationClassName = null;
                                var annotationClassInfo = annotationData.Classes.FirstOrDefault(data => data.Key.ContainsCenterPoint(roiPrediction.ROI));
                                if (annotationClassInfo.Value is not null)
                                {
                                    annotationClassName = annotationClassInfo.Value.ClassName;
                                }
                                var result = aggregateDictionary.FirstOrDefault(data => data.Key == ClassificationAggregateCell.GetName(annotationClassName, predictionClassName));
                                if (result.Value is not null)
                                {
                                    result.Value.DatasetImageRegions.Add(new DatasetImageRegion(datasetImage, roiPrediction.ROI));
                                }

                            }
                        }
                    }
                }
                // Row and column totals are gathered here. Each entry pairs its regions with an
                // aggregate: the diagonal cell for an annotation row, the first cell seen for a
                // prediction column, or null for the unknown row.
                var predictionDictionary = new Dictionary<string, KeyValuePair<List<DatasetImageRegion>, ClassificationAggregateCell?>>();
                var annotationDictionary = new Dictionary<string, KeyValuePair<List<DatasetImageRegion>, ClassificationAggregateCell?>>();

                // 正解クラスが無い領域の登録名
                var unknowunName = "";

                foreach (var result in aggregateDictionary.Values)
                {
                    // Aggregates not flagged IsUnknowun feed the pie charts. Correct cells give
                    // one slice per class, and misjudged cells are summed into one incorrect slice
                    // per annotation class.
                    if (result.IsUnknowun == false)
                    {
                        var taskDataClasses = taskData.ClassList.Where(data => data.ClassName == result.AnnotationClassName).ToList();
                        var annotationColor = taskDataClasses.Any() ? colors[taskDataClasses.First()] : TaskColor.GetClassColorByIndex(result.AnnotationIndex);
                        var annotationColor2 = Color.FromArgb(annotationColor.A, annotationColor.R, annotationColor.G, annotationColor.B);
                        if (result.IsMisjudgment)
                        {
                            var correctly = incorrectSeriesList.FirstOrDefault(data => data.Name == result.AnnotationClassName);
                            if (correctly is null)
                            {
                                incorrectSeriesList.Add(new PieChartSeries()
                                {
                                    SeriesColor = annotationColor2,
                                    Name = result.AnnotationClassName!,
                                    Value = result.Count
                                });
                            }
                            else
                            {
                                correctly.Value += result.Count;
                            }
                        }
                        else
                        {
                            correctSeriesList.Add(new PieChartSeries()
                            {
                                SeriesColor = annotationColor2,
                                Name = result.AnnotationClassName!,
                                Value = result.Count
                            });
                        }
                    }
                    // Every aggregate adds its regions to the grand total and gets its own cell,
                    // shifted by one past the header row and column.
                    allDatasetImageRegions.AddRange(result.DatasetImageRegions);
                    var cv = new CellValue()
                    {
                        BackgroundColor = valueCellColor,
                        Column = result.Column + 1,
                        Row = result.Row + 1,
                        Text = result.Count.ToString(),
                        HasBorder = true
                    };
                    if (result.IsUnknowun)
                    {
                        cv.TextColor = unknownTextColor;
                    }
                    else if (result.IsMisjudgment)
                    {
                        cv.TextColor = missmuchTextColor;
                    }

                    cv.ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(result.DatasetImageRegions);
                    });

                    cells.Add(cv);
                    // KeyValuePair is immutable, so on reaching a correct aggregate the entry is
                    // removed and re-added. The re-added entry keeps the same region list and now
                    // points at the diagonal cell, whose row it uses.
                    if (result.AnnotationClassName is not null)
                    {
                        if (annotationDictionary.ContainsKey(result.AnnotationClassName) == false)
                        {
                            annotationDictionary.Add(result.AnnotationClassName, new KeyValuePair<List<DatasetImageRegion>, ClassificationAggregateCell?>(new List<DatasetImageRegion>(), null));
                        }
                        var dictionaryResult = annotationDictionary[result.AnnotationClassName];
                        dictionaryResult.Key.AddRange(result.DatasetImageRegions);
                        if (result.IsMisjudgment == false)
                        {
                            annotationDictionary.Remove(result.AnnotationClassName);
                            annotationDictionary.Add(result.AnnotationClassName, new KeyValuePair<List<DatasetImageRegion>, ClassificationAggregateCell?>(dictionaryResult.Key, result));
                            correctDatasetImageRegions.AddRange(result.DatasetImageRegions);
                        }
                        // The accuracy denominator counts the regions of annotated aggregates not
                        // flagged IsUnknowun.
                        if (result.IsUnknowun == false)
                        {
                            hasAnnotationCount += result.DatasetImageRegions.Count;
                        }
                    }
                    else
                    {
                        // Regions with no annotation class are gathered under the empty-string key
                        // for the unknown row.
                        if (annotationDictionary.ContainsKey(unknowunName) == false)
                        {
                            annotationDictionary.Add(unknowunName, new KeyValuePair<List<DatasetImageRegion>, ClassificationAggregateCell?>(new List<DatasetImageRegion>(), null));
                        }
                        var dictionaryResult = annotationDictionary[unknowunName];
                        dictionaryResult.Key.AddRange(result.DatasetImageRegions);
                    }
                    // The first aggregate seen for a prediction class supplies the column its
                    // total is placed in.
                    if (predictionDictionary.ContainsKey(result.PredictionClassName) == false)
                    {
                        predictionDictionary.Add(result.PredictionClassName, new KeyValuePair<List<DatasetImageRegion>, ClassificationAggregateCell?>(new List<DatasetImageRegion>(), result));
                    }
                    var prediction = predictionDictionary[result.PredictionClassName];
                    prediction.Key.AddRange(result.DatasetImageRegions);
                }
                foreach (var result in annotationDictionary)
                {
                    var cv = new CellValue()
                    {
                        BackgroundColor = valueCellColor,
                        Column = classNames.Count + 1
                    };
                    // An entry without an aggregate is the unknown row, placed at row N + 1; the
                    // others use their diagonal cell's row.
                    if (result.Value.Value == null)
                    {
                        cv.Row = classNames.Count + 1;
                    }
                    else
                    {
                        cv.Row = result.Value.Value.Row + 1;
                    }
                    cv.Text = result.Value.Key.Count.ToString();
                    cv.HasBorder = true;
                    cv.ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(result.Value.Key);
                    });
                    cells.Add(cv);
                    if (result.Value.Value == null)
                    {
                        cells.Add(new CellValue()
                        {
                            BackgroundColor = valueCellColor,
                            Column = classNames.Count + 2,
                            Row = classNames.Count + 1,
                            Text = noItemText,
                            HasBorder = true
                        });
                    }
                    else
                    {
                        var c = new CellValue()
                        {
                            BackgroundColor = valueCellColor,
                            Column = classNames.Count + 2,
                            Row = result.Value.Value.Row + 1
                        };
                        if (result.Value.Value.IsMisjudgment)
                        {
                            c.TextColor = unknownTextColor;
                        }
                        // A row's accuracy is its diagonal count over its total; a cat row of 20
                        // with 15 on the diagonal shows 75.0%. An empty row shows NoItemText.
                        if (result.Value.Key.Count > 0)
                        {
                            c.Text = string.Format("{0:F1}", (double)result.Value.Value.Count / result.Value.Key.Count * 100) + "%";
                        }
                        else
                        {
                            c.Text = noItemText;
                        }
                        c.HasBorder = true;
                        cells.Add(c);
                    }
                }
                foreach (var result in predictionDictionary.Values)
                {
                    // Prediction entries are always stored with an aggregate, which is why Value
                    // is dereferenced directly for the column.
                    var cv = new CellValue()
                    {
                        BackgroundColor = hightitleCellColor,
                        Column = result.Value!.Column + 1,
                        Row = classNames.Count + 2,
                        Text = result.Key.Count.ToString(),
                        HasBorder = true,
                        ClickCommand = new Action(() =>
                        {
                            ShowDatasetImageRegions(result.Key);
                        })
                    };
                    cells.Add(cv);
                }

                cells.Add(new CellValue()
                {
                    BackgroundColor = hightitleCellColor,
                    Column = classNames.Count + 1,
                    Row = classNames.Count + 2,
                    Text = allDatasetImageRegions.Count.ToString(),
                    HasBorder = true,
                    ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(allDatasetImageRegions);
                    })
                });
                var sCell = new CellValue()
                {
                    BackgroundColor = hightitleCellColor,
                    Column = classNames.Count + 2,
                    Row = classNames.Count + 2,
                };
                // Overall accuracy is correct regions over annotated regions, so 45 of 50 gives
                // 90.0%. It shows NoItemText when nothing is annotated.
                if (hasAnnotationCount > 0)
                {
                    sCell.Text = string.Format("{0:F1}", (double)correctDatasetImageRegions.Count / (double)hasAnnotationCount * 100) + "%";
                    string? accuracyRateText2 = (string?)FindResource("ExceptUnknownAccuracyRateText");
                    sCell.ToolTipText = accuracyRateText2;
                    sCell.ClickCommand = new Action(() =>
                    {
                        ShowDatasetImageRegions(correctDatasetImageRegions);
                    });
                }
                else
                {
                    sCell.Text = noItemText;
                }
                sCell.HasBorder = true;
                cells.Add(sCell);
            });
            // Back on the UI thread, the counts, grid and pie charts are set from the worker's
            // results.
            ViewImageCountText.Text = allDatasetImageRegions.Count.ToString();
            AllImageCountText.Text = ViewImageCountText.Text;
            ClassificationCellValues = cells;
            ClassificationCorrectPieChart.SeriesList = correctSeriesList;
            ClassificationIncorrectAnswerPieChart.SeriesList = incorrectSeriesList;
            ClassificationIncorrectAnswerPieChart.Opacity = 1;
            // When nothing was misjudged, including when nothing was annotated, the incorrect pie
            // chart is faded to half opacity and the all-correct tooltip is shown.
            if (correctDatasetImageRegions.Count == hasAnnotationCount)
            {
                ClassificationIncorrectAnswerPieChart.Opacity = 0.5;
                ClassificationResultSummaryTip.ToolTip = labels.GetValue<string>("ClassificationResultCorrectTipMessage");
            }
            else
            {
                ClassificationResultSummaryTip.ToolTip = labels.GetValue<string>("ClassificationResultResultMissTipMessage");
            }
            // Fills the image grid with every counted region.
            ShowDatasetImageRegions(allDatasetImageRegions);
        }

        /// <summary>
        /// 指定した領域を下段に表示する
        /// </summary>
        private void ShowDatasetImageRegions(IList<DatasetImageRegion> datasetImageRegions)
            => ShowDatasetImageRegionGroups(new List<IList<DatasetImageRegion>>() { datasetImageRegions });

        /// <summary>
        /// Flattens the groups in order, keeping duplicates, and copies them into a new collection
        /// on a worker. It then updates the count and refreshes ProcessingParameters, which resets
        /// the slider to the stored threshold. Assigning the filter list last re-sorts and repages.
        /// </summary>
        private async void ShowDatasetImageRegionGroups(IList<IList<DatasetImageRegion>> imagePaths)
        {
            var allList = new List<DatasetImageRegion>();
            // 階層構造を解体して一つのリストに戻す
            await Task.Run(() =>
            {
                foreach (var imagePath in imagePaths)
                {
                    foreach (var a in imagePath)
                    {
                        allList.Add(a);
                    }
                }
            });
            var allImagePaths = new ObservableCollection<DatasetImageRegion>();
            await Task.Run(() =>
            {
                foreach (var a in allList)
                {
                    allImagePaths.Add(a);
                }
            });
            ViewImageCountText.Text = allImagePaths.Count.ToString();
            ProcessingParameters = PredictionInformation.TrainingInformation.TaskData.ProcessingParameters;
            FilterSortDatasetImageRegions = allImagePaths;
        }

        private void BackPageButton_Click(object sender, RoutedEventArgs e)
        {
            // No bounds check is made here; the page buttons are hidden at each end by the
            // SelectedPageIndex setter.
            SelectedPageIndex--;
        }

        private void NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedPageIndex++;
        }

        /// <summary>
        /// 選択されている並び順で領域を並べ替える
        /// </summary>
        private async void UpdateOrderByFilterSortDatasetImageRegions()
        {
            // The label is mapped back to a kind. A null or unknown label yields
            // default(SortOrderKind), which is Name. Area and count sorts first await blob
            // loading, so the method yields to the UI there.
            if (FilterSortDatasetImageRegions is not null && FilterSortDatasetImageRegions.Any())
            {
                var regions = FilterSortDatasetImageRegions.ToList();
                var sortOrderType = sortOrderTypeLabels.FirstOrDefault(data => data.Value == SelectedSortOrderType).Key;
                switch (sortOrderType)
                {
                    case SortOrderKind.MaxArea:
                        await LoadRegionBlobs(regions);
                        if (IsDescendingOrder)
                        {
                            regions.Sort((a, b) => b.MaxArea - a.MaxArea);
                        }
                        else
                        {
                            regions.Sort((a, b) => a.MaxArea - b.MaxArea);
                        }
                        break;
                    case SortOrderKind.MinArea:
                        await LoadRegionBlobs(regions);
                        if (IsDescendingOrder)
                        {
                            regions.Sort((a, b) => b.MinArea - a.MinArea);
                        }
                        else
                        {
                            regions.Sort((a, b) => a.MinArea - b.MinArea);
                        }
                        break;
                    case SortOrderKind.RegionCount:
                        await LoadRegionBlobs(regions);
                        if (IsDescendingOrder)
                        {
                            regions.Sort((a, b) => b.RegionCount - a.RegionCount);
                        }
                        else
                        {
                            regions.Sort((a, b) => a.RegionCount - b.RegionCount);
                        }
                        break;
                    case SortOrderKind.Name:
                        if (IsDescendingOrder)
                        {
                            regions.Sort((a, b) => string.Compare(b.FileName, a.FileName, StringComparison.OrdinalIgnoreCase));
                        }
                        else
                        {
                            regions.Sort((a, b) => string.Compare(a.FileName, b.FileName, StringComparison.OrdinalIgnoreCase));
                        }
                        break;
                    case SortOrderKind.Score:
                        if (IsDescendingOrder)
                        {
                            // Scores are compared as truncated hundredths, so 0.734 and 0.739
                            // (both 73) compare equal. List.Sort is not stable, so such ties have
                            // no fixed order.
                            regions.Sort((a, b) => (int)(b.Score * 100) - (int)(a.Score * 100));
                        }
                        else
                        {
                            regions.Sort((a, b) => (int)(a.Score * 100) - (int)(b.Score * 100));
                        }
                        break;
                    case SortOrderKind.TotalArea:
                        await LoadRegionBlobs(regions);
                        if (IsDescendingOrder)
                        {
                            regions.Sort((a, b) => b.TotalArea - a.TotalArea);
                        }
                        else
                        {
                            regions.Sort((a, b) => a.TotalArea - b.TotalArea);
                        }
                        break;
                }
                // The field is written directly, because the property setter would call this
                // method again. Repaging then returns to page 1.
                this.filterSortDatasetImageRegions = regions;
                this.NotifyPropertyChanged("DatasetImageRegions");
                UpdatePages();
            }
        }

        /// <summary>
        /// 領域の斑点情報を読み込む
        /// </summary>
        private async Task LoadRegionBlobs(IList<DatasetImageRegion> datasetImageRegions)
        {
            // Only regions without blobs are processed, two at a time. Connected components are
            // read from an existing score-map file at the current ProcessingParameters threshold.
            // Other regions get an empty blob list and null parameters.
            this.IsLoadingRegionImages = true;
            try
            {
                var regions = datasetImageRegions.ToList();
                await Task.Run(delegate ()
                {
                    Parallel.ForEach(regions, new ParallelOptions { MaxDegreeOfParallelism = 2 }, (datasetImageRegion) =>
                    {
                        if (datasetImageRegion.Blobs is null)
                        {
                            if (datasetImageRegion.PredictionData is SegmentationPredictionData data
                                && File.Exists(data.ScoreMapImageFilePath))
                            {
                                if ((ProcessingParameters as SegmentationProcessingParameters) is { } processingParameters)
                                {
                                    using (OpenCvImage image = new OpenCvImage(data.ScoreMapImageFilePath))
                                    {
                                        var blobs = image.GetConnectedComponetBlobs(processingParameters.Threshold);
                                        datasetImageRegion.SetBlobs(blobs, processingParameters);
                                    }
                                    return;
                                }
                            }
                            datasetImageRegion.SetBlobs(
                                    new List<IBlob>(),
                                    null);
                        }
                    });
                });
            }
            finally
            {
                this.IsLoadingRegionImages = false;
            }
        }

        /// <summary>
        /// 処理時間の中央値を求める
        /// </summary>
        private static double CalculationMedian(IList<double?> values)
        {
            // Returns 0 for no values. An odd count returns the middle value: 5, 1, 3 gives 3. An
            // even count averages the two middle values: 4, 1, 3, 2 gives (2 + 3) / 2 = 2.5.
            if (values.Count == 0)
            {
                return 0;
            }
            var sorted = values.OrderBy(number => number);
            int half = sorted.Count() / 2;
            if (sorted.Count() % 2 != 0)
            {
                return (double)sorted.ElementAt(half);
            }
            return (double)((sorted.ElementAt(half) + sorted.ElementAt(half - 1)) / 2);
        }

        #endregion

        #region Methods.システム部分

        /// <summary>
        /// Every call in this class passes the property name explicitly, so the caller-name default
        /// is not relied on.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string caller = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }

        /// <summary>
        /// 学習が完了している履歴を抽出する
        /// </summary>
        private void OnChangeTrainingHistories()
        {
            // A null or empty history list leaves null, which clears the selection. Otherwise the
            // finished histories are kept in their original order.
            IList<TrainingHistory> localRuntimeableTrainingHistories = null;
            if (TrainingHistories != null)
            {
                if (TrainingHistories.Count > 0)
                {
                    localRuntimeableTrainingHistories = new List<TrainingHistory>();
                    foreach (var th in TrainingHistories)
                    {
                        if (th.IsTrainFinished == false)
                        {
                            continue;
                        }
                        localRuntimeableTrainingHistories.Add(th);
                    }
                }
            }
            RuntimeableTrainingHistories = (IReadOnlyList<TrainingHistory>)localRuntimeableTrainingHistories;
        }

        private void TaskDashboardCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads that arrive while the dashboard is already loading are ignored.
            if (IsLoadingDashboard)
            {
                return;
            }
            // A one-shot switch: it is reset to false and this load is skipped. The two-way
            // binding carries the reset back to the host.
            if (StopLoadedReload)
            {
                StopLoadedReload = false;
                return;
            }
            OnChangeTrainingHistories();
            IsViewAllImages = false;
            try
            {
                isLoadRequested = true;
                if (this.PredictionInformation is not null)
                {
                    // The first load shows the loading state and sleeps 2000 ms, long enough for
                    // the preset's throttle window from construction to have passed. Later loads
                    // call TaskDashboardPreset straight away, where the throttle may still skip
                    // them.
                    Task.Run(new Action(() =>
                    {
                        if (isInitializingPage)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                this.IsLoadingDashboard = true;
                            }));
                            Thread.Sleep(2000);
                        }
                        isInitializingPage = false;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            TaskDashboardPreset();
                        }));
                    }));
                }
            }
            finally
            {
                // Runs as soon as the background task is queued. The task's own Invoke can then
                // set the loading state again.
                IsLoadingDashboard = false;
            }
        }

        private void Button_RecountClick(object sender, RoutedEventArgs e)
        {
            // Collects image paths from the whole filter list, not just the shown page, keeping
            // first-seen order and skipping repeats.
            if (DatasetImageRegions is not null)
            {
                var list = new List<string>();
                foreach (var obj in FilterSortDatasetImageRegions)
                {
                    if (list.Contains(obj.ImagePath))
                    {
                        continue;
                    }
                    list.Add(obj.ImagePath);
                }
                ApplyFilterRequested?.Invoke(this, new ApplyFilterEventArgs(list));
            }
        }

        /// <summary>
        /// スコアの閾値を適用する
        /// </summary>
        private void ApplyScoreThresholdButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the slider threshold into the stored parameters only when it differs, and
            // raises the task's update event with that change. The summary is then rebuilt from
            // the new stored value.
            var sg = this.PredictionInformation.TrainingInformation.TaskData.ProcessingParameters as SegmentationProcessingParameters;
            if (sg is null)
            {
                return;
            }
            if (sg.Threshold != SegmentationScoreThreshold)
            {
                sg.Threshold = SegmentationScoreThreshold;
                this.PredictionInformation.TrainingInformation.TaskData.CallProcessingParametersValueUpdatedEvent(true);
            }
            if (this.PredictionInformation?.DatasetImages is null)
            {
                return;
            }
            UpdateSegmentationResultSummary();
        }

        private static double GetDoubtableScore(DatasetImageRegion datasetImageRegion)
        {
            // Uses the prediction's top score, or -1 for non-segmentation predictions. A value of
            // -1 falls below every threshold in the range 0 to 1.
            if (datasetImageRegion.PredictionData is SegmentationPredictionData predictionData)
            {
                return predictionData.MaxScore;
            }
            return -1;
        }

        /// <summary>
        /// 領域の元になるデータセット画像を重複なく取り出す
        /// </summary>
        private static IList<IDatasetImage> BuildListDatasetImage(IReadOnlyList<DatasetImageRegion> datasetImageRegions)
        {
            // Keeps each image once in first-seen order; regions of images A, A and B give A then
            // B.
            var result = new List<IDatasetImage>();
            foreach (var datasetImageRegion in datasetImageRegions)
            {
                if (result.Contains(datasetImageRegion.DatasetImage))
                {
                    continue;
                }
                result.Add(datasetImageRegion.DatasetImage);
            }
            return result;
        }

        #endregion
    }
}
