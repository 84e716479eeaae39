/*
 * Backs the screen that edits one project: it holds the project, its dataset, the dataset's
 * images, the image filters, the chosen image and the chosen task, and it reacts through property
 * setters that cascade into one another. Choosing a dataset by name checks that it exists, may
 * take a lock on it, saves the project, starts watching the dataset's database file and then runs
 * UpdateDataset under a modal progress dialog. Replacing the image list disposes the old adapters;
 * replacing the filtered list re-selects an image through the UI dispatcher. The image setter
 * takes and releases per-image locks and builds the preprocessed image from the task-driven
 * preprocessing settings. So a task should be selected before an image's preprocessing is read,
 * and each filter property re-runs FilterImages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.Models.Import;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Model.Information;
using Belsarel.VI.App.Common.Components.Model.RuleBase;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// プロジェクトの編集を行う操作を提供するビューモデルです。
    /// </summary>
    public partial class EditProjectViewModel : BindableBase, IDropTarget, IConfirmNavigationRequest, INavigationAware, IDisposable
    {
        /// <summary>
        /// パラメーター：データセットのロックファイルのパスを表します。
        /// </summary>
        public const string DatasetLockFileParameter = "DatasetLockFileParameter";

        #region Private Fields

        /// <summary>
        /// Backing value for ShowTitleEx.
        /// </summary>
        private bool _showTitleEx;

        /// <summary>
        /// ナビゲーションの種類です。
        /// </summary>
        private NavigationType _navigationType;

        /// <summary>
        /// プロジェクト名です。
        /// </summary>
        private string _projectName;

        /// <summary>
        /// プロジェクトのコメント
        /// </summary>
        private string _projectComment;

        /// <summary>
        /// データセットの名前一覧
        /// </summary>
        private IEnumerable<string> _datasetNames;

        /// <summary>
        /// 編集中のデータセットに含まれる画像
        /// </summary>
        private DatasetImageAccessor _trainingPredictionImage;

        /// <summary>
        /// 編集対象のデータセットの名前を表します。
        /// </summary>
        private string _datasetName;

        /// <summary>
        /// 編集対象のデータセットに含まれる画像一覧
        /// </summary>
        private IReadOnlyList<DatasetImageAdapter> _images;

        /// <summary>
        /// データセットに含まれる画像一覧
        /// </summary>
        private IReadOnlyList<IDatasetImage> _readOnlyImages;

        /// <summary>
        /// データセットに含まれる画像アクセサー一覧
        /// </summary>
        private IReadOnlyList<DatasetImageAccessor> _datasetImages;

        /// <summary>
        /// 画像数
        /// </summary>
        private int _imageCount;

        /// <summary>
        /// フィルターされた画像数
        /// </summary>
        private int _filteredImageCount;

        /// <summary>
        /// フィルターされた画像一覧
        /// </summary>
        private IList<DatasetImageAdapter> _filteredImages;

        /// <summary>
        /// 選択されている画像一覧
        /// </summary>
        private IList _selectedImages;

        /// <summary>
        /// 編集対象の画像です。
        /// </summary>
        private DatasetImageAdapter _selectedImage;

        /// <summary>
        /// 処理済み画像
        /// </summary>
        private IImage _preprocessedImage;

        /// <summary>
        /// タスクのセット
        /// </summary>
        private TaskDataSet _taskDataSet;

        /// <summary>
        /// プロセシングリスト
        /// </summary>
        private TemporaryPreprocessing _temporaryPreprocessing;

        /// <summary>
        /// 選択されているタスク
        /// </summary>
        private TaskData _selectedTaskData;

        /// <summary>
        /// 選択されている画像のタブのインデックス
        /// </summary>
        private int _selectedImageTabIndex;

        /// <summary>
        /// 選択されているタスク編集タブのインデックス
        /// </summary>
        private int _selectedTaskEditTabIndex;

        /// <summary>
        /// 編集を行うプロジェクト
        /// </summary>
        private Project _project;

        /// <summary>
        /// プロジェクトのもつデータセット
        /// </summary>
        private Dataset _dataset;

        /// <summary>
        /// タスク接続図
        /// </summary>
        private BitmapSource _taskConnectionImage;

        /// <summary>
        /// タスク画像
        /// </summary>
        private TaskImageViewModelList _taskImageViewModelList;

        /// <summary>
        /// ルールベースブロックリスト
        /// </summary>
        private RuleBaseBlockList _ruleBaseBlockList;

        /// <summary>
        /// 学習に使われた画像の数
        /// </summary>
        private int _trainingImageCount;

        /// <summary>
        /// ファイル名フィルター
        /// </summary>
        private string _imageFileNameFilter;

        /// <summary>
        /// ファイル名のフィルターで大文字小文字を区別
        /// </summary>
        private bool _isImageFileNameFilterCaseSensitive;

        /// <summary>
        /// 教師データが「ある」「ない」「すべて」のフィルターです。
        /// </summary>
        private bool? _trainingFlagFilter;

        /// <summary>
        /// image group name filtering check states
        /// </summary>
        private IEnumerable<string> _imageGroupNames;

        /// <summary>
        /// filtering image group state collection. read-only.
        /// </summary>
        private IReadOnlyList<ImageGroupCheckStateViewModel> _imageGroupFilterCheckStates;

        /// <summary>
        /// platform names. read-only.
        /// </summary>
        private IEnumerable<string> _platforms;

        /// <summary>
        /// system names. read-only.
        /// </summary>
        private IEnumerable<string> _systems;

        /// <summary>
        /// Selected entry among the system names.
        /// </summary>
        private string _selectedSystem;

        /// <summary>
        /// スコアマップ設定可能フラグ
        /// </summary>
        private bool _hasScoreMapSetting;

        /// <summary>
        /// 教師ありクラス分類の予測対象の画像
        /// </summary>
        private PredictionInformation _predictionInformation;

        /// <summary>
        /// 学習履歴情報
        /// </summary>
        private IReadOnlyList<TrainingHistory> _trainingHistories;

        /// <summary>
        /// バックグラウンドで実行しているかどうか
        /// </summary>
        private bool _isRunningBackgroundTask;

        /// <summary>
        /// 戻る操作が実行可能かどうか
        /// </summary>
        private bool _isViewBackToDashboardControl;

        /// <summary>
        /// キャッシュを更新中かどうか
        /// </summary>
        private bool _isCacheImageBlockLoading;

        /// <summary>
        /// 小ブロックの検査を再実行中フラグ
        /// </summary>
        private bool _isRunningNarrowSieveDecision;

        /// <summary>
        /// Original file path of the active image.
        /// </summary>
        private string _activeImageOriginalFilePath;

        /// <summary>
        /// Whether the active image is being edited.
        /// </summary>
        private bool _isEditingActiveImage;

        /// <summary>
        /// タスク編集中のデータセットの画像
        /// </summary>
        private IReadOnlyList<IDatasetImage> _datasetImagesForTaskEdit;

        /// <summary>
        /// プロジェクトのパス
        /// </summary>
        private string _projectPath;

        /// <summary>
        /// データセットのパス
        /// </summary>
        private string _datasetPath;

        /// <summary>
        /// 画像のソートの種類
        /// </summary>
        private IReadOnlyList<string> _imageSortItems;

        /// <summary>
        /// true if zipping filtered images.
        /// </summary>
        private bool _isZippingImages;

        /// <summary>
        /// ソートのキー
        /// </summary>
        private string _imageSortKey;

        /// <summary>
        /// ソートのキーのディクショナリ
        /// </summary>
        private IReadOnlyDictionary<SortOrderType, string> _imageSortKeyMaps;

        /// <summary>
        /// ソートの指定をするタイマー
        /// </summary>
        private DispatcherTimer _imageSortTimer;

        private DelegateCommand _importFiletLabelCommand;

        /// <summary>
        /// 同期中かどうか
        /// </summary>
        private bool _isUpload;

        /// <summary>
        /// ダウンロードを実行したかどうか
        /// </summary>
        private bool _isDownload;

        /// <summary>
        /// アプリのコンフィグ
        /// </summary>
        private AppConfig _appConfig;

        /// <summary>
        /// リージョンマネージャー
        /// </summary>
        private IRegionManager _regionManager;

        /// <summary>
        /// ダイアログサービス
        /// </summary>
        private IDialogService _dialogService;

        /// <summary>
        /// リソースリーダー
        /// </summary>
        private IResourceReader _resourceReader;

        /// <summary>
        /// ディスパッチャ
        /// </summary>
        private Dispatcher _uiDispatcher;

        private string _predictionResultNotificationResult;

        /// <summary>
        /// Group name that, when set as ImageGroupNameFilter, checks every group filter entry
        /// instead of just one.
        /// </summary>
        private string _noGroupName;

        /// <summary>
        /// Lock held on the project.
        /// </summary>
        private LockFile _projectLockFile;
        // training-image lock file.
        private LockFile _trainingImageLockFile;
        /// <summary>
        /// Watches the dataset's database file; it is disposed and rebuilt each time DatasetName is
        /// set to an existing dataset, so only one watcher reloads at a time.
        /// </summary>
        private FileEditWatcher _datasetEditWatcher;
        private FileEditWatcher _trainingImageEditWatcher;
        /// <summary>
        /// Takes and releases a lock per selected image; when it is null, the lock check in
        /// SelectedImage yields null rather than false, so selection goes ahead with no
        /// cross-process lock.
        /// </summary>
        private DatasetImageAdapterWatcher _datasetImageAdapterWatcher;
        /// <summary>
        /// Records whether this view model has been disposed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// タスクの接続図の画像処理の情報。
        /// </summary>
        private TaskConnectionThumbnail _taskConnectionThumbnail;

        /// <summary>
        /// 情報を表示するコントロールのインデクサー
        /// </summary>
        private InformationControlIndexer _informationControlIndexer;

        /// <summary>
        /// タスク予測モデル
        /// </summary>
        private TrainingTaskPredictor _trainingTaskPredictor;

        /// <summary>
        /// タスクの予測する際の順序と中断処理およびタスク完了通知
        /// </summary>
        private ImageSwitcher _imageSwitcher;

        /// <summary>
        /// 編集モードによって表示を変える情報を提供する
        /// </summary>
        private EditProjectModeManager _editProjectModeManager;

        /// <summary>
        /// 予測器
        /// </summary>
        private Predictor _predictor;

        /// <summary>
        /// 処理中かどうか
        /// </summary>
        private bool _isImporting;

        #endregion

        #region Rennemex vital

        /// <summary>
        /// ShowTitleEx.
        /// </summary>
        public bool ShowTitleEx
        {
            get => _showTitleEx;
            set => SetProperty(ref _showTitleEx, value);
        }

        #endregion

        /// <summary>
        /// ナビゲーションの種類を取得または設定する
        /// </summary>
        public NavigationType NavigationType
        {
            get => _navigationType;
            set => SetProperty(ref _navigationType, value);
        }

        /// <summary>
        /// 画像ナビゲーションのアノテーションキャンバスを表示するかどうかを取得または設定する
        /// </summary>
        public bool IsDisplayImageNavigationAnnotationCanvas
        {
            // Reads and writes straight through AppConfig rather than a backing field, so the
            // value is shared with anything else holding the same AppConfig.
            get { return AppConfig.IsDisplayImageNavigationAnnotationCanvas; }
            set
            {
                AppConfig.IsDisplayImageNavigationAnnotationCanvas = value;
                // Raised on every set, even when the value is unchanged, because no SetProperty
                // comparison is used here.
                this.RaisePropertyChanged(nameof(IsDisplayImageNavigationAnnotationCanvas));
            }
        }

        /// <summary>
        /// プロジェクト名を取得または設定する
        /// </summary>
        public string ProjectName
        {
            get => this._projectName;
            set => this.SetProperty(ref this._projectName, value);
        }

        /// <summary>
        /// プロジェクトのコメントを取得または設定する
        /// </summary>
        public string ProjectComment
        {
            get => this._projectComment;
            set => this.SetProperty(ref this._projectComment, value);
        }

        /// <summary>
        /// データセットの名前一覧を取得または設定する
        /// </summary>
        public IEnumerable<string> DatasetNames
        {
            get => this._datasetNames;
            set => this.SetProperty(ref this._datasetNames, value);
        }

        /// <summary>
        /// 編集中のデータセットに含まれる画像
        /// </summary>
        public DatasetImageAccessor TrainingPredictionImage
        {
            get => this._trainingPredictionImage;
            set => this.SetProperty(ref this._trainingPredictionImage, value);
        }

        /// <summary>
        /// 編集対象のデータセットの名前を取得または設定する
        /// </summary>
        public string DatasetName
        {
            get => this._datasetName;
            set
            {
                DialogParameters parameters = null;

                // Checked before anything else, so a missing dataset never reaches the lock, the
                // project save or the file watcher.
                if (!AppConfig.CurrentWorkspace.IsExistsDataset(value))
                {
                    parameters = new DialogParameters();

                    var message = new MessageParameter
                    {
                        Message = this._resourceReader.GetValue<string>("AMsgQ_1"), // データセットは存在しません。
                    };
                    parameters.Add(ParameterNames.Message, message);

                    // The dialog result is ignored; the dialog only tells the user.
                    this._dialogService.ShowDialog("SelectProjectMessageDialog", parameters, result =>
                    {
                    });

                    // Clears the name so bound views drop the stale choice, then returns with
                    // Dataset and the images left as they were.
                    this.SetProperty(ref this._datasetName, null);

                    return;
                }

                // ここから先は、データセットが存在する場合の扱いです。

                if (this._editProjectModeManager.IsUpdatable)
                {
                    // ロック可能かどうかチェックします。
                    if (this._datasetLockFile?.Name != value || this._datasetLockFile == null)
                    {
                        // Locking is tried only in updatable mode, and only when no lock is held
                        // or the held lock belongs to another dataset; re-selecting the dataset
                        // already locked keeps that lock.
                        LockFile lockFile = null;
                        try
                        {
                            lockFile = new LockFile(this.AppConfig.CurrentWorkspace.DatasetRootDirectoryPath, value);
                            // On success the old lock is disposed, the new one is kept on the view
                            // model and the local is cleared so the finally block leaves it open.
                            // On failure the old lock is released and the new one is disposed in
                            // finally, so at most one dataset lock is held.
                            if (lockFile.Lock(false))
                            {
                                this._datasetLockFile?.Dispose();
                                this.lockFile = lockFile;
                                lockFile = null;
                            }
                            else
                            {
                                this._datasetLockFile?.Dispose();
                                this.lockFile = null;
                            }
                        }
                        finally
                        {
                            lockFile?.Dispose();
                        }
                    }
                }

                // The name is stored even when the lock could not be taken, so the dataset can
                // still be opened without holding its lock.
                this.SetProperty(ref this._datasetName, value);

                // Saves the project only when the dataset really changes, so re-selecting the same
                // dataset writes nothing to disk.
                if (value != this.Project.DatasetName)
                {
                    this.Project.DatasetName = value;
                    this.SaveProjectToDisk();
                }

                // ビューの選択による画像の選択を防ぐためにデータセットの変更時点で画像の表示を止める。
                // 画像の選択は、ビューからの非同期実行か、ここからの同期実行の2種類ある。
                // 実際はビューの選択タイミングが報じらしい。
                // 後、変更時点でも、ビュー側の選択の送りこみがあるが、_editProjectModeManager.IsUpdatableで無視する。
                this.SelectedImage = null;

                // Picks the workspace dataset whose name matches exactly.
                this.Dataset = AppConfig.CurrentWorkspace.Datasets.First(dataset => dataset.Name == value);

                if (this.Dataset != null)
                {
                    // Loads the dataset's parameters into this view model.
                    this.SetDatasetParameters();

                    // データベースファイルを監視する
                    this._datasetEditWatcher?.Dispose();
                    this._datasetEditWatcher = new FileEditWatcher(this.Dataset.DatabaseFilePath);
                    // Runs when the database file changes and reloads the dataset parameters for
                    // the same dataset.
                    this._datasetEditWatcher.Changed += (sender, args) =>
                    {
                        // データセットファイル更新時に再読み込み
                        this.BeginEditActiveImageOriginalFilePath = this.SelectedImage?.OriginalFilePath;
                        var databaseLogicalPath = new DatabaseLogicalPath(this._datasetEditWatcher.Target);
                        var directoryPath = Path.GetDirectoryName(databaseLogicalPath.DirectoryPath);
                        // Trace with a database directory of root\ds1\db: the parent is root\ds1,
                        // and combining it with its own folder name gives root\ds1\ds1, whose file
                        // path is then checked.
                        var datasetPath = new DatasetLogicalPath(Path.Combine(directoryPath, Path.GetFileName(directoryPath))).FilePath;
                        // データベースが特にバックアップファイルで作成された可能性があるので、移動中はリトライする。
                        for (var retry = 100; retry >= 0; retry--)
                        {
                            // The loop counts 100 down to 0, so up to 101 attempts with a short
                            // wait between them. Errors are swallowed until the last attempt, which
                            // rethrows.
                            try
                            {
                                if (!File.Exists(datasetPath))
                                {
                                    // A dataset file that has gone away ends the handler at once
                                    // with no retry and no reload.
                                    return;
                                }

                                // The path is updated before the reload so SetDatasetParameters
                                // reads the new file.
                                this._datasetPath = datasetPath;
                                this.SetDatasetParameters();
                                break;
                            }
                            catch
                            {
                                if (retry == 0)
                                {
                                    throw;
                                }

                                // Blocks the thread raising the change for 100 ms per failed try,
                                // so a full run of failures waits about ten seconds before
                                // rethrowing.
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                    };
                    // Started only after the handler is attached, so no change event is lost.
                    this._datasetEditWatcher.Start();
                }

                // Redraws the task connection diagram for the new dataset.
                this.MakeProjectConnectionImage();

                // The progress dialog is indeterminate and cannot be cancelled; it runs
                // UpdateDataset as its worker.
                var progressParameter = new ProgressMessageParameter
                {
                    Message = string.Format(
                        CultureInfo.CurrentCulture,
                        this._resourceReader.GetValue<string>("AMsgP_8"), // プロジェクトのデータセットを編集しています。{0}
                        ""),
                    IsIndeterminate = true,
                    Cancellable = false,
                    Worker = this.UpdateDataset,
                };
                parameters = new DialogParameters();
                parameters.Add(ParameterNames.Progress, progressParameter);

                // Prism shows this dialog modally, so the setter returns only after UpdateDataset
                // has finished and the dialog closes.
                this._dialogService.ShowDialog("ProgressDialog", parameters, result =>
                {
                });
            }
        }

        /// <summary>
        /// 編集対象のデータセットに含まれる画像を取得する
        /// </summary>
        public IReadOnlyList<DatasetImageAdapter> Images
        {
            get => this._images;
            // Disposes every old adapter before replacing the list, so nothing may keep using an
            // adapter from a replaced list; null entries are skipped.
            private set
            {
                // 不要になった値は破棄する。
                if (this._images != null)
                {
                    foreach (var image in this._images)
                    {
                        image?.Dispose();
                    }
                }

                this._images = value;
                // Images raises no change notification itself; views learn of the new list through
                // ReadOnlyImages, which is the same list, and through DatasetImages.
                this.ReadOnlyImages = value;
                // Wraps each adapter in a new accessor; a null list gives null accessors.
                this.DatasetImages = this._images?.Select(image => new DatasetImageAccessor(image)).ToList();
            }
        }

        /// <summary>
        /// 編集対象のデータセットに含まれる画像を取得する
        /// </summary>
        public IReadOnlyList<IDatasetImage> ReadOnlyImages
        {
            get => this._readOnlyImages;
            set => this.SetProperty(ref this._readOnlyImages, value);
        }

        /// <summary>
        /// 編集対象のデータセットに含まれる画像のアクセサーを取得する
        /// </summary>
        public IReadOnlyList<DatasetImageAccessor> DatasetImages
        {
            get => this._datasetImages;
            set => this.SetProperty(ref this._datasetImages, value);
        }

        /// <summary>
        /// 画像数を取得する
        /// </summary>
        public int ImageCount
        {
            get => this._imageCount;
            set => this.SetProperty(ref this._imageCount, value);
        }

        /// <summary>
        /// フィルターされた画像数を取得する
        /// </summary>
        public int FilteredImageCount
        {
            get => this._filteredImageCount;
            set => this.SetProperty(ref this._filteredImageCount, value);
        }

        /// <summary>
        /// フィルターされた画像一覧を取得する
        /// </summary>
        public IList<DatasetImageAdapter> FilteredImages
        {
            get => this._filteredImages;
            private set
            {
                // The current selection is captured before the swap so it can be matched in the
                // new list.
                var selectedImage = this.SelectedImage;
                var changed = this.SetProperty(ref this._filteredImages, value);
                // A null list leaves the selection untouched.
                if (this._filteredImages != null)
                {
                    // フィルターの変更によって、選択された画像が消えた場合は、代わりの画像を選択する
                    var filteredSelectedImage = default(DatasetImageAdapter);
                    if (selectedImage != null)
                    {
                        // Matched by original file path rather than by reference, so a rebuilt
                        // adapter for the same file keeps the selection.
                        filteredSelectedImage = this._filteredImages.FirstOrDefault(image => image.OriginalFilePath == selectedImage.OriginalFilePath);
                    }

                    if (filteredSelectedImage == null)
                    {
                        // Falls back to the first filtered image; an empty list gives null and
                        // clears the selection.
                        filteredSelectedImage = this._filteredImages.FirstOrDefault();
                    }

                    // Deferred through the dispatcher so the view has taken the new list before
                    // the selection changes.
                    this._uiDispatcher.BeginInvoke(new Action(() =>
                    {
                        // select the first image to sync the list and the view.
                        // To be precise, scroll to the item, not to select the item.

                        // required after scrolling into the item, and changing main tab page's tab index.
                        this.SelectedImage = null;
                        // Setting null first forces a real change, so the SelectedImage setter
                        // runs in full and the view is notified even when the same image is chosen
                        // again.
                        this.SelectedImage = filteredSelectedImage;
                    }));
                }
            }
        }

        /// <summary>
        /// 選択されている画像一覧を取得または設定する
        /// </summary>
        public IList SelectedImages
        {
            get => this._selectedImages;
            set => this.SetProperty(ref this._selectedImages, value);
        }

        /// <summary>
        /// 編集対象の画像を取得または設定する
        /// </summary>
        public DatasetImageAdapter SelectedImage
        {
            get => this._selectedImage;
            set
            {
                // Runs for the outgoing image before the incoming one is checked: it stops reload
                // events, refreshes the cache thumbnail, saves the sub-image position and releases
                // the image lock.
                if (this._selectedImage != null)
                {
                    this._selectedImage.Reloaded -= this.SelectedTaskImage_Reloaded;

                    this.UpdateSelectedImageCacheThumbnail();

                    this._selectedImage.SaveSubImagePosition();
                    this._datasetImageAdapterWatcher?.Unlock(this._selectedImage);
                }

                if (value != null)
                {
                    // An image locked elsewhere is replaced by the first unlocked filtered image
                    // when nothing is selected yet; otherwise the selection stays as it is.
                    if (value.IsLocked)
                    {
                        // 別プロセスがロック。
                        if (this._selectedImage == null)
                        {
                            // 未ロックの最初の画像を選択。
                            value = FilteredImages?.FirstOrDefault(image => !image.IsLocked);
                        }
                        else
                        {
                            // 現在の画像を別プロセスが更新したかもしれないのでリロード。DataGrid の選択にプロセス間でずれがあるとまずそうだが大丈夫そう。
                            this._uiDispatcher.BeginInvoke(new Action(() =>
                            {
                                // select the first image to sync the list and the view.
                                // To be precise, scroll to the item, not to select the item.

                                // required after scrolling into the item, and changing main tab page's tab index.
                                var originalSelectedImage = this.SelectedImage;
                                this.SelectedImage = null;
                                // Re-selecting the current image through null reloads it, in case
                                // another process changed it.
                                this.SelectedImage = originalSelectedImage;
                            }));
                            // Returns without storing the locked image as the selection.
                            return;
                        }
                    }

                    // Only an explicit false from the watcher rejects the image; with no watcher
                    // the expression is null and selection continues.
                    if (this._datasetImageAdapterWatcher?.Lock(value) == false)
                    {
                        // 別プロセスがロック、ロック機構が使用できる場合のみ動作する。
                        this._uiDispatcher.BeginInvoke(new Action(() =>
                        {
                            // select the first image to sync the list and the view.
                            // To be precise, scroll to the item, not to select the item.

                            // required after scrolling into the item, and changing main tab page's tab index.
                            var originalSelectedImage = this.SelectedImage;
                            this.SelectedImage = null;
                            // Same null-then-original re-selection as above, deferred to the
                            // dispatcher.
                            this.SelectedImage = originalSelectedImage;
                        }));
                        return;
                    }

                    if (value != null)
                    {
                        // Subscribes so the view model reacts when the newly selected image is
                        // reloaded.
                        value.Reloaded += this.SelectedTaskImage_Reloaded;
                    }
                }

                // Goes through TemporaryTemporaryPreprocessing, whose getter first copies the
                // selected task's settings, so the image is processed for the current task; no
                // image gives a null result.
                var preprocessedImage = value?.GetPreprocessedImage(this.TemporaryTemporaryPreprocessing);
                value?.UpdateTextDetectionPredictionData(preprocessedImage);

                this.SetProperty(ref this._selectedImage, value);

                // The PreprocessedImage setter disposes the previous image, so each selection owns
                // exactly one processed image.
                this.PreprocessedImage = preprocessedImage;

                if (this._selectedImage != null)
                {
                    this.UpdateSelectedImageMat(false);
                    // The rule-base block list is built lazily and its metadata test is run only
                    // for a rule-base task while the rule-base tab (index 4) is open.
                    if (this._selectedImage.TaskType.GetCategory() == TaskCategory.RuleBase
                        && this.SelectedTaskEditTabIndex == 4)
                    {
                        // ルールベース編集中
                        if (this.RuleBaseBlockList == null)
                        {
                            this.MakeRuleBaseBlockList();
                        }

                        this.SelectedImageRuleBaseMetadataTest();
                    }

                    // Called once the new image is fully in place.
                    this.HandleTemporaryObjectCollection();
                }
            }
        }

        /// <summary>
        /// 処理済みの画像を取得する
        /// </summary>
        public IImage PreprocessedImage
        {
            get => this._preprocessedImage;
            set
            {
                // The view model owns the image: assigning a new one disposes the old, so callers
                // must not keep using a replaced image.
                this._preprocessedImage?.Dispose();
                this.SetProperty(ref this._preprocessedImage, value);
            }
        }

        /// <summary>
        /// タスクのセットを取得または設定する
        /// </summary>
        public TaskDataSet TaskDataSet
        {
            get => this._taskDataSet;
            set
            {
                // Moves the TasksUpdated subscription from the old set to the new one, so only the
                // current set reaches this view model.
                if (this._taskDataSet != null)
                {
                    this._taskDataSet.TasksUpdated -= this.TaskDataSet_TasksUpdated;
                }

                this.SetProperty(ref this._taskDataSet, value);

                if (this._taskDataSet != null)
                {
                    this._taskDataSet.TasksUpdated += this.TaskDataSet_TasksUpdated;
                }
            }
        }

        /// <summary>
        /// プロセシングリストを取得する
        /// </summary>
        public TemporaryPreprocessing TemporaryTemporaryPreprocessing
        {
            // Each read writes the selected task's grayscale, gamma, histogram tile size, resize
            // size and difference flag into the shared preprocessing object; with no task
            // selected, the last copied values stay in place.
            get
            {
                if (this._temporaryPreprocessing != null)
                {
                    // 選択中のタスクによってプロセシングリストのパラメーターを変更する
                    var task = this.SelectedTaskData;
                    if (task != null)
                    {
                        this._temporaryPreprocessing.IsGrayscale = this.SelectedTaskData.IsGrayscale;
                        this._temporaryPreprocessing.GammaValue = this.SelectedTaskData.GammaValue;
                        this._temporaryPreprocessing.ApplyHistTileSize = this.SelectedTaskData.ApplyHistTileSize;

                        this._temporaryPreprocessing.ResizeSize = this.SelectedTaskData.ResizeSize;
                        // 画像差分
                        this._temporaryPreprocessing.UseDifference = this.SelectedTaskData.UseDifference;
                    }
                }

                // Returns the same shared instance each time, not a copy, so every caller sees the
                // latest task settings.
                return this._temporaryPreprocessing;
            }
        }

        /// <summary>
        /// 選択されているタスクを取得または設定する
        /// </summary>
        public TaskData SelectedTaskData
        {
            get => this._selectedTaskData;
            set
            {
                // Same-reference selection returns early, so none of the redraws below run again.
                if (value == this._selectedTaskData)
                {
                    return;
                }

                // 滞留状態を削除し、Cache 画像を再生成することで表示を確定させる
                this.MarkSelectedImageValueEdited(value);

                if (this.SelectedTaskData != null)
                {
                    // Only alignment tasks are subscribed to parameter updates, so only those need
                    // unsubscribing.
                    if (this.SelectedTaskData.TaskType == TaskType.Alignment)
                    {
                        // 古いテンプレートマッチングのプロパティ通知を止める。
                        this.SelectedTaskData.ProcessingParametersValueUpdated -= this.SelectedItemSaveProcessingParametersValueChanged;
                    }
                }

                // Runs before the new task is stored, so it still sees the old task through
                // SelectedTaskData and the new one as its argument.
                this.ApplySelectedTaskData(value);

                this.SetProperty(ref this._selectedTaskData, value);

                if (this.SelectedTaskData != null)
                {
                    // Starts saving the new alignment task's parameters whenever they change.
                    if (this.SelectedTaskData.TaskType == TaskType.Alignment)
                    {
                        // 新しいテンプレートマッチングのプロパティ通知を開始する。
                        this.SelectedTaskData.ProcessingParametersValueUpdated += this.SelectedItemSaveProcessingParametersValueChanged;
                    }
                }

                // Diagram, thumbnail, grid columns and mask menu are rebuilt for the new task
                // before the images are filtered again.
                this.MakeProjectConnectionImage();
                this.MakeTaskConnectionThumbnail();
                this.DatasetImageColumnToGrid();
                this.SubImageMaskMenuParametersUpdate();
                // The images are filtered after the class filter follows the new task.
                this.FilterImages();

                // With an image selected, its view, rule-base blocks and temporary objects are
                // refreshed for the new task.
                if (this.SelectedImage != null)
                {
                    this.UpdateSelectedImageMat(true);
                    this.MakeRuleBaseBlockList();
                    this.HandleTemporaryObjectCollection();
                }
            }
        }

        /// <summary>
        /// 選択している画像のタブのインデックスを取得または設定する
        /// </summary>
        public int SelectedImageTabIndex
        {
            get => this._selectedImageTabIndex;
            set => this.SetProperty(ref this._selectedImageTabIndex, value);
        }

        /// <summary>
        /// 選択されているタスク編集タブのインデックスを取得または設定する
        /// </summary>
        public int SelectedTaskEditTabIndex
        {
            get => this._selectedTaskEditTabIndex;
            set
            {
                // Opening tab 4 for a score-map task that has no score-map data is refused: a
                // message is shown and the stored index never changes.
                if (value == 4 && this.SelectedTaskData?.TaskType == TaskType.ScoreMapProcessing
                    && !this.TaskDataSet.CheckHasScoreMapTaskData(this.SelectedTaskData))
                {
                    var parameters = new DialogParameters();

                    var message = new MessageParameter
                    {
                        Message = this._resourceReader.GetValue<string>("AMsgQ_5") // スコアマップで違反を許容するとき黒となるアノテーション領域が存在しません。スコアマップを含むモデルで予測する場合はスコアマップで違反を許容するとき黒となるアノテーション領域を含める必要があります。
                    };
                    parameters.Add(ParameterNames.Message, message);

                    this._dialogService.ShowDialog("OkInputMessageDialog", parameters, result =>
                    {
                    });

                    this._uiDispatcher.BeginInvoke(new Action(() =>
                    {
                        // Deferred so the view's own tab change completes first, then the index is
                        // set back to the numeric value of the current NavigationType.
                        this.SelectedTaskEditTabIndex = (int)this.NavigationType;
                    }));
                    return;
                }

                this.SetProperty(ref this._selectedTaskEditTabIndex, value);

                // ナビゲーションによって画像を作り直す処理をしているので、
                // ナビゲーションの外側で呼び出します。
                this.UpdateSelectedImageCacheThumbnail();

                // Tabs map as 0 model selection, 1 annotation, 2 training, 3 evaluation and 4
                // rule-base editing, which has no navigation type.
                if (this.SelectedTaskEditTabIndex == 0)
                {
                    this.NavigationType = NavigationType.SelectModel;
                }
                else if (this.SelectedTaskEditTabIndex == 1)
                {
                    this.NavigationType = NavigationType.Annotation;
                }
                else if (this.SelectedTaskEditTabIndex == 2)
                {
                    // Receives null when no task is selected.
                    this.StartTrainingTaskMode(this.SelectedTaskData?.Name);
                    this.NavigationType = NavigationType.Training;
                }
                else if (this.SelectedTaskEditTabIndex == 3)
                {
                    this.StartPredictionMode(false);
                    // Prediction mode is started first, then the prediction mode for the selected
                    // task's predicted model is set.
                    this.SetPredictedModelPredictionMode(false, this.SelectedTaskData);
                    this.NavigationType = NavigationType.Evaluation;
                }
                else if (this.SelectedTaskEditTabIndex == 4)
                {
                    if (this.RuleBaseBlockList == null)
                    {
                        // Built only once; later visits to this tab reuse the list.
                        this.MakeRuleBaseBlockList();
                    }

                    this.SelectedImageRuleBaseMetadataTest();
                    this.NavigationType = NavigationType.None;
                }

                // Any tab change clears the back-to-dashboard command and hides its control.
                this.BackToDashboardCommand = null;
                this.IsViewBackToDashboardControl = false;

                this.HandleTemporaryObjectCollection();
            }
        }

        /// <summary>
        /// 編集を行うプロジェクトを取得する
        /// </summary>
        public Project Project
        {
            get => this._project;
            set => this.SetProperty(ref this._project, value);
        }

        /// <summary>
        /// プロジェクトのもつデータセットを取得する
        /// </summary>
        public Dataset Dataset
        {
            get => this._dataset;
            set => this.SetProperty(ref this._dataset, value);
        }

        /// <summary>
        /// タスク接続図を取得する
        /// </summary>
        public BitmapSource TaskConnectionImage
        {
            get => this._taskConnectionImage;
            set
            {
                this.SetProperty(ref this._taskConnectionImage, value);
                // Shows the diagram after every set, even when the image has not changed.
                this.DisplayTaskConnectionImage();
            }
        }

        /// <summary>
        /// タスク画像を取得または設定する
        /// </summary>
        public TaskImageViewModelList TaskImageViewModelList
        {
            get => this._taskImageViewModelList;
            set
            {
                // Disposes the old list before storing the new one, so the view model owns the
                // list it holds.
                this._taskImageViewModelList?.Dispose();
                var hasChanged = this.SetProperty(ref this._taskImageViewModelList, value);
                if (this.TaskImageViewModelList != null)
                {
                    // Lets the task image grid ask this view model to switch the task being
                    // edited.
                    this.TaskImageViewModelList.ChangeEditTaskDataRequested += this.TaskImageDataGrid_ChangeEditTaskRequested;
                }
            }
        }

        /// <summary>
        /// ルールベースブロックリストを取得する
        /// </summary>
        public RuleBaseBlockList RuleBaseBlockList
        {
            get => this._ruleBaseBlockList;
            set => this.SetProperty(ref this._ruleBaseBlockList, value);
        }

        /// <summary>
        /// 編集対象のデータセットの画像のうち学習に使われた画像の数を取得する
        /// </summary>
        public int TrainingImageCount
        {
            get => this._trainingImageCount;
            set => this.SetProperty(ref this._trainingImageCount, value);
        }

        /// <summary>
        /// ファイル名フィルターを取得または設定する
        /// </summary>
        public string ImageFileNameFilter
        {
            get => this._imageFileNameFilter;
            set
            {
                // Refilters only when the text actually changes.
                if (this._imageFileNameFilter != value)
                {
                    this.SetProperty(ref this._imageFileNameFilter, value);
                    this.FilterImages();
                }
            }
        }

        /// <summary>
        /// ファイル名のフィルターで大文字小文字を区別するかどうかを取得または設定する
        /// </summary>
        public bool IsImageFileNameFilterCaseSensitive
        {
            get => this._isImageFileNameFilterCaseSensitive;
            set
            {
                // Unlike the other filters, this refilters on every set, even when the value has
                // not changed.
                this.SetProperty(ref this._isImageFileNameFilterCaseSensitive, value);
                this.FilterImages();
            }
        }

        /// <summary>
        /// 教師データが「ある」「ない」「すべて」のフィルターを取得または設定する
        /// </summary>
        public bool? TrainingFlagFilter
        {
            get => this._trainingFlagFilter;
            set
            {
                // A null value means all images; true and false keep only images with or without
                // training data.
                if (this._trainingFlagFilter != value)
                {
                    this.SetProperty(ref this._trainingFlagFilter, value);
                    this.FilterImages();
                }
            }
        }

        /// <summary>
        /// ROIがない画像も表示するかどうかを取得または設定する
        /// </summary>
        public bool DisplayNoROIImage
        {
            get => this._displayNoROIImage;
            set
            {
                // Refilters only when the flag actually changes.
                if (this._displayNoROIImage != value)
                {
                    this.SetProperty(ref this._displayNoROIImage, value);
                    this.FilterImages();
                }
            }
        }

        /// <summary>
        /// image group name filter
        /// </summary>
        public string ImageGroupNameFilter
        {
            get => this._imageGroupNameFilter;
            set
            {
                var changed = this.SetProperty(ref this._imageGroupNameFilter, value);
                // Without group check states only the name is stored, and the images are filtered
                // by it alone.
                if (this.ImageGroupFilterCheckStates?.Any() == true)
                {
                    // The no-group name checks every group rather than just one.
                    if (value == this._noGroupName)
                    {
                        // Detaching each handler while the state is changed keeps a change from
                        // filtering once per group.
                        foreach (var checkState in this.ImageGroupFilterCheckStates)
                        {
                            // fire FilterImages() only once after all.
                            checkState.CheckStateChanged -= this.ImageGroupFilterCheckStates_CheckStateChanged;
                            checkState.IsChecked = true;
                            checkState.CheckStateChanged += this.ImageGroupFilterCheckStates_CheckStateChanged;
                        }
                    }
                    else
                    {
                        foreach (var checkState in this.ImageGroupFilterCheckStates)
                        {
                            // fire FilterImages() only once after all.
                            checkState.CheckStateChanged -= this.ImageGroupFilterCheckStates_CheckStateChanged;
                            // Only the group whose name equals the filter is checked; for groups A
                            // and B with filter B, A is unchecked, B is checked and the images are
                            // filtered once.
                            checkState.IsChecked = this._imageGroupNameFilter == checkState.Name;
                            checkState.CheckStateChanged += this.ImageGroupFilterCheckStates_CheckStateChanged;
                        }
                    }
                }
                // Runs even when the filter value has not changed.
                this.FilterImages();
            }
        }

        /// <summary>
        /// 選択中のテンプレートマッチングの処理パラメーターが更新されたときに保存する
        /// </summary>
        private void SelectedItemSaveProcessingParametersValueChanged(object sender, UpdateTaskEventArgs args)
        {
            // Subscribed only while an alignment task is selected, so the name saved is always
            // that of the current task.
            this.SaveTaskProcessingParameters(this.SelectedTaskData.Name);
        }
    }
}
