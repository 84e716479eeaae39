using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.ModelingTool.Models;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    // The constructor (PropertiesAndConstructor) wires the commands to handler names; the pieces hold the handlers under
    // other names. Each handler here hands on to the piece that does the work.
    public partial class EditProjectViewModel
    {
        private void ApplyProjectComment() => OnSaveCommment();

        private void _ImageStateChangedText(IDatasetImage image) => DoUpdateAnnotation(image);

        private void SwitchImage(SwitchImageEventArgs e) => OnSwitchImage(e);

        private void TrainingStartAsyncExecute() => OnStartTraining();

        private async void TrainingStopAsyncExecute() => await StopTraining(SelectedTaskData).ConfigureAwait(true);

        private void RecountExecute() => UpdateCounter(SelectedTaskData?.Name);

        private void ExportReportViewCommandExecuted() => ExportReport();

        private void ApplyFilterExecute(ApplyFilterEventArgs e) => OnApplyFilter(e);

        private void ChangeTrainingHistoryExecuted(ChangeTrainingHistoryEventArgs e) => OnChangeHistory(e);

        private void OnSelectAnnotationImageExecuted(SelectImageEventArgs e) => OnSearch(e);

        private void RemoveTrainingHistoryExecuted(TrainingHistory history) => OnDeleteTrainingHistory(history);

        private void AssignRuntimeTrainingHistoryExecuted(TrainingHistory history) => SetRuntimeModel(history);

        private void RestoreTrainingHistoryExecuted(TrainingHistory history) => OnRestoreTrainingHistory(history);

        private void ApplyAllTrainCommandExecuted() => OnApplyChecks(FilteredImages, true);

        private void ApplySelectedImagesTrainEditAsync(IList<DatasetImageAdapter> images, bool useRandom) => OnApplyChecks(images, useRandom);

        private void ApplyAllClassificationClassCommandExecuted() => ClassificationClassApply();

        private void ApplySelectedImagesClassificationClassCommandExecuted(IList<DatasetImageAdapter> images) => ApplyClasss(images);

        private void ApplyAllSegmentationDetectStatusExecuted() => ApplyDetection();

        private void ApplySelectedImagesSegmentationDetectStatusAsync(IList<DatasetImageAdapter> images, DetectStatus? detectStatus) => OnApplyError(images);

        private void EditProjectViewCommandExecute() => OnNavigateFromOutsideButtonClicked();

        private void SaveAnnotationExecute() => SaveAnnotations();

        private void RequestPredictFromAnnotation() => ExecuteOnCommandPredictImage();

        private void UpdateTrainingPredictionImageCommandExecute() => OnPredictAreaAsync();

        private void OnAppClosing(object sender, CancelEventArgs e) => OnClosedProject(sender, e);

        /// <summary>
        /// Predicts the given images again, or all the dataset's, with the selected task's runtime
        /// model (RetrainSelectedTask -> RunTraining), then shows the images with their predictions
        /// (and the evaluation, on its tab).
        /// </summary>
        private void ImagePredictAsync(IList<DatasetImageAdapter> images, bool all)
        {
            RetrainSelectedTask(all ? null : images, true);
            LoadImages();
            if (NavigationType == NavigationType.Evaluation)
            {
                OnSetPredictionInformation(true, SelectedTaskData);
            }
        }

        /// <summary>
        /// Back to the workspace, which shows the project list with this project selected. The
        /// project is saved first, as leaving for the dataset editor does: leaving clears it.
        /// </summary>
        private void ShowProjectListView()
        {
            OnPreConfirmation();
            var parameters = new NavigationParameters
            {
                { WorkspaceViewModel.NavigateViewModelParameter, nameof(ProjectListViewModel) },
                { WorkspaceViewModel.SelectProjectNameParameter, Project?.Name },
            };
            _regionManager.RequestNavigate(RegionNames.MainContent, NavigationNames.WorkspaceViewModel, parameters);
        }

        /// <summary>
        /// Opens the runtime evaluation of this project (EvaluateRuntimeViewModel reads these keys).
        /// </summary>
        private void ShowEvaluateRuntimeView()
        {
            var parameters = new DialogParameters
            {
                { Project.RuntimeProjectParameter, Project },
                // The evaluation reads it as "the caller holds the dataset lock", which the editor does
                // exactly while its dataset is editable.
                { EvaluateRuntimeViewModel.IsLockedDatasetParameter, IsEditableDataset },
                { EvaluateRuntimeViewModel.IsEditableParameter, EditProjectModeManager.IsEditable },
            };
            _dialogService.ShowDialog(DialogNames.EvaluateRuntimeView, parameters, result =>
            {
                // OK: the evaluation kept its edits as the project's new task set. The editor takes
                // it up, with the same task selected, and saves it.
                if (result.Result == ButtonResult.OK)
                {
                    var taskName = SelectedTaskData?.Name;
                    TaskDataSet = null;
                    TaskDataSet = Project.TaskDataSet;
                    SelectedTaskData = TaskDataSet.Tasks.FirstOrDefault(task => task.Name == taskName);
                    OnPreConfirmation();
                }
            });
        }

        private void CopyFilenamesToClipboard(IList<DatasetImageAdapter> images)
        {
            Clipboard.SetText(string.Join("\r\n", images.Select(image => image.FileName)));
        }
    }
}
