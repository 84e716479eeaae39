/*
 * Event handlers and helpers for the project editor's task view: they react to task and class
 * edits, run training and evaluation behind progress dialogs, and keep the training counter, the
 * history list, the per-task preprocessing and the class filter list in step with the selected
 * task. Most methods read the shared Project, SelectedTaskData and SelectedImage state and report
 * failures through the dialog service. RunTraining creates the predictor in one dialog's worker,
 * then uses it in a second dialog's worker, and disposes it at the end. The Update methods are
 * called again after other methods change state, such as a rename or a runtime assignment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GongSolutions.Wpf.DragDrop;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Model.Information;
using Belsarel.VI.App.Common.Components.Model.RuleBase;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.Helpers;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public partial class EditProjectViewModel : BindableBase, IDropTarget, IConfirmNavigationRequest, INavigationAware, IDisposable
    {
        #region EventHandler

        // Updates list view when a task changed.
        private void CurrentTaskChanged(object sender, UpdateTaskEventArgs e)
        {
            try
            {
                // Removal is forwarded with the names of every dataset in the current workspace,
                // so the project can drop the task's data from each of them.
                if (e.UpdateType == UpdateTaskEventArgs.UpdateTypes.Remove)
                {
                    Project.RemoveTask(e.TaskData.Name, AppConfig.CurrentWorkspace.Datasets.Select(dataset => dataset.Name).ToList());
                }
                else if (e is RenameTaskEventArgs renameTaskEventArgs)
                {
                    // A rename touches stored file paths, so the selected image, the image list,
                    // the counter and the difference filter are all rebuilt. The null argument
                    // makes UpdateTaskDifferenceFilter fall back to SelectedTaskData.
                    Project.RenameTask(renameTaskEventArgs.OrgTaskName, e.TaskData.Name, AppConfig.CurrentWorkspace.Datasets.Select(dataset => dataset.Name).ToList());
                    if (SelectedImage != null)   SelectedImage.Reload(false);
                    UpdateImages();
                    UpdateCounter(SelectedTaskData?.Name);
                    UpdateTaskDifferenceFilter(null);
                }
                else if (e.UpdateType == UpdateTaskEventArgs.UpdateTypes.AppendClass)
                {
                    // An AppendClass update is expected to carry UpdateClassEventArgs, which
                    // supplies the class name. The filter for that class is updated first, then
                    // the whole filter list is rebuilt.
                    var updateClassEventArgs = e as UpdateClassEventArgs;
                    UpdateClassFilter(updateClassEventArgs.TaskData.Name, updateClassEventArgs.ClassData.ClassName);
                    UpdateClassFilters();
                }
                else if (e is RenameClassEventArgs renameClassEventArgs)
                {
                    // The old and new class names are both passed so the existing filter entry can
                    // be renamed rather than added.
                    UpdateClassFilter(renameClassEventArgs.TaskData.Name, renameClassEventArgs.OrgClassName, renameClassEventArgs.ClassData.ClassName);
                    UpdateClassFilters();
                }

                // The view refresh below needs a selected image. Returning here still runs the
                // finally block, so commands are refreshed on every path.
                if (SelectedImage == null)   return;

                UpdateGammaBandColorVisibility(true);

                // View information is rebuilt only when no rule-base block list is present.
                if (RuleBaseBlockList == null)
                {
                    RefreshViewInformation();
                }

                UpdateOutputCount();
            }
            catch (Exception exception)
            {
                // Any failure in the branches above is logged, and the full exception text is
                // shown as the dialog detail.
                LogManager.Logger.Error("Could not refresh images.", exception);
                var parameters = new DialogParameters();
                var message = new MessageParameter
                {
                    Message = _res.GetValue<string>("Strings.ModelingTool.Message.Error.UpdateError"),
                    MessageDetail = exception.ToString()
                };
                parameters.Add(MessageParameter.Key, message);
                _dialogService.ShowDialog("MessageDialog", parameters, result => { });
            }
            finally
            {
                RefreshCommands();
            }
        }

        // Saves the task connection image as the thumbnail of the dataset and shows it.
        private void UpdateTaskConnectionImage()
        {
            // Nothing is saved until both a dataset and a rendered connection image exist.
            if (Dataset == null || TaskConnectionImage == null)   return;

            // IImage is necessary for saving the image. 
            using (IImage img = BitmapSourceConverter.ToIImage(TaskConnectionImage))
            {
                Project.UpdateThumbnailImage(Dataset, img);
                // The displayed thumbnail is converted back from the same IImage that was saved,
                // so the shown and stored thumbnails match. The IImage is disposed when the using
                // block ends.
                _taskConnectionThumbnail.Image = BitmapSourceConverter.ToBitmapSource(img);
            }
        }

        /// <summary>
        /// Runs in two phases, each behind its own progress dialog. The first dialog's worker
        /// creates and loads the predictor. The second predicts every selected image and stores the
        /// results. When images is null or empty, the whole dataset is used. Otherwise only dataset
        /// images whose file names appear in images are kept.
        /// </summary>
        private void RunTraining(TaskData taskData, ROIImageProvider roiImageProvider, TrainingHistory trainHistory, bool showDashBoardMessage, bool moveDashBoard = true, IList<DatasetImageAdapter> images = null)
        {
            Predictor predictor = null;
            IList<DatabaseImage> databaseImages = Dataset.Images;
            if (images != null && images.Any())
            {
                var names = images.Select(data => data.FileName).ToList();
                databaseImages = databaseImages.Where(image => names.Contains(image.FileName)).ToList();
            }

            try
            {
                LogManager.Logger.Information($"Start Training: {taskData.Name}");

                var progressMessageParameter = new ProgressMessageParameter
                {
                    Message = string.Format(CultureInfo.CurrentCulture, _res.GetValue<string>("Strings.String.InitializingMessage"), taskData.Name),
                    IsIndeterminate = true,
                    Cancellable = false,
                    Worker = async (cancellationToken, updateProgress) => { predictor = new Predictor(taskData, roiImageProvider, trainHistory, System.IO.Path.GetFullPath(AppConfig.RealPythonPath)); predictor.Load(taskData.DifferenceTemplateImageFilePath, taskData.FixedMaskTemplateImageFilePath, databaseImages[0]); }
                };

                // The history becomes the runtime model before the dialog opens, whatever the
                // dialog's result turns out to be.
                Project.TrainingManager.AssignRuntimeModel(trainHistory);

                bool isContinue = true;
                var parameters = new DialogParameters();
                parameters.Add(ProgressMessageParameter.Key, progressMessageParameter);
                // Only an OK result from the first dialog lets evaluation run. Any other result
                // skips to the finally block, which disposes the predictor.
                _dialogService.ShowDialog("ProgressMessageDialog", parameters, result => { isContinue = result.Result == ButtonResult.OK; });

                LogManager.Logger.Information($"Finish Training: {taskData.Name}");

                if (!isContinue)   return;

                LogManager.Logger.Information($"Start Evaluation: {taskData.Name}");

                progressMessageParameter = new ProgressMessageParameter
                {
                    Message = string.Format(CultureInfo.CurrentCulture, _res.GetValue<string>("Strings.String.EvaluatingMessage"), taskData.Name),
                    MessageDetail = databaseImages.FirstOrDefault()?.FileName ?? "",
                    IsIndeterminate = false,
                    MaxValue = databaseImages.Count,
                    Worker = async (cancellationToken, updateProgress) =>
                    {
                        // The counter starts at 1 and is reported after each image. With MaxValue
                        // 3, progress reads 1, 2, then 3 when the last image is done.
                        var imageCount = 1;
                        // One accessor is shared by the whole loop and disposed when the worker
                        // finishes.
                        using var accessor = Project.CreatePredictionDbFastAccessor();
                        foreach (var databaseImage in databaseImages)
                        {
                            // Each original image is disposed right after its prediction, so only
                            // one is held at a time. The prediction is saved as the image's.
                            {
                                var predictionData = predictor.Predict(databaseImage, Project.GetTaskPredictionDirectoryPath(Dataset.Name, taskData.Name));
                                // A null prediction leaves the stored prediction unchanged, but
                                // progress still advances for that image.
                                if (predictionData != null)
                                {
                                    var prediction = accessor.FindPrediction(taskData, databaseImage.FileName);
                                    prediction.PredictionData = predictionData;
                                    accessor.SavePrediction(prediction);
                                }
                                updateProgress(null, databaseImage.FileName, imageCount);
                                imageCount++;
                            }
                        }
                    }
                };
                parameters = new DialogParameters();
                parameters.Add(ProgressMessageParameter.Key, progressMessageParameter);
                _dialogService.ShowDialog("ProgressMessageDialog", parameters, result => { });
            }
            finally
            {
                // The null check covers the case where the predictor was never created, such as an
                // early exit or an exception before the worker ran.
                predictor?.Dispose();
            }
        }

        private void RunAlignmentTraining_Click()
        {
            if (SelectedTaskData == null)   return;

            // The dialog below is shown only when the selected task reports IsTraining. Otherwise
            // the method logs and returns.
            if (!SelectedTaskData.IsTraining)
            {
                LogManager.Logger.Information("There is nothing to train in this task.");
                return;
            }

            var progressMessageParameter = new ProgressMessageParameter
            {
                Message = _res.GetValue<string>("Strings.String.InitializingMessage"),
                MessageDetail = "",
                IsIndeterminate = true,
                Cancellable = false,
                Worker = async (cancellationToken, updateProgress) =>
                {
                    // The worker only waits ten seconds, so the dialog stays open for that long.
                    await Task.Delay(10000);
                }
            };
            var parameters = new DialogParameters();
            parameters.Add(ProgressMessageParameter.Key, progressMessageParameter);
            _dialogService.ShowDialog("ProgressMessageDialog", parameters, result => { });
        }

        // Updates the number of images for training.
        private void UpdateCounter(string taskName)
        {
            // A null or empty name clears both the prediction image and the count.
            if (String.IsNullOrEmpty(taskName))
            {
                TrainingPredictionImage = null;
                TrainingImageCount = 0;
                return;
            }

            // While the task is being trained, the count comes from that training's history, and
            // TrainingPredictionImage is left as it is.
            var runningTask = Project.TrainingManager.CurrentTasks.FirstOrDefault(task => task.TaskData.Name == taskName);
            if (runningTask != null)
            {
                TrainingImageCount = runningTask.History.TrainingImageCount;
                return;
            }

            TrainingPredictionImage = null;
            if (Project.TrainingManager.Histories.ContainsKey(taskName))
            {
                _ = Project.TrainingManager.Histories[taskName].FirstOrDefault(d => d.UseRuntime) ?? Project.TrainingManager.Histories[taskName][0];
            }

            // Otherwise the count is the number of listed images flagged for training. For
            // example, 5 images with 2 marked IsTrain gives 2.
            TrainingImageCount = Images.Count(image => image.IsTrain);
        }

        // Trains the selected task again with the settings of its runtime model.
        private void RetrainSelectedTask(IList<DatasetImageAdapter> images, bool moveDashBoard)
        {
            if (SelectedTaskData == null)   return;

            // Retraining needs a runtime history and must not start while the task is already
            // training. Either problem shows the retrain error instead.
            var history = Project.TrainingManager.FindHistoryForRuntime(SelectedTaskData.Name);
            if (history == null || SelectedTaskData.IsTraining)
            {
                var parameters = new DialogParameters();
                var message = new MessageParameter { MessageStyle = MessageStyle.Error };
                message.Message = _res.GetValue<string>("Strings.ModelingTool.Message.Error.RetrainError");
                parameters.Add(MessageParameter.Key, message);
                _dialogService.ShowDialog("MessageDialog", parameters, result => { });
                return;
            }

            // The GPU check uses the device type stored in the history's settings, not the current
            // task settings.
            if (history.TrainingInformation.TaskData.TrainingParameters.TrainingDeviceType == DeviceType.Gpu)
            {
                CudaCompatibilityChecker.Check(_res, true);
            }

            // The history's own TaskData is passed, so the retrain repeats the settings of the
            // runtime model. The images argument can narrow the run to a subset.
            RunTraining(history.TrainingInformation.TaskData, Project.GetROIImageProvider(), history, false, moveDashBoard, images);
        }

        // Assigns a finished training to the runtime model.
        private void SetRuntimeModel(TrainingHistory history)
        {
            if (history == null)   return;

            // Only a finished training can become the runtime model. After assigning it, the
            // history list and the counter are refreshed to show the change.
            if (history.IsTrainFinished)
            {
                Project.TrainingManager.AssignRuntimeModel(history);
                UpdateTrainingHistories();
                UpdateCounter(SelectedTaskData?.Name);
                return;
            }

            var parameters = new DialogParameters();
            var message = new MessageParameter { MessageStyle = MessageStyle.Error };
            message.Message = _res.GetValue<string>("Strings.ModelingTool.Message.Error.TrainingNotFinished");
            parameters.Add(MessageParameter.Key, message);
            _dialogService.ShowDialog("MessageDialog", parameters, result => { });
        }

        // Deletes a training history. When it was the runtime model, the next finished training takes its place.
        private void DeleteTrainingHistory(TrainingHistory history)
        {
            if (history == null)   return;

            try
            {
                // The history is removed and the list rebuilt before a successor is chosen, so the
                // deleted entry cannot be picked again.
                Project.TrainingManager.RemoveTrainingHistory(history);
                UpdateTrainingHistories();
                if (history.UseRuntime)
                {
                    // The successor is the first finished history in list order. If none is
                    // finished, the task is left without a runtime model.
                    var nextHistory = TrainingHistories?.FirstOrDefault(data => data.IsTrainFinished);
                    if (nextHistory != null)   SetRuntimeModel(nextHistory);
                }
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error("Could not delete the training history.", exception);
                var parameters = new DialogParameters();
                var message = new MessageParameter
                {
                    Message = _res.GetValue<string>("Strings.ModelingTool.Message.Error.DeleteTrainingHistoryError"),
                    MessageDetail = exception.ToString()
                };
                parameters.Add(MessageParameter.Key, message);
                _dialogService.ShowDialog("MessageDialog", parameters, result => { });
            }
        }

        // Updates the training histories of the selected task.
        private void UpdateTrainingHistories()
        {
            if (SelectedTaskData != null && Project.TrainingManager.Histories.ContainsKey(SelectedTaskData.Name))
            {
                // ToList gives a new list instance on each call, so the bound property changes
                // even when the contents are the same.
                TrainingHistories = Project.TrainingManager.Histories[SelectedTaskData.Name].ToList();
                return;
            }

            TrainingHistories = null;
        }

        private void UpdateTaskDifferenceFilter(TaskData targetTaskData = null)
        {
            var taskData = targetTaskData ?? SelectedTaskData;
            // The previous preprocessing is disposed on every call, including when no task is
            // available.
            _temporaryPreprocessing?.Dispose();
            if (taskData != null)
            {
                // The difference template path must be set before the preprocessing object is
                // built, because that path is passed to its constructor.
                taskData.DifferenceTemplateImageFilePath = Project.GetTaskDifferenceTemplateImageFilePath(taskData.Name);
                _temporaryPreprocessing = new TemporaryPreprocessing(taskData.IsGrayscale, taskData.ResizeSize, taskData.ApplyHistTileSize, taskData.DifferenceTemplateImageFilePath, taskData.GammaValue);
                taskData.FixedMaskTemplateImageFilePath = Project.GetTaskFixedMaskTemplateImageFilePath(taskData.Name);
            }
            if (taskData == null)   return;
            var date = DateTime.Now;
            // The default report file name is the task name, made valid as a file name, followed
            // by today's date. The year is padded to four digits and the month and day to two.
            InitialReportExportFileName = $"{FileUtils.ToValidFileName(taskData.Name)}{String.Format("一线{0:D4}年{1:D2}月{2:D2}日", date.Year, date.Month, date.Day)}";
        }

        // List of classes editing project has.
        private void UpdateClassFilters()
        {
            // The leading empty entry stands for no class filter and is always the first choice.
            var classFilters = new List<string> { "" };
            if (SelectedTaskData != null)
            {
                classFilters.AddRange(new DisplayClassNameProvider(_res).ClassNames(SelectedTaskData));
            }
            ClassFilters = classFilters;
            // If the current filter is not in the new list, for example because the class was
            // renamed away or the task changed, it is reset to the empty entry.
            if (!classFilters.Contains(ClassFilter))
            {
                ClassFilter = "";
            }
        }

        #endregion
    }
}
