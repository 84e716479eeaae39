using System;
using System.Collections.Generic;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Windows.Threading;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    // The pieces of the project editor name the same services and state differently; the other
    // names stand here for the main piece's fields.
    public partial class EditProjectViewModel
    {
        // Services (ReportExport, Training, DatabaseUpdates, Events name them so).
        private IResourceReader resources => _resourceReader;
        private IResourceReader resource => _resourceReader;
        private IResourceReader _res => _resourceReader;
        private IResourceReader resourceReader => _resourceReader;
        private IResourceReader ResourceReader => _resourceReader;
        private IDialogService dialogService => _dialogService;
        private IDialogService DialogService => _dialogService;
        private IDialogService commonPopup => _dialogService;
        private Dispatcher dispatcher => _uiDispatcher;
        private Dispatcher invokeDispatcher => _uiDispatcher;
        private Dispatcher CurrentDispatcher => _uiDispatcher;

        // State under other names.
        private Predictor predictor { get => _predictor; set => _predictor = value; }
        private TrainingTaskPredictor trainingTaskPredictor { get => _trainingTaskPredictor; set => _trainingTaskPredictor = value; }
        private DatasetImageAdapterWatcher mDatasetImageWatcher { get => _datasetImageAdapterWatcher; set => _datasetImageAdapterWatcher = value; }
        private DatasetImageAdapterWatcher EditStateNotifier => _datasetImageAdapterWatcher;
        private DatasetImageAdapterWatcher ImageDbWatcher { get => _datasetImageAdapterWatcher; set => _datasetImageAdapterWatcher = value; }
        private FileEditWatcher DatasetWatcher { get => _datasetEditWatcher; set => _datasetEditWatcher = value; }
        private FileEditWatcher ImageFilesWatcher { get => _trainingImageEditWatcher; set => _trainingImageEditWatcher = value; }
        private LockFile datasetLock { get => _datasetLockFile; set => _datasetLockFile = value; }
        // The project list's lock of the project's dataset (DatasetLockFileParameter): the dataset lock.
        private LockFile _saveProjectLock { get => lockFile; set => lockFile = value; }

        // Fields the pieces use that no piece declares.
        private LockFile _datasetLockFile;
        private FileEditWatcher _projectFileWatcher;
        private LockFile _userInputLock;

        // Backing fields of the properties in the pieces.
        private int aog;
        private DetectStatus? _detectStatusTypeFilter;
        private bool _displayNoROIImage;
        private string _imageGroupNameFilter = "";
        private IEnumerable<string> _filteredImageGroupNameFilters;
        private IEnumerable<string> _filteredImageCommentFilters;
        private IEnumerable<string> _classFilters;
        private string _classFilter;
        private bool _isInversionFilter;
        private bool _isAnnotationShow;
        private bool _isTrainingShow;
        private bool _isRuleBaseShow;
        private bool _isPauseTraining;
        private string _statusBarText;
        private bool _statusBarProgressBar;
        private IReadOnlyList<IDatasetImage> _dashboardDatasetImages;
        private string _exportFilePath;
        private string _initialReportExportFileName;
        private IReadOnlyList<string> _reportExportFileNames;
        private bool _isDescendingOrder;
        private string _selectedSortOrderType;
        private IReadOnlyDictionary<SortOrderType, string> _sortOrderTypeDictionary;
        private DelegateCommand _backToDashboardCommand;
        private bool _isEditableDataset;

        // Filtering, refreshing and saving under the names the pieces call them by.
        private void ApplyImageFilter() => ApplyFilter();

        private void FilterImages() => ApplyFilter();

        private void UpdateFilteredImages() => ApplyFilter();

        private void RefreshTrainingHistories() => UpdateTrainingHistories();

        private void SaveImageList() => SaveAnnotations();

        // Other pieces' names for the main piece's state.
        private Dispatcher _dispatcher => _uiDispatcher;
        private Dispatcher EventAggregator => _uiDispatcher;
        private bool alreadyDisposed { get => _isDisposed; set => _isDisposed = value; }
        private Belsarel.VI.Core.Prediction.Image.Preprocessing.TemporaryPreprocessing tmpPreprocessing { get => _temporaryPreprocessing; set => _temporaryPreprocessing = value; }
        private string imageGroupNameFilter { get => _imageGroupNameFilter; set => _imageGroupNameFilter = value; }

        // State the pieces keep that no piece declares.
        private DatasetImageAdapter _currentDatasetImageAdapter;
        private bool _isUpdatingProjectSettings;
        private bool _highlightKeywords;
        private DispatcherTimer timer;
        private TaskData copySourceTaskData;

        // Held only to be released when the editor closes; nothing in the pieces opens them.
        private IDisposable _displayLog;
        private IDisposable _downloadAndPreprocessLock;
        private IDisposable PreprocessiImageProvider;
        private IDisposable noImage;
        private IDisposable dbLock;
        private IDisposable ovekillTask;

        public bool HighlightKeywords => _highlightKeywords;

        public bool IsHighlightKeywordsEnbaled => _highlightKeywords;

        // Resource strings read in the constructor.
        private string noGroupFilterValue;
        private string categorizeFilterValue;
    }
}
