/*
 * Runs a loaded prediction runtime over the images of a chosen dataset and shows each task's
 * results, timings and inspection output in a WPF view. On navigation it reads the project, task
 * set, region manager and close action from the parameters, loads fixed-script tasks, builds a
 * PredictRuntime inside a progress dialog, then fills the dataset, task and device-config lists.
 * Filter and selection setters lead into ShowFilteredImages and ShowSelectedImage.
 * ShowSelectedImage predicts on a worker thread under a one-slot semaphore and rebuilds the shown
 * results through ChangeFixedDisplay. Device configs, the script and fixed-script parameters are
 * edited on the shared TaskDataSet, and the script commands call ReloadRuntime after saving so the
 * runtime is rebuilt from them. The runtime and the dataset lock file are owned here and released
 * on close or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Belsarel.Rennemex.Runtime;
using Belsarel.Rennemex.Runtime.ViewControls;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.Helpers;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Serialization;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using RoslynPad.Editor;
using RoslynPad.Roslyn;
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Data;
using DatabaseImage = Belsarel.VI.App.ModelingTool.Models.DatabaseImage;
using TaskType = Belsarel.VI.App.Common.TaskType;
using TaskData = Belsarel.VI.App.Common.TaskData;
using TaskDataSet = Belsarel.VI.App.Common.TaskDataSet;
using ColorConverter = Belsarel.VI.App.Common.Components.ColorConverter;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// Prism calls OnNavigatedTo each time this page is shown and OnNavigatedFrom when it is left;
    /// disposing releases the runtime, the dataset lock and the semaphore. Most public setters do
    /// more than store the value, so the view's bindings drive filtering, prediction and config
    /// edits directly.
    /// </summary>
    public class EvaluateRuntimeContentViewModel : BindableBase, INavigationAware, IDisposable
    {
        /// <summary>
        /// Navigation key for the Action that CloseContent invokes after releasing the runtime and
        /// the lock. MoveToEditDatasetView reuses the same key to hand the dataset edit view a
        /// callback that navigates back here.
        /// </summary>
        public const string CloseActionParameter = "CloseActionParameter";

        /// <summary>
        /// Navigation key for a bool. When true, the project's dataset name goes into
        /// _prevDatasetName, and that dataset is then treated as editable without this page taking
        /// its own lock.
        /// </summary>
        public const string IsLockedDatasetParameter = "IsLockedDatasetParameter";

        /// <summary>
        /// Navigation key for a bool that OnNavigatedTo copies into IsEditable.
        /// </summary>
        public const string IsEditableParameter = "IsEditableParameter";

        /// <summary>
        /// Placeholder shown in TaskPredictTime while there is no output for the selected task.
        /// </summary>
        private const string NoValueText = "---";

        /// <summary>
        /// Only the callback built in MoveToEditDatasetView sends this key, set to true.
        /// OnNavigatedTo then returns at once, so filters, selection and the loaded runtime survive
        /// the round trip.
        /// </summary>
        private const string IsBackNavigateParameter = "IsBackNavigate";

        private IReadOnlyList<string> _datasetNames;

        private string _datasetName;

        private bool _isEditableDataset;

        private string _imageFileNameFilter = "";

        private bool _isImageFileNameFilterCaseSensitive;

        /// <summary>
        /// History entries that contain the typed file-name text, ignoring case, offered back to
        /// the view as suggestions.
        /// </summary>
        private IReadOnlyList<string> _filteredImageFileNameFilters;

        private string _imageCommentFilter = "";

        private IReadOnlyList<string> _filteredImageCommentFilters;

        private string _imageGroupNameFilter = "";

        private IReadOnlyList<string> _imageGroupNames;

        /// <summary>
        /// Images of SelectedDataset that pass the file-name, comment and group filters.
        /// ExportReport predicts over exactly this list, and Prev/Next wrap around it.
        /// </summary>
        private IReadOnlyList<DatabaseImage> _filteredImages;

        private DatabaseImage _selectedImage;

        private bool _isProcessing;

        private int _filteredImageCount;

        private int _imageCount;

        /// <summary>
        /// One view model per task in the task list. ShowTasks replaces the whole list, so per-task
        /// flags such as IsFixedDisplay start over each time it runs.
        /// </summary>
        private IReadOnlyList<TaskViewModel> _tasks;

        private TaskViewModel _selectedTask;

        private BitmapSource _originalImage;

        private IReadOnlyCollection<IPredictionTaskResult> _predictionTaskResults;

        private string _totalPredictTime;

        private string _taskPredictTime;

        private bool _isDrawResult = true;

        private bool _isDrawRectangle = true;

        private bool _isDrawBoundingBoxName;

        private bool _isDrawHeatmap = true;

        private double _heatmapOpacity = 0.4d;

        private bool _isDrawShape = true;

        private ITaskInspectionOutput _taskInspectionOutput;

        private IReadOnlyCollection<string> _runtimeDeviceConfigNames;

        /// <summary>
        /// Name of the device config that the next ReloadRuntime uses. It can differ from the
        /// config being edited under SelectedRuntimeDeviceConfigName.
        /// </summary>
        private string _useRuntimeDeviceConfigName;

        /// <summary>
        /// Name of the config whose per-task devices are shown for editing in
        /// RuntimeDeviceTaskConfigs.
        /// </summary>
        private string _selectedRuntimeDeviceConfigName;

        private bool _isParallelPredictTasks;

        private IReadOnlyCollection<RuntimeDeviceTaskConfigViewModel> _runtimeDeviceTaskConfigs;

        private string _initialRuntimeDirectoryPath;

        private string _initialRuntimeFileName;

        private string _runtimeFileFilter;

        private IReadOnlyList<string> _selectedRuntimeFileNames;

        private string _exportFilePath;

        private string _initialReportExportFileName;

        private IReadOnlyList<string> _reportExportFileNames;

        private IList<string> _availableDeviceNames;

        private bool _imagingDeviceMode;

        private bool _useScript;

        private bool _useFixedScript;

        private bool _isShowScriptHiddenNameEditor;

        /// <summary>
        /// Created once in the constructor and shared by every editor that LoadedEditor
        /// initializes.
        /// </summary>
        private readonly RoslynHost _roslynHost;

        private bool _readOnly;

        private IReadOnlyCollection<string> _scriptHiddenNames;

        private IReadOnlyCollection<string> _scriptViewNames;

        /// <summary>
        /// Keyed by task name for segmentation and shape-extraction tasks and by class name for
        /// classification classes; see SetColor.
        /// </summary>
        private IReadOnlyDictionary<string, Color> _boundingBoxColors;

        private IReadOnlyCollection<FixedScriptTask> _fixedScriptTasks;

        private FixedScriptTask _selectedFixedScriptTask;

        private IReadOnlyCollection<FixedScriptParameterViewModel> _fixedScriptParameterViewModels;

        private bool _isFixedScriptEnable;

        private bool _isFixedParameterChanged;

        /// <summary>
        /// Saved parameter values for each fixed-script task, copied when the tasks load and when
        /// parameters are saved. CheckFixedParameterChanged compares the live values with this copy
        /// and RevertFixedScriptParameter restores from it, so every task in FixedScriptTasks needs
        /// an entry here.
        /// </summary>
        private Dictionary<FixedScriptTask, Dictionary<string, string>> _fixedScriptParameterPropertyDictionaryStore;

        private AppConfig AppConfig;

        private Workspace _selectedWorkspace;

        private Project _selectedProject;

        private Dataset _selectedDataset;

        private IDialogService _dialogService;

        private IResourceReader _resourceReader;

        private IRegionManager _regionManager;

        /// <summary>
        /// Task set handed over on navigation. Runtime creation, device configs, script settings
        /// and fixed-script tasks are all read from and written to this one object.
        /// </summary>
        private TaskDataSet TaskDataSet;

        /// <summary>
        /// Training histories for the task set, passed to every PredictRuntimeCreator this page
        /// builds.
        /// </summary>
        private Dictionary<TaskData, TrainingHistory> _taskTrainingHistories;

        /// <summary>
        /// Runtime used for every prediction here, owned by this page. ReloadRuntime disposes the
        /// old one before building the next, and CloseContent and Dispose release it.
        /// </summary>
        private PredictRuntime _predictRuntime;

        private Dispatcher _uiDispatcher;

        /// <summary>
        /// Resource text of the group entry that means all groups. When it is chosen,
        /// ShowFilteredImages passes null as the group filter.
        /// </summary>
        private string _allGroup;

        /// <summary>
        /// Output of the latest prediction on the selected image. It is null before the first
        /// prediction, after a failure, or when no runtime is loaded. ChangeFixedDisplay and
        /// ShowInspectionOutput look up task outputs in it by task name.
        /// </summary>
        private IPredictOutput _predicOutput;

        /// <summary>
        /// Resource text used as the name of the built-in default device config. It only appears in
        /// the name list; ReloadRuntime stores null in TaskDataSet.UseRuntimeDeviceConfigName
        /// instead of this text.
        /// </summary>
        private string _deviceDefaultConfigName;

        private Action _closeAction;

        /// <summary>
        /// Dataset name that the caller declared as already locked, or empty. Choosing that dataset
        /// needs no lock of this page's own.
        /// </summary>
        private string _prevDatasetName;

        /// <summary>
        /// Lock this page holds on the chosen dataset, if any. The DatasetName setter swaps it, and
        /// CloseContent and Dispose release it.
        /// </summary>
        private LockFile _lockedDataset;

        /// <summary>
        /// Config object behind SelectedRuntimeDeviceConfigName. For the default name it is a fresh
        /// object that is not stored in TaskDataSet, so edits made to it are not kept.
        /// </summary>
        private RuntimeDeviceConfig _selectedRuntimeDeviceConfig;

        /// <summary>
        /// One-slot semaphore that makes ShowSelectedImage runs wait for each other, so only one
        /// image is loaded and predicted at a time.
        /// </summary>
        private SemaphoreSlim _asyncLock = new SemaphoreSlim(1, 1);

        private UserLevel _userLevel;

        /// <summary>
        /// Makes Dispose(bool) run its cleanup only once.
        /// </summary>
        private bool _disposedValue;

        public IReadOnlyList<string> DatasetNames
        {
            get => _datasetNames;
            set => SetProperty(ref _datasetNames, value);
        }

        public string DatasetName
        {
            get => _datasetName;
            set
            {
                // A name the current workspace does not have is refused: a message is shown and
                // _datasetName stays as it was.
                if (AppConfig.CurrentWorkspace.IsExistsDataset(value) == false)
                {
                    var datasetIsNotFountParameters = new DialogParameters();
                    var messageParameter = new MessageParameter()
                    {
                        Message = _resourceReader.GetValue<string>("ChangeDatasetNameIsNotFoundNextDatasetMessage"),
                    };
                    datasetIsNotFountParameters.Add("MessageParameter", messageParameter);
                    _dialogService.ShowDialog("MessageViewModel", datasetIsNotFountParameters, result => { });
                    SetProperty(ref _datasetName, _datasetName);
                    return;
                }
                // Going back to the dataset the caller locked needs no lock here. That dataset is
                // editable, and any lock held on another dataset is released.
                if (value == _prevDatasetName)
                {
                    IsEditableDataset = true;
                    _lockedDataset?.Dispose();
                    _lockedDataset = null;
                }
                else
                {
                    // For any other dataset, a lock is tried unless one is already held for this
                    // same name. Success makes the dataset editable and replaces the old lock.
                    // Failure marks it read-only, which disables MoveToEditDatasetViewCommand, and
                    // drops the old lock as well.
                    if (_lockedDataset?.Name != value || _lockedDataset == null)
                    {
                        LockFile lockFile = null;
                        try
                        {
                            lockFile = new LockFile(AppConfig.CurrentWorkspace.DatasetRootDirectoryPath, value);
                            if (lockFile.Lock(false) == true)
                            {
                                IsEditableDataset = true;
                                _lockedDataset?.Dispose();
                                _lockedDataset = lockFile;
                                // Clearing the local hands ownership to _lockedDataset, so the
                                // finally block leaves it open. After a failed Lock or an
                                // exception, finally disposes the unused LockFile.
                                lockFile = null;
                            }
                            else
                            {
                                IsEditableDataset = false;
                                _lockedDataset?.Dispose();
                                _lockedDataset = null;
                            }
                        }
                        finally
                        {
                            lockFile?.Dispose();
                        }
                    }
                }

                // SelectedDataset's setter rebuilds the group list, which resets the group filter
                // and so refilters and reselects images. The lookup uses _selectedWorkspace, which
                // OnNavigatedTo sets from AppConfig.CurrentWorkspace.
                SetProperty(ref _datasetName, value);
                SelectedDataset = _selectedWorkspace.Datasets.FirstOrDefault(dataset => dataset.Name == value);
            }
        }

        public bool IsEditableDataset
        {
            get => _isEditableDataset;
            set => SetProperty(ref _isEditableDataset, value);
        }

        public string ImageFileNameFilter
        {
            get => _imageFileNameFilter;
            set
            {
                // Suggestions always match while ignoring case; IsImageFileNameFilterCaseSensitive
                // only affects which images pass. For example, typing 'ok' keeps the history items
                // 'OK_01' and 'look'. Images are refiltered on every change, but the history is
                // written only on confirm.
                var changed = SetProperty(ref _imageFileNameFilter, value);
                if (string.IsNullOrEmpty(value))
                {
                    FilteredImageFileNameFilters = new List<string>(AppConfig.ImageFileNameFilterHistory.Items);
                }
                else
                {
                    FilteredImageFileNameFilters = AppConfig.ImageFileNameFilterHistory.Items.Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase)).ToList();
                }

                ShowFilteredImages();
            }
        }

        public bool IsImageFileNameFilterCaseSensitive
        {
            get => _isImageFileNameFilterCaseSensitive;
            set
            {
                SetProperty(ref _isImageFileNameFilterCaseSensitive, value);
                ShowFilteredImages();
            }
        }

        public IReadOnlyList<string> FilteredImageFileNameFilters
        {
            get => _filteredImageFileNameFilters;
            set => SetProperty(ref _filteredImageFileNameFilters, value);
        }

        public string ImageCommentFilter
        {
            get => _imageCommentFilter;
            set
            {
                var changed = SetProperty(ref _imageCommentFilter, value);
                // Works like the file-name filter: empty text offers the whole comment history,
                // and any other text keeps the entries that contain it, ignoring case.
                if (string.IsNullOrEmpty(value))
                {
                    FilteredImageCommentFilters = new List<string>(AppConfig.ImageCommentFilterHistory.Items);
                }
                else
                {
                    FilteredImageCommentFilters = AppConfig.ImageCommentFilterHistory.Items.Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase)).ToList();
                }

                ShowFilteredImages();
            }
        }

        public IReadOnlyList<string> FilteredImageCommentFilters
        {
            get => _filteredImageCommentFilters;
            set => SetProperty(ref _filteredImageCommentFilters, value);
        }

        public string ImageGroupNameFilter
        {
            get => _imageGroupNameFilter;
            set
            {
                // Refilters even when the value is unchanged, because the setter does not check
                // SetProperty's result. ShowDatabaseImageGroups relies on this to refilter after a
                // dataset switch.
                SetProperty(ref _imageGroupNameFilter, value);
                ShowFilteredImages();
            }
        }

        public IReadOnlyList<string> ImageGroupNames
        {
            get => _imageGroupNames;
            set => SetProperty(ref _imageGroupNames, value);
        }

        public IReadOnlyList<DatabaseImage> FilteredImages
        {
            get => _filteredImages;
            set => SetProperty(ref _filteredImages, value);
        }

        public DatabaseImage SelectedImage
        {
            get => _selectedImage;
            set
            {
                // Selecting the current image again does nothing; RevaluateInspectionCommand is
                // the way to predict it again.
                if (value == _selectedImage)
                {
                    return;
                }
                var changed = SetProperty(ref _selectedImage, value);
                // A null selection starts no prediction and leaves the last results on screen.
                if (value != null)
                {
                    ShowSelectedImage(value);
                }
            }
        }

        public bool IsProcessing
        {
            get => _isProcessing;
            set => SetProperty(ref _isProcessing, value);
        }

        public int FilteredImageCount
        {
            get => _filteredImageCount;
            set => SetProperty(ref _filteredImageCount, value);
        }

        public int ImageCount
        {
            get => _imageCount;
            set => SetProperty(ref _imageCount, value);
        }

        public IReadOnlyList<TaskViewModel> Tasks
        {
            get => _tasks;
            set => SetProperty(ref _tasks, value);
        }

        public TaskViewModel SelectedTask
        {
            get => _selectedTask;
            set
            {
                // Order matters here. ChangeFixedDisplay first rebuilds the shown results for the
                // new task from the existing prediction output. The inspection editor region and
                // the inspection output then follow it. No new prediction runs.
                var changed = SetProperty(ref _selectedTask, value);
                ChangeFixedDisplay();
                ShowInspectionSetting();
                ShowInspectionOutput();

                RaisePropertyChanged(nameof(IsEnabledExportReportButton));
            }
        }

        public BitmapSource OriginalImage
        {
            get => _originalImage;
            set => SetProperty(ref _originalImage, value);
        }

        public IReadOnlyCollection<IPredictionTaskResult> PredictionTaskResults
        {
            get => _predictionTaskResults;
            set
            {
                // HasPredictionTaskResultRegion is computed from this collection, so its change is
                // raised every time this is set.
                SetProperty(ref _predictionTaskResults, value);
                RaisePropertyChanged(nameof(HasPredictionTaskResultRegion));
            }
        }

        public bool HasPredictionTaskResultRegion
        {
            get
            {
                // Returns true as soon as one result of a known kind has any region, blob or
                // script pair entry; results of other kinds are skipped. Example: a classification
                // result with no regions followed by a segmentation result with one blob gives
                // true.
                if (PredictionTaskResults == null || PredictionTaskResults.Any() == false)
                {
                    return false;
                }

                foreach (var taskResult in PredictionTaskResults)
                {
                    switch (taskResult)
                    {
                        case IClassificationTaskResult classificationResult:
                            if (classificationResult.Regions?.Any() == true)
                            {
                                return true;
                            }

                            break;
                        case ISegmentationTaskResult segmentationResult:
                            if (segmentationResult.Blobs?.Any() == true)
                            {
                                return true;
                            }

                            break;
                        case ITextDetectionTaskResult textDetectionResult:
                            if (textDetectionResult.Regions?.Any() == true)
                            {
                                return true;
                            }

                            break;
                        case IShapeExtractionTaskResult shapeExtractionResult:
                            if (shapeExtractionResult.Blobs?.Any() == true)
                            {
                                return true;
                            }

                            break;
                        case IScriptTaskResult scriptTaskResult:
                            // A script result counts if any of its three dictionaries holds an
                            // entry.
                            if (scriptTaskResult.BlobsDictionary?.Any() == true)
                            {
                                return true;
                            }
                            if (scriptTaskResult.PointPairsDictionary?.Any() == true)
                            {
                                return true;
                            }
                            if (scriptTaskResult.LinePairsDictionary?.Any() == true)
                            {
                                return true;
                            }

                            break;
                        default:
                            continue;
                    }
                }

                return false;
            }
        }

        public string TotalPredictTime
        {
            get => _totalPredictTime;
            set => SetProperty(ref _totalPredictTime, value);
        }

        public string TaskPredictTime
        {
            get => _taskPredictTime;
            set => SetProperty(ref _taskPredictTime, value);
        }

        public ITaskInspectionOutput TaskInspectionOutput
        {
            get => _taskInspectionOutput;
            set => SetProperty(ref _taskInspectionOutput, value);
        }

        public IReadOnlyCollection<string> RuntimeDeviceConfigNames
        {
            get => _runtimeDeviceConfigNames;
            set => SetProperty(ref _runtimeDeviceConfigNames, value);
        }

        public string UseRuntimeDeviceConfigName
        {
            get => _useRuntimeDeviceConfigName;
            // The view's combo box over RuntimeDeviceConfigNames hands back null when a rebuilt
            // list no longer holds the shown name; the name is kept then.
            set
            {
                if (value != null)
                {
                    SetProperty(ref _useRuntimeDeviceConfigName, value);
                }
            }
        }

        public string SelectedRuntimeDeviceConfigName
        {
            get => _selectedRuntimeDeviceConfigName;
            set
            {
                // As with UseRuntimeDeviceConfigName: the null from a rebuilt list would otherwise
                // add a config without a name. SetRuntimeDeviceConfig selects again right after.
                if (value == null)
                {
                    return;
                }

                // Every non-null assignment rebuilds the device-config tree, even when SetProperty
                // reports no change. This lets SetRuntimeDeviceConfig select the same name again
                // to refresh the tree.
                SetProperty(ref _selectedRuntimeDeviceConfigName, value);
                ChangeSelectedRuntimeDeviceConfig();
            }
        }

        public bool IsParallelPredictTasks
        {
            get => _isParallelPredictTasks;
            set
            {
                var changed = SetProperty(ref _isParallelPredictTasks, value);
                // Writes through to the config object. ChangeSelectedRuntimeDeviceConfig sets this
                // from the config it just picked, so that write-back stores the same value.
                if (_selectedRuntimeDeviceConfig != null)
                {
                    _selectedRuntimeDeviceConfig.IsParallelPredictTasks = value;
                }
            }
        }

        public IReadOnlyCollection<RuntimeDeviceTaskConfigViewModel> RuntimeDeviceTaskConfigs
        {
            get => _runtimeDeviceTaskConfigs;
            set => SetProperty(ref _runtimeDeviceTaskConfigs, value);
        }

        public string InitialRuntimeDirectoryPath
        {
            get => _initialRuntimeDirectoryPath;
            set => SetProperty(ref _initialRuntimeDirectoryPath, value);
        }

        public string InitialRuntimeFileName
        {
            get => _initialRuntimeFileName;
            set => SetProperty(ref _initialRuntimeFileName, value);
        }

        public string RuntimeFileFilter
        {
            get => _runtimeFileFilter;
            set => SetProperty(ref _runtimeFileFilter, value);
        }

        public IReadOnlyList<string> SelectedRuntimeFileNames
        {
            get => _selectedRuntimeFileNames;
            set
            {
                // The save dialog hands its paths to this setter, and only the first is used. A
                // separate runtime is built and saved instead of the loaded one. The path is kept
                // on TaskDataSet so ShowTargetImages offers it next time, and Explorer then opens
                // the folder. Any failure is logged and shown, and nothing else changes.
                var changed = SetProperty(ref _selectedRuntimeFileNames, value);
                if (_selectedRuntimeFileNames?.Any() != true)
                {
                    return;
                }

                var targetFilePath = _selectedRuntimeFileNames[0];
                try
                {
                    // Create(null) passes no forced device config, as ReloadRuntime does when the
                    // chosen config's devices are all available. The using block disposes this
                    // runtime after saving.
                    using (var runtime = new PredictRuntimeCreator(_selectedProject, TaskDataSet, _taskTrainingHistories, GetTargetImageChannel(), AppConfig.RealPythonPath).Create(null))
                    {
                        runtime.Save(_selectedProject.RuntimeDirectoryPath, targetFilePath);
                        TaskDataSet.ExportRuntimeFilePath = targetFilePath;
                    }

                    var processStartInfo = new ProcessStartInfo
                    {
                        Arguments = Path.GetDirectoryName(targetFilePath),
                        FileName = "explorer.exe",
                    };
                    Process.Start(processStartInfo);
                }
                catch (Exception exception)
                {
                    LogManager.Logger.Error("エクスポートエラー。", exception);
                    DialogParameters dialogParameters = new DialogParameters();
                    dialogParameters.Add("MessageParameter", new MessageParameter
                    {
                        Message = _resourceReader.GetValue<string>("ExportErrorMessage"),
                    });
                    _dialogService.ShowDialog("MessageViewModel", dialogParameters, result => { });
                }
            }
        }

        public string ExportFilePath
        {
            get { return _exportFilePath; }
            set { SetProperty(ref _exportFilePath, value); }
        }

        public string InitialReportExportFileName
        {
            get { return _initialReportExportFileName; }
            set { SetProperty(ref _initialReportExportFileName, value); }
        }

        public IReadOnlyList<string> ReportExportFileNames
        {
            get => _reportExportFileNames;
            set
            {
                // As with SelectedRuntimeFileNames, the first path chosen in the save dialog
                // becomes ExportFilePath, and the report is built right away.
                var changed = SetProperty(ref _reportExportFileNames, value);
                if (_reportExportFileNames?.Any() != true)
                {
                    return;
                }

                ExportFilePath = _reportExportFileNames[0];
                ExportReport();
            }
        }

        public bool IsDrawResult
        {
            get => _isDrawResult;
            set
            {
                // The five drawing-mode properties are computed from these flags, so each flag
                // setter raises the ones it can affect.
                var changed = SetProperty(ref _isDrawResult, value);
                RaisePropertyChanged(nameof(SegmentationDrawingMode));
                RaisePropertyChanged(nameof(ClassificationDrawingMode));
                RaisePropertyChanged(nameof(TextDetectionDrawingMode));
                RaisePropertyChanged(nameof(ShapeExtractionDrawingMode));
                RaisePropertyChanged(nameof(ScriptDrawingMode));
            }
        }

        public bool IsDrawRectangle
        {
            get => _isDrawRectangle;
            set
            {
                var changed = SetProperty(ref _isDrawRectangle, value);
                RaisePropertyChanged(nameof(SegmentationDrawingMode));
                RaisePropertyChanged(nameof(ClassificationDrawingMode));
                RaisePropertyChanged(nameof(TextDetectionDrawingMode));
                RaisePropertyChanged(nameof(ShapeExtractionDrawingMode));
                RaisePropertyChanged(nameof(ScriptDrawingMode));
            }
        }

        public bool IsDrawBoundingBoxName
        {
            get => _isDrawBoundingBoxName;
            set
            {
                var changed = SetProperty(ref _isDrawBoundingBoxName, value);
                // Turning the name labels on or off forces rectangles on. The field is written
                // directly, so IsDrawRectangle's setter does not run and its change is raised by
                // hand.
                _isDrawRectangle = true;
                RaisePropertyChanged(nameof(IsDrawRectangle));
                RaisePropertyChanged(nameof(SegmentationDrawingMode));
                RaisePropertyChanged(nameof(ClassificationDrawingMode));
                RaisePropertyChanged(nameof(TextDetectionDrawingMode));
                RaisePropertyChanged(nameof(ShapeExtractionDrawingMode));
                RaisePropertyChanged(nameof(ScriptDrawingMode));
            }
        }

        public bool IsDrawHeatmap
        {
            get => _isDrawHeatmap;
            set
            {
                // Only the segmentation mode reads the heatmap flag, so only that mode is raised.
                SetProperty(ref _isDrawHeatmap, value);
                RaisePropertyChanged(nameof(SegmentationDrawingMode));
            }
        }

        public double HeatmapOpacity
        {
            get => _heatmapOpacity;
            set => SetProperty(ref _heatmapOpacity, value);
        }

        public bool IsDrawShape
        {
            get => _isDrawShape;
            set
            {
                // Only the shape-extraction mode reads this flag, so only that mode is raised.
                SetProperty(ref _isDrawShape, value);
                RaisePropertyChanged(nameof(ShapeExtractionDrawingMode));
            }
        }

        /// <summary>
        /// Rebuilt on every read from the five flags through TaskDrawingModeConverter. Nothing is
        /// cached, so these values stay current only because the flag setters raise their names.
        /// </summary>
        public SegmentationDrawingMode SegmentationDrawingMode =>
            new TaskDrawingModeConverter
            {
                IsDrawBoundingBoxName = IsDrawBoundingBoxName,
                IsDrawHeatmap = IsDrawHeatmap,
                IsDrawRectangle = IsDrawRectangle,
                IsDrawResult = IsDrawResult,
                IsDrawShape = IsDrawShape
            }.GetSegmentationDrawingMode();

        public ClassificationDrawingMode ClassificationDrawingMode =>
            new TaskDrawingModeConverter
            {
                IsDrawBoundingBoxName = IsDrawBoundingBoxName,
                IsDrawHeatmap = IsDrawHeatmap,
                IsDrawRectangle = IsDrawRectangle,
                IsDrawResult = IsDrawResult,
                IsDrawShape = IsDrawShape
            }.GetClassificationDrawingMode();

        public TextDetectionDrawingMode TextDetectionDrawingMode =>
            new TaskDrawingModeConverter
            {
                IsDrawBoundingBoxName = IsDrawBoundingBoxName,
                IsDrawHeatmap = IsDrawHeatmap,
                IsDrawRectangle = IsDrawRectangle,
                IsDrawResult = IsDrawResult,
                IsDrawShape = IsDrawShape
            }.GetTextDetectionDrawingMode();

        public ShapeExtractionDrawingMode ShapeExtractionDrawingMode =>
            new TaskDrawingModeConverter
            {
                IsDrawBoundingBoxName = IsDrawBoundingBoxName,
                IsDrawHeatmap = IsDrawHeatmap,
                IsDrawRectangle = IsDrawRectangle,
                IsDrawResult = IsDrawResult,
                IsDrawShape = IsDrawShape
            }.GetShapeExtractionDrawingMode();

        public ScriptDrawingMode ScriptDrawingMode =>
            new TaskDrawingModeConverter
            {
                IsDrawBoundingBoxName = IsDrawBoundingBoxName,
                IsDrawHeatmap = IsDrawHeatmap,
                IsDrawRectangle = IsDrawRectangle,
                IsDrawResult = IsDrawResult,
                IsDrawShape = IsDrawShape
            }.GetScriptDrawingMode();

        /// <summary>
        /// Devices offered for the default config, filled on first read inside a modal progress
        /// dialog: GPU device names first, then OpenVINO names not already listed. Later reads
        /// return the cached list. If the dialog does not end with OK, an error is shown and the
        /// page closes through the UI dispatcher.
        /// </summary>
        private IList<string> AvailableGPUDeviceNames
        {
            get
            {
                if (_availableDeviceNames is null)
                {
                    var progressParameter = new ProgressMessageParameter
                    {
                        Message = _resourceReader.GetValue<string>("FindingAvailableDevicesMessage"),
                        IsIndeterminate = true,
                        Cancellable = false,
                        Worker = (token, update) =>
                        {
                            _availableDeviceNames = GPUDeviceInformation.AvailableDevices.ToList();
                            var otherDevceNames = OpenVinoDeviceInfo.AvailableDeviceNames;
                            foreach (var otherDeviceName in otherDevceNames)
                            {
                                if (_availableDeviceNames.Contains(otherDeviceName) == false)
                                {
                                    _availableDeviceNames.Add(otherDeviceName);
                                }
                            }

                            return Task.CompletedTask;
                        },
                    };
                    var parameters = new DialogParameters();
                    parameters.Add("ProgressMessageParameter", progressParameter);
                    _dialogService.ShowDialog("ProgressMessageViewModel", parameters, result =>
                    {
                        if (result.Result == ButtonResult.OK)
                        {
                            return;
                        }

                        var dialogParameters = new DialogParameters();
                        dialogParameters.Add("MessageParameter", new MessageParameter
                        {
                            Message = _resourceReader.GetValue<string>("FindAvailableDevicesErrorMessage")
                        });
                        _dialogService.ShowDialog("MessageViewModel", dialogParameters, _ =>
                        {
                            _uiDispatcher.BeginInvoke(new Action(CloseContent));
                        });
                    });
                }

                return _availableDeviceNames;
            }
        }

        /// <summary>
        /// Exposes the runtime that ReloadRuntime loaded; ReloadRuntime raises this name each time
        /// it runs.
        /// </summary>
        public PredictRuntime LoadedPredictRuntime => _predictRuntime;

        public CaptureConfig CaptureConfig => AppConfig.CaptureConfig;

        public bool IsImagingDeviceMode
        {
            get => _imagingDeviceMode;
            set
            {
                var changed = SetProperty(ref _imagingDeviceMode, value);
                // The extra names are raised only when the mode turns on; turning it off raises
                // IsImagingDeviceMode alone.
                if (value)
                {
                    RaisePropertyChanged("CanEditInpectionSettings");
                    RaisePropertyChanged(nameof(CaptureConfig));
                }
            }
        }

        public bool UseScript
        {
            get => _useScript;
            set
            {
                var changed = SetProperty(ref _useScript, value);
                // Copies the flag onto the script task, then recomputes the hidden-name editor's
                // visibility from both script flags.
                if (TaskDataSet?.ScriptTask != null)
                {
                    TaskDataSet.ScriptTask.UseScript = value;
                }

                ChangeIsShowScriptHiddenNameEditorChanged();
            }
        }

        public bool UseFixedScript
        {
            get => _useFixedScript;
            set
            {
                var changed = SetProperty(ref _useFixedScript, value);
                // Writes into the selected fixed-script task. SelectedFixedScriptTask's setter
                // assigns this first, so the flag follows the selected task.
                SelectedFixedScriptTask.UseFixedScript = value;

                ChangeIsShowScriptHiddenNameEditorChanged();
            }
        }

        public bool IsShowScriptHiddenNameEditor
        {
            get => _isShowScriptHiddenNameEditor;
            set => SetProperty(ref _isShowScriptHiddenNameEditor, value);
        }

        public bool IsShowInspectionSetting
        {
            get
            {
                // These task types have an inspection settings editor. Any other type, or no
                // selected task, hides it.
                switch (SelectedTask?.Entity?.TaskType)
                {
                    case TaskType.Segmentation:
                    case TaskType.Classification:
                    case TaskType.TextDetection:
                    case TaskType.ShapeExtraction:
                    case TaskType.InputImage:
                    case TaskType.Script:
                    case TaskType.FixedScript:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool IsEnabledExportReportButton
        {
            get
            {
                // Enabled when some task other than the input image is pinned for display, or
                // otherwise when the selected task is not the input image. Example: with only
                // InputImage pinned and a Segmentation task selected, the result is true; with
                // nothing pinned and InputImage selected, it is false.
                if (Tasks == null)
                {
                    return false;
                }

                if (Tasks.Count(task => task.IsFixedDisplay && task.Entity.TaskType != TaskType.InputImage) == 0)
                {
                    if (_selectedTask != null)
                    {
                        return _selectedTask.Entity.TaskType != TaskType.InputImage;
                    }

                    return false;
                }

                return true;
            }
        }

        public bool IsEditable
        {
            get => _readOnly;
            set => SetProperty(ref _readOnly, value);
        }

        public IReadOnlyCollection<string> ScriptHiddenNames
        {
            get => _scriptHiddenNames;
            set => SetProperty(ref _scriptHiddenNames, value);
        }

        public IReadOnlyCollection<string> ScriptViewNames
        {
            get => _scriptViewNames;
            set => SetProperty(ref _scriptViewNames, value);
        }

        public IReadOnlyDictionary<string, Color> BoundingBoxColors
        {
            get => _boundingBoxColors;
            set => SetProperty(ref _boundingBoxColors, value);
        }

        public IReadOnlyCollection<FixedScriptTask> FixedScriptTasks
        {
            get => _fixedScriptTasks;
            set => SetProperty(ref _fixedScriptTasks, value);
        }

        public FixedScriptTask SelectedFixedScriptTask
        {
            get => _selectedFixedScriptTask;
            set
            {
                // Order matters here. The use flag is copied from the new task first. The
                // parameter view models are then rebuilt from its live parameters. Last, the
                // changed flag compares them with the saved copy, which must already hold this
                // task.
                var changed = SetProperty(ref _selectedFixedScriptTask, value);
                UseFixedScript = SelectedFixedScriptTask.UseFixedScript;
                ChangedSelectedFixedScriptTask();
                IsFixedParameterChanged = CheckFixedParameterChanged();
            }
        }

        public IReadOnlyCollection<FixedScriptParameterViewModel> FixedScriptParameterViewModels
        {
            get => _fixedScriptParameterViewModels;
            set => SetProperty(ref _fixedScriptParameterViewModels, value);
        }

        public bool IsFixedScriptEnable
        {
            get => _isFixedScriptEnable;
            private set => SetProperty(ref _isFixedScriptEnable, value);
        }

        public bool IsFixedParameterChanged
        {
            get => _isFixedParameterChanged;
            set => SetProperty(ref _isFixedParameterChanged, value);
        }

        public DelegateCommand MoveToEditDatasetViewCommand { get; }

        public DelegateCommand ImageFileNameFilterConfirmedCommand { get; }

        public DelegateCommand ImageCommentFilterConfirmedCommand { get; }

        public DelegateCommand ClearFilterCommand { get; set; }

        public DelegateCommand ReloadRuntimeCommand { get; }

        public DelegateCommand AppendRuntimeDeviceConfigCommand { get; }

        public DelegateCommand RemoveRuntimeDeviceConfigCommand { get; }

        public DelegateCommand RenameRuntimeDeviceConfigCommand { get; }

        public DelegateCommand ChangeFixedDisplayCommand { get; }

        public DelegateCommand RevaluateInspectionCommand { get; }

        public DelegateCommand RuntimeReportCommand { get; }

        public DelegateCommand CloseCommand { get; }

        public DelegateCommand<CodeTextEditor> ChangeUseScriptCommand { get; }

        public DelegateCommand ChangeUseFixedScriptCommand { get; }

        public DelegateCommand PrevItemChangedCommand { get; }

        public DelegateCommand NextItemChangedCommand { get; }
        public DelegateCommand CopyFilenameToClipBoardCommand { get; }

        public DelegateCommand<RoslynCodeEditor> LoadedEditorCommand { get; }

        public DelegateCommand<CodeTextEditor> SaveScriptCommand { get; }

        public DelegateCommand<CodeTextEditor> UpdateScriptCommand { get; }

        public DelegateCommand RevertFixedScriptParameterCommand { get; }

        public DelegateCommand SaveFixedScriptParameterCommand { get; }

        public DelegateCommand UpdateFixedScriptCommand { get; }

        private Dataset SelectedDataset
        {
            get => _selectedDataset;
            set
            {
                // Stored without change notification. The setter only rebuilds the group list,
                // which refilters images for the new dataset.
                _selectedDataset = value;
                ShowDatabaseImageGroups();
            }
        }

        public UserLevel UserLevel
        {
            get => _userLevel;
            set => SetProperty(ref _userLevel, value);
        }

        public EvaluateRuntimeContentViewModel(AppConfig appConfig, IDialogService dialogService, IResourceReader resourceReader, Dispatcher dispatcher)
        {
            AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            _uiDispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            // Both display texts also serve as marker values: the all-groups filter entry and the
            // name of the default device config.
            _allGroup = _resourceReader.GetValue<string>("GroupAll");
            _deviceDefaultConfigName = _resourceReader.GetValue<string>("GroupNone");

            MoveToEditDatasetViewCommand = new DelegateCommand(MoveToEditDatasetView, () => IsEditableDataset)
                .ObservesProperty(() => IsEditableDataset); // データセットが編集可能でない場合は、データセット編集viewに遷移しない

            ImageFileNameFilterConfirmedCommand = new DelegateCommand(ConfirmFitlerImageFileName);
            ImageCommentFilterConfirmedCommand = new DelegateCommand(ConfirmFitlerImageComment);
            ClearFilterCommand = new DelegateCommand(ClearFilter);
            ReloadRuntimeCommand = new DelegateCommand(ReloadRuntime);
            AppendRuntimeDeviceConfigCommand = new DelegateCommand(AppendRuntimeDeviceConfig);
            RemoveRuntimeDeviceConfigCommand = new DelegateCommand(RemoveRuntimeDeviceConfig);
            // The default config has no stored entry to rename, so the command is disabled while
            // it is selected.
            RenameRuntimeDeviceConfigCommand = new DelegateCommand(RenameRuntimeDeviceConfig, () => SelectedRuntimeDeviceConfigName != _deviceDefaultConfigName)
                .ObservesProperty(() => SelectedRuntimeDeviceConfigName);
            ChangeFixedDisplayCommand = new DelegateCommand(ChangeFixedDisplay);
            RevaluateInspectionCommand = new DelegateCommand(RevaluateInspection);
            RuntimeReportCommand = new DelegateCommand(ExportReport);
            CloseCommand = new DelegateCommand(CloseContent);
            ChangeUseScriptCommand = new DelegateCommand<CodeTextEditor>(ChangeUseScript);
            ChangeUseFixedScriptCommand = new DelegateCommand(ChangeUseFixedScript);
            UpdateScriptCommand = new DelegateCommand<CodeTextEditor>(UpdateScript);
            PrevItemChangedCommand = new DelegateCommand(PrevItemChanged);
            NextItemChangedCommand = new DelegateCommand(NextItemChanged);
            CopyFilenameToClipBoardCommand = new DelegateCommand(CopyFilenameToClipBoard);
            LoadedEditorCommand = new DelegateCommand<RoslynCodeEditor>(LoadedEditor);
            SaveScriptCommand = new DelegateCommand<CodeTextEditor>(SaveScript);
            RevertFixedScriptParameterCommand = new DelegateCommand(RevertFixedScriptParameter);
            SaveFixedScriptParameterCommand = new DelegateCommand(SaveFixedScriptParameter);
            UpdateFixedScriptCommand = new DelegateCommand(UpdateFixedScript);

            UserLevel = AppConfig.UserLevel;

            _roslynHost = new CustomRoslynHost();

            _scriptViewNames = new List<string>();
            _scriptHiddenNames = new List<string>();
            _fixedScriptParameterPropertyDictionaryStore = new Dictionary<FixedScriptTask, Dictionary<string, string>>();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext == null) throw new ArgumentNullException(nameof(navigationContext));

            // Coming back from the dataset edit view keeps all state; the callback that sends this
            // flag also refilters the images.
            if (navigationContext.Parameters.ContainsKey(IsBackNavigateParameter) == true && navigationContext.Parameters.GetValue<bool>(IsBackNavigateParameter))
            {
                return;
            }

            // Every other navigation sets up the page again from its parameters, and the steps
            // below depend on running in this order.
            IsImagingDeviceMode = false;
            _selectedProject = navigationContext.Parameters.GetValue<Project>("SelectedProject");
            _selectedWorkspace = AppConfig.CurrentWorkspace;
            _regionManager = navigationContext.Parameters.GetValue<IRegionManager>("RegionManager");
            TaskDataSet = navigationContext.Parameters.GetValue<TaskDataSet>("TaskDataSet");
            // Tasks that use a difference image get their template path from the project before
            // any runtime is built from them.
            foreach (var task in TaskDataSet.Tasks)
            {
                if (task.UseDifference)
                {
                    task.DifferenceTemplateImageFilePath = _selectedProject.GetTaskDifferenceTemplateImageFilePath(task.Name);
                }
            }

            // In the same way, tasks whose mask processor is a MaskFixedProcessor get their
            // template path from the project.
            foreach (var task in TaskDataSet.Tasks)
            {
                if (task.MaskProcessor is MaskFixedProcessor)
                {
                    task.FixedMaskTemplateImageFilePath = _selectedProject.GetTaskFixedMaskTemplateImageFilePath(task.Name);
                }
            }

            SetColor();
            // The script path must be set before LoadedEditor opens the script and before the
            // runtime is built.
            TaskDataSet.ScriptTask.ScriptPath = _selectedProject.GetScriptInspectionFilePath(TaskDataSet.ScriptTask.Name);
            // Fixed-script tasks and training histories must be ready before ReloadRuntime, which
            // builds the runtime from TaskDataSet and the histories.
            LoadFixedScriptTasks();
            _taskTrainingHistories = _selectedProject.TrainingManager.FindTrainingHistoriesForRuntime(TaskDataSet);
            _closeAction = navigationContext.Parameters.GetValue<Action>(CloseActionParameter);
            // A null stored name means the default config. ReloadRuntime reads this name to decide
            // which devices to use.
            UseRuntimeDeviceConfigName = TaskDataSet.UseRuntimeDeviceConfigName ?? _deviceDefaultConfigName;
            ReloadRuntime();
            DatasetNames = _selectedWorkspace.Datasets.Select(dataset => dataset.Name).ToList();
            var islockedDataset = navigationContext.Parameters.GetValue<bool>(IsLockedDatasetParameter);
            // _prevDatasetName must be set before DatasetName, because that setter uses it to
            // decide whether to take a lock. Setting DatasetName also filters the images and
            // selects the first one, which predicts with the runtime just loaded.
            _prevDatasetName = islockedDataset ? _selectedProject.DatasetName : "";
            IsEditable = navigationContext.Parameters.GetValue<bool>(IsEditableParameter);
            DatasetName = _selectedProject.DatasetName;
            // Goes through the setter, so the script task's flag and the hidden-name editor's
            // visibility are set as well.
            UseScript = TaskDataSet.ScriptTask?.UseScript ?? false;
            ShowTasks();
            // Builds the config name list and selects the stored in-use config, which builds the
            // per-task device tree.
            SetRuntimeDeviceConfig();
            ShowTargetImages();
            var time = DateTime.Now;
            // Default report name: 'report', then the dataset name made file-safe, then an
            // underscore followed by the current four-digit year and the two-digit month and day
            // with no separators.
            InitialReportExportFileName = "report" + FileUtils.ToValidFileName(DatasetName) + string.Format(CultureInfo.InvariantCulture, "_{0:D2}{1:D2}{2:D2}", time.Year, time.Month, time.Day);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance for every navigation to the view. The
            // back navigation from the dataset edit view relies on this to find the state kept
            // here.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // The runtime and the lock stay held; CloseContent or Dispose releases them.
            IsImagingDeviceMode = false;
        }

        private void MoveToEditDatasetView()
        {
            // The edit view gets the dataset and a callback for coming back. The callback
            // navigates back with IsBackNavigate so OnNavigatedTo keeps the state, then refilters
            // so images added, removed or edited in the dataset show up.
            var parameters = new NavigationParameters();
            parameters.Add("SelectedDataset", SelectedDataset);
            parameters.Add(CloseActionParameter, new Action(() =>
            {
                var datasetParameters = new NavigationParameters();
                datasetParameters.Add(IsBackNavigateParameter, true);
                // データセット編集Viewの戻るを押した際に、データセット編集Viewの位置で画像評価Viewに戻る
                _regionManager.RequestNavigate(RegionNames.EvaluateRuntimeContent, nameof(EvaluateRuntimeContentViewModel), datasetParameters);
                ShowFilteredImages();
            }));
            _regionManager.RequestNavigate(RegionNames.EvaluateRuntimeContent, "EditDatasetView", parameters);
        }

        private void ShowFilteredImages()
        {
            // The all-groups entry is passed as null. Every other entry, including the empty first
            // one, is passed as chosen.
            var filteredImages = SelectedDataset.FindImagesByFilter(ImageFileNameFilter, ImageCommentFilter, ImageGroupNameFilter == _allGroup ? null : ImageGroupNameFilter, IsImageFileNameFilterCaseSensitive);
            FilteredImages = filteredImages;
            // FilteredImageCount counts the matches and ImageCount counts the whole dataset, so
            // the view can show, for example, 12 of 40.
            FilteredImageCount = FilteredImages.Count;
            ImageCount = SelectedDataset.ImageCount;

            // 選択イメージがnullなら、表示対象のイメージを選択している状態にする
            if (SelectedImage != null)
            {
                // The selection is kept when an image with the same file name still passes.
                // Otherwise it falls back to the first match, or to none when nothing passes. With
                // no selection yet, the first match is picked. Each new non-null selection runs a
                // prediction through the SelectedImage setter.
                if (FilteredImages.Any())
                {
                    SelectedImage = FilteredImages.FirstOrDefault(image => image.FileName == SelectedImage.FileName);
                    if (SelectedImage != null)
                    {
                        return;
                    }

                    SelectedImage = FilteredImages[0];
                }
                else
                {
                    SelectedImage = null;
                }
            }
            else
            {
                if (FilteredImages.Any())
                {
                    SelectedImage = FilteredImages[0];
                }
            }
        }

        private void ShowDatabaseImageGroups()
        {
            var databaseImageGroups = new List<string>();
            // Entries come in this order: an empty entry, then the dataset's group names, then the
            // all-groups entry. Example: groups A and B give '', 'A', 'B' and the all-groups text.
            databaseImageGroups.Add("");

            if (SelectedDataset != null)
            {
                databaseImageGroups.AddRange(SelectedDataset.ImageGroups.Select(group => group.Name));
            }

            databaseImageGroups.Add(_allGroup);
            ImageGroupNames = databaseImageGroups;
            // Resets the group filter to the empty entry; that setter then refilters the images.
            ImageGroupNameFilter = "";
        }

        private void ConfirmFitlerImageFileName()
        {
            // Only confirmed, non-empty text goes into the history that later supplies the
            // suggestions.
            if (string.IsNullOrEmpty(ImageFileNameFilter) == false)
            {
                AppConfig.ImageFileNameFilterHistory.Register(ImageFileNameFilter);
            }
        }

        private void ConfirmFitlerImageComment()
        {
            if (string.IsNullOrEmpty(ImageCommentFilter) == false)
            {
                AppConfig.ImageCommentFilterHistory.Register(ImageCommentFilter);
            }
        }

        private void ClearFilter()
        {
            // Each assignment refilters through its setter, so clearing runs the filter three
            // times.
            ImageFileNameFilter = "";
            ImageCommentFilter = "";
            ImageGroupNameFilter = "";
        }

        private void ShowTasks()
        {
            // Tasks are listed in this order: every non-script task of the set, then one parent
            // entry for the script task when it is in use, then one entry for each fixed-script
            // task in use. The script and fixed-script entries are TaskData objects made here only
            // to carry a name, type and inspector into the list.
            var taskList = new List<TaskViewModel>();
            if (TaskDataSet != null)
            {
                taskList.AddRange(TaskDataSet
                    .Tasks.Where(task => task.TaskType != TaskType.Script)
                    .Select(task => new TaskViewModel(task)));

                if (TaskDataSet.ScriptTask?.UseScript == true)
                {
                    var scriptParentTask = new TaskData()
                    {
                        Name = TaskDataSet.ScriptTask.Name,
                        TaskType = TaskType.Script,
                        TaskInspector = TaskDataSet.ScriptTask.Inspector,
                    };

                    taskList
                        .Add(new TaskViewModel(scriptParentTask));
                }

                taskList.AddRange(TaskDataSet
                    .FixedScriptTasks
                    .Where(fixedScriptTask => fixedScriptTask.UseFixedScript)
                    .Select(fixedScriptTask => new TaskData()
                    {
                        Name = fixedScriptTask.Name,
                        TaskType = TaskType.FixedScript,
                        TaskInspector = fixedScriptTask.Inspector,
                    })
                    .Select(fixedScriptTaskData => new TaskViewModel(fixedScriptTaskData)));
            }

            Tasks = taskList;
        }

        private void ChangeFixedDisplay()
        {
            // Clears the field without notification. The results are assigned again through the
            // setter below once there is both an output and a selected task.
            _predictionTaskResults = null;
            TaskPredictTime = NoValueText;

            if (_predicOutput == null || SelectedTask == null)
            {
                return;
            }

            var targetOutputs = new List<ITaskOutput>();
            // Outputs of the other pinned tasks come first, in the output's order, and the
            // selected task's output is added last. Example: with A pinned, B selected and C not
            // pinned, the outputs are A then B, and TaskPredictTime shows B's time.
            var addTaskNames = Tasks.Where(task => task.IsFixedDisplay && task.Name != SelectedTask.Name).Select(data => data.Name).ToList();
            if (addTaskNames?.Any() == true)
            {
                var addOutputs = _predicOutput.TaskOutputs.Where(output => addTaskNames.Contains(output.Name)).ToList();
                targetOutputs.AddRange(addOutputs);
            }

            var predictResultTaskOutput = _predicOutput.TaskOutputs.FirstOrDefault(task => task.Name == SelectedTask.Name);
            if (predictResultTaskOutput != null)
            {
                targetOutputs.Add(predictResultTaskOutput);
                var processingTime = predictResultTaskOutput.EndTime - predictResultTaskOutput.StartTime;
                // Whole milliseconds, cut off rather than rounded: an output that took 12.9 ms
                // shows '12'.
                TaskPredictTime = ((int)processingTime.TotalMilliseconds).ToString(CultureInfo.CurrentCulture);
            }

            if (targetOutputs.Any())
            {
                // The chosen outputs are wrapped in a new prediction result and revaluated, and
                // only then assigned to PredictionTaskResults, so the view gets them after
                // Revaluate has run.
                var predictionResult = new Belsarel.Rennemex.Runtime.Core.PredictionResult(new PredictOutput { TaskOutputs = targetOutputs });
                Revaluate(predictionResult.Tasks);
                PredictionTaskResults = predictionResult.Tasks;

                // Script results can carry names that ScriptViewNames does not have yet. Those
                // names are added in blob, point, line order, so every drawn name also appears in
                // the name list.
                foreach (var task in PredictionTaskResults.Where(task => task.TaskType == Belsarel.Rennemex.Runtime.TaskType.Script))
                {
                    if (task is IScriptTaskResult scriptTaskResult)
                    {
                        var nameList = ScriptViewNames.ToList();
                        // 表示の洩れが無いよう表示対象リストに無くて結果リストにあるものを表示対象リストに入れておく
                        var blobLossNameList = scriptTaskResult.BlobsDictionary.Keys.Where(name => nameList.Contains(name) == false).ToList();
                        if (blobLossNameList.Any())
                        {
                            nameList.AddRange(blobLossNameList);
                        }
                        var pointLossNameList = scriptTaskResult.PointPairsDictionary.Keys.Where(name => nameList.Contains(name) == false).ToList();
                        if (pointLossNameList.Any())
                        {
                            nameList.AddRange(pointLossNameList);
                        }
                        var lineLossNameList = scriptTaskResult.LinePairsDictionary.Keys.Where(name => nameList.Contains(name) == false).ToList();
                        if (lineLossNameList.Any())
                        {
                            nameList.AddRange(lineLossNameList);
                        }

                        // Names are only ever added, so a changed count means new names. Only then
                        // is the list replaced, which avoids a change notification for every
                        // image.
                        if (ScriptViewNames.Count != nameList.Count)
                        {
                            this.ScriptViewNames = nameList;
                        }
                    }
                }
            }
            else
            {
                // An empty list, unlike null, tells the view there is nothing to draw for this
                // task.
                PredictionTaskResults = new List<IPredictionTaskResult>();
            }

            RaisePropertyChanged(nameof(TaskDataSet));
        }

        private void RevaluateInspection()
        {
            // Runs the full load and prediction again for the current image, for example after
            // inspection settings have changed.
            if (SelectedImage != null)
            {
                ShowSelectedImage(SelectedImage);
            }
        }

        private void Revaluate(IReadOnlyCollection<IPredictionTaskResult> taskResults)
        {
            // Each result recomputes itself through Revaluate. With null or no results the loop is
            // skipped, but the inspection output and the region flag are still refreshed.
            if (taskResults != null)
            {
                if (taskResults.Any())
                {
                    foreach (var taskResult in taskResults)
                    {
                        taskResult.Revaluate();
                    }
                }
            }

            ShowInspectionOutput();
            RaisePropertyChanged(nameof(HasPredictionTaskResultRegion));
        }

        private void ShowInspectionSetting()
        {
            if (SelectedTask == null)
            {
                return;
            }

            // Points the inspection editor region at the selected task's inspector and data; this
            // navigation happens on every task change.
            var parameters = new NavigationParameters();
            parameters.Add("TaskInspector", SelectedTask.Entity.TaskInspector);
            parameters.Add("TaskData", SelectedTask.Entity);
            parameters.Add("ContentSize", EditTaskInspectionItemsContentSizeType.Default);

            _regionManager.RequestNavigate(RegionNames.EditTaskInspectionsContent, "EditTaskInspectionItemsContentView", parameters);
        }

        private void ShowInspectionOutput()
        {
            // Cleared first, so that with no task or no output the view shows nothing instead of
            // the previous task's output.
            ITaskInspectionOutput myTaskInspectionOutput = null;
            TaskInspectionOutput = myTaskInspectionOutput;

            if (SelectedTask == null)
            {
                return;
            }

            if (_predicOutput == null)
            {
                return;
            }
            // Outputs are matched to the task by name; a task with no output leaves the property
            // null.
            var predictResultTaskOutput = _predicOutput.TaskOutputs.FirstOrDefault(taskOutput => taskOutput.Name == SelectedTask.Name);
            TaskInspectionOutput = null;
            // The property is already null from the top of the method, so assigning the found
            // output always raises a change, even when it is the same object shown before.
            TaskInspectionOutput = predictResultTaskOutput?.InspectionOutput;
        }

        private void SetRuntimeDeviceConfig()
        {
            var runtimeDeviceConfigNames = new List<string>();
            // The default config name always comes first, followed by the stored configs in their
            // order.
            runtimeDeviceConfigNames.Add(_deviceDefaultConfigName);
            if (TaskDataSet != null)
            {
                foreach (var config in TaskDataSet.RuntimeDeviceConfigs)
                {
                    runtimeDeviceConfigNames.Add(config.Name);
                }
            }

            RuntimeDeviceConfigNames = runtimeDeviceConfigNames;
            // Selecting through the setter rebuilds the device tree. The stored in-use name is
            // selected, or the default when none is stored.
            SelectedRuntimeDeviceConfigName = TaskDataSet.UseRuntimeDeviceConfigName ?? _deviceDefaultConfigName;
        }

        private void ChangeSelectedRuntimeDeviceConfig()
        {
            // The default config is created anew on each selection and is not added to
            // TaskDataSet. A name that matches no stored config gets a new config with default
            // values under that name, and that config is added.
            var useDefaultConfig = SelectedRuntimeDeviceConfigName == _deviceDefaultConfigName;
            if (useDefaultConfig)
            {
                _selectedRuntimeDeviceConfig = RuntimeDeviceConfig.CreateDefaultConfig(TaskDataSet, _deviceDefaultConfigName);
            }
            else
            {
                _selectedRuntimeDeviceConfig = TaskDataSet.RuntimeDeviceConfigs.FirstOrDefault(targetConfig => targetConfig.Name == SelectedRuntimeDeviceConfigName);
                if (_selectedRuntimeDeviceConfig == null)
                {
                    _selectedRuntimeDeviceConfig = RuntimeDeviceConfig.CreateDefaultConfig(TaskDataSet, SelectedRuntimeDeviceConfigName);
                    TaskDataSet.RuntimeDeviceConfigs.Add(_selectedRuntimeDeviceConfig);
                }
            }

            // Keeps the parallel flag shown in step with the selected config.
            IsParallelPredictTasks = _selectedRuntimeDeviceConfig.IsParallelPredictTasks;

            var runtimeDeviceTaskConfigs = new List<RuntimeDeviceTaskConfigViewModel>();
            // Walks the task hierarchy group by group. Each task that has an entry in the selected
            // config gets a fresh view model.
            var dictionary = TaskDataSet.GetHierarchyTaskDictionary();

            foreach (var key in dictionary.Keys)
            {
                foreach (var task in dictionary[key])
                {
                    var taskConfig = _selectedRuntimeDeviceConfig.TaskConfigs.FirstOrDefault(target => target.TaskName == task.Name);
                    if (taskConfig != null)
                    {
                        // runtimeDeviceTaskConfigViewModelは流用しない
                        var taskData = TaskDataSet.Tasks.First(data => data.Name == taskConfig.TaskName);
                        var runtimeDeviceTaskConfigViewModel = new RuntimeDeviceTaskConfigViewModel(taskData, taskConfig);

                        IList<string> deviceNames = null;
                        // The default config offers the devices found on this machine, which can
                        // run the device search dialog the first time. A named config offers a
                        // fixed list of device and key combinations.
                        if (SelectedRuntimeDeviceConfigName == _deviceDefaultConfigName)
                        {
                            deviceNames = AvailableGPUDeviceNames;
                        }
                        else
                        {
                            deviceNames = new List<string>
                            {
                                DeviceType.CPU + "/" + CPUDevice.KeyCPU,
                                DeviceType.CPU + "/" + CPUDevice.KeyGNA,
                                DeviceType.CPU + "/" + CPUDevice.KeyMKL,
                                DeviceType.CPU + "/" + CPUDevice.KeyAuto,
                                DeviceType.File.ToString(),
                                DeviceType.OpenVINO + "/" + CPUDevice.KeyCPU,
                                DeviceType.CUDA + "/" + CPUDevice.KeyCPU,
                                DeviceType.CUDA + "/" + CPUDevice.KeyGNA,
                                DeviceType.CUDA + "/" + CPUDevice.KeyMKL,
                                DeviceType.CUDA + "/" + CPUDevice.KeyAuto,
                            };
                        }

                        // エクスポートからCUDAを除外
                        var dllExtension = Path.GetExtension(".dll");
                        // Path.GetExtension(".dll") returns ".dll". CUDA and OpenVINO entries are
                        // kept only for segmentation or classification tasks whose file-safe name
                        // plus .dll exists in the runtime directory. Example: a text-detection
                        // task loses them, and a classification task keeps them only when its DLL
                        // is there.
                        var dllName = FileUtils.ToValidFileName(taskData.Name) + dllExtension;
                        var dllPath = Path.Combine(_selectedProject.RuntimeDirectoryPath, dllName);
                        if ((taskData.TaskType != TaskType.Segmentation && taskData.TaskType != TaskType.Classification) || File.Exists(dllPath) == false)
                        {
                            deviceNames = deviceNames.Where(deviceName => deviceName.Contains(DeviceType.CUDA.ToString(), StringComparison.OrdinalIgnoreCase) == false && deviceName.Contains(DeviceType.OpenVINO.ToString(), StringComparison.OrdinalIgnoreCase) == false).ToList();
                        }

                        // Copied, so each task view model gets its own list.
                        runtimeDeviceTaskConfigViewModel.AvailableDeviceNames = deviceNames.ToList();

                        // A child is attached under the view model of its parent task, found by
                        // searching the whole tree built so far. A task whose parent has not been
                        // added yet, or has no config entry, goes to the top level. The hierarchy
                        // dictionary must therefore list parents before their children.
                        var parentConfig = FindRuntimeDeviceTaskConfigViewModelByName(task.ParentTaskName, runtimeDeviceTaskConfigs);
                        if (parentConfig != null)
                        {
                            parentConfig.Children.Add(runtimeDeviceTaskConfigViewModel);
                        }
                        else
                        {
                            runtimeDeviceTaskConfigs.Add(runtimeDeviceTaskConfigViewModel);
                        }
                    }
                }
            }

            RuntimeDeviceTaskConfigs = runtimeDeviceTaskConfigs;
        }

        private RuntimeDeviceTaskConfigViewModel FindRuntimeDeviceTaskConfigViewModelByName(string name, IList<RuntimeDeviceTaskConfigViewModel> configs)
        {
            // Depth-first search: each node is checked before its children and the first match
            // wins. Returns null when no node has the name.
            foreach (var config in configs)
            {
                if (config.Entity.Name == name)
                {
                    return config;
                }

                if (config.Children.Any() == false)
                {
                    continue;
                }

                var childConfig = FindRuntimeDeviceTaskConfigViewModelByName(name, config.Children);
                if (childConfig != null)
                {
                    return childConfig;
                }
            }

            return null;
        }

        private void ReloadRuntime()
        {
            RuntimeDeviceConfig forceUseConfig = null;
            // The default config is recorded as null. A named config is recorded by name. If any
            // of its task devices is not in the detected device list, the user is told and this
            // one load uses a fresh default config instead, while the recorded name stays.
            if (UseRuntimeDeviceConfigName == _deviceDefaultConfigName)
            {
                TaskDataSet.UseRuntimeDeviceConfigName = null;
            }
            else
            {
                TaskDataSet.UseRuntimeDeviceConfigName = UseRuntimeDeviceConfigName;
                var selectRuntimeDeviceConfig = TaskDataSet.RuntimeDeviceConfigs.First(targetConfig => targetConfig.Name == TaskDataSet.UseRuntimeDeviceConfigName);
                // This read can start the device search dialog the first time. First requires the
                // recorded name to be in RuntimeDeviceConfigs; remove and rename keep
                // UseRuntimeDeviceConfigName in step with that list.
                var containsNotSelectableDevices = selectRuntimeDeviceConfig.TaskConfigs.Any(taskConfig => AvailableGPUDeviceNames.Contains(taskConfig.DeviceName) == false);
                if (containsNotSelectableDevices)
                {
                    var dialogParameters = new DialogParameters();
                    dialogParameters.Add("MessageParameter", new MessageParameter
                    {
                        Message = _resourceReader.GetValue<string>("NotAvailableDevicesMessage")
                    });
                    _dialogService.ShowDialog("MessageViewModel", dialogParameters, result =>
                    {

                    });

                    forceUseConfig = RuntimeDeviceConfig.CreateDefaultConfig(TaskDataSet, string.Empty);
                }
            }

            // The runtime is rebuilt inside a modal progress dialog. The old runtime is disposed
            // before the new one is created, and the new one is initialized from the project's
            // runtime directory before the dialog closes.
            var progressParameter = new ProgressMessageParameter
            {
                Message = _resourceReader.GetValue<string>("ReloadRuntimeLoadingMessage"),
                IsIndeterminate = true,
                Cancellable = false,
                Worker = (token, update) =>
                {
                    var predictRuntimeCreator = new PredictRuntimeCreator(_selectedProject, TaskDataSet, _taskTrainingHistories, GetTargetImageChannel(), AppConfig.RealPythonPath);
                    _predictRuntime?.Dispose();
                    _predictRuntime = predictRuntimeCreator.Create(forceUseConfig);
                    // The CUDA compatibility check shows UI, so the worker runs it through the UI
                    // dispatcher.
                    if (predictRuntimeCreator.UseCuda)
                    {
                        _uiDispatcher.Invoke(() => CudaCompatibilityChecker.Check(_resourceReader, true));
                    }

                    // The runtime directory is passed on with a trailing backslash added.
                    _predictRuntime.Initialize(_selectedProject.RuntimeDirectoryPath + "\\", "", null, typeof(ScriptParameter));
                    return Task.CompletedTask;
                },
            };
            var parameters = new DialogParameters();
            parameters.Add("ProgressMessageParameter", progressParameter);
            _dialogService.ShowDialog("ProgressMessageViewModel", parameters, result =>
            {
                // Any result other than OK is reported as a load error.
                if (result.Result == ButtonResult.OK)
                {
                    return;
                }

                var dialogParameters = new DialogParameters();
                dialogParameters.Add("MessageParameter", new MessageParameter
                {
                    Message = _resourceReader.GetValue<string>("LoadRuntimeErrorMessage"),
                });
                _dialogService.ShowDialog("MessageViewModel", dialogParameters, _ => { });
            });
            // The live camera viewer predicts with the runtime just loaded.
            RaisePropertyChanged(nameof(LoadedPredictRuntime));
        }

        private void AppendRuntimeDeviceConfig()
        {
            // The dialog is given the names already in use. On OK a config with default values and
            // the new name is stored, the list is rebuilt and the new config is selected.
            // SetRuntimeDeviceConfig first selects the in-use config again, and the last
            // assignment then moves the selection to the new one.
            var dialogParameters = new DialogParameters();
            dialogParameters.Add(AppendRuntimeDeviceConfigViewModel.UsedNamesParameter, RuntimeDeviceConfigNames);
            _dialogService.ShowDialog("ConfigNameInputViewModel", dialogParameters, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    var appendConfig = RuntimeDeviceConfig.CreateDefaultConfig(TaskDataSet, result.Parameters.GetValue<string>("NameParameter"));
                    TaskDataSet.RuntimeDeviceConfigs.Add(appendConfig);
                    SetRuntimeDeviceConfig();
                    SelectedRuntimeDeviceConfigName = appendConfig.Name;
                }
            });
        }

        private void RemoveRuntimeDeviceConfig()
        {
            var dialogParameters = new DialogParameters();
            // Asks for confirmation, with the config name filled into the resource message.
            dialogParameters.Add("MessageParameter", new MessageParameter
            {
                Message = string.Format(CultureInfo.CurrentCulture, _resourceReader.GetValue<string>("RemoveRuntimeDeviceConfigMessage"), SelectedRuntimeDeviceConfigName),
                MessageStyle = MessageStyle.YesNo
            });
            _dialogService.ShowDialog("MessageViewModel", dialogParameters, result =>
            {
                if (result.Result != ButtonResult.Yes)
                {
                    return;
                }

                // When the default name is selected, no stored config matches and nothing is
                // removed.
                var targetConfig = TaskDataSet.RuntimeDeviceConfigs.FirstOrDefault(config => config.Name == SelectedRuntimeDeviceConfigName);
                if (targetConfig != null)
                {
                    TaskDataSet.RuntimeDeviceConfigs.Remove(targetConfig);
                }

                // Removing the config in use, stored or chosen, makes the next reload fall back
                // to the default config.
                var removedName = SelectedRuntimeDeviceConfigName;
                if (TaskDataSet.UseRuntimeDeviceConfigName == removedName)
                {
                    TaskDataSet.UseRuntimeDeviceConfigName = null;
                }

                // The rebuild selects the stored in-use config or the default, so the removed name
                // is no longer selected.
                SetRuntimeDeviceConfig();
                if (UseRuntimeDeviceConfigName == removedName)
                {
                    UseRuntimeDeviceConfigName = _deviceDefaultConfigName;
                }
            });
        }

        private void RenameRuntimeDeviceConfig()
        {
            var dialogParameters = new DialogParameters();
            // The rename dialog gets the current name and the names in use; on OK the stored
            // config is renamed in place.
            dialogParameters.Add(RenameRuntimeDeviceConfigViewModel.NameParameter, SelectedRuntimeDeviceConfigName);
            dialogParameters.Add(RenameRuntimeDeviceConfigViewModel.UsedNamesParameter, RuntimeDeviceConfigNames);
            _dialogService.ShowDialog(nameof(Views.RenameRuntimeDeviceConfigView), dialogParameters, result =>
            {
                if (result.Result != ButtonResult.OK)
                {
                    return;
                }

                var targetConfig = TaskDataSet.RuntimeDeviceConfigs.First(target => target.Name == SelectedRuntimeDeviceConfigName);
                var oldName = targetConfig.Name;
                targetConfig.Name = result.Parameters.GetValue<string>("NameParameter");
                // The in-use name, stored or chosen, follows the renamed config.
                if (TaskDataSet.UseRuntimeDeviceConfigName == oldName)
                {
                    TaskDataSet.UseRuntimeDeviceConfigName = targetConfig.Name;
                }

                // The rebuild selects the in-use name, so the renamed config is selected again
                // explicitly afterwards.
                SetRuntimeDeviceConfig();
                if (UseRuntimeDeviceConfigName == oldName)
                {
                    UseRuntimeDeviceConfigName = targetConfig.Name;
                }

                SelectedRuntimeDeviceConfigName = targetConfig.Name;
            });
        }

        private void ShowTargetImages()
        {
            // Sets up the runtime export save dialog. A previous export path supplies the folder
            // and the file name, with the runtime extension removed wherever it occurs, ignoring
            // case. With no previous export the folder is left unset and the project name, made
            // file-safe, is offered.
            var diretoryHasDataset = string.IsNullOrEmpty(TaskDataSet.ExportRuntimeFilePath) == false;
            if (diretoryHasDataset)
            {
                InitialRuntimeDirectoryPath = Path.GetDirectoryName(TaskDataSet.ExportRuntimeFilePath);
                InitialRuntimeFileName = Path.GetFileName(TaskDataSet.ExportRuntimeFilePath);
                InitialRuntimeFileName = InitialRuntimeFileName.Replace(PredictRuntime.Extension, "", StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                InitialRuntimeDirectoryPath = null;
                InitialRuntimeFileName = FileUtils.ToValidFileName(_selectedProject.Name);
            }

            // File dialog filter in the usual description|pattern form, built from
            // PredictRuntime.Extension.
            RuntimeFileFilter = $"RuntimeFile(*{PredictRuntime.Extension})|*{PredictRuntime.Extension}";
        }

        /// <summary>
        /// An async void method started from the SelectedImage setter and several commands. It
        /// loads the image, shows it, clears old timings and results, predicts on a thread-pool
        /// thread and then rebuilds the shown results. ConfigureAwait(true) brings each step after
        /// an await back to the UI thread, where the bound properties are set.
        /// </summary>
        private async void ShowSelectedImage(DatabaseImage databaseImage)
        {
            if (databaseImage == null)
            {
                return;
            }

            try
            {
                // Calls that arrive at the same time wait here; each later call predicts its own
                // image after the earlier one finishes.
                await _asyncLock.WaitAsync().ConfigureAwait(true);

                IImage targetImage = null;
                try
                {
                    IsProcessing = true;
                    targetImage = databaseImage.LoadImage();
                    OriginalImage = BitmapSourceConverter.ToBitmapSource(targetImage);
                    // 前回表示画像の不要データを非表示にしておく
                    {
                        TotalPredictTime = "---";
                        TaskPredictTime = "---";
                        PredictionTaskResults = null;
                        await Task.Run(() =>
                        {
                            // With no runtime loaded the output is null, and the times stay '---'.
                            _predicOutput = _predictRuntime?.Predict(targetImage, null);
                        }).ConfigureAwait(true);
                        if (_predicOutput != null)
                        {
                            // Total time in whole milliseconds, cut off the same way as the task
                            // time.
                            TotalPredictTime = ((int)(_predicOutput.EndTime - _predicOutput.StartTime).TotalMilliseconds).ToString(CultureInfo.CurrentCulture);
                        }
                        // When there are outputs, ChangeFixedDisplay already ends by refreshing
                        // the inspection output through Revaluate; the next call covers the other
                        // paths.
                        ChangeFixedDisplay();
                        ShowInspectionOutput();
                    }
                }
                catch (Exception ex)
                {
                    // A failed load or prediction clears the output so later task changes show
                    // nothing. A script compile error adds its message as the detail text.
                    LogManager.Logger.Warning("対象画像推論異常。", ex);
                    _predicOutput = null;
                    DialogParameters dialogParameters = new DialogParameters();
                    dialogParameters.Add("MessageParameter", new MessageParameter
                    {
                        Message = _resourceReader.GetValue<string>("ImageEvaluateErrorMessage"),
                        MessageDetail = ex is Microsoft.CodeAnalysis.Scripting.CompilationErrorException
                            ? $"{_resourceReader.GetValue<string>("ScriptCompileErrorText")}{ex.Message}"
                            : null,
                    });
                    _dialogService.ShowDialog("MessageViewModel", dialogParameters, result => { });
                }
                finally
                {
                    // The source image is disposed in every case; OriginalImage keeps the
                    // BitmapSource made from it.
                    IsProcessing = false;
                    targetImage?.Dispose();
                }
            }
            finally
            {
                _asyncLock.Release();
            }
        }

        private void ExportReport()
        {
            // Nothing happens when no image passes the filters.
            if (_filteredImages.Count == 0)
            {
                return;
            }

            // Outputs are collected in the same order as _filteredImages, one per image; with no
            // runtime, null entries are added.
            var reportPredictOutputList = new List<IPredictOutput>();

            var progressParameter = new ProgressMessageParameter
            {
                Message = _resourceReader.GetValue<string>("ReportExportVerifyMessage"),
                MessageDetail = "",
                MaxValue = _filteredImages.Count,
                Worker = (token, update) =>
                {
                    // Progress reports the file name and a count that starts at 0 for the first
                    // image. A prediction error is logged and thrown again, which ends the run. A
                    // cancel request is checked after each image.
                    var progressValue = 0;
                    foreach (var image in _filteredImages)
                    {
                        using (var loadTargetImage = image.LoadImage())
                        {
                            try
                            {
                                var output = _predictRuntime?.Predict(loadTargetImage, null);
                                reportPredictOutputList.Add(output);
                            }
                            catch (Exception e)
                            {
                                LogManager.Logger.Warning("レポート画像推論異常。", e);
                                throw;
                            }
                        }

                        update.Invoke(null, image.FileName, progressValue++);

                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }
                    }

                    return Task.CompletedTask;
                }
            };
            // ShowDialog is modal, so the callback below has run and set this flag before the code
            // after it runs. Cancel and Abort each show their own message and skip the export.
            var reportExportFlag = true;
            var parameters = new DialogParameters();
            parameters.Add("ProgressMessageParameter", progressParameter);
            _dialogService.ShowDialog("ProgressMessageViewModel", parameters, result =>
            {
                if (result.Result == ButtonResult.Cancel) //プログレス画面での中止ボタン押下
                {
                    reportExportFlag = false;
                    parameters = new DialogParameters();
                    var messageParameter = new MessageParameter
                    {
                        Message = _resourceReader.GetValue<string>("ReportCancelMessage"),
                    };
                    parameters.Add("MessageParameter", messageParameter);
                    _dialogService.ShowDialog("MessageViewModel", parameters, _ => { });
                }
                else if (result.Result == ButtonResult.Abort)
                {
                    reportExportFlag = false;
                    parameters = new DialogParameters();
                    var messageParameter = new MessageParameter
                    {
                        Message = _resourceReader.GetValue<string>("ReportErrorMessage"),
                    };
                    parameters.Add("MessageParameter", messageParameter);
                    _dialogService.ShowDialog("MessageViewModel", parameters, _ => { });
                }
            });

            if (reportExportFlag)
            {
                // The dataset name and the three filter texts are passed to the export under the
                // keys below.
                var framesName = new Dictionary<string, string>()
                {
                    {  "dataset", DatasetName },
                    {  "image", ImageFileNameFilter },
                    {  "comment", ImageCommentFilter },
                    {  "group", ImageGroupNameFilter },
                };
                var annotationDbAccessor = _selectedProject.GetAnnotationDbAccessor();
                // ExportCsv gets the filtered images, paired by position with their outputs, plus
                // the annotation database, the group list, the task list and the selected task.
                // Writing runs in a second, indeterminate progress dialog.
                var export = new ExportCsv(ExportFilePath, AppConfig.RealPythonPath, _filteredImages, reportPredictOutputList, annotationDbAccessor, SelectedDataset, ImageGroupNames, framesName, Tasks, SelectedTask);
                progressParameter = new ProgressMessageParameter
                {
                    Message = _resourceReader.GetValue<string>("ExportReportLoadingMessage"),
                    IsIndeterminate = true,
                    Cancellable = false,
                    Worker = (token, update) => export.ExportCsvTask()
                };
                parameters = new DialogParameters();
                parameters.Add("ProgressMessageParameter", progressParameter);
                _dialogService.ShowDialog("ProgressMessageViewModel", parameters, result => { });

                // Returns a folder path and whether the report exists; the completion message is
                // shown only in the second case.
                var (directoryPath, isExistReportFlg) = export.ReportIndextest();

                if (isExistReportFlg)
                {
                    var dialogParameters = new DialogParameters();
                    var message = _resourceReader.GetValue<string>("ExportReportComplatedMessage") +
                                  "ExportReportPathMessage" +
                                  directoryPath + "ExportReportPathCommentMessage";
                    var messageParameter = new MessageParameter
                    {
                        Message = message
                    };
                    dialogParameters.Add("MessageParameter", messageParameter);
                    _dialogService.ShowDialog("MessageViewModel", dialogParameters, result => { });
                }

                try
                {
                    // Opens the report's folder through the shell; a failure here is only logged.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = Path.GetDirectoryName(ExportFilePath),
                        UseShellExecute = true,
                    });
                }
                catch (Exception e)
                {
                    LogManager.Logger.Error("フォルダを起動できませんでした。", e);
                }
            }
        }

        private void ChangeUseScript(CodeTextEditor editor)
        {
            // The script is saved first so the reloaded runtime uses the editor's text. A failed
            // save shows a message, but the steps below still run.
            SaveScript(editor);

            // 推論結果を再計算
            ReloadRuntime();
            // The script task entry appears or disappears with UseScript, so the list is rebuilt
            // and the first task is selected if none is. Refiltering and then predicting the
            // selected image show results from the new runtime.
            ShowTasks();

            if (_selectedTask == null)
            {
                if ((Tasks != null) && Tasks.Any())
                {
                    SelectedTask = Tasks[0];
                }
            }

            if (SelectedImage != null)
            {
                ShowFilteredImages();
            }

            ShowSelectedImage(SelectedImage);
        }

        private void UpdateScript(CodeTextEditor editor)
        {
            SaveScript(editor);

            // 推論結果を再計算
            ReloadRuntime();
            // Unlike ChangeUseScript, this leaves the task list unchanged; only the runtime and
            // the current image's results are rebuilt.
            ShowSelectedImage(SelectedImage);
        }

        private void ChangeUseFixedScript()
        {
            // 推論結果を再計算
            ReloadRuntime();
            // Same steps as ChangeUseScript without saving a script, because the fixed-script
            // entries in use change the task list.
            ShowTasks();

            if (SelectedTask == null)
            {
                if ((Tasks != null) && Tasks.Any())
                {
                    SelectedTask = Tasks[0];
                }
            }

            if (SelectedImage != null)
            {
                ShowFilteredImages();
            }

            ShowSelectedImage(SelectedImage);
        }

        private void CloseContent()
        {
            // Releases the runtime and the dataset lock before handing control back through the
            // caller's close action. The device search failure path also ends here.
            IsImagingDeviceMode = false;
            _predictRuntime?.Dispose();
            _predictRuntime = null;
            _lockedDataset?.Dispose();
            _lockedDataset = null;
            _closeAction?.Invoke();
        }

        private int GetTargetImageChannel()
        {
            // Returns the channel count of the first image of the project's dataset, loading it
            // from disk on each call; the runtime is built for that count. The dataset must hold
            // at least one image, as First requires.
            var targetDataset = _selectedWorkspace.Datasets.FirstOrDefault(dataset => dataset.Name == _selectedProject.DatasetName);
            var targetDbImage = targetDataset.Images.First();
            using (var targetImage = targetDbImage.LoadImage())
            {
                return targetImage.ChannelNum;
            }
        }

        private void PrevItemChanged()
        {
            if (SelectedImage == null)
            {
                return;
            }

            // Wraps around: with five images, Prev from the first selects the fifth. If the
            // selection is not in the list, IndexOf gives -1 and Prev goes to the last image.
            var prevIndex = FilteredImages.ToList().IndexOf(SelectedImage) - 1;
            var index = (prevIndex < 0) ? (FilteredImages.Count - 1) : prevIndex;

            SelectedImage = FilteredImages[index];
        }

        private void NextItemChanged()
        {
            if (SelectedImage == null)
            {
                return;
            }

            // Wraps around: with five images, Next from the fifth selects the first. A selection
            // not in the list gives index 0, the first image.
            var nextIndex = FilteredImages.ToList().IndexOf(SelectedImage) + 1;
            var index = (nextIndex >= FilteredImages.Count) ? 0 : nextIndex;

            SelectedImage = FilteredImages[index];
        }

        private void CopyFilenameToClipBoard()
        {
            if (SelectedImage == null)
            {
                return;
            }

            // The selected image's file name, as the project editor's copy command writes it.
            System.Windows.Clipboard.SetText(SelectedImage.FileName);
        }

        private void LoadedEditor(RoslynCodeEditor editor)
        {
            editor.TextArea.SelectionCornerRadius = 0; // 常に矩形
            // A zero-width pen hides the selection border.
            editor.TextArea.SelectionBorder = new Pen(new SolidColorBrush(Colors.Black), 0);

            editor.TextArea.SelectionBrush = new SolidColorBrush(Color.FromArgb(100, 51, 153, 255)); // 選択背景
            editor.TextArea.SelectionForeground = new SolidColorBrush(Color.FromRgb(220, 220, 220)); // 選択文字色

            // The selection look is set on every editor, but the script is opened only when a
            // script path has been set, which OnNavigatedTo does.
            if (TaskDataSet?.ScriptTask?.ScriptPath == null)
            {
                return;
            }

            editor.Initialize(_roslynHost, new ClassificationHighlightColors(), Directory.GetCurrentDirectory(), string.Empty);
            editor.OpenFile(TaskDataSet?.ScriptTask?.ScriptPath);
        }

        private void SaveScript(CodeTextEditor editor)
        {
            // A failed save is reported to the user; the callers go on to reload anyway.
            if (editor.SaveFile() == false)
            {
                var dialogParameters = new DialogParameters();
                dialogParameters.Add("MessageParameter",
                    new MessageParameter { Message = _resourceReader.GetValue<string>("SaveErrorMessage") });
                _dialogService.ShowDialog("MessageViewModel", dialogParameters, result => { });

                return;
            }
        }

        private void RevertFixedScriptParameter()
        {
            if (SelectedFixedScriptTask == null)
            {
                return;
            }

            // Copies the saved values back over the live parameters, then rebuilds the parameter
            // view models so the edits disappear from the view. The changed flag is then
            // recomputed and is false unless keys exist only in the live parameters.
            var parameterDictionary = _fixedScriptParameterPropertyDictionaryStore[SelectedFixedScriptTask];
            foreach (var key in parameterDictionary.Keys)
            {
                SelectedFixedScriptTask.FixedScriptInformation.Parameters[key] = parameterDictionary[key];
            }

            ChangedSelectedFixedScriptTask();
            IsFixedParameterChanged = CheckFixedParameterChanged();
        }

        private void SaveFixedScriptParameter()
        {
            if (SelectedFixedScriptTask == null)
            {
                return;
            }

            // Makes the live values the new saved copy, which clears the changed flag, then writes
            // the parameter file. The runtime is not rebuilt here; UpdateFixedScript does that.
            var parameterDictionary = SelectedFixedScriptTask.FixedScriptInformation.Parameters;
            var parameterStore = _fixedScriptParameterPropertyDictionaryStore[SelectedFixedScriptTask];
            foreach (var key in parameterDictionary.Keys)
            {
                parameterStore[key] = parameterDictionary[key];
            }

            IsFixedParameterChanged = CheckFixedParameterChanged();

            // 保存
            JsonSerializer.Serialize(SelectedFixedScriptTask.FixedScriptInformation, SelectedFixedScriptTask.FixedScriptInformationPath);
        }

        private void UpdateFixedScript()
        {
            // Writes the parameter file, rebuilds the runtime and predicts the current image
            // again. The saved copy is not updated, so IsFixedParameterChanged stays as it was and
            // Revert still goes back to the last saved values.
            var info = SelectedFixedScriptTask.FixedScriptInformation;
            var path = SelectedFixedScriptTask.FixedScriptInformationPath;
            IEnumerable<Type> types = null;
            // 保存
            JsonSerializer.Serialize(info, path, types);

            // 推論結果を再計算
            ReloadRuntime();
            ShowSelectedImage(SelectedImage);
        }

        private void ChangedSelectedFixedScriptTask()
        {
            var parameterViewModels = new List<FixedScriptParameterViewModel>();
            // Creates new view models on each call, each wired to ParameterViewModelChanged so
            // edits flow into the live parameter dictionary.
            foreach (var parameterViewModel in SelectedFixedScriptTask.FixedScriptInformation.Parameters.Select(parameter => new FixedScriptParameterViewModel(parameter.Key, parameter.Value)))
            {
                parameterViewModel.Changed += ParameterViewModelChanged;
                parameterViewModels.Add(parameterViewModel);
            }

            FixedScriptParameterViewModels = parameterViewModels;
        }

        private void ParameterViewModelChanged(object sender, EventArgs e)
        {
            if (!(sender is FixedScriptParameterViewModel parameter))
            {
                return;
            }

            // Edits go straight into the selected task's live parameters; the file is written only
            // by Save or Update.
            SelectedFixedScriptTask.FixedScriptInformation.Parameters[parameter.ParameterName] = parameter.ParameterValue;

            IsFixedParameterChanged = CheckFixedParameterChanged();
        }

        private bool CheckFixedParameterChanged()
        {
            if (SelectedFixedScriptTask == null)
            {
                return false;
            }

            // Compares the serialized live parameters with the saved copy. The copy was made from
            // the live dictionary in its key order, and later writes replace values under existing
            // keys, so equal values give equal text. Example: a value changed from '10' to '12'
            // makes them differ.
            var parameterViewModelString = JsonSerializer.ToJsonString(SelectedFixedScriptTask.FixedScriptInformation.Parameters);
            var parameterStoreString = JsonSerializer.ToJsonString(_fixedScriptParameterPropertyDictionaryStore[SelectedFixedScriptTask]);
            return !parameterViewModelString.Equals(parameterStoreString, StringComparison.CurrentCulture);
        }

        private void SetColor()
        {
            // Task names and class names share one dictionary. Segmentation and shape-extraction
            // tasks add their annotation color under the task name, and classification tasks add
            // each class color under the class name. The first entry for a name wins; later
            // duplicates are skipped.
            var boundingBoxColors = new Dictionary<string, Color>();

            foreach (var task in TaskDataSet.Tasks)
            {
                switch (task.TaskType)
                {
                    case TaskType.Segmentation:
                    case TaskType.ShapeExtraction:
                        if (boundingBoxColors.ContainsKey(task.Name) == true)
                        {
                            continue;
                        }
                        break;
                    case TaskType.Classification:
                        foreach (var classData in task.ClassList)
                        {
                            if (boundingBoxColors.ContainsKey(classData.ClassName) == true)
                            {
                                continue;
                            }

                            boundingBoxColors.Add(classData.ClassName, ColorConverter.ToMediaColor(classData.ClassColor));
                        }
                        // Skips the task-name add below, which only the first two task types
                        // reach.
                        continue;
                    default:
                        continue;
                }

                boundingBoxColors.Add(task.Name, ColorConverter.ToMediaColor(task.AnnotationColor));
            }

            BoundingBoxColors = boundingBoxColors;
        }

        private void LoadFixedScriptTasks()
        {
            var fixedScriptTaskDirectoryPath = TaskDataSet.FixedScriptDirectory;
            // 固定スクリプトパラメータファイル取得
            var fixedScriptParameterPaths = Directory.GetFiles(fixedScriptTaskDirectoryPath, "*.json");

            // Each JSON file in the set's fixed-script folder describes one fixed-script task.
            // When there are none, the set gets an empty list and the fixed-script feature is
            // turned off.
            if (fixedScriptParameterPaths.Any() == false)
            {
                var fixedScripts = new List<FixedScriptTask>();
                TaskDataSet.FixedScriptTasks = fixedScripts;
                IsFixedScriptEnable = false;
                return;
            }

            // FixedScriptInformation取得
            var parameterFilePathDictionary = fixedScriptParameterPaths
                .ToDictionary(fixedScriptParameterPath => JsonSerializer.Deserialize<FixedScriptInformation>(fixedScriptParameterPath));

            // Each deserialized information object is keyed to the path it came from, and the task
            // names are taken from those objects.
            var parameterNames = parameterFilePathDictionary.Keys.Select(fixedScriptInformation => fixedScriptInformation.Name).ToList();

            // 登録されていないタスク探索
            var fixedScriptTaskNames = TaskDataSet.FixedScriptTasks?.Select(fixedScriptTask => fixedScriptTask.Name).ToList() ?? new List<string>();

            // Tasks already on the set are kept only if a file still has their name. Files whose
            // name was not registered before become new tasks, built from the folder, the script
            // file named in the JSON and the JSON path.
            var fixedScriptTasks = TaskDataSet.FixedScriptTasks?.Where(fixedScriptTask => parameterNames.Contains(fixedScriptTask.Name)).ToList() ?? new List<FixedScriptTask>();
            foreach (var fixedScriptInformation in parameterFilePathDictionary.Keys)
            {
                if (fixedScriptTasks.Any(fixedScriptTask => fixedScriptTaskNames.Contains(fixedScriptInformation.Name)) == false)
                {
                    var name = fixedScriptInformation.Name;
                    var scriptPath = Path.Combine(fixedScriptTaskDirectoryPath, fixedScriptInformation.ScriptFile);
                    var parameterFilePath = parameterFilePathDictionary[fixedScriptInformation];

                    fixedScriptTasks.Add(new FixedScriptTask(name, scriptPath, parameterFilePath));
                }
            }

            TaskDataSet.FixedScriptTasks = fixedScriptTasks;
            FixedScriptTasks = TaskDataSet.FixedScriptTasks.ToList();
            // The saved copy is taken for every task before the first task is selected, because
            // the selection setter compares against this copy.
            _fixedScriptParameterPropertyDictionaryStore = FixedScriptTasks.ToDictionary(
                fixedScriptTask => fixedScriptTask,
                fixedScriptTask => fixedScriptTask.FixedScriptInformation.Parameters.ToDictionary(parameter => parameter.Key, parameter => parameter.Value));
            SelectedFixedScriptTask = TaskDataSet.FixedScriptTasks?.FirstOrDefault();
            IsFixedScriptEnable = true;
        }

        private void ChangeIsShowScriptHiddenNameEditorChanged()
        {
            // The hidden-name editor is shown while the script or any fixed script is in use.
            IsShowScriptHiddenNameEditor = UseScript || (FixedScriptTasks?.Any(fixedScriptTask => fixedScriptTask.UseFixedScript) ?? false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Cleanup runs only once: the runtime, the dataset lock and the semaphore are released
            // and set to null.
            if (_disposedValue)
            {
                return;
            }

            if (disposing)
            {
                _predictRuntime?.Dispose();
                _predictRuntime = null;
                _lockedDataset?.Dispose();
                _lockedDataset = null;
                _asyncLock?.Dispose();
                _asyncLock = null;
            }

            _disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
