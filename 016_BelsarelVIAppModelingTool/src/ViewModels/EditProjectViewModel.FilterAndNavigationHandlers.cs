/*
 * Handles the project editor's navigation, saving and image list. It leaves for the dataset editor
 * or the management view, saves the project and its annotations, and filters and sorts the dataset
 * images into FilteredImages. It also picks the trained model used for prediction and moves
 * between edit tabs and images. Navigation and closing are refused while TaskDataSet or the
 * training manager reports training; otherwise the watcher fields are disposed or handed over
 * before the region changes. OnPreConfirmation and SaveAnnotations catch their own failures and
 * show a dialog, so callers carry on after a failed save. Tab changes all go through
 * SelectedTaskEditTabIndex with the values 1 to 4.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GongSolutions.Wpf.DragDrop;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// プロジェクトを編集する画面のViewModelを表すクラスです。
    /// </summary>
    public partial class EditProjectViewModel : BindableBase, IDropTarget, IConfirmNavigationRequest, INavigationAware, IDisposable
    {
        /// <summary>
        /// <para>別画面への遷移を行います。</para>
        /// <para>学習中の場合は警告を表示して遷移しません。</para>
        /// </summary>
        private void OnNavigateFromOutsideButtonClicked()
        {
            // The == true test lets a null TaskDataSet or a false or null flag pass. While
            // training, the warning is shown, its result is ignored, and nothing is disposed,
            // saved or navigated.
            if (TaskDataSet?.IsTraining == true)
            {
                DialogParameters parameters =
                    new DialogParameters();
                MessageParameter parameter = new MessageParameter();

                parameter.Message = _resourceReader.GetValue<string>("ConfirmDataUpdate");
                parameters.Add(MessageParameter.Key, parameter);

                this._dialogService.ShowDialog(
                    "WarningDialogView", parameters, result => { });
                return;
            }

            // Both watcher fields are disposed and set to null before the save and the navigation.
            // Because they are null afterwards, later ?.Dispose calls in OnClosedProject and the
            // other handlers skip them instead of disposing them twice.
            _datasetEditWatcher?.Dispose();
            _datasetEditWatcher = null;

            _datasetImageAdapterWatcher?.Dispose();
            _datasetImageAdapterWatcher = null;
            // The project is saved before leaving. If it is not updatable, or the save fails,
            // navigation still goes ahead, because OnPreConfirmation returns normally in both
            // cases.
            OnPreConfirmation();
            
            NavigationParameters navParameters =
                new NavigationParameters();

            // On this path the DatasetSelected key carries the text EditProject, while the
            // management path puts the Dataset object under the same key.
            navParameters.Add(DataName.DatasetSelected.ToString(), "EditProject");
            // The dataset editor takes the dataset and its lock over, and Back returns to the project list.
            navParameters.Add(NavigationParameterNames.Dataset, Dataset);
            navParameters.Add(NavigationParameterNames.LockFile, _datasetLockFile);
            navParameters.Add(EvaluateRuntimeContentViewModel.CloseActionParameter, new Action(ShowProjectListView));
            lockFile = null;
            // RequestNavigate comes last, after every parameter is added and both watcher fields
            // are cleared.
            _regionManager.RequestNavigate(RegionNames.MainContent, "DataSetManagerView", navParameters);
        }

        /// <summary>
        /// <para>データセットの管理画面への遷移を行います。</para>
        /// </summary>
        private void OnNavigateFromOutsideButtonManagementClicked()
        {
            // Same training guard as the dataset editor handler, but it uses the ConfirmOpenFolder
            // message in ConfirmDialogView and ignores the dialog result.
            if (TaskDataSet?.IsTraining == true)
            {
                DialogParameters parameters =
                    new DialogParameters();
                MessageParameter parameter = new MessageParameter();

                parameter.Message = _resourceReader.GetValue<string>("ConfirmOpenFolder");
                parameters.Add(MessageParameter.Key, parameter);

                this._dialogService.ShowDialog(
                    "ConfirmDialogView", parameters, _result => { });
                return;
            }

            // When the workspace has no dataset under DatasetName, the method returns without
            // navigating, and both watchers keep running because nothing has touched them yet.
            if (!AppConfig.CurrentWorkspace.IsExistsDataset(DatasetName))
            {
                return;
            }

            NavigationParameters navParameters =
                new NavigationParameters();

            // Here the DatasetSelected key carries the Dataset object itself.
            navParameters.Add(DataName.DatasetSelected.ToString(), Dataset);
            // _datasetImageAdapterWatcher is handed to the management view as a parameter, so the field is cleared here
            // without disposing it. _datasetEditWatcher reloads this editor and is handed to no one, so it is disposed.
            navParameters.Add("DatabaseImageWatcher", _datasetImageAdapterWatcher);

            _datasetEditWatcher?.Dispose();
            _datasetEditWatcher = null;

            _datasetImageAdapterWatcher = null;
            // The adapter watcher now belongs to the management view through the parameter; this
            // view keeps no reference to it.
            _regionManager.RequestNavigate(RegionNames.MainContent, "ManagementView", navParameters);
        }

        /// <summary>
        /// <para>プロジェクトのコメントの保存を行います。</para>
        /// </summary>
        private void OnSaveCommment()
        {
            // The edited text is copied into the project first, so the save in OnPreConfirmation
            // writes it. If the project is not updatable, the comment stays changed in memory but
            // is not written.
            this.Project.Comment = this.ProjectComment;
            OnPreConfirmation();
        }

        /// <summary>
        /// <para>プロジェクトを保存します。</para>
        /// </summary>
        private void OnPreConfirmation()
        {
            try
            {
                // When IsUpdatable is false the save is skipped. The finally block still runs on
                // this return, so _projectFileWatcher is started even though it was never stopped.
                if (!_editProjectModeManager.IsUpdatable)
                {
                    return;
                }
                LogManager.Logger.Debug("Save Precok start");
                // _projectFileWatcher is stopped for the duration of the save and restarted in finally whether the
                // save succeeds or fails.
                _projectFileWatcher?.Stop();
                // When Project is null nothing is saved, but the watcher is still restarted in
                // finally.
                Project?.Save();
                LogManager.Logger.Debug("Save Precok end");
            }
            catch (Exception ex)
            {
                // Any exception from Stop or Save is logged and shown in a dialog whose result is
                // ignored. It is not rethrown, so callers cannot tell a failed save from a
                // successful one.
                LogManager.Logger.Error("Save Precok Failed.", ex);
                DialogParameters parameters = new DialogParameters();
                MessageParameter messageParameter = new MessageParameter()
                {
                    Message = _resourceReader.GetValue<string>("Save_Annotation_and_Project_failed")
                };
                parameters.Add(MessageParameter.Key, messageParameter);
                _dialogService.ShowDialog("ConfirmDialogView", parameters, result => { });
            }
            finally
            {
                _projectFileWatcher?.Start();
            }
        }

        /// <summary>
        /// <para>タスクと画像が選択されている場合、編集タブを切り替えます。</para>
        /// </summary>
        private void OnUniformGridSwitch()
        {
            // Both a task and an image must be selected; if either is missing, the tab stays as it
            // is.
            if (this.SelectedTaskData != null)
            {
                if (this.SelectedImage != null)
                {
                    this.SelectedTaskEditTabIndex = 1;
                }
            }
        }

        /// <summary>
        /// <para>トレーニングを実行している画面に移動します。</para>
        /// </summary>
        private void OnMovedTraining()
        {
            // Unlike the other tab handlers, this one needs no selected task or image.
            SelectedTaskEditTabIndex = 3;
        }

        /// <summary>
        /// <para>MK-scramble画面に移動します。</para>
        /// </summary>
        private void OnMovedMKScramble()
        {
            if (this.SelectedTaskData != null)
            {
                if (this.SelectedImage != null)
                {
                    // In annotation-only mode, tab 4 is never opened, even when a task and an
                    // image are selected.
                    if(_editProjectModeManager.IsAnnotationOnly)
                    {
                        return;
                    }
                    this.SelectedTaskEditTabIndex = 4;
                }
            }
        }

        /// <summary>
        /// <para>情報を確認する画面に移動します。</para>
        /// </summary>
        private void OnMovedInformation()
        {
            // Same condition and target tab as OnUniformGridSwitch.
            if (this.SelectedTaskData != null)
            {
                if (this.SelectedImage != null)
                {
                    this.SelectedTaskEditTabIndex = 1;
                }
            }
        }

        /// <summary>
        /// <para>プロジェクト配下データセットが持つ画像のリストの情報に対してフィルタリングを行い、結果を<see cref="DatasetImageAdapter" />のリストにして公開します。</para>
        /// </summary>
        private void ApplyFilter()
        {
            //指示するためのフィルター情報を用意し、表示する画像（Filter後）を作成する
            if(Dataset != null)
            {
                List<DatabaseImage> filteredDatabaseImages;

                LogManager.Logger.Debug("フィルタリング処理する直前");
                // When the group filter equals categorizeFilterValue, the checked entries of
                // ImageGroupFilterCheckStates are used instead of one group name. A group filter
                // equal to noGroupFilterValue is passed as null.
                if (this.ImageGroupNameFilter != this.categorizeFilterValue)
                {
                    filteredDatabaseImages = Dataset.FindImagesByFilter(
                        ImageFileNameFilter, ImageCommentFilter,
                        ImageGroupNameFilter == this.noGroupFilterValue ? null : ImageGroupNameFilter,IsImageFileNameFilterCaseSensitive);
                }
                else
                {
                    // Only entries whose IsChecked is exactly true count; false and null entries
                    // are left out. The names go to the dataset together with
                    // ImageGroupNameFiltersOR, which is passed unchanged.
                    IEnumerable<string> selectedGroups = ImageGroupFilterCheckStates
                        .Where((data) => data.IsChecked == true)
                        .Select((data) => data.Name);
                    filteredDatabaseImages =
                        Dataset.FindImagesByFilterMultipleGroups(ImageFileNameFilter, ImageCommentFilter,
                            selectedGroups, ImageGroupNameFiltersOR,IsImageFileNameFilterCaseSensitive);
                }

                // Images are matched to the filtered DatabaseImage list by FileName alone and keep
                // their order from Images. Each image scans the whole filtered list. The query is
                // deferred, so this and the filters chained below run only when the result is
                // enumerated.
                var images = Images.Where(image => filteredDatabaseImages.Any(data => data.FileName == image.FileName));

                //Training Parameter Filterが機能しているなら条件を加える
                if (this.TrainingFlagFilter != null)
                {
                    // A null TrainingFlagFilter means no filter; otherwise only images whose
                    // IsTrain equals it are kept.
                    images = images.Where(image => image.IsTrain == this.TrainingFlagFilter);
                }

                //Class Filterが機能しているなら条件を加える
                if (!string.IsNullOrEmpty(this.ClassFilter))
                {
                    images = images.Where(image =>
                    {
                        switch (image.TaskType)
                        {
                            case TaskType.Classification:
                                // The provider's none label stands for annotations with no class
                                // name, so it is passed on as null.
                                return image.ContainsAnnotationClassName(ClassFilter == _resourceReader.GetValue<string>("GlobalSettings_JudgeStatus_None")
                                    ? null
                                    : ClassFilter);
                            // Detection and segmentation images match on the detect
                            // status derived from the display name. Any other task type never
                            // passes a class filter.
                            case TaskType.Detection:
                            case TaskType.Segmentation:
                                // A new DisplayClassNameProvider is created and ClassFilter is
                                // converted again for every image tested.
                                return image.DetectStatus ==
                                       new DisplayClassNameProvider(_resourceReader).ToDetectStatus(ClassFilter);
                            default:
                                return false;
                        }
                    });
                }

                //Property「DisplayNoROIImage」が偽なら、画像がROIを持たない時falseを返すようにする
                if (!this.DisplayNoROIImage)
                {
                    // With DisplayNoROIImage false, an image is kept only when ROIs is non-null
                    // and has at least one entry; a null ROIs counts as none.
                    images = images.Where(image =>
                    {
                        var rois = image.ROIs;
                        if (rois is null)
                        {
                            return false;
                        }

                        return rois.Any();
                    });
                }

                //検出の反転が機能しているなら条件を加える
                if (IsInversionFilter == true)
                {
                    // names stays a deferred query, so Any and every Contains call re-run the
                    // whole filter chain. Inversion replaces the result with images from the full
                    // Images list, so the earlier filters no longer apply to it. For example, with
                    // Images a, b and c, where a and c pass, the result is b. When nothing passes,
                    // the result stays empty instead of becoming every image.
                    IEnumerable<string> names = images.Select((data) => data.FileName);
                    if (names.Any())
                    {
                        IReadOnlyList<DatasetImageAdapter> inverted = Images?.Where(data =>
                        {
                            return !names.Contains(data.FileName);
                        }).ToList();
                        images = inverted;
                    }
                }

                //並び順を適用する
                SortOrderType sortOrderType = SortOrderTypeDictionary
                    .Where((data) => data.Value == SelectedSortOrderType).FirstOrDefault().Key;
                // The sort key is found by looking up SelectedSortOrderType among the dictionary's
                // values. If no value matches, FirstOrDefault yields a default pair, and its Key
                // is the enum's default value.
                images = SortImages.Sort(images, sortOrderType, IsDescendingOrder);
                LogManager.Logger.Debug("フィルタリング処理を終えたところ");

                // ToList runs the deferred chain once and stores a new list, so FilteredImages is
                // replaced rather than changed in place.
                FilteredImages = images.ToList();
            }
            else
            {
                FilteredImages = null;
            }
            // With no dataset, FilteredImages is null and the count falls back to 0.
            FilteredImageCount = this.FilteredImages?.Count ?? 0;
        }

        /// <summary>
        /// <para>選択されたタスクの推測に使用するモデルを設定します。</para>
        /// </summary>
        private void OnRuntimeModel()
        {
            // forceUpdate true always rebuilds the prediction information when a usable history
            // exists.
            this.OnSetPredictionInformation(true, SelectedTaskData);
        }


        /// <summary>
        /// <para>選択されたタスクの推測に使用するモデルを設定します。</para>
        /// <para>学習履歴が存在しない場合は、警告を表示して学習のタブに移動します。</para>
        /// </summary>
        private void OnSetPredictionInformation(bool forceUpdate, TaskData taskData)
        {
            if (taskData == null)
            {
                return;
            }

            var task = taskData;
            // SelectedTaskData is set before the history lookup, so it changes even when no
            // history is found and the method ends with a warning.
            SelectedTaskData = task;

            TrainingHistory history = null;

            // The history assigned for runtime is tried first. If there is none, the latest
            // history is used only when its training has finished, and it is then assigned as the
            // runtime model so the first lookup finds it next time. An unfinished latest history
            // counts as none.
            history = Project.TrainingManager.FindHistoryForRuntime(taskData.Name);
            if (history == null)
            {
                history = Project.TrainingManager.GetLastHistory(taskData.Name);
                if (history != null && history.IsTrainFinished)
                {
                    Project.TrainingManager.AssignRuntimeModel(history);
                }
                else
                {
                    history = null;
                }
            }

            if (history != null)
            {
                // Reuse needs all of these: forceUpdate false, existing prediction information,
                // and a non-empty image list whose count equals FilteredImages. For example, 20
                // prediction images against 20 filtered images from the same training StartTime
                // return early; 20 against 19 rebuild.
                if (!forceUpdate && this.PredictionInformation != null && 
                    this.PredictionInformation.DatasetImages != null &&
                    this.PredictionInformation.DatasetImages.Count == this.FilteredImages.Count && 
                    this.PredictionInformation.DatasetImages.Any())
                {
                    // 前回と同じタスクでスコアマップの存在を確認する
                    if (this.PredictionInformation.DatasetImages[0].PredictionData is SegmentationPredictionData predictionData)
                    {
                        if (File.Exists(predictionData.ScoreMapImageFilePath))
                        {
                            // 前回と画像情報の数が同じで、ScoreMapImageFilePathも存在している場合は、予想情報の再作成を行わない
                            if (this.PredictionInformation.TrainingInformation.StartTime == history.TrainingInformation.StartTime)
                            {
                                return;
                            }
                        }
                    }
                    else
                    {
                        // The training run is identified by its StartTime; a different start time
                        // rebuilds the information.
                        if (this.PredictionInformation.TrainingInformation.StartTime == history.TrainingInformation.StartTime)
                        {
                            return;
                        }
                    }
                }
                // The new information pairs the history's training information with the current
                // filtered images cast to IDatasetImage.
                this.PredictionInformation = new PredictionInformation(
                    history.TrainingInformation, this.FilteredImages.Cast<IDatasetImage>().ToList());
            }
            else // 選択しているタスクに学習履歴が存在しない場合は、学習のタブに移動する
            {
                DialogParameters parameters =
                    new DialogParameters();
                MessageParameter parameter = new MessageParameter();

                // With no usable history, a warning is shown and the edit tab is then moved to
                // index 2.
                parameter.Message = _resourceReader.GetValue<string>("ApplyRuntime00");
                parameters.Add(MessageParameter.Key, parameter);

                this._dialogService.ShowDialog(
                    "WarningDialogView", parameters, result => { });

                // The tab change is delayed by about 100 ms on a worker thread and then sent back
                // through _uiDispatcher.Invoke, so it happens after this method has returned rather than
                // inside it.
                Task.Run(() =>
                {
                    Thread.Sleep(100);
                    this._uiDispatcher.Invoke(() =>
                    {
                        this.SelectedTaskEditTabIndex = 2;
                    });
                });
            }
        }

        /// <summary>
        /// <para>プロジェクトが閉じられた際に実行する処理を行います。</para>
        /// <para>このタイミングで全データの保存を行います。</para>
        /// </summary>
        /// <param name="sender">イベントの送信元です。</param>
        /// <param name="e">学習中の場合に閉じる処理をキャンセルするのに使用します。</param>
        private void OnClosedProject(object sender, CancelEventArgs e)
        {
            // With no project, closing goes ahead and nothing is saved or disposed.
            if (Project == null)
            {
                return;
            }
            var tasks = Project.TrainingManager.CurrentTasks;

            // Any current training task cancels the close through e.Cancel and shows a warning.
            // Nothing is saved or disposed in that case.
            if (tasks.Any())
            {
                e.Cancel = true;
                DialogParameters parameters =
                    new DialogParameters();
                MessageParameter parameter = new MessageParameter();

                parameter.Message = _resourceReader.GetValue<string>("Datasaving_Datasetimages_Training");
                parameters.Add(MessageParameter.Key, parameter);

                this._dialogService.ShowDialog(
                    "WarningDialogView", parameters, result => { });
                return;
            }

            // Everything is saved before disposal. _projectFileWatcher is disposed only after OnPreConfirmation,
            // because that method restarts it.
            OnPreConfirmation();
            // SaveAnnotations runs after the project save and catches its own errors, so a failed
            // annotation save does not stop the disposal below.
            SaveAnnotations();

            SelectedImage?.SaveSubImagePosition();

            // Each watcher is disposed and set to null, so a later close or navigation handler
            // skips it through the ?. checks.
            this._trainingImageEditWatcher?.Dispose();
            this._trainingImageEditWatcher = null;

            _projectFileWatcher?.Dispose();
            _projectFileWatcher = null;

            _datasetImageAdapterWatcher?.Dispose();
            _datasetImageAdapterWatcher = null;
        }

        /// <summary>
        /// <para>選択されている学習履歴が変更された際の処理を行います。</para>
        /// </summary>
        /// <param name="e">変更のあった学習履歴の情報</param>
        private void OnChangeHistory(ChangeTrainingHistoryEventArgs e)
        {
            // Only the history carried by the event is shown; no other state is read here.
            ShowTrainingHistory(e.TrainingHistory);
        }

        /// <summary>
        /// <para>指定されたファイル名の画像を選択します。</para>
        /// </summary>
        /// <param name="e">選択する画像のファイル名を持つ値です。</param>
        private void OnSearch(SelectImageEventArgs e)
        {
            // The search uses the full Images list, not FilteredImages, and needs an exact file
            // name match. An unknown name leaves the selection and the tab unchanged.
            var selectFile = Images.FirstOrDefault(data => data.DatabaseImage.FileName == e.ImageFileName);
            if (selectFile == null)
            {
                return;
            }

            this.SelectedImage = selectFile;

            // The current tab must be read before MoveToDefaultEditTab sets it to 1. Arriving from
            // tab 3, the evaluation tab, shows a control for returning to the dashboard.
            var intTab = this.SelectedTaskEditTabIndex;
            MoveToDefaultEditTab();

            if (intTab == 3)
            {
                // A new command is created on each such search. It calls OnBackToDashboard, which
                // returns to tab 3.
                this.BackToDashboardCommand = new DelegateCommand(OnBackToDashboard);
                this.IsViewBackToDashboardControl = true;
            }
        }

        /// <summary>
        /// 「Dashboard」へ戻る操作に使用する実処理を行います。
        /// </summary>
        private void OnBackToDashboard()
        {
            // Back to the evaluation tab, whose change also clears this command and hides its button.
            SelectedTaskEditTabIndex = 3;
        }

        /// <summary>
        /// <para>指定された画像名でファイル名の絞り込みを行います。</para>
        /// <para>グループ名と学習済みの絞り込み条件は解除します。</para>
        /// </summary>
        /// <param name="e">絞り込みに使用する画像名を持つ値</param>
        private void OnApplyFilter(ApplyFilterEventArgs e)
        {
            // With no names, every filter is left as it is. Otherwise the group filter is cleared
            // to empty text, the training flag filter to null, and each name is cut to its file
            // name and joined with single spaces. For example, imgs\x.png and imgs\y.png become
            // "x.png y.png".
            int count = e.FilterImageNames.Count;
            if (count >= 1)
            {
                ImageGroupNameFilter = "";
                TrainingFlagFilter = null;

                string fileNames = Path.GetFileName(e.FilterImageNames[0]);
                foreach (var item in e.FilterImageNames.Skip(1))
                {
                    fileNames += " " + Path.GetFileName(item);
                }

                ImageFileNameFilter = fileNames;
            }
        }

        /// <summary>
        /// 表示する<see cref="SelectedImage">
        /// SelectedImage
        /// </see>
        /// を切り替える操作を行います。
        /// </summary>
        /// <param name="e">切り替え際の挙動を表した<see cref="SwitchImageEventArgs.SwitchType">
        /// Enumeration
        /// </see>
        /// </param>
        private void OnSwitchImage(SwitchImageEventArgs e)
        {
            if (this.SelectedImage != null)
            {
                // IndexOf returns -1 when the selected image is not in FilteredImages. With Next,
                // the search after -1 gives the first unlocked image overall; with Previous,
                // nothing lies before -1, so the fallback picks the last unlocked image.
                var index = this.FilteredImages.IndexOf(this.SelectedImage);
                if (e.MoveTo == SwitchImageEventArgs.SwitchType.Next)
                {
                    // Locked images are skipped and the list wraps. For example, with [A, B
                    // locked, C], Next from A selects C, and Next from C selects A. If every image
                    // is locked, SelectedImage becomes null.
                    if (index < this.FilteredImages.Count - 1)
                    {
                        var nextFile = this.FilteredImages.Where((image, imageIndex) => imageIndex > index)
                            .FirstOrDefault(image => !image.IsLocked);
                        if (nextFile != null)
                        {
                            this.SelectedImage = nextFile;
                        }
                        else
                        {
                            this.SelectedImage = this.FilteredImages.FirstOrDefault(image => !image.IsLocked);
                        }

                        return;
                    }

                    this.SelectedImage = this.FilteredImages.FirstOrDefault(image => !image.IsLocked);
                    return;
                }

                // From the first position, Previous wraps to the last unlocked image.
                if (index == 0)
                {
                    this.SelectedImage = this.FilteredImages.LastOrDefault(image => !image.IsLocked);
                    return;
                }

                var previousFile = this.FilteredImages.Where((image, imageIndex) => imageIndex < index)
                    .LastOrDefault(image => !image.IsLocked);
                if (previousFile != null)
                {
                    this.SelectedImage = previousFile;
                }
                else
                {
                    this.SelectedImage = this.FilteredImages.LastOrDefault(image => !image.IsLocked);
                }
            }
        }

        /// <summary>
        /// <para>編集タブを先頭の編集画面に切り替えます。</para>
        /// </summary>
        private void MoveToDefaultEditTab()
        {
            SelectedTaskEditTabIndex = 1;
        }

        /// <summary>
        /// <para>選択中の画像と、情報画面で選択されている画像のアノテーションを保存します。</para>
        /// </summary>
        private void SaveAnnotations()
        {
            try
            {
                // The selected image is saved only when it has annotation data.
                if (SelectedImage?.AnnotationData != null)
                {
                    LogManager.Logger.Debug("Save annotation start");
                    SelectedImage.SaveAnnotation(Project.GetAnnotationDbAccessor());
                    LogManager.Logger.Debug("Save annotation end");
                }

                // The information view's image counts only if it is a DatasetImageAdapter. Any
                // other type, or no selection, ends the method after the first save.
                var informationImage = TaskImageViewModelList?.SelectedTaskImageViewModel?.Image as DatasetImageAdapter;
                if (informationImage == null)
                {
                    return;
                }

                if (informationImage.AnnotationData == null)
                {
                    return;
                }

                // The information image is skipped only when it is the selected image, which was
                // saved above. With no selected image it is always saved.
                if (ReferenceEquals(informationImage, SelectedImage))
                {
                    return;
                }

                LogManager.Logger.Debug("Save information annotation start");
                // The information image is saved through a newly requested accessor, in the same
                // way as the selected image.
                informationImage.SaveAnnotation(Project.GetAnnotationDbAccessor());
                LogManager.Logger.Debug("Save information annotation end");
            }
            catch (Exception ex)
            {
                // Both saves share this handler. If the selected image's save throws, the
                // information image is not saved, and the failure is logged and shown in a dialog
                // whose result is ignored.
                LogManager.Logger.Error("Save annotation failed.", ex);
                DialogParameters parameters = new DialogParameters();
                MessageParameter messageParameter = new MessageParameter()
                {
                    Message = _resourceReader.GetValue<string>("Save_Annotation_failed")
                };
                parameters.Add(MessageParameter.Key, messageParameter);
                _dialogService.ShowDialog("ConfirmDialogView", parameters, result => { });
            }
        }
    }
}
