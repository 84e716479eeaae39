using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    // Helpers the pieces call that no piece holds, written from their callers. Where a piece
    // already does the work under another name, the helper hands on to it.
    public partial class EditProjectViewModel
    {
        /// <summary>
        /// The selected image's file when the dataset file changed under it (the main piece's field).
        /// </summary>
        private string BeginEditActiveImageOriginalFilePath
        {
            get => _activeImageOriginalFilePath;
            set => _activeImageOriginalFilePath = value;
        }

        // Saved through OnPreConfirmation, which stops the project-file watcher during the save, so
        // the editor's own save is not taken for a change from outside (reload, first task).
        private void SaveProjectToDisk() => OnPreConfirmation();

        private void SaveTaskProcessingParameters(string taskName) => OnPreConfirmation();

        /// <summary>
        /// The dataset, chosen or changed on disk (its watcher calls this off the UI thread), is read
        /// again: its images, and the group and comment filter choices that follow them.
        /// </summary>
        private void SetDatasetParameters()
        {
            _uiDispatcher.Invoke(() =>
            {
                ImageCount = Dataset.ImageCount;
                LoadImages();
                DoSetFilteredImageGroupNameFilters();
                DoSetFilteredImageCommentFilters();
            });
        }

        /// <summary>
        /// Worker of the dataset change's progress dialog: the images of the new dataset are loaded.
        /// </summary>
        private Task UpdateDataset(CancellationToken cancellationToken, ProgressMessageParameter.UpdateProgress updateProgress)
        {
            _uiDispatcher.Invoke(LoadImages);
            return Task.CompletedTask;
        }

        // Image loading and refreshing under the names the pieces call them by: the selected task's
        // images are built again and filtered, so the list keeps none of the disposed ones.
        private void LoadImages()
        {
            DoSwitchImage();
            ApplyFilter();
        }

        private void LoadImageViewModels() => LoadImages();

        private void UpdateImages() => LoadImages();

        private void RefreshImages() => LoadImages();

        private void RefreshImages(IList<DatasetImageAdapter> images)
        {
            foreach (var image in images)
            {
                image.Reload();
            }
            ApplyFilter();
        }

        private void UpdateImageList() => ApplyFilter();

        private void UpdateFileStatusList() => UpdateCounter(SelectedTaskData?.Name);

        private void UpdateTaskList() => TaskDataSet = Project.TaskDataSet;

        private void RefreshSelectTask()
        {
            SelectedTaskData = TaskDataSet?.Tasks.FirstOrDefault(task => task.TaskType != TaskType.InputImage);
        }

        private void MakeProjectConnectionImage() => UpdateTaskConnectionImage();

        private void MakeTaskConnectionThumbnail() => DoBuildInformationData();

        private void DisplayTaskConnectionImage() => DoBuildInformationData();

        private void MakeRuleBaseBlockList() => DoBuildRuleBase();

        private void SelectedImageRuleBaseMetadataTest() => DoNavigateRuleBaseCanvas();

        private void RefreshViewInformation() => DoBuildInformationData();

        /// <summary>
        /// The selected image was read again (by its watcher): its preprocessed image and the
        /// information area follow.
        /// </summary>
        private void SelectedTaskImage_Reloaded(object sender, EventArgs e) => UpdateSelectedImageMat(true);

        private void OnReloadImage(object sender, EventArgs e) => UpdateSelectedImageMat(true);

        /// <summary>
        /// Rebuilds the selected image's preprocessed image (when forced) and the information area.
        /// </summary>
        private void UpdateSelectedImageMat(bool force)
        {
            if (force && SelectedImage != null)
            {
                PreprocessedImage = SelectedImage.GetPreprocessedImage(TemporaryTemporaryPreprocessing);
            }
            DoBuildInformationData();
        }

        /// <summary>
        /// Writes the annotations of the image being left (and of the information area's image).
        /// </summary>
        private void UpdateSelectedImageCacheThumbnail() => SaveAnnotations();

        /// <summary>
        /// The images, previews and predictors dropped on an image or task change are released.
        /// </summary>
        private void HandleTemporaryObjectCollection() => GC.Collect();

        /// <summary>
        /// Before the task changes, the annotations being edited are written.
        /// </summary>
        private void MarkSelectedImageValueEdited(TaskData taskData) => SaveAnnotations();

        /// <summary>
        /// Before the task changes, the preprocessing preview is built for the new task.
        /// </summary>
        private void ApplySelectedTaskData(TaskData taskData) => UpdateTaskDifferenceFilter(taskData);

        /// <summary>
        /// The grid shows the images of the selected task.
        /// </summary>
        private void DatasetImageColumnToGrid() => DoSwitchImage();

        /// <summary>
        /// The tabs, class filter, histories and counts follow the selected task.
        /// </summary>
        private void SubImageMaskMenuParametersUpdate()
        {
            DoUpdateTabVisibility();
            UpdateClassFilters();
            UpdateTrainingHistories();
            UpdateCounter(SelectedTaskData?.Name);
        }

        private void TaskImageDataGrid_ChangeEditTaskRequested(object sender, EventArgs e) => TaskImageViewModelList_SelectedTaskImageViewModelChanged(sender, e);

        // The training and evaluation tabs.
        private void StartTrainingTaskMode(string taskName)
        {
            UpdateTrainingHistories();
            UpdateCounter(taskName);
        }

        private void StartPredictionMode(bool forceUpdate) => UpdateTrainingHistories();

        private void SetPredictedModelPredictionMode(bool forceUpdate, TaskData taskData) => OnSetPredictionInformation(forceUpdate, taskData);

        /// <summary>
        /// The prediction information of the training history chosen in the list.
        /// </summary>
        private void ShowTrainingHistory(TrainingHistory history)
        {
            if (history?.TrainingInformation == null || FilteredImages == null)
            {
                return;
            }
            PredictionInformation = new PredictionInformation(history.TrainingInformation, FilteredImages.Cast<IDatasetImage>().ToList());
        }

        /// <summary>
        /// The prediction of the selected task stops: its predictor is released.
        /// </summary>
        private void DoCancelPredictionData(TaskData taskData)
        {
            _predictor?.Dispose();
            _predictor = null;
        }

        private void PredictImages() => ImagePredictAsync(null, true);

        private void LoadModels() => UpdateTrainingHistories();

        private void RefreshCommands()
        {
            ExportReportCommand.RaiseCanExecuteChanged();
            MoveToEditDatasetViewCommand.RaiseCanExecuteChanged();
        }

        private void UpdateOutputCount() => UpdateCounter(SelectedTaskData?.Name);

        /// <summary>
        /// The preview follows the task's preprocessing (gamma and the rest).
        /// </summary>
        private void UpdateGammaBandColorVisibility(bool visible) => UpdateTaskDifferenceFilter();

        /// <summary>
        /// A class was added to a task: the images show its class names again.
        /// </summary>
        private void UpdateClassFilter(string taskName, string className) => DoEditClassName(taskName);

        /// <summary>
        /// A class was renamed: the annotations of every dataset follow (UpdateClass, behind the
        /// progress dialog), and so does the filter.
        /// </summary>
        private void UpdateClassFilter(string taskName, string prevClassName, string className)
        {
            DoEditClassName(taskName, prevClassName, className);
            if (ClassFilter == prevClassName)
            {
                ClassFilter = className;
            }
        }

        // The repeats of ApplyToImages's apply handlers (ApplyToImages.Repeat, left out) under the names their callers use.
        private void ClassificationClassApply(IList<DatasetImageAdapter> images) => ApplyClasss(images);

        private void ApplyDetectStatus(IList<DatasetImageAdapter> images) => OnApplyError(images);

        public void ImportAllSegmentationLabel() => ImportSegmentationTrainFrag(FilteredImages);

        // The edit commands of the editor's toolbar.
        private void AnnotationEditExecute() => MoveToDefaultEditTab();

        /// <summary>
        /// No dialog holds the text-detection settings: they are the task editor's (TaskDataEditor)
        /// text-detection panel, on the task tab (0).
        /// </summary>
        private void ShowTextDetectEditViewCommandExecuted() => SelectedTaskEditTabIndex = 0;

        /// <summary>
        /// The preprocessing editor (015 EditPreprocessView) of the selected task on the selected
        /// image; what it applies to the task is saved and shown on the image.
        /// </summary>
        private void ShowPreprocessEditViewCommandExecuted()
        {
            if (SelectedTaskData == null || SelectedImage == null)
            {
                return;
            }
            var parameters = new DialogParameters
            {
                { EditPreprocessViewModel.TaskDataKey, SelectedTaskData },
                { EditPreprocessViewModel.TargetImageKey, SelectedImage },
                { EditPreprocessViewModel.ImagesKey, FilteredImages.Cast<IDatasetImage>().ToList() },
                { EditPreprocessViewModel.ResizeDictionaryKey, TaskDataEditor.ResizeTable },
                { EditPreprocessViewModel.ApplyHistDictionaryKey, TaskDataEditor.ApplyHistTable },
            };
            _dialogService.ShowDialog(nameof(Common.Components.Prism.Views.EditPreprocessView), parameters, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    // The task editor panel (TaskDataEditor) listens to this and reloads the
                    // task's values, so its next Apply keeps them.
                    SelectedTaskData.CallProcessingParametersValueUpdatedEvent(false);
                    SaveTaskProcessingParameters(SelectedTaskData.Name);
                    UpdateTaskDifferenceFilter();
                    UpdateSelectedImageMat(true);
                }
            });
        }

        /// <summary>
        /// The folder the segmentation labels are imported from.
        /// </summary>
        private readonly Microsoft.Win32.OpenFolderDialog selectFolder = new Microsoft.Win32.OpenFolderDialog();

        // The status texts the apply dialog offers, with the value each stands for.
        private Dictionary<string, bool> GetCheckStatusDictionary()
        {
            return new Dictionary<string, bool> { { Properties.Resources.VALUE_IS_TRAIN, true }, { Properties.Resources.VALUE_IS_EVAL, false } };
        }

        private Dictionary<string, string> GetAnnotationStatusDictionary()
        {
            var dictionary = new Dictionary<string, string> { { Properties.Resources.ClassClassificationNone, null } };
            foreach (var classData in SelectedTaskData.ClassList)
            {
                dictionary[classData.ClassName] = classData.ClassName;
            }
            return dictionary;
        }

        private Dictionary<string, DetectStatus> GetAnnotationDetectStatusDictionary()
        {
            return new Dictionary<string, DetectStatus>
            {
                { Properties.Resources.ClassDetectionOverlook, DetectStatus.NotDetect },
                { Properties.Resources.ClassDetectionCorrect, DetectStatus.Normal },
                { Properties.Resources.ClassDetectionMisdetection, DetectStatus.Detect },
            };
        }

        /// <summary>
        /// Asks for the status to apply (ApplyAnnotationViewModel); the callback reads the chosen
        /// text under SelectedAnnotationStatusTextKey. useRandom offers the random share of images.
        /// </summary>
        private void ShowAnnotationStatusDialog(AnnotationStatusMode mode, string selectedKey, Action<IDialogResult> callback, bool useRandom = false)
        {
            IEnumerable<string> texts;
            ApplyAnnotationViewModel.ApplyAnnotationType type;
            switch (mode)
            {
                case AnnotationStatusMode.TrainFrag:
                    texts = GetCheckStatusDictionary().Keys;
                    type = ApplyAnnotationViewModel.ApplyAnnotationType.Train;
                    break;
                case AnnotationStatusMode.ClassName:
                    texts = GetAnnotationStatusDictionary().Keys;
                    type = ApplyAnnotationViewModel.ApplyAnnotationType.ClassificationClass;
                    break;
                default:
                    texts = GetAnnotationDetectStatusDictionary().Keys;
                    type = ApplyAnnotationViewModel.ApplyAnnotationType.SegmentaionDetectStatus;
                    break;
            }
            var parameters = new DialogParameters
            {
                { ApplyAnnotationViewModel.ApplyAnnotationTypeKey, type },
                { ApplyAnnotationViewModel.AnnotationStatusTextListKey, texts },
                { ApplyAnnotationViewModel.SelectedAnnotationStatusTextKey, selectedKey },
                { ApplyAnnotationViewModel.UseRandomKey, useRandom },
            };
            _dialogService.ShowDialog(DialogIds.ApplyAnnotationViewModel, parameters, callback);
        }

        /// <summary>
        /// Asks for the comment of the images (EditCommentViewModel).
        /// </summary>
        private void ShowTrainingImageCommentDialog(CommentMode mode, Action<IDialogResult> callback)
        {
            var parameters = new DialogParameters { { EditCommentViewModel.ImageCommentParameter, SelectedImage?.Comment } };
            _dialogService.ShowDialog(DialogNames.EditCommentDialog, parameters, callback);
        }

        // Task and check-state events under the names the main piece subscribes them by.
        // The task list binds the plain TaskDataSet.Tasks, so its view is refreshed to show added,
        // removed and renamed tasks.
        private void TaskDataSet_TasksUpdated(object sender, UpdateTaskEventArgs e)
        {
            CurrentTaskChanged(sender, e);
            _uiDispatcher.Invoke(() => System.Windows.Data.CollectionViewSource.GetDefaultView(TaskDataSet?.Tasks)?.Refresh());
        }

        private void ImageGroupFilterCheckStates_CheckStateChanged(object sender, EventArgs e) => ExecuteUpdateImageGroupFilter(sender, e);

        private void OnImageGroupCheckStateChanged(object sender, EventArgs e) => ExecuteUpdateImageGroupFilter(sender, e);

        private void TaskConnectionThumbnail_Clicked(object sender, EventArgs e) => OnMovedInformation();

        /// <summary>
        /// Places the sub image read from a dropped file (or the current one) on the selected image
        /// in the sub-image dialog; on OK the dropped file replaces the sub image, and the position
        /// is saved and shown; a confirmed delete removes the sub image.
        /// </summary>
        private void ReplaceSubImage(IImage image, string subImageFilePath, bool overrideSubImageFile)
        {
            if (SelectedImage == null)
            {
                return;
            }
            var parameters = new DialogParameters
            {
                { EditSubImageViewModel.TargetImageKey, SelectedImage },
                { EditSubImageViewModel.SubImageKey, image },
            };
            _dialogService.ShowDialog(nameof(Views.EditSubImageView), parameters, result =>
            {
                if (result.Result == ButtonResult.Abort)
                {
                    // A confirmed delete removes the sub image.
                    SelectedImage.DatabaseImage.DeleteSubImage();
                    SelectedImage.UpdateSubImage();
                    return;
                }
                if (result.Result != ButtonResult.OK)
                {
                    return;
                }
                if (overrideSubImageFile)
                {
                    SelectedImage.DatabaseImage.ImportSubImageFile(image);
                }
                SelectedImage.SaveSubImagePosition();
                SelectedImage.UpdateSubImage();
            });
        }

        /// <summary>
        /// The watcher whose changes rebuild the image list: the dataset database's.
        /// </summary>
        private FileEditWatcher _imageListWatcher => _datasetEditWatcher;

        /// <summary>
        /// Sets the detect status of the images and writes their annotations.
        /// </summary>
        private void SetDetectStatus(IList<DatasetImageAdapter> images, DetectStatus detectStatus)
        {
            using (var dbAccessor = Project.CreateAnnotationDbFastAccessor())
            {
                foreach (var image in images)
                {
                    image.UpdateSegmentationDetectStatus(detectStatus);
                    image.SaveAnnotation(dbAccessor);
                }
            }
            EditStateNotifier?.NotifyUpdated(images.Select(image => image.FileName).ToList());
        }

        /// <summary>
        /// The run's history exists: the training tab shows it while the run goes on.
        /// </summary>
        private void NotifyTrainingDirectoryCreated(string trainingDirectoryPath)
        {
            LogManager.Logger.Information($"Training directory: {trainingDirectoryPath}");
            UpdateTrainingState();
        }

        /// <summary>
        /// Annotations are written before the training data is exported from them.
        /// </summary>
        private void PrepareTraining() => SaveAnnotations();

        /// <summary>
        /// Exports the training data of the task's training images and trains the task.
        /// </summary>
        private async Task StartTraining(string taskName, TrainingDataSetProvider datasetProvider, Action<string> trainingDirectoryCreated)
        {
            var images = Images.Where(image => image.TaskData.Name == taskName && image.IsTrain).ToList();
            var history = Project.TrainingManager.PrepareTraining(images, datasetProvider);
            trainingDirectoryCreated?.Invoke(datasetProvider.TrainingDirectoryPath);
            await Project.TrainingManager.StartTrainingAsync(datasetProvider, history, Path.GetFullPath(AppConfig.RealPythonPath)).ConfigureAwait(false);
        }

        /// <summary>
        /// The training state of the selected task (flags, counts, histories) is shown again.
        /// </summary>
        private void UpdateTrainingState()
        {
            _uiDispatcher.Invoke(() =>
            {
                UpdateCounter(SelectedTaskData?.Name);
                UpdateTrainingHistories();
                RefreshCommands();
            });
        }
    }
}
