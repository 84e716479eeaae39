/*
 * Refreshes what the project editor shows after the task, the image list, class names or
 * processing parameters change. Long jobs (switching the image set, renaming classes,
 * recalculating predictions, re-preparing images) are packed into a ProgressMessageParameter whose
 * Worker runs under the modal progress dialog. Bound properties such as Images and SelectedImage
 * are updated only once ShowDialog has returned. Several methods end by calling
 * DoChangeSelectedImage, which clears and restores SelectedImage so its change handling runs
 * again. Other methods set tab visibility, build the rule-base block list, navigate Prism regions
 * with parameters taken from the current selection and edit mode, and rebuild the filter
 * candidates for image groups and comments.
 */
using GongSolutions.Wpf.DragDrop;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Model.Information;
using Belsarel.VI.App.Common.Components.Model.RuleBase;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Information;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Imaging.Devices;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Logging.NLog;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using Unity;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// プロジェクト編集のビューモデルクラス
    /// </summary>
    public partial class EditProjectViewModel : BindableBase, IConfirmNavigationRequest, INavigationAware, IDisposable, IDropTarget
    {
        /// <summary>
        /// 画像の切り替え処理を行う
        /// </summary>
        private void DoSwitchImage()
        {
            // Created outside the try so the catch can dispose whatever adapters the worker has
            // already added. When no task or dataset is selected it stays empty, and Images is
            // then replaced by an empty list.
            var images = new System.Collections.ObjectModel.ObservableCollection<DatasetImageAdapter>();
            // Captured before the switch so the same database image can be selected again if it is
            // in the new list. It is null when nothing was selected.
            var selectedImageId = SelectedImage?.DatabaseImage.Id;
            try
            {
                // 選択タスクが利用する画像群へ切り替え
                var taskData = SelectedTaskData;
                // When this is false, no dialog is shown, but the code after the try still runs
                // and resets the selection.
                if (taskData != null && Dataset != null)
                {
                    LogManager.Logger.Information("SwitchImage: start");
                    var databaseImages = Dataset.Images;
                    var message = new ProgressMessageParameter()
                    {
                        Message = _resourceReader.GetValue<string>("SwitchImageMessage"),
                        IsIndeterminate = true,
                        Cancellable = false,
                        // The adapters with their annotations, their lazy loading and their watcher.
                        Worker = (token, update) => PrepareDatasetImages(databaseImages, images, token, update)
                    };
                    var parameters = new DialogParameters();
                    parameters.Add("ProgressMessageParameter", message);
                    // The callback ignores the dialog result. The code after the try reads images
                    // as it stands when ShowDialog returns.
                    _dialogService.ShowDialog(DialogNames.ProgressMessageDialog, parameters, result => { });
                    LogManager.Logger.Information("SwitchImage: end");
                }
            }
            catch (Exception ex)
            {
                // Adapters added before the failure are disposed. The exception is rethrown, so
                // Images and the selection keep their previous values.
                LogManager.Logger.Error("Failed to switch images.", ex);
                foreach (var image in images)
                {
                    image?.Dispose();
                }
                throw;
            }

            SelectedImage = null;   // SelectedImage_Changed が発火するようにリセットしておく
            // Cleared together with the selection before Images is replaced.
            TrainingPredictionImage = null;
            Images = images;
            ImageCount = Images.Count;
            // Selection is restored by database Id. If image 12 was selected and the new list
            // holds Id 12, it stays selected. Otherwise the next step picks the first unlocked
            // image, and SelectedImage stays null when every image is locked or the list is empty.
            SelectedImage = Images.FirstOrDefault(image => image.DatabaseImage.Id == selectedImageId);
            if (SelectedImage == null)
            {
                SelectedImage = Images.FirstOrDefault(image => image.IsLocked == false);
            }
        }

        /// <summary>
        /// 部品名を編集する
        /// </summary>
        /// <param name="taskName">編集する部品名の親</param>
        /// <param name="srcClassName">編集する部品名</param>
        /// <param name="dstClassName">置換後に使用する部品名</param>
        private void DoEditClassName(string taskName, string srcClassName, string? dstClassName = null)
        {
            // The rename runs as UpdateClass inside the progress dialog. When dstClassName is
            // omitted, null is passed through to UpdateClass unchanged.
            var message = new ProgressMessageParameter() { Message = _resourceReader.GetValue<string>("EditClassNameMessage"), IsIndeterminate = true, Cancellable = false, Worker = (token, update) => UpdateClass(taskName, srcClassName, dstClassName, token, update) };
            var parameters = new DialogParameters();
            parameters.Add("ProgressMessageParameter", message);
            // ShowUpdateDatabaseError receives the dialog result, unlike the empty callbacks used
            // elsewhere in this file.
            _dialogService.ShowDialog(DialogNames.ProgressMessageDialog, parameters, ShowUpdateDatabaseError);
        }

        /// <summary>
        /// 選択中のタスクであれば、表示中の画像の部品名を更新する
        /// </summary>
        /// <param name="taskName">部品名を編集したタスク名</param>
        private void DoEditClassName(string taskName)
        {
            if (SelectedTaskData == null)
            {
                return;
            }
            // Images holds adapters for the selected task only, so a rename in another task needs
            // no display change.
            if (taskName != SelectedTaskData.Name)
            {
                return;
            }
            foreach (var datasetImageAdapter in Images)
            {
                // Each displayed adapter re-reads the class names of its annotations.
                datasetImageAdapter.UpdateAnnotationClassNames();
            }
        }

        /// <summary>
        /// 推論データを再計算する
        /// </summary>
        private void DoRecalculatePredictionData()
        {
            //推論の再計算を行う
            var message = new ProgressMessageParameter()
            {
                Message = _resourceReader.GetValue<string>("RecalculateMessage"),
                IsIndeterminate = true,
                Cancellable = false,
                Worker = (token, update) =>
                {
                    // Declared outside the try so the finally block can dispose it even when
                    // creating it or running the loop throws.
                    PredictionDbFastAccessor? dbAccessor = null;
                    try
                    {
                        dbAccessor = Project!.CreatePredictionDbFastAccessor();

                        //Sqliteを扱うDbContextは複数スレッドで扱えないため、更新に絡む処理は排他する
                        var lockobj = new object();
                        // Up to four images are handled at once. ConsiderProcessingParameters runs
                        // in parallel, and only the database save is serialized.
                        Parallel.ForEach(Images, new ParallelOptions() { MaxDegreeOfParallelism = 4 }, image =>
                        {
                            // Images whose prediction data is null or is not segmentation data are
                            // skipped and nothing is saved for them.
                            var predictionResult = image.PredictionData as SegmentationPredictionData;

                            if (predictionResult != null)
                            {
                                //SegmentationProcessingParametersのみ再計算後の状態に切り替える
                                var taskdata = SelectedTaskData!.ProcessingParameters as SegmentationProcessingParameters;
                                if (taskdata != null)
                                {
                                    predictionResult.ConsiderProcessingParameters(taskdata);
                                    lock (lockobj)
                                    {
                                        // lockobj is created for each worker run, so it serializes
                                        // only the saves made within this ForEach.
                                        image.SavePrediction(predictionResult, dbAccessor);
                                    }
                                }
                            }
                        });
                    }
                    finally
                    {
                        dbAccessor?.Dispose();
                        // Runs in the finally block, so the watcher is told about the file names
                        // of every image in Images, including skipped ones, even when the loop
                        // failed.
                        _datasetImageAdapterWatcher?.NotifyUpdated(Images.Select(image => image.FileName).ToList());
                    }
                    // All work above is synchronous, so an already completed task is returned.
                    return Task.CompletedTask;
                }
            };

            //プログレスバーの表示
            var parameters = new DialogParameters();
            parameters.Add("ProgressMessageParameter", message);
            _dialogService.ShowDialog(DialogNames.ProgressMessageDialog,
                parameters,
                result =>
                {
                    // Any result other than OK, including a failure in the worker, shows the same
                    // recalculation error message.
                    if (result.Result != ButtonResult.OK)
                    {
                        var parameters2 = new DialogParameters();
                        parameters2.Add("MessageParameter", new MessageParameter { Message = _resourceReader.GetValue<string>("RecalculateErrorMessage") });
                        // This message dialog is opened by the name "MessageViewModel", not
                        // through DialogNames.
                        _dialogService.ShowDialog("MessageViewModel", parameters2, result2 => { });
                    }
                });

            //再計算して結果を保存しても選択画像が変更されていなければ情報表示領域に反映されないため、画像を再選択する。
            DoChangeSelectedImage();
        }

        /// <summary>
        /// 画像を再準備する
        /// </summary>
        private void DoPrepareImage()
        {
            //SelectedTaskDataの再設定あたりで強制的に推論状態を切る
            DoCancelPredictionData(null);

            //プログレスバーの表示
            var message = new ProgressMessageParameter()
            {
                Message = _resourceReader.GetValue<string>("PrepareImageMessage"),
                IsIndeterminate = true,
                Cancellable = false,
                Worker = (token, update) =>
                {
                    //今表示している画像を再生成する
                    DatasetImagesLazyLoader.Cancel();
                    // The lazy loader is cancelled first, then every adapter's ROIs are cleared,
                    // and loading restarts over the whole list.
                    foreach (var activeImage in Images)
                    {
                        activeImage.ClearROIs();
                    }
                    // The returned load is not awaited, so the worker returns once loading has
                    // been started.
                    DatasetImagesLazyLoader.LoadAsync(Images, 3000);
                    return Task.CompletedTask;
                }
            };

            //プログレスバーの表示
            var parameters = new DialogParameters();
            parameters.Add("ProgressMessageParameter", message);
            _dialogService.ShowDialog(DialogNames.ProgressMessageDialog,
                parameters,
                result =>
                {
                    // A result other than OK reuses the recalculation error message text.
                    if (result.Result != ButtonResult.OK)
                    {
                        var parameters2 = new DialogParameters();
                        parameters2.Add("MessageParameter", new MessageParameter { Message = _resourceReader.GetValue<string>("RecalculateErrorMessage") });
                        _dialogService.ShowDialog("MessageViewModel", parameters2, result2 => { });
                    }
                });

            //MaterialProcessingの場合は、画像の再準備後にPredictorを破棄しておく
            if (SelectedTaskData?.TaskType == TaskType.ImageProcessing)
            {
                // Only for ImageProcessing tasks, and only after the dialog has closed, is the
                // predictor disposed and cleared, so the next use has to create it again.
                _predictor?.Dispose();
                _predictor = null;
            }

            // Reselecting makes the display pick up the regenerated images.
            DoChangeSelectedImage();
        }

        /// <summary>
        /// タスクの種別に応じて各タブの表示状態を切り替える
        /// </summary>
        private void DoUpdateTabVisibility()
        {
            if (SelectedTaskData == null)
            {
                return;
            }

            // RuleBase tasks show only the rule-base tab, and text-detection tasks (annotated, not
            // trained) only the annotation tab. All other tasks show annotation and training. The annotation-only
            // mode hides the rule-base and training tabs. With no task selected, the tabs keep
            // their current state.
            var taskCategory = SelectedTaskData.TaskType.GetCategory();
            switch (taskCategory)
            {
                case TaskCategory.RuleBase:
                    IsAnnotationShow = false;
                    IsTrainingShow = false;
                    // In annotation-only mode a RuleBase task therefore shows none of the three
                    // tabs.
                    IsRuleBaseShow = !_editProjectModeManager.IsAnnotationOnly;
                    break;
                case TaskCategory.TextDetection:
                    IsAnnotationShow = true;
                    IsTrainingShow = false;
                    IsRuleBaseShow = false;
                    break;
                default:
                    IsAnnotationShow = true;
                    IsTrainingShow = !_editProjectModeManager.IsAnnotationOnly;
                    IsRuleBaseShow = false;
                    break;
            }
        }

        /// <summary>
        /// 選択中の画像の解析対象を変更する
        /// </summary>
        /// <param name="isChangeAll">全ての対象を反映するかどうか</param>
        private void DoChangeTargetSelectedMachingTask(bool isChangeAll)
        {
            // One new adapter is built over the selected database image for each project task
            // whose name differs from the image's task. With tasks A, B and C and an image from A,
            // adapters for B and C result. Project and SelectedImage must not be null.
            var images = Project!.TaskDataSet.Tasks.Where(taskData => taskData.Name != SelectedImage!.TaskData.Name)
                           .Select(taskData => new DatasetImageAdapter(SelectedImage!.DatabaseImage, taskData, Project.GetROIImageProvider())).ToList();

            var actualSize = SelectedImage!.DatabaseImage.ImageSize;
            // A new list is built from the current selection when none exists or when isChangeAll
            // is true. Otherwise the previous list is passed in so the new one can carry over its
            // state. The SelectionTaskChanged subscription that follows is added to each newly
            // created list.
            if (TaskImageViewModelList == null || isChangeAll)
            {
                //新規または全ての対象を反映する場合は、現在選択中のもので作成する
                TaskImageViewModelList = new TaskImageViewModelList(images, SelectedImage, actualSize);
            }
            else
            {
                //それ以外は、既存のTaskImageViewModelListを引き継いで作成する
                TaskImageViewModelList = new TaskImageViewModelList(images, SelectedImage, actualSize, TaskImageViewModelList);
            }

            //イベント購読設定
            TaskImageViewModelList.SelectionTaskChanged += TaskImageViewModelList_SelectionTaskChanged;

        }

        /// <summary>
        /// 対象画像とタスク名の変更イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">対象画像とタスク名の変更イベントの引数</param>
        private void TaskImageViewModelList_SelectionTaskChanged(object? sender, SelectedTaskImageViewModelChangedEventArgs e)
        {
            var preTaskImageViewModel = e.PreviousTaskImageViewModel;
            // Saving happens only when the thumbnail being left wraps a DatasetImageAdapter. On
            // the first selection there is no previous view model, so nothing is saved.
            if (!(preTaskImageViewModel?.Image is DatasetImageAdapter preDatasetImage))
            {
                return;
            }
            // Images without annotation data have nothing to save.
            if (preDatasetImage.AnnotationData == null)
            {
                return;
            }
            try
            {
                LogManager.Logger.Debug("SaveAnnotation: start");
                // The annotations of the image being left are written through the project's
                // annotation database accessor.
                preDatasetImage.SaveAnnotation(Project!.GetAnnotationDbAccessor());
                LogManager.Logger.Debug("SaveAnnotation: end");
            }
            catch (Exception ex)
            {
                // The failure is logged and reported in a dialog but not rethrown, so the
                // selection change still goes ahead.
                LogManager.Logger.Error("Failed to save annotation data.", ex);

                var parameters = new DialogParameters();
                var messageParameter = new MessageParameter { Message = _resourceReader.GetValue<string>("AnnotationSavingFailedMessage") };
                parameters.Add("MessageParameter", messageParameter);
                _dialogService.ShowDialog(DialogNames.MessageDialog, parameters, result => { });
            }
        }

        /// <summary>
        /// ルールベースを構築する
        /// </summary>
        private void DoBuildRuleBase()
        {
            //ルールベース以外で呼ばれていたら、それは想定外なのでここで抜ける
            if (SelectedTaskData!.TaskType.GetCategory() != TaskCategory.RuleBase)
            {
                return;
            }

            var ruleBaseType = SelectedTaskData.TaskType.ToRuleBaseType();
            // The task type of the parent output task. When there is no task set or no parent,
            // default(TaskType) is passed below.
            var prevTaskType = TaskDataSet?.GetParentOutputTaskData(SelectedTaskData)?.TaskType;
            // Replaced on every call, so earlier block-list instances are no longer referenced
            // from here.
            RuleBaseBlockList = new RuleBaseBlockList(ruleBaseType, SelectedTaskData, prevTaskType ?? default(TaskType));
        }

        /// <summary>
        /// タスクサムネイルの選択変更イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベントの引数</param>
        private void TaskImageViewModelList_SelectedTaskImageViewModelChanged(object? sender, EventArgs e)
        {
            // Events from any other sender are ignored.
            if (!(sender is TaskImageViewModelList taskImageViewModelList))
            {
                return;
            }

            var selectedTaskDataName = taskImageViewModelList.SelectedTaskImageViewModel?.TaskName;
            // Tasks are matched by name. When there is no selected thumbnail or no task matches,
            // SelectedTaskData is left unchanged.
            var taskData = TaskDataSet?.Tasks?.FirstOrDefault(item => item.Name == selectedTaskDataName);
            if (taskData != null)
            {
                SelectedTaskData = taskData;
            }
        }

        /// <summary>
        /// ルールベースの編集領域へ遷移する
        /// </summary>
        private void DoNavigateRuleBaseCanvas()
        {
            //画面遷移の情報を作る
            var navigationParameters = new NavigationParameters();
            // The canvas view receives the selected image, the block list, user settings, the
            // image switcher and the editable flag through these keys.
            navigationParameters.Add("DatasetImage", SelectedImage);
            navigationParameters.Add("RuleBaseBlockList", RuleBaseBlockList);
            navigationParameters.Add("UserCustom", AppConfig.UserCustom);
            navigationParameters.Add("ImageSwitcher", _imageSwitcher);
            navigationParameters.Add("IsEditableParameter", _editProjectModeManager.IsEditable);

            var ruleBaseType = SelectedTaskData!.TaskType.ToRuleBaseType();
            // Each of the four rule-base types maps to its own canvas view in the same region.
            switch (ruleBaseType)
            {
                case RuleBaseType.ImageProcessing:
                    _regionManager.RequestNavigate(RegionNames.RuleBaseCanvasContent, "ImageProcessingCanvasView", navigationParameters);
                    return;
                case RuleBaseType.ScoreMapProcessing:
                    _regionManager.RequestNavigate(RegionNames.RuleBaseCanvasContent, "ScoreMapProcessingCanvasView", navigationParameters);
                    return;
                case RuleBaseType.ShapeExtraction:
                    _regionManager.RequestNavigate(RegionNames.RuleBaseCanvasContent, "ShapeExtractionCanvasView", navigationParameters);
                    return;
                case RuleBaseType.LuminanceClassification:
                    _regionManager.RequestNavigate(RegionNames.RuleBaseCanvasContent, "LuminanceClassificationCanvasView", navigationParameters);
                    return;
                default:
                    // Any other rule-base type throws, with the type's name passed as the
                    // parameter name.
                    throw new ArgumentOutOfRangeException(ruleBaseType.ToString());
            }
        }

        /// <summary>
        /// 情報表示領域に設定する情報を作出する
        /// </summary>
        private void DoBuildInformationData()
        {
            //タスク未使用状態のサムネイルを作出する
            _taskConnectionThumbnail = new TaskConnectionThumbnail(TaskConnectionImage);
            // A new thumbnail is created and subscribed on every call.
            _taskConnectionThumbnail.Clicked += TaskConnectionThumbnail_Clicked;

            //表示する情報の定義を作る
            var imageState = aog == 1;
            // SegmentationInformation is always the first entry.
            List<InformationControlType> list = new List<InformationControlType> { InformationControlType.SegmentationInformation };
            var isLabelTarget = SelectedImage != null
                && SelectedImage.TaskType == TaskType.Classification;
            // The label viewer is added only for Classification images, and
            // only when aog is 1.
            if (isLabelTarget && imageState)
            {
                list.Add(InformationControlType.TaskConnectionThumbnail);
            }

            // The previously shown index is kept, and 0 is used on the first call.
            var index = _informationControlIndexer?.Index ?? 0;
            if (SelectedImage != null && SelectedImage.TaskType.GetCategory() == TaskCategory.RuleBase)
            {
                list.Add(InformationControlType.RuleBaseParameter);
                // With tab index 4 selected, index 1 is forced. For a rule-base image where the
                // thumbnail entry was not added, the list is SegmentationInformation then
                // RuleBaseParameter, so index 1 shows the rule-base parameters.
                if (SelectedTaskEditTabIndex == 4)
                {
                    index = 1;
                }
            }
            _informationControlIndexer = new InformationControlIndexer(list, index);

            //画面遷移の情報を作る
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("InformationControlIndexer", _informationControlIndexer);
            navigationParameters.Add("TaskConnectionThumbnail", _taskConnectionThumbnail);
            navigationParameters.Add(nameof(InformationControlViewModel.TaskImageViewModels), TaskImageViewModelList);
            navigationParameters.Add("RuleBaseBlockList", RuleBaseBlockList);
            navigationParameters.Add(InformationControlViewModel.IsEditableParameter, _editProjectModeManager.IsEditable);

            // The information area is rebuilt from the new indexer and thumbnail together with the
            // current task thumbnail list and block list.
            _regionManager.RequestNavigate(RegionNames.InformationControlContent, "InformationControlView", navigationParameters);

        }

        /// <summary>
        /// 画像を再選択する
        /// </summary>
        private void DoChangeSelectedImage()
        {
            var image = SelectedImage;
            // Setting null and then the same image raises two changes, so the selection handlers
            // run even though the value ends up the same. When nothing was selected, it simply
            // stays null.
            SelectedImage = null;
            SelectedImage = image;
        }

        /// <summary>
        /// 画像グループ名のフィルタ候補を設定する
        /// </summary>
        private void DoSetFilteredImageGroupNameFilters()
        {
            // Group names keep the order of Dataset.ImageGroups, and duplicates are kept.
            var filterNames = Dataset!.ImageGroups.Select(item => item.Name).ToList();
            // The categorizeFilterValue entry is added only when there are at least two groups, and
            // noGroupFilterValue is always added. Groups A and B give "", A, B, categorizeFilterValue,
            // noGroupFilterValue. Group A alone gives "", A, noGroupFilterValue, and no groups give "",
            // noGroupFilterValue.
            if (filterNames.Count > 1)
            {
                filterNames.Add(categorizeFilterValue);
            }
            filterNames.Add(noGroupFilterValue);
            filterNames.Insert(0, string.Empty);
            FilteredImageGroupNameFilters = filterNames;
        }

        /// <summary>
        /// 画像コメントのフィルタ候補を設定する
        /// </summary>
        private void DoSetFilteredImageCommentFilters()
        {
            // Empty entries from the saved history are dropped.
            var filterTexts = AppConfig.ImageCommentFilterHistory.Items.Where(data => !string.IsNullOrEmpty(data)).ToList();
            var imageComments = Images.Select(data => data.Comment).Distinct();
            // The distinct comments of the displayed images go before the history entries.
            filterTexts.InsertRange(0, imageComments);
            filterTexts.Insert(0, string.Empty);

            // Distinct keeps each text's first occurrence. History x, a with image comments a, b
            // gives "", a, b, x. An empty image comment merges into the leading empty entry.
            FilteredImageCommentFilters = filterTexts.Distinct();
        }

        /// <summary>
        /// 画像のアノテーションを更新する
        /// </summary>
        /// <param name="image">対象の画像</param>
        private void DoUpdateAnnotation(IDatasetImage image)
        {
            // Images that are not DatasetImageAdapter instances are ignored.
            DatasetImageAdapter? datasetImageAdapter = image as DatasetImageAdapter;
            if (datasetImageAdapter == null)
            {
                return;
            }
            datasetImageAdapter.UpdateAnnotation();
        }
    }
}
