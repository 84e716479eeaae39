/*
 * Builds and keeps the per-task view models for one set of dataset images, keyed by task name, and
 * composes one merged overlay from the shown segmentation masks. A constructor fills the
 * dictionary and calls OnViewModelListUpdated, which sorts the segmentation entries, picks the
 * selected entry and subscribes to their ShowChanged events. When the user selects a task,
 * OnSelectionUpdated moves the selection flags; the resulting IsShow changes trigger
 * UpdateMultiSegmentationImageAsync, which builds the overlay on a worker thread and publishes it
 * through MultiSegmentationImage. The list releases the source images, the overlay, the region
 * thumbnail and the cancellation source in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.VI.App.Common.Components.Model.Information;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents
{
    /// <summary>
    /// タスク画像情報リストのViewModelクラス
    /// </summary>
    public class TaskImageViewModelList : BindableBase, IDisposable
    {
        /// <summary>
        /// マルチセグメンテーションリフレッシュイベント
        /// </summary>
        public event EventHandler MultiSegmentationImageUpdated;

        /// <summary>
        /// 選択タスク変更イベント
        /// </summary>
        public event EventHandler<SelectedTaskImageViewModelChangedEventArgs> SelectionTaskChanged;

        /// <summary>
        /// 編集タスク更新イベント
        /// </summary>
        public event EventHandler ChangeEditTaskDataRequested;

        /// <summary>
        /// タスク画像コレクション一覧
        /// </summary>
        private IEnumerable<IDatasetImage> _Images;

        /// <summary>
        /// タスク画像一覧
        /// </summary>
        private Dictionary<string, TaskImageViewModel> _TaskImageViewModels;

        /// <summary>
        /// タスク画像一覧
        /// </summary>
        public Dictionary<string, TaskImageViewModel> TaskImageViewModels
        {
            get => _TaskImageViewModels;
            private set => SetProperty(ref _TaskImageViewModels, value);
        }

        /// <summary>
        /// セグメンテーションタスク画像一覧
        /// </summary>
        private List<TaskImageViewModel> _SegmentationTaskImageViewModels;

        /// <summary>
        /// セグメンテーションタスク画像一覧
        /// </summary>
        public List<TaskImageViewModel> SegmentationTaskImageViewModels
        {
            // Holds only entries whose image is a segmentation task, sorted by task name;
            // OnViewModelListUpdated replaces it and subscribes each entry's ShowChanged.
            get => _SegmentationTaskImageViewModels;
            private set => SetProperty(ref _SegmentationTaskImageViewModels, value);
        }

        /// <summary>
        /// 選択タスク画像
        /// </summary>
        private TaskImageViewModel _SelectedTaskImageViewModel;

        /// <summary>
        /// 選択フラグ設定済みタスク画像
        /// </summary>
        private TaskImageViewModel _IsSelectedTaskImageViewModel;

        /// <summary>
        /// 選択タスク画像
        /// </summary>
        public TaskImageViewModel SelectedTaskImageViewModel
        {
            get => _SelectedTaskImageViewModel;
            private set
            {
                // The previous value is kept so SelectionTaskChanged can report both the new and
                // the old selection.
                var tempViewModel = _SelectedTaskImageViewModel;
                SetProperty(ref _SelectedTaskImageViewModel, value);
                // The event fires on every assignment, even when the same entry is assigned again,
                // because SetProperty's result is not checked.
                SelectionTaskChanged?.Invoke(this, new SelectedTaskImageViewModelChangedEventArgs(_SelectedTaskImageViewModel, tempViewModel));

                // After Dispose the thumbnail is null, so the setter stops after raising the
                // event.
                if (SegmentationRegionThumbnail == null) { return; }

                // The thumbnail receives the whole sorted segmentation list and the new task's
                // name; a null selection clears the name.
                SegmentationRegionThumbnail.UpdateSegmentationRegionThumbnailTaskImagesAsync(SegmentationTaskImageViewModels);
                SegmentationRegionThumbnail.DisplayTaskName = value?.Image?.TaskData?.Name;
            }
        }

        /// <summary>
        /// 表示領域サムネイル情報
        /// </summary>
        private SegmentationRegionThumbnail _SegmentationRegionThumbnail = new SegmentationRegionThumbnail();

        /// <summary>
        /// 表示領域サムネイル情報
        /// </summary>
        public SegmentationRegionThumbnail SegmentationRegionThumbnail
        {
            get => _SegmentationRegionThumbnail;
            private set => SetProperty(ref _SegmentationRegionThumbnail, value);
        }

        /// <summary>
        /// マルチセグメンテーションアノテーション画像
        /// </summary>
        private IImage _MultiSegmentationImage;

        /// <summary>
        /// マルチセグメンテーションアノテーション画像
        /// </summary>
        public IImage MultiSegmentationImage
        {
            get => _MultiSegmentationImage;
            private set
            {
                // The previous overlay is disposed before the new one is stored, so a reference
                // taken before an update points to a disposed image afterwards.
                _MultiSegmentationImage?.Dispose();
                SetProperty(ref _MultiSegmentationImage, value);
                // When set from UpdateMultiSegmentationImageAsync this runs on a thread-pool
                // thread, so PropertyChanged and this event reach their handlers there.
                MultiSegmentationImageUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// マージ画像サイズ
        /// </summary>
        private Size _ImageSize;

        /// <summary>
        /// キャンセルトークン
        /// </summary>
        private CancellationTokenSource _Cts;

        /// <summary>
        /// 破棄済みフラグ
        /// </summary>
        private bool _Disposed;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="images">画像リスト</param>
        /// <param name="selectedImage">選択画像</param>
        /// <param name="imageSize">画像サイズ</param>
        public TaskImageViewModelList(IEnumerable<IDatasetImage> images, IDatasetImage selectedImage, Size imageSize)
        {
            // With a null argument the constructor returns at once, leaving TaskImageViewModels
            // and the segmentation list null.
            if (images == null || selectedImage == null) { return; }

            _Images = images;
            _ImageSize = imageSize;
            TaskImageViewModels = new Dictionary<string, TaskImageViewModel>();

            // The selected image goes in first as selected (IsShow null, not editable); each image
            // of the sequence follows unselected with IsShow false. Keys are task names added with
            // Dictionary.Add, so the sequence must not repeat a task name or contain the selected
            // task's name, or ArgumentException is thrown.
            var selectTaskImageViewModel = new TaskImageViewModel(selectedImage, false, true);
            TaskImageViewModels.Add(selectedImage.TaskData.Name, selectTaskImageViewModel);

            foreach (var image in _Images)
            {
                var taskImageViewModel = new TaskImageViewModel(image, false, false);
                TaskImageViewModels.Add(image.TaskData.Name, taskImageViewModel);
            }

            // The selected task's own name is passed, so the entry just added becomes
            // SelectedTaskImageViewModel.
            this.OnViewModelListUpdated(selectedImage.TaskData.Name);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="images">画像リスト</param>
        /// <param name="selectedImage">選択画像</param>
        /// <param name="imageSize">画像サイズ</param>
        /// <param name="taskImageViewModelList">画像リスト変更前</param>
        public TaskImageViewModelList(IEnumerable<IDatasetImage> images, IDatasetImage selectedImage, Size imageSize, TaskImageViewModelList taskImageViewModelList)
        {
            // Any null argument leaves the new list empty, as in the other constructor.
            if(images == null || selectedImage == null || taskImageViewModelList == null) { return; }

            _Images = images;
            _ImageSize = imageSize;

            TaskImageViewModels = new Dictionary<string, TaskImageViewModel>();

            string selectTaskName = selectedImage.TaskData.Name;
            // An entry with the same task name in the previous list passes its flags on through
            // the copying TaskImageViewModel constructor; an unmatched selected image starts
            // unselected, unlike in the first constructor.
            if (taskImageViewModelList.TaskImageViewModels.ContainsKey(selectTaskName))
            {
                var oldSelectTaskImageViewModel = taskImageViewModelList.TaskImageViewModels[selectTaskName];
                var selectTaskImageViewModel = new TaskImageViewModel(selectedImage, oldSelectTaskImageViewModel);
                TaskImageViewModels.Add(selectedImage.TaskData.Name, selectTaskImageViewModel);
            }
            else
            {
                var selectTaskImageViewModel = new TaskImageViewModel(selectedImage, false, false);
                TaskImageViewModels.Add(selectedImage.TaskData.Name, selectTaskImageViewModel);
            }

            foreach (var image in _Images)
            {
                string taskName = image.TaskData.Name;

                // The same carry-over applies to the other images; unmatched ones start hidden and
                // unselected.
                if (taskImageViewModelList.TaskImageViewModels.ContainsKey(taskName))
                {
                    var oldTaskImageViewModel = taskImageViewModelList.TaskImageViewModels[taskName];
                    var taskImageViewModel = new TaskImageViewModel(image, oldTaskImageViewModel);
                    TaskImageViewModels.Add(image.TaskData.Name, taskImageViewModel);
                }
                else
                {
                    var taskImageViewModel = new TaskImageViewModel(image, false, false);
                    TaskImageViewModels.Add(image.TaskData.Name, taskImageViewModel);
                }
            }

            // The selection follows the previous list's selected task name, not selectedImage, so
            // the previous list must have a selected entry; if that name is absent here,
            // OnViewModelListUpdated falls back to the first dictionary value.
            this.OnViewModelListUpdated(taskImageViewModelList.SelectedTaskImageViewModel.Image.TaskData.Name);
        }

        /// <summary>
        /// 編集タスク更新ハンドラ
        /// </summary>
        public void RequestChangeEditTaskData()
        {
            // Only raises ChangeEditTaskDataRequested; subscribers carry out the change.
            ChangeEditTaskDataRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// タスク情報更新
        /// </summary>
        /// <param name="selectedTaskName">選択タスク名</param>
        private void OnViewModelListUpdated(string selectedTaskName)
        {
            // Only segmentation-task entries take part in the overlay and the thumbnail; entries
            // of other task types stay only in the dictionary.
            var segmentationOrRlViewModels = TaskImageViewModels.Values
                                                                .Where(taskImageViewModel => taskImageViewModel.Image.TaskType == TaskType.Segmentation)
                                                                .ToList();
            
            // タスク名ソート
            segmentationOrRlViewModels.Sort((g,b) => string.Compare(g.Image.TaskData.Name, b.Image.TaskData.Name, StringComparison.CurrentCulture));

            // The backing field is written directly, so the setter's SelectionTaskChanged event
            // and thumbnail update do not run while the list is being built.
            if (TaskImageViewModels.ContainsKey(selectedTaskName))
            {
                this._SelectedTaskImageViewModel = TaskImageViewModels[selectedTaskName];
            }
            else
            {
                // Falls back to the first value in the dictionary's enumeration order.
                this._SelectedTaskImageViewModel = TaskImageViewModels.Values.FirstOrDefault();
            }

            // Records the first entry flagged IsSelected; the loop stops after one.
            foreach (var selectedTaskImageViewModel in TaskImageViewModels.Values.Where(taskImageViewModel => taskImageViewModel.IsSelected))
            {
                this._IsSelectedTaskImageViewModel = selectedTaskImageViewModel;
                break;
            }
            
            foreach (var segmentationTaskImageViewModel in segmentationOrRlViewModels)
            {
                // From here on each IsShow change on a segmentation entry calls
                // TaskImageViewModelChanged and may rebuild the overlay.
                segmentationTaskImageViewModel.ShowChanged += this.TaskImageViewModelChanged;
            }

            SegmentationTaskImageViewModels = segmentationOrRlViewModels;
        }

        /// <summary>
        /// マルチセグメンテーション画像作成
        /// </summary>
        /// <returns>マルチセグメンテーション画像</returns>
        private IImage CreateMultiSegmentationImage()
        {
            // A fresh canvas of the stored merge size is made on each call, so earlier overlays
            // are never drawn over.
            var multiSegmentationImage = new OpenCvImage(_ImageSize.Height, _ImageSize.Width, 4);

            foreach (var segmentationTaskImageViewModel in SegmentationTaskImageViewModels)
            {
                // The selected entry (IsShow null) and hidden entries are skipped, so the overlay
                // shows only the other tasks switched on.
                if(segmentationTaskImageViewModel.IsShow == null || !segmentationTaskImageViewModel.IsShow.Value) { continue; }

                // Entries without segmentation annotation data or without an annotation image are
                // skipped as well.
                var annotationData = segmentationTaskImageViewModel.Image.AnnotationData as SegmentationAnnotationData;
                if(annotationData == null) { continue; }

                var annotationImage = annotationData.AnnotationImage;
                if(annotationImage == null) { continue; }

                var taskColor = segmentationTaskImageViewModel.Image.TaskData.AnnotationColor;

                // Masks are applied in list order, which is task-name order, each in its own
                // task's annotation color.
                multiSegmentationImage.MaskColorDesignation(annotationImage, 0.5, true, taskColor);
            }

            return multiSegmentationImage;
        }

        /// <summary>
        /// マルチセグメンテーション画像の非同期更新
        /// </summary>
        private async void UpdateMultiSegmentationImageAsync()
        {
            CancellationTokenSource cts = null;
            try
            {
                // A newer call cancels the running one and replaces its source; the older build
                // then sees the cancellation and drops its image.
                _Cts?.Cancel();
                _Cts?.Dispose();
                _Cts = cts = new CancellationTokenSource();
                var token = _Cts.Token;

                void UpdateMultiSegmentationImage()
                {
                    var multiSegmentationImage = this.CreateMultiSegmentationImage();
                    try
                    {
                        // Cancellation is checked only after the whole image is built; a cancelled
                        // result is disposed instead of published.
                        if(multiSegmentationImage == null || token.IsCancellationRequested) { multiSegmentationImage?.Dispose(); return; }
                    }
                    catch (Exception e)
                    {
                        LogManager.Logger.Error("マルチセグメンテーションキャンセル異常。", e);
                        return;
                    }

                    // Runs on the worker thread; the property setter disposes the previous overlay
                    // and raises the update event there.
                    this.MultiSegmentationImage = multiSegmentationImage;
                }

                // If the token is already cancelled when Task.Run is called, the task ends
                // cancelled without running the build and the await throws
                // OperationCanceledException, which the next catch swallows.
                await Task.Run(UpdateMultiSegmentationImage, token).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("マルチセグメンテーション処理異常。", e);
                // Because the method is async void, the rethrown exception goes to the captured
                // synchronization context rather than to a caller.
                throw;
            }
            finally
            {
                // Only the call whose source is still current disposes it; an older call finishing
                // late leaves the newer call's source alone.
                if (_Cts == cts)
                {
                    _Cts?.Dispose();
                    _Cts = null;
                }
            }
        }

        /// <summary>
        /// 追加タスク画像表示フラグ変更ハンドラ
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントデータ</param>
        private void TaskImageViewModelChanged(object sender, EventArgs e)
        {
            // A rebuild starts only when some segmentation entry has IsShow null, which is how the
            // selected entry is marked; otherwise no overlay is built.
            var taskImageViewModel = this.SegmentationTaskImageViewModels?.FirstOrDefault(data => !data.IsShow.HasValue);
            if(taskImageViewModel == null) { return; }

            this.UpdateMultiSegmentationImageAsync();
        }

        /// <summary>
        /// 選択時処理
        /// </summary>
        /// <param name="selectedTaskImageViewModel">選択領域の画像</param>
        public void OnSelectionUpdated(TaskImageViewModel selectedTaskImageViewModel)
        {
            if(selectedTaskImageViewModel == null) { return; }
            
            // Each segmentation entry still flagged as selected becomes editable and shown;
            // entries outside the segmentation list are not cleared here.
            foreach (var segmentationTaskImageViewModel in SegmentationTaskImageViewModels.Where(segmentationTaskImageViewModel => segmentationTaskImageViewModel.IsSelected))
            {
                segmentationTaskImageViewModel.IsSelected = false;
                segmentationTaskImageViewModel.IsEditable = true;
                // Setting IsShow to true raises ShowChanged, and the later null on the new entry
                // raises it again; each time the handler rebuilds the overlay if an entry with
                // IsShow null exists at that moment.
                segmentationTaskImageViewModel.IsShow = true;
            }

            selectedTaskImageViewModel.IsSelected = true;
            selectedTaskImageViewModel.IsEditable = false;
            selectedTaskImageViewModel.IsShow = null;
            // Assigning through the property raises SelectionTaskChanged and updates the
            // thumbnail.
            SelectedTaskImageViewModel = selectedTaskImageViewModel;
        }

        /// <summary>
        /// 破棄
        /// </summary>
        /// <param name="disposing">true:リソース破棄 
        /// ファイナライザーから呼ばれるときはリソース参照が無効なので破棄しない false:リソース破棄しない</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so resources are released once.
            if (this._Disposed) { return; }

            if (disposing)
            {
                if (_Images != null)
                {
                    // The list disposes each source image it was given, so callers must not use
                    // them after disposing the list.
                    foreach(var image in _Images)
                    {
                        image?.Dispose();
                    }
                }

                _Images = null;

                this._MultiSegmentationImage?.Dispose();
                this._MultiSegmentationImage = null;

                this._SegmentationRegionThumbnail?.Dispose();
                this._SegmentationRegionThumbnail = null;

                this._Cts?.Dispose();
                this._Cts = null;
            }

            this._Disposed = true;
        }

        /// <summary>
        /// リソース破棄
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
