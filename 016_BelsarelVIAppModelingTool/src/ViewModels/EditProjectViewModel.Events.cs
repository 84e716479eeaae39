/*
 * Handles the project editor's command and event callbacks: opening the editor panel when the task
 * data set is ready, reloading or refiltering images, running a prediction for the selected image
 * inside a progress dialog, and releasing owned resources. The selected image and selected task
 * feed a Predictor that is built lazily and kept in a field until it is replaced or disposed.
 * Results go to the prediction database, and LoadImages then refreshes the view. Prism dialog
 * callbacks run when the dialog closes, so state the dialog may have changed is re-read inside
 * them.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.Resources.Rennemex;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public partial class EditProjectViewModel : BindableBase, IDropTarget, IConfirmNavigationRequest, INavigationAware, IDisposable
    {
        // 学習・オーバーキルボタン押下
        private void ExecuteOnCommandUpdateStrategyPage()
        {
            // Without a task data set the command does nothing and shows no message.
            if (TaskDataSet == null)
            {
                return;
            }
            // The checks run in order and the first failure wins: an ongoing training first, then
            // a null result for runtime training history, then unfinished score map processing.
            // The editor panel opens only when all three pass.
            if (TaskDataSet.IsTraining)
            {
                var parameters = new DialogParameters
                {
                    { CommandParameters.MessageQueryKey, new MessageParameter
                    {
                        Message = this.resourceReader.GetValue<string>(RennemexPropertyKeys.TrainingMessage)
                    } }
                };
                // The callback is empty because the message is informational only.
                this.dialogService.ShowDialog(ViewNames.MessageView, parameters, result => { });
            }
            else if (Project.TrainingManager.FindTrainingHistoriesForRuntime(TaskDataSet) == null)
            {
                var parameters = new DialogParameters
                {
                    { CommandParameters.MessageQueryKey, new MessageParameter
                    {
                        Message = this.resourceReader.GetValue<string>(RennemexPropertyKeys.CantStartPredictionMessage)
                    } }
                };
                this.dialogService.ShowDialog(ViewNames.MessageView, parameters, result => { });
            }
            else if (!TaskDataSet.CheckScoreMapProcessingTasks())
            {
                var parameters = new DialogParameters
                {
                    { CommandParameters.MessageQueryKey, new MessageParameter { Message = this.resourceReader.GetValue<string>(RennemexPropertyKeys.ProcessingScoreMapMessage) } }
                };
                this.dialogService.ShowDialog(ViewNames.MessageView, parameters, result => { });
            }
            else
            {
                // CanCopyTask is true only while copySourceTaskData holds a source task.
                var navigationParameters = new DialogParameters
                {
                    { CommandParameters.ProjectQueryKey, this.Project },
                    { CommandParameters.CanCopyTaskQueryKey, this.copySourceTaskData != null },
                    { CommandParameters.IsEditableQueryKey, EditProjectModeManager.IsEditable }
                };
                this.dialogService.ShowDialog("EditorPanelView", navigationParameters, result =>
                {
                    // The comparison is by reference, so the editor replacing Project.TaskDataSet
                    // with any new object triggers the reset, even one with equal contents.
                    if (!ReferenceEquals(TaskDataSet, Project.TaskDataSet))
                    {
                        // 学習データセットが変更されたらリセット
                        TaskDataSet = null;
                        TaskDataSet = Project.TaskDataSet; // 現在の学習データセットを再取得
                    }
                    // Prediction runs only on OK; any other result keeps the reloaded data set
                    // without predicting.
                    if (result.Result == ButtonResult.OK)
                    {
                        PredictImages();
                    }
                });
            }
        }

        // 学習・オーバーキル⇒編集パネルのタブ初期化
        private void ExecuteResetSelectedTaskEditTabIndex(object sender, EventArgs e)
        {
            // Resets the edit panel to its first tab.
            SelectedTaskEditTabIndex = 0;
        }

        private void ExecuteClosedEditing(object sender, EventArgs e)
        {
            // BeginInvoke queues LoadImages on invokeDispatcher, so it runs after this handler
            // returns rather than inside the event.
            this.invokeDispatcher.BeginInvoke(() =>
            {
                this.LoadImages();
            });
        }

        private void ExecuteUpdateImageGroupFilter(object sender, EventArgs e)
        {
            // "== true" skips unchecked and null states. The query is lazy, so Any, Count and
            // First each re-evaluate it.
            var checkedImageGroups = this.ImageGroupFilterCheckStates?.Where(data => data.IsChecked == true);
            if (checkedImageGroups != null && checkedImageGroups.Any())
            {
                // Example: one checked group "A" gives the filter "A"; two or more give
                // categorizeFilterValue; none, or a null collection, give an empty string.
                if (checkedImageGroups.Count() == 1)
                {
                    this.imageGroupNameFilter = checkedImageGroups.First().Name;
                }
                else
                {
                    this.imageGroupNameFilter = this.categorizeFilterValue;
                }
            }
            else
            {
                this.imageGroupNameFilter = "";
            }
            // The backing field was set directly, so the change is raised by hand before the
            // filtered list is recomputed.
            this.RaisePropertyChanged(nameof(ImageGroupNameFilter));
            this.UpdateFilteredImages();
        }

        private void SetupAndExecutePredictTask(TaskData taskData)
        {
            // The old predictor is disposed before replacement. A new one is built only for
            // text-detection tasks; a null task or any other type leaves the field null.
            this.predictor?.Dispose();
            this.predictor = taskData == null || taskData.TaskType != TaskType.TextDetection ? null : new Predictor(taskData, Project.GetROIImageProvider(), null, AppConfig.RealPythonPath);
        }

        /// <summary>
        /// 任意の検査の推論実行
        /// </summary>
        private void ExecuteOnCommandPredictImage()
        {
            // With no selected image the command does nothing; with no selected task it returns
            // before any dialog.
            DatasetImageAdapter selectedImage = this.SelectedImage;
            if (selectedImage != null)
            {
                if (this.SelectedTaskData == null)
                {
                    return;
                }
                var progress = new ProgressMessageParameter
                {
                    Message = this.resourceReader.GetValue<string>(RennemexPropertyKeys.PreparePredictMessage),
                    IsIndeterminate = true,
                    Worker = (token, update) =>
                    {
                        // Only text-detection tasks do work here; for other types the worker
                        // completes at once and the dialog closes without a prediction.
                        if (this.SelectedTaskData.TaskType == TaskType.TextDetection)
                        {
                            // The predictor is created on first use and then reused while the
                            // field is non-null.
                            if (this.predictor == null)
                            {
                                this.SetupAndExecutePredictTask(this.SelectedTaskData);
                            }
                            if (!this.predictor.IsLoaded)
                            {
                                // The templates and current image are loaded only once per
                                // predictor, on the first prediction after creation.
                                this.predictor.Load(this.SelectedTaskData.DifferenceTemplateImageFilePath, this.SelectedTaskData.FixedMaskTemplateImageFilePath, this.SelectedImage.DatabaseImage);
                            }

                            // The output directory is derived from the image's dataset name and
                            // the selected task's name.
                            var predictionData = this.predictor.Predict(this.SelectedImage.DatabaseImage, Project.GetTaskPredictionDirectoryPath(this.SelectedImage.DatabaseImage.DatasetName, this.SelectedTaskData.Name), null);
                            if (predictionData is TextDetectionPredictionData textDetectionPredictionData)
                            {
                                // The mask is disposed at the end of this block by the using
                                // declaration.
                                using var mask = this.SelectedImage.CreateMaskImage();
                                textDetectionPredictionData.UpdatePreprocessedImageHash(this.PreprocessedImage, mask);
                            }

                            // The accessor is disposed when the worker returns. A null prediction
                            // removes any stored result for the image instead of saving one.
                            using var accessor = Project.CreatePredictionDbFastAccessor();
                            if (predictionData == null)
                            {
                                this.SelectedImage.RemovePrediction(accessor);
                            }
                            else
                            {
                                this.SelectedImage.SavePrediction(predictionData, accessor);
                            }
                        }

                        // All work above runs synchronously, so an already completed task is
                        // returned.
                        return Task.CompletedTask;
                    }
                };
                var navigationParameters = new DialogParameters
                {
                    { CommandParameters.ProgressMessageQueryKey, progress }
                };
                // Cancel does nothing, Abort shows the prediction error message, and any other
                // result reloads the images.
                this.dialogService.ShowDialog(ViewNames.ProgressMessageView, navigationParameters, result =>
                {
                    if (result.Result == ButtonResult.Cancel)
                    {
                        return;
                    }
                    if (result.Result == ButtonResult.Abort)
                    {
                        var parameters = new DialogParameters
                        {
                            { "MessageParameter", new MessageParameter
                            {
                                Message = this.resourceReader.GetValue<string>("PredictErrorMessage")
                            } }
                        };
                        this.dialogService.ShowDialog("MessageViewModel", parameters, b => { });
                    }
                    else
                    {
                        this.LoadImages();
                        return;
                    }
                });
            }
        }

        #region IDisposable Support
        /// <summary>
        /// alreadyDisposed makes repeated calls no-ops. Managed members are released only when
        /// disposing is true, while ovekillTask and predictor are released on both paths. Each
        /// field is nulled after disposal so later null-conditional calls skip it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!alreadyDisposed)
            {
                if (disposing)
                {
                    this.PreprocessiImageProvider?.Dispose();
                    this.PreprocessiImageProvider = null;
                    this.tmpPreprocessing?.Dispose();
                    this.tmpPreprocessing = null;
                    this.noImage?.Dispose();
                    this.noImage = null;
                    this.datasetLock?.Dispose();
                    this.datasetLock = null;
                    this.dbLock?.Dispose();
                    this.dbLock = null;
                    this.DatasetWatcher?.Dispose();
                    this.DatasetWatcher = null;
                    this.ImageDbWatcher?.Dispose();
                    this.ImageDbWatcher = null;
                    this.ImageFilesWatcher?.Dispose();
                    this.ImageFilesWatcher = null;
                    this.TaskImageViewModelList?.Dispose();
                    this.TaskImageViewModelList = null;
                }

                this.ovekillTask?.Dispose();
                this.ovekillTask = null;

                if (this.predictor != null)
                {
                    this.predictor.Dispose();
                    this.predictor = null;
                }

                alreadyDisposed = true;
            }
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            // Suppresses finalization because cleanup has already run through Dispose(true).
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support

        private bool IsLearnTrainingTask(TrainingTask task)
        {
            // Tasks are matched by name, not reference, and SelectedTaskData must be non-null
            // here.
            return task.TaskData.Name == this.SelectedTaskData.Name;
        }

        private Task UpdateImageGroups(CancellationToken token, ProgressMessageParameter.UpdateProgress update)
        {
            // Any running lazy load is cancelled first, so images are not loaded while their ROIs
            // are being cleared.
            DatasetImagesLazyLoader.Cancel();

            foreach (DatasetImageAdapter image in Images)
            {
                image.ClearROIs();
            }

            // Loading restarts over every image with the argument 3000. The method ignores token
            // and update and returns a completed task without waiting for LoadAsync.
            DatasetImagesLazyLoader.LoadAsync(Images, 3000);

            return Task.CompletedTask;
        }

        /// <summary>
        /// オーバーキル実行後の処理
        /// </summary>
        private void ShowOveKillResults(IDialogResult result)
        {
            // Any result other than OK shows the recalculation error message; OK shows nothing.
            if (result.Result != ButtonResult.OK)
            {
                var parameters = new DialogParameters
                {
                    { "MessageParameter", new MessageParameter
                    {
                        Message = this.resourceReader.GetValue<string>("RecalculateErrorMessage")
                    } }
                };
                this.dialogService.ShowDialog("MessageViewModel", parameters, b => { });
            }
        }
    }
}
