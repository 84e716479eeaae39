/*
 * Part of a WPF view model, built on Prism, for editing one project's dataset images. It holds the
 * filter, sort, status and report properties. Most filter and sort setters store the value and
 * then re-run ApplyImageFilter, so the image list follows each change. The constructor checks its
 * dependencies, binds DelegateCommands to handlers in the rest of the class, hooks the image
 * switcher and app-closing events, and initializes both inspectors. Dragging a file onto the view
 * replaces the selected image's sub-image: DragOver allows a copy only for a supported file, Drop
 * asks before overwriting an existing sub-image, and DropFileAction loads the file behind a
 * progress dialog before calling ReplaceSubImage.
 */
using GongSolutions.Wpf.DragDrop;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Licensing;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
	public partial class EditProjectViewModel : BindableBase, IDropTarget, IConfirmNavigationRequest, INavigationAware, IDisposable
	{
		private bool _imageFilterEnabled = true;

		/// <summary>
		/// Starts as an empty string rather than null, and ImageFilterClear resets it to "" again,
		/// so the filter code sees the same value before and after a clear.
		/// </summary>
		private string _imageNameFilter = "";

		/// <summary>
		/// Defaults to true; the ImageGroupNameFiltersOR setter re-runs ApplyImageFilter whenever
		/// it is assigned.
		/// </summary>
		private bool _imageGroupNameFiltersOR = true;

		private string _imageCommentFilter = "";

		private bool _selectDatasetNameEnabled = true;

		public IEnumerable<string> FilteredImageGroupNameFilters
		{
			get
			{
				return _filteredImageGroupNameFilters;
			}
			set
			{
				SetProperty(ref _filteredImageGroupNameFilters, value);
				// The check-box list is rebuilt from Dataset.ImageGroups, not from the assigned
				// value, so Dataset must be set before this setter runs or it throws.
				List<ImageGroupCheckStateViewModel> list = null;
				// The list is built only for two or more groups: with three groups it gets three
				// entries, while with one or none ImageGroupFilterCheckStates becomes null.
				if (Dataset.ImageGroups.Count > 1)
				{
					list = new List<ImageGroupCheckStateViewModel>();
					foreach (DatabaseImageGroup imageGroup in Dataset.ImageGroups)
					{
						// Each entry starts with an empty image list, and its check-state changes
						// are routed to OnImageGroupCheckStateChanged.
						ImageGroupCheckStateViewModel imageGroupCheckStateViewModel = new ImageGroupCheckStateViewModel(Dataset, imageGroup, new List<DatabaseImage>());
						imageGroupCheckStateViewModel.CheckStateChanged += OnImageGroupCheckStateChanged;
						list.Add(imageGroupCheckStateViewModel);
					}
				}
				ImageGroupFilterCheckStates = list;
			}
		}

		public IReadOnlyList<ImageGroupCheckStateViewModel> ImageGroupFilterCheckStates
		{
			get
			{
				return _imageGroupFilterCheckStates;
			}
			set
			{
				SetProperty(ref _imageGroupFilterCheckStates, value);
			}
		}

		public bool ImageGroupNameFiltersOR
		{
			get
			{
				return _imageGroupNameFiltersOR;
			}
			set
			{
				SetProperty(ref _imageGroupNameFiltersOR, value);
				// ApplyImageFilter runs on every assignment, even when SetProperty finds the value
				// unchanged and raises nothing, so rebinding the same value still filters again.
				ApplyImageFilter();
			}
		}

		public string ImageCommentFilter
		{
			get
			{
				return _imageCommentFilter;
			}
			set
			{
				SetProperty(ref _imageCommentFilter, value);
				ApplyImageFilter();
			}
		}

		public IEnumerable<string> FilteredImageCommentFilters
		{
			get
			{
				return _filteredImageCommentFilters;
			}
			set
			{
				SetProperty(ref _filteredImageCommentFilters, value);
			}
		}

		public IEnumerable<string> ClassFilters
		{
			get
			{
				return _classFilters;
			}
			set
			{
				SetProperty(ref _classFilters, value);
			}
		}

		public string ClassFilter
		{
			get
			{
				return _classFilter;
			}
			set
			{
				SetProperty(ref _classFilter, value);
				ApplyImageFilter();
			}
		}

		public bool IsInversionFilter
		{
			get
			{
				return _isInversionFilter;
			}
			set
			{
				SetProperty(ref _isInversionFilter, value);
				ApplyImageFilter();
			}
		}

		/// <summary>
		/// Backing fields are written directly and each change is raised by hand, so
		/// ApplyImageFilter runs once at the end instead of once per property; the group filter goes
		/// through its property, which also unticks the group boxes. When nimForceChange is false,
		/// the name filter survives the clear.
		/// </summary>
		private void ImageFilterClear(bool nimForceChange)
		{
			_classFilter = null;
			RaisePropertyChanged("ClassFilter");
			if (nimForceChange)
			{
				_imageFileNameFilter = "";
				RaisePropertyChanged("ImageFileNameFilter");
			}
			_detectStatusTypeFilter = null;
			RaisePropertyChanged("DetectStatusTypeFilter");
			ImageGroupNameFilter = "";
			_imageCommentFilter = "";
			RaisePropertyChanged("ImageCommentFilter");
			_isInversionFilter = false;
			RaisePropertyChanged("IsInversionFilter");
			ApplyImageFilter();
		}

		/// <summary>
		/// Parameterless overload so ClearFilterCommand can bind it as a plain Action; this path
		/// clears the file name filter as well.
		/// </summary>
		private void ImageFilterClear()
		{
			ImageFilterClear(true);
		}

		public PredictionInformation PredictionInformation
		{
			get
			{
				return _predictionInformation;
			}
			set
			{
				SetProperty(ref _predictionInformation, value);
			}
		}

		public IReadOnlyList<TrainingHistory> TrainingHistories
		{
			get
			{
				return _trainingHistories;
			}
			set
			{
				SetProperty(ref _trainingHistories, value);
			}
		}

		public bool SelectDatasetNameEnabled
		{
			get
			{
				return _selectDatasetNameEnabled;
			}
			set
			{
				SetProperty(ref _selectDatasetNameEnabled, value);
			}
		}

		public bool IsAnnotationShow
		{
			get
			{
				return _isAnnotationShow;
			}
			set
			{
				SetProperty(ref _isAnnotationShow, value);
			}
		}

		public bool IsTrainingShow
		{
			get
			{
				return _isTrainingShow;
			}
			set
			{
				SetProperty(ref _isTrainingShow, value);
			}
		}

		public bool IsRuleBaseShow
		{
			get
			{
				return _isRuleBaseShow;
			}
			set
			{
				SetProperty(ref _isRuleBaseShow, value);
			}
		}

		public bool IsRuleBase
		{
			get
			{
				// Computed from SelectedTaskData on every read and never raised as changed, so
				// bindings only see a new value when they re-read it; SelectedTaskData must not be
				// null here.
				return SelectedTaskData.TaskType.GetCategory() == TaskCategory.RuleBase;
			}
		}

		public bool IsPauseTraining
		{
			get
			{
				return _isPauseTraining;
			}
			set
			{
				SetProperty(ref _isPauseTraining, value);
			}
		}

		public string StatusBarText
		{
			get
			{
				return _statusBarText;
			}
			set
			{
				SetProperty(ref _statusBarText, value);
			}
		}

		public bool StatusBarProgressBar
		{
			get
			{
				return _statusBarProgressBar;
			}
			set
			{
				SetProperty(ref _statusBarProgressBar, value);
			}
		}

		public string ExportFilePath
		{
			get
			{
				return _exportFilePath;
			}
			set
			{
				SetProperty(ref _exportFilePath, value);
			}
		}

		public string InitialReportExportFileName
		{
			get
			{
				return _initialReportExportFileName;
			}
			set
			{
				SetProperty(ref _initialReportExportFileName, value);
			}
		}

		public IReadOnlyList<string> ReportExportFileNames
		{
			get
			{
				return _reportExportFileNames;
			}
			set
			{
				SetProperty(ref _reportExportFileNames, value);
				// Assigning a non-empty list starts an export at once: for a list of two paths,
				// the first becomes ExportFilePath and ExportReportViewCommandExecuted runs. A
				// null or empty list is only stored.
				if (_reportExportFileNames != null && _reportExportFileNames.Any())
				{
					ExportFilePath = _reportExportFileNames[0];
					ExportReportViewCommandExecuted();
				}
			}
		}

		public IReadOnlyList<IDatasetImage> DashboardDatasetImages
		{
			get
			{
				return _dashboardDatasetImages;
			}
			set
			{
				SetProperty(ref _dashboardDatasetImages, value);
			}
		}

		public bool IsDescendingOrder
		{
			get
			{
				return _isDescendingOrder;
			}
			set
			{
				// Unlike the other filter setters, an unchanged value is skipped entirely, so
				// neither the IsAscendingOrder notification nor the filter run happens.
				if (_isDescendingOrder != value)
				{
					SetProperty(ref _isDescendingOrder, value);
					// IsAscendingOrder has no field of its own and is derived from _isDescendingOrder, so its
					// binding must be told separately.
					RaisePropertyChanged("IsAscendingOrder");
					ApplyImageFilter();
				}
			}
		}

		public bool IsAscendingOrder
		{
			get
			{
				return !_isDescendingOrder;
			}
			set
			{
				// Routed through IsDescendingOrder so that both notifications and the filter run
				// stay in one place.
				IsDescendingOrder = !value;
			}
		}

		public string SelectedSortOrderType
		{
			get
			{
				return _selectedSortOrderType;
			}
			set
			{
				SetProperty(ref _selectedSortOrderType, value);
				// A new sort type re-runs ApplyImageFilter, which sorts the image list as well as
				// filtering it.
				ApplyImageFilter();
			}
		}

		public IReadOnlyList<string> SortOrderTypes
		{
			get
			{
				// A new list is built from the dictionary's values on each read, in the
				// dictionary's enumeration order.
				return SortOrderTypeDictionary.Values.ToList();
			}
		}

		public IReadOnlyDictionary<SortOrderType, string> SortOrderTypeDictionary
		{
			get
			{
				// Loaded lazily and reloaded whenever the cached dictionary is null or empty.
				if (_sortOrderTypeDictionary == null || !_sortOrderTypeDictionary.Any())
				{
					_sortOrderTypeDictionary = SortImages.GetSortOrderTypeDictionary();
				}
				return _sortOrderTypeDictionary;
			}
		}

		public DelegateCommand BackProjectListViewCommand { get; }

		public DelegateCommand ApplyProjectCommentCommand { get; }

		public DelegateCommand TasksUpdatedCommand { get; }

		public DelegateCommand EditAnnotationCommand { get; }

		public DelegateCommand EditRuleBaseCommand { get; }

		public DelegateCommand EditTextDetectionCommand { get; }

		public DelegateCommand<IDatasetImage> AnnotationStateChangedCommand { get; }

		public DelegateCommand EditSubImageCommand { get; }

		public DelegateCommand<SwitchImageEventArgs> SwitchImageCommand { get; }

		/// <summary>
		/// These commands have public setters, while the ones above are fixed at construction; the
		/// constructor assigns both kinds once.
		/// </summary>
		public DelegateCommand StartTrainingCommand { get; set; }

		public DelegateCommand ClearFilterCommand { get; set; }

		public DelegateCommand StopTrainingCommand { get; set; }

		public DelegateCommand StartRepredictCommand { get; set; }

		public DelegateCommand RecountCommand { get; set; }

		public DelegateCommand ExportReportCommand { get; set; }

		public DelegateCommand<ApplyFilterEventArgs> ApplyFilterCommand { get; set; }

		public DelegateCommand<ChangeTrainingHistoryEventArgs> ChangeTrainingHistoryCommand { get; set; }

		public DelegateCommand<TrainingHistory> RemoveTrainingHistoryCommand { get; set; }

		public DelegateCommand<TrainingHistory> AssignRuntimeTrainingHistoryCommand { get; set; }

		public DelegateCommand<TrainingHistory> RestoreTrainingHistoryCommand { get; set; }

		public DelegateCommand ApplyAllTrainCommand { get; set; }

		public DelegateCommand ApplySelectedImagesTrainCommand { get; set; }

		public DelegateCommand RepredictSelectedImagesCommand { get; set; }

		public DelegateCommand EditCommentCommand { get; set; }

		public DelegateCommand ApplyAllClassificationClassCommand { get; set; }

		public DelegateCommand ApplySelectedImagesClassificationClassCommand { get; set; }

		public DelegateCommand ApplyAllSegmentationDetectStatusCommand { get; set; }

		public DelegateCommand ApplySelectedImagesSegmentationDetectStatusCommand { get; set; }

		public DelegateCommand ImportAllSegmentationLabelCommand { get; set; }

		public DelegateCommand<SelectImageEventArgs> SelectAnnotationImageCommand { get; set; }

		/// <summary>
		/// Unlike the other commands, this one raises PropertyChanged when assigned, so a replaced
		/// command reaches its binding.
		/// </summary>
		public DelegateCommand BackToDashboardCommand
		{
			get
			{
				return _backToDashboardCommand;
			}
			set
			{
				SetProperty(ref _backToDashboardCommand, value);
			}
		}

		public DelegateCommand ShowEvaluateRuntimeViewCommand { get; }

		public DelegateCommand MoveToEditDatasetViewCommand { get; }

		public DelegateCommand UpdateTrainingPredictionImageCommand { get; }

		public DelegateCommand SaveAnnotationCommand { get; }

		public DelegateCommand CopyFilenamesToClipBoardCommand { get; }

		public DelegateCommand PredictRequestFromAnnotationCommand { get; }

		public bool IsViewBackToDashboardControl
		{
			get
			{
				return _isViewBackToDashboardControl;
			}
			set
			{
				SetProperty(ref _isViewBackToDashboardControl, value);
			}
		}

		public bool IsEditableDataset
		{
			get
			{
				return _isEditableDataset;
			}
			set
			{
				SetProperty(ref _isEditableDataset, value);
			}
		}

		public AppConfig AppConfig
		{
			get
			{
				return _appConfig;
			}
			set
			{
				SetProperty(ref _appConfig, value);
			}
		}

		/// <summary>
		/// Holding a lock is what makes the dataset editable: setting null clears
		/// IsEditableDataset, which disables EditCommentCommand and MoveToEditDatasetViewCommand
		/// through their ObservesProperty hooks. The lock property itself raises no notification.
		/// </summary>
		private LockFile lockFile
		{
			get
			{
				return _datasetLockFile;
			}
			set
			{
				_datasetLockFile = value;
				IsEditableDataset = value != null;
			}
		}

		public EditProjectModeManager EditProjectModeManager
		{
			get
			{
				return _editProjectModeManager;
			}
			set
			{
				SetProperty(ref _editProjectModeManager, value);
			}
		}

		public EditProjectViewModel(AppConfig appConfig, IRegionManager regionManager, IDialogService dialogService, IResourceReader resourceReader, AppEventHandler appEventHandler, Dispatcher dispatcher)
		{
			// Each dependency is checked at once, so a bad container registration fails here
			// rather than at first use.
			AppConfig = appConfig ?? throw new ArgumentNullException("appConfig");
			_regionManager = regionManager ?? throw new ArgumentNullException("regionManager");
			_dialogService = dialogService ?? throw new ArgumentNullException("dialogService");
			_resourceReader = resourceReader ?? throw new ArgumentNullException("resourceReader");
			// appEventHandler is not stored; it is only needed below to subscribe OnAppClosing, so
			// it is checked on its own.
			if (appEventHandler == null)
			{
				throw new ArgumentNullException("appEventHandler");
			}
			_uiDispatcher = dispatcher ?? throw new ArgumentNullException("dispatcher");
			BackProjectListViewCommand = new DelegateCommand(ShowProjectListView);
			ApplyProjectCommentCommand = new DelegateCommand(ApplyProjectComment);
			EditAnnotationCommand = new DelegateCommand(AnnotationEditExecute);
			EditRuleBaseCommand = new DelegateCommand(ShowPreprocessEditViewCommandExecuted);
			EditTextDetectionCommand = new DelegateCommand(ShowTextDetectEditViewCommandExecuted);
			AnnotationStateChangedCommand = new DelegateCommand<IDatasetImage>(_ImageStateChangedText);
			EditSubImageCommand = new DelegateCommand(delegate
			{
				// Reloads the selected image's current sub-image file; false is passed as
				// overrideSubImageFile, whereas a drag-and-drop passes true.
				DropFileAction(SelectedImage.SubImageFilePath, false);
			});
			SwitchImageCommand = new DelegateCommand<SwitchImageEventArgs>(SwitchImage);
			ClearFilterCommand = new DelegateCommand(ImageFilterClear);
			StartTrainingCommand = new DelegateCommand(TrainingStartAsyncExecute);
			StopTrainingCommand = new DelegateCommand(TrainingStopAsyncExecute);
			StartRepredictCommand = new DelegateCommand(delegate
			{
				ImagePredictAsync(null, true);
			});
			RecountCommand = new DelegateCommand(RecountExecute);
			// Export is disabled while StatusBarProgressBar is true, and ObservesProperty
			// re-evaluates CanExecute each time that property changes.
			ExportReportCommand = new DelegateCommand(ExportReportViewCommandExecuted, () => !StatusBarProgressBar).ObservesProperty(() => StatusBarProgressBar);
			ApplyFilterCommand = new DelegateCommand<ApplyFilterEventArgs>(ApplyFilterExecute);
			ChangeTrainingHistoryCommand = new DelegateCommand<ChangeTrainingHistoryEventArgs>(ChangeTrainingHistoryExecuted);
			SelectAnnotationImageCommand = new DelegateCommand<SelectImageEventArgs>(OnSelectAnnotationImageExecuted);
			RemoveTrainingHistoryCommand = new DelegateCommand<TrainingHistory>(RemoveTrainingHistoryExecuted);
			AssignRuntimeTrainingHistoryCommand = new DelegateCommand<TrainingHistory>(AssignRuntimeTrainingHistoryExecuted);
			RestoreTrainingHistoryCommand = new DelegateCommand<TrainingHistory>(RestoreTrainingHistoryExecuted);
			ApplyAllTrainCommand = new DelegateCommand(ApplyAllTrainCommandExecuted);
			ApplySelectedImagesTrainCommand = new DelegateCommand(delegate
			{
				// The selection is snapshotted with ToList when the command runs. Cast throws if
				// any selected item is not a DatasetImageAdapter.
				ApplySelectedImagesTrainEditAsync(SelectedImages.Cast<DatasetImageAdapter>().ToList(), false);
			});
			RepredictSelectedImagesCommand = new DelegateCommand(delegate
			{
				ImagePredictAsync(SelectedImages.Cast<DatasetImageAdapter>().ToList(), false);
			});
			EditCommentCommand = new DelegateCommand(delegate
			{
				EditCommentExecute(SelectedImages.Cast<DatasetImageAdapter>().ToList());
			}, () => IsEditableDataset).ObservesProperty(() => IsEditableDataset);
			CopyFilenamesToClipBoardCommand = new DelegateCommand(delegate
			{
				CopyFilenamesToClipboard(SelectedImages.Cast<DatasetImageAdapter>().ToList());
			});
			ApplyAllClassificationClassCommand = new DelegateCommand(ApplyAllClassificationClassCommandExecuted);
			ApplySelectedImagesClassificationClassCommand = new DelegateCommand(delegate
			{
				ApplySelectedImagesClassificationClassCommandExecuted(SelectedImages.Cast<DatasetImageAdapter>().ToList());
			});
			ApplyAllSegmentationDetectStatusCommand = new DelegateCommand(ApplyAllSegmentationDetectStatusExecuted);
			ApplySelectedImagesSegmentationDetectStatusCommand = new DelegateCommand(delegate
			{
				ApplySelectedImagesSegmentationDetectStatusAsync(SelectedImages.Cast<DatasetImageAdapter>().ToList(), null);
			});
			ImportAllSegmentationLabelCommand = new DelegateCommand(ImportAllSegmentationLabel);
			UpdateTrainingPredictionImageCommand = new DelegateCommand(UpdateTrainingPredictionImageCommandExecute);
			MoveToEditDatasetViewCommand = new DelegateCommand(EditProjectViewCommandExecute, () => IsEditableDataset).ObservesProperty(() => IsEditableDataset);
			ShowEvaluateRuntimeViewCommand = new DelegateCommand(ShowEvaluateRuntimeView);
			SaveAnnotationCommand = new DelegateCommand(SaveAnnotationExecute);
			PredictRequestFromAnnotationCommand = new DelegateCommand(RequestPredictFromAnnotation);
			noGroupFilterValue = resourceReader.GetValue<string>("WarningMessage");
			categorizeFilterValue = resourceReader.GetValue<string>("DefaultDatasetName");
			_imageSwitcher = new ImageSwitcher();
			// Delegate.Combine appends to any handlers already on ImageSwitched, the same as +=,
			// so each switch the switcher reports goes to SwitchImage.
			_imageSwitcher.ImageSwitched = (EventHandler<SwitchImageEventArgs>)Delegate.Combine(_imageSwitcher.ImageSwitched, new EventHandler<SwitchImageEventArgs>(delegate(object sender, SwitchImageEventArgs args)
			{
				SwitchImage(args);
			}));
			// The handler receives CancelEventArgs, so OnAppClosing can set Cancel to stop the app
			// from closing. The subscription also keeps this view model reachable from
			// appEventHandler.
			appEventHandler.AppClosing = (EventHandler<CancelEventArgs>)Delegate.Combine(appEventHandler.AppClosing, new EventHandler<CancelEventArgs>(OnAppClosing));
			// Both inspectors are initialized with the same two resource values.
			TaskInspector.Initialize(resourceReader.GetValue<string>("InspectorClassName"), resourceReader.GetValue<string>("NetCoreAppVersion"));
			ScriptTaskInspector.Initialize(resourceReader.GetValue<string>("InspectorClassName"), resourceReader.GetValue<string>("NetCoreAppVersion"));
			// Every session starts in EditProjectMode.All, until OnNavigatedTo hands on the mode the
			// project list opened it in.
			_editProjectModeManager = new EditProjectModeManager(EditProjectMode.All);
			// Starts as an empty list so the selection-based commands cast an empty sequence
			// instead of null.
			SelectedImages = new List<DatasetImageAdapter>();
		}

		public void DragOver(IDropInfo? dropInfo)
		{
			if (dropInfo == null)
			{
				return;
			}
			// With no selected image nothing can be replaced, so Effects is left unchanged.
			if (SelectedImage == null)
			{
				return;
			}
			if (dropInfo.Data is DataObject data && data.GetFileDropList() is { } files && files.Any())
			{
				// Only the first dropped file is examined; any others are ignored.
				string? filePath = files[0];
				try
				{
					// Copy is allowed only for a supported file type. An exception while checking
					// is logged and Effects stays unchanged.
					if (Belsarel.VI.Core.Data.Image.IsSupportedFileType(filePath))
					{
						dropInfo.Effects = DragDropEffects.Copy;
					}
				}
				catch (Exception ex)
				{
					LogManager.Logger.Error("エラー: 画像入替操作に失敗しました。", ex);
				}
			}
		}

		public void Drop(IDropInfo? dropInfo)
		{
			if (dropInfo == null)
			{
				return;
			}
			string? dropFilePath;
			// Non-file drag data ends the drop here. As in DragOver, only the first file is used.
			if (dropInfo.Data is DataObject data && data.GetFileDropList() is { } files && files.Any())
			{
				dropFilePath = files[0];
			}
			else
			{
				return;
			}
			// An existing sub-image file triggers a warning dialog first; the replacement runs
			// only if the user answers OK.
			if (File.Exists(SelectedImage.SubImageFilePath))
			{
				MessageParameter parameter = new MessageParameter
				{
					Message = _resourceReader.GetValue<string>("EditSubImageMessage"),
					MessageDetail = "",
					DefaultFocus = MessageDefaultFocus.Back,
					MessageStyle = MessageStyle.WarningBack
				};
				DialogParameters dialogParameters = new DialogParameters();
				dialogParameters.Add(MessageParameter.Key, parameter);
				_dialogService.ShowDialog("MessageDialog", dialogParameters, delegate(IDialogResult result)
				{
					if (result.Result == ButtonResult.OK)
					{
						DropFileAction(dropFilePath, true);
					}
				});
			}
			else
			{
				DropFileAction(dropFilePath, true);
			}
		}

		private void DropFileAction(string? subImageFilePath, bool overrideSubImageFile)
		{
			// Declared outside the try so the finally block can dispose whatever the worker
			// loaded, whether or not it is used.
			Belsarel.VI.Core.Data.IImage image = null;
			try
			{
				ProgressMessageParameter parameter = new ProgressMessageParameter
				{
					Message = _resourceReader.GetValue<string>("ReadImageMessage"),
					MessageDetail = "",
					IsIndeterminate = true,
					Worker = async delegate(CancellationToken cancellationToken, ProgressMessageParameter.UpdateProgress updateProgress)
					{
						// The file is decoded on the thread pool while the indeterminate progress
						// dialog is shown. The token only stops the task if it is cancelled before
						// the task starts.
						image = await Task.Run(() => (Belsarel.VI.Core.Data.IImage)new Belsarel.VI.Core.Data.OpenCv.OpenCvImage(subImageFilePath), cancellationToken);
					}
				};
				DialogParameters dialogParameters = new DialogParameters();
				dialogParameters.Add(ProgressMessageParameter.Key, parameter);
				_dialogService.ShowDialog("ProgressMessageDialog", dialogParameters, delegate(IDialogResult result)
				{
					// A cancelled dialog or a failed load leaves the result not OK or the image
					// null, and nothing is replaced.
					if (result.Result == ButtonResult.OK && image != null)
					{
						ReplaceSubImage(image, subImageFilePath, overrideSubImageFile);
					}
				});
			}
			finally
			{
				((IDisposable)image)?.Dispose();
			}
		}

		private void EditCommentExecute(IList<DatasetImageAdapter> images)
		{
			// A null or empty selection opens no dialog.
			if (images == null || !images.Any())
			{
				return;
			}
			DialogParameters dialogParameters = new DialogParameters();
			// The dialog is pre-filled with the first non-empty comment in selection order: for
			// comments "", "scratch" and "dent" it shows "scratch". If every comment is empty,
			// null is passed.
			string text = images.FirstOrDefault((DatasetImageAdapter image) => !string.IsNullOrEmpty(image.Comment))?.Comment;
			dialogParameters.Add(EditCommentViewModel.ImageCommentParameter, text);
			_dialogService.ShowDialog("EditCommentDialog", dialogParameters, delegate(IDialogResult result)
			{
				// Changes apply only on OK when the result carries the comment parameter; any
				// other close leaves every image untouched.
				if (result.Result == ButtonResult.OK && result.Parameters != null && result.Parameters.ContainsKey(EditCommentViewModel.ImageCommentParameter))
				{
					string comment = result.Parameters.GetValue<string>(EditCommentViewModel.ImageCommentParameter);
					int num = 0;
					foreach (DatasetImageAdapter item in images)
					{
						// Only images whose comment actually differs are written and counted: for
						// three selected images where one already has the new comment, num ends at
						// 2.
						if (item.Comment != comment)
						{
							Dataset.UpdateImageComment(item.DatabaseImage, comment);
							num++;
						}
					}
					// The status bar reports that count, the number of images whose comment was
					// changed.
					StatusBarText = string.Format("{0}件の画像に対して注釈を変更しました", num);
				}
			});
		}
	}
}
