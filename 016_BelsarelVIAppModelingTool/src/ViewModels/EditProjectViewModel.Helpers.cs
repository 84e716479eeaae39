using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.VI.App.Common;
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

        private void SaveProjectToDisk() => Project.Save();

        private void SaveTaskProcessingParameters(string taskName) => Project.Save();

        private void SetDatasetParameters()
        {
            ImageCount = Dataset.ImageCount;
        }

        /// <summary>
        /// Worker of the dataset change's progress dialog: the images of the new dataset are loaded.
        /// </summary>
        private Task UpdateDataset(CancellationToken cancellationToken, ProgressMessageParameter.UpdateProgress updateProgress)
        {
            _uiDispatcher.Invoke(DoSwitchImage);
            return Task.CompletedTask;
        }

        // Image loading and refreshing under the names the pieces call them by.
        private void LoadImages() => DoSwitchImage();

        private void LoadImageViewModels() => DoSwitchImage();

        private void UpdateImages() => DoSwitchImage();

        private void RefreshImages() => DoSwitchImage();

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
        /// Writes the annotation of the image being left back to its database.
        /// </summary>
        private void UpdateSelectedImageCacheThumbnail()
        {
            _selectedImage?.UpdateAnnotation();
        }

        /// <summary>
        /// The images, previews and predictors dropped on an image or task change are released.
        /// </summary>
        private void HandleTemporaryObjectCollection() => GC.Collect();

        private void MarkSelectedImageValueEdited(DatasetImageAdapter image)
        {
            image?.UpdateAnnotation();
            image?.Reload();
        }

        // Task and check-state events under the names the main piece subscribes them by.
        private void TaskDataSet_TasksUpdated(object sender, UpdateTaskEventArgs e) => CurrentTaskChanged(sender, e);

        private void ImageGroupFilterCheckStates_CheckStateChanged(object sender, EventArgs e) => ExecuteUpdateImageGroupFilter(sender, e);

        private void OnImageGroupCheckStateChanged(object sender, EventArgs e) => ExecuteUpdateImageGroupFilter(sender, e);

        private void TaskConnectionThumbnail_Clicked(object sender, EventArgs e) => OnMovedInformation();

        /// <summary>
        /// Replaces the selected image's sub image by the one read from a dropped file (the edit of
        /// the current one only tells the views to show it again).
        /// </summary>
        private void ReplaceSubImage(IImage image, string subImageFilePath, bool overrideSubImageFile)
        {
            if (SelectedImage == null)
            {
                return;
            }
            if (overrideSubImageFile)
            {
                SelectedImage.DatabaseImage.ImportSubImageFile(image);
            }
            SelectedImage.UpdateSubImage();
        }

        private void NotifyTrainingDirectoryCreated(string trainingDirectoryPath)
        {
            LogManager.Logger.Information($"Training directory: {trainingDirectoryPath}");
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
