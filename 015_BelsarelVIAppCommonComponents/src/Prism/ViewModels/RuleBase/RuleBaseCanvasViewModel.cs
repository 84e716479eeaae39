/*
 * RuleBaseCanvasViewModel is the abstract base for rule-base canvas screens. It receives a dataset
 * image, a block list, user settings, an image switcher and an editable flag through Prism
 * navigation. It builds overlay bitmaps (original, ROI mask, mask and preprocessed) and forwards
 * block selection and parameter events to abstract processing hooks that derived classes
 * implement. Unsaved changes are tracked by comparing the block list serialized to JSON against a
 * snapshot taken on navigation, reset and save. OnNavigatedTo also navigates the region named by
 * RegionName to "ConnectionView" with shared parameters, and calls Initialize last.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Model.Background;
using Belsarel.VI.App.Common.Components.Model.RuleBase;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Serialization;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase
{
    /// <summary>
    /// ルールベースキャンバスのViewModelの抽象クラスです。
    /// </summary>
    public abstract class RuleBaseCanvasViewModel : BindableBase,
        INavigationAware,
        IDisposable
    {
        #region フィールド

        /// <summary>
        /// Supplies TaskData, ROIs and mask data. It is written only through the DatasetImage
        /// setter, which also reloads originalImage.
        /// </summary>
        private IDatasetImage datasetImage;

        /// <summary>
        /// Owned by this instance. It is disposed when DatasetImage is replaced, before the new
        /// image is loaded.
        /// </summary>
        private IImage originalImage;

        /// <summary>
        /// Each buffer in the old list is disposed when the list is replaced through
        /// ProcessingImageBuffers.
        /// </summary>
        private List<ProcessingImageBuffer> processingImageBuffers;

        /// <summary>
        /// Owned by the ROIMaskImage setter, which disposes the previous image on every assignment.
        /// CreateMaskImage reads it directly, so it must be current whenever HasROI is true.
        /// </summary>
        private IImage roiMaskImage;

        private BitmapSource roiMaskImageSource;

        private BitmapSource maskImageSource;

        private BitmapSource processingImageSource;

        private BitmapSource preProcessingImageSource;

        private BackgroundPainter backgroundPainter;

        private bool isViewROIMaskImage;

        private bool isViewMaskImage;

        private bool hasROI;

        private bool hasMask;

        /// <summary>
        /// True only while Reset is rebuilding the block list from the saved task data.
        /// </summary>
        private bool isResetting;

        private bool isViewProcessingImage;

        private bool isViewPreProcessingImage;

        private int previousProcessTime;

        private int selectedBlockProcessTime;

        private int processTime;

        /// <summary>
        /// SelectionRuleBaseBlockUpdated and SelectionRuleBaseBlockChanged are subscribed in
        /// OnNavigatedTo and removed in OnNavigatedFrom.
        /// </summary>
        private RuleBaseBlockList ruleBaseBlockList;

        /// <summary>
        /// Only BackgroundType is read from it, in CreateMaskImage.
        /// </summary>
        private UserCustom userCustom;

        private bool isChanged;

        private bool isEditable;

        /// <summary>
        /// May be null, in which case the previous and next image commands do nothing.
        /// </summary>
        private ImageSwitcher imageSwitcher;

        private IRegionManager regionManager;

        /// <summary>
        /// Holds the JSON of the block list's rule-base data at the last navigation, reset or save.
        /// UpdateIsChanged compares the current JSON against this string.
        /// </summary>
        private string ruleBaseStateForComparison;

        private IResourceReader resourceReader;

        #endregion

        #region プロパティ

        /// <summary>
        /// パラメータ用のキー 編集可能か否か
        /// </summary>
        public const string IsEditableParameter = "IsEditableParameter";

        /// <summary>
        /// 領域名を取得します。
        /// </summary>
        protected abstract string RegionName { get; }


        #region 元画像情報

        /// <summary>
        /// データセット画像を取得もしくは設定します。
        /// </summary>
        public IDatasetImage DatasetImage
        {
            get => this.datasetImage;

            private set
            {
                // The old original image is disposed before the dataset image changes, because the
                // setter below replaces originalImage with a newly loaded image. If the new value
                // is null, OriginalImage becomes null.
                this.originalImage?.Dispose();

                this.SetProperty(ref this.datasetImage, value);

                this.OriginalImage = this.datasetImage?.LoadImage();
            }
        }

        /// <summary>
        /// 元画像をBitmapSourceで取得します。
        /// </summary>
        public BitmapSource OriginalImageSource => this.OriginalImage == null ? null : this.OriginalImage.ToBitmapSource();

        /// <summary>
        /// 元画像を取得もしくは設定します。
        /// </summary>
        public IImage OriginalImage
        {
            get => this.originalImage;

            set
            {
                this.SetProperty(ref this.originalImage, value);
                // OriginalImageSource is computed and converts the image again on every read, so
                // it needs an explicit notification here for bound views to refresh.
                this.RaisePropertyChanged(nameof(this.OriginalImageSource));
            }
        }

        /// <summary>
        /// 画像処理前の処理ごとの画像バッファを取得もしくは設定します。
        /// </summary>
        public List<ProcessingImageBuffer> ProcessingImageBuffers
        {
            get => this.processingImageBuffers;

            private set
            {
                // The previous buffers are disposed before the new list is stored. Null entries
                // are skipped.
                if (this.processingImageBuffers != null)
                {
                    foreach (var buffer in this.processingImageBuffers)
                    {
                        buffer?.Dispose();
                    }
                }

                this.SetProperty(ref this.processingImageBuffers, value);
            }
        }

        /// <summary>
        /// ROIのマスク画像を取得もしくは設定します。
        /// </summary>
        public IImage ROIMaskImage
        {
            get => this.roiMaskImage;

            set
            {
                // The previous mask is disposed on every assignment before the new value is
                // stored.
                this.roiMaskImage?.Dispose();
                this.SetProperty(ref this.roiMaskImage, value);
                if (this.ROIMaskImage != null)
                {
                    // The colour image is only an intermediate used to produce the bitmap.
                    var maskEnableColorImage = this.ROIMaskImage?.CreateColorImage(20, 20, 20, false);

                    try
                    {
                        this.ROIMaskImageSource =
                            maskEnableColorImage?.ToBitmapSource();
                    }
                    finally
                    {
                        // The colour image is disposed even if the BitmapSource conversion throws.
                        maskEnableColorImage?.Dispose();
                    }
                    
                }
                else
                {
                    // A null mask clears the bound bitmap, so no stale ROI overlay stays on
                    // screen.
                    this.ROIMaskImageSource = null;
                }
            }
        }

        /// <summary>
        /// ROIのマスク画像のBitmapSourceを取得もしくは設定します。
        /// </summary>
        public BitmapSource ROIMaskImageSource
        {
            get => this.roiMaskImageSource;

            set => this.SetProperty(ref this.roiMaskImageSource, value);
        }

        /// <summary>
        /// マスク画像のBitmapSourceを取得もしくは設定します。
        /// </summary>
        public BitmapSource MaskImageSource
        {
            get => this.maskImageSource;

            set => this.SetProperty(ref this.maskImageSource, value);
        }

        /// <summary>
        /// 画像処理を適用したBitmapSourceを取得もしくは設定します。
        /// </summary>
        public BitmapSource ProcessingImageSource
        {
            get => this.processingImageSource;

            set => this.SetProperty(ref this.processingImageSource, value);
        }

        /// <summary>
        /// ルールベース画像処理を適用したBitmapSourceを取得もしくは設定します。
        /// </summary>
        public BitmapSource PreProcessingImageSource
        {
            get => this.preProcessingImageSource;

            set => this.SetProperty(ref this.preProcessingImageSource, value);
        }

        /// <summary>
        /// ROIのマスク画像を表示するか否かを取得もしくは設定します。
        /// </summary>
        public bool IsViewROIMaskImage
        {
            get => this.isViewROIMaskImage;

            set => this.SetProperty(ref this.isViewROIMaskImage, value);
        }

        /// <summary>
        /// 画像の背景のペインターを取得もしくは設定します。
        /// </summary>
        public BackgroundPainter BackgroundPainter
        {
            get => this.backgroundPainter;

            set => this.SetProperty(ref this.backgroundPainter, value);
        }

        /// <summary>
        /// マスク画像を表示するか否かを取得もしくは設定します。
        /// </summary>
        public bool IsViewMaskImage
        {
            get => this.isViewMaskImage;

            set => this.SetProperty(ref this.isViewMaskImage, value);
        }

        /// <summary>
        /// ROI情報を持っているか否かを取得もしくは設定します。
        /// </summary>
        public bool HasROI
        {
            get => this.hasROI;

            set => this.SetProperty(ref this.hasROI, value);
        }

        /// <summary>
        /// マスク情報を持っているか否かを取得もしくは設定します。
        /// </summary>
        public bool HasMask
        {
            get => this.hasMask;

            private set => this.SetProperty(ref this.hasMask, value);
        }

        /// <summary>
        /// リセット中であるか否かを取得もしくは設定します。
        /// </summary>
        public bool IsResetting
        {
            get => this.isResetting;

            private set => this.SetProperty(ref this.isResetting, value);
        }
        
        /// <summary>
        /// 画像処理を適用した画像を表示するかを取得もしくは設定します。
        /// </summary>
        public bool IsViewProcessingImage
        {
            get => this.isViewProcessingImage;

            set => this.SetProperty(ref this.isViewProcessingImage, value);
        }

        /// <summary>
        /// ルールベース画像処理を適用した画像を表示するかを取得もしくは設定します。
        /// </summary>
        public bool IsViewPreProcessingImage
        {
            get => this.isViewPreProcessingImage;

            set => this.SetProperty(ref this.isViewPreProcessingImage, value);
        }

        #endregion

        #region 処理情報

        /// <summary>
        /// 処理時間（前のブロックまで）を取得もしくは設定します。
        /// </summary>
        public int PreviousProcessTime
        {
            get => this.previousProcessTime;

            set => this.SetProperty(ref this.previousProcessTime, value);
        }

        /// <summary>
        /// 処理時間（現在処理対象）を取得もしくは設定します。
        /// </summary>
        public int SelectedBlockProcessTime
        {
            get => this.selectedBlockProcessTime;

            set => this.SetProperty(ref this.selectedBlockProcessTime, value);
        }

        /// <summary>
        /// 合計の処理時間を取得もしくは設定します。
        /// </summary>
        public int ProcessTime
        {
            get => this.processTime;

            set => this.SetProperty(ref this.processTime, value);
        }
        #endregion

        #region ルールベース
        /// <summary>
        /// ルールベースのブロック一覧を取得もしくは設定します。
        /// </summary>
        public RuleBaseBlockList RuleBaseBlockList
        {
            get => this.ruleBaseBlockList;

            set => this.SetProperty(ref this.ruleBaseBlockList, value);
        }

        #endregion


        #region 設定

        /// <summary>
        /// 変更済みか否かを取得もしくは設定します。
        /// </summary>
        public bool IsChanged
        {
            get => this.isChanged;

            set => this.SetProperty(ref this.isChanged, value);
        }

        /// <summary>
        /// 編集可能か否かを取得もしくは設定します。
        /// </summary>
        public bool IsEditable
        {
            get => this.isEditable;

            set => this.SetProperty(ref this.isEditable, value);
        }

        /// <summary>
        /// リソースリーダーを取得します。
        /// </summary>
        protected IResourceReader ResourceReader => this.resourceReader;
        #endregion

        #endregion

        #region コンストラクタ


        /// <summary>
        /// ルールベースキャンバスのViewModelの抽象クラスのコンストラクタです。
        /// </summary>
        /// <param name="regionManager">領域マネージャ</param>
        /// <param name="resourceReader">リソースリーダー</param>
        protected RuleBaseCanvasViewModel(IRegionManager regionManager, IResourceReader resourceReader)
        {
            // Both dependencies are required. A null for either throws before any command is
            // created.
            this.regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

            // Each command wraps a private action defined in this class.
            this.ResetCommand = new DelegateCommand(this.Reset);
            this.SaveCommand = new DelegateCommand(this.Save);
            this.PrevItemChangedCommand = new DelegateCommand(this.PrevItemChanged);
            this.NextItemChangedCommand = new DelegateCommand(this.NextItemChanged);

            // By default, the processing image is shown and the other overlays are hidden.
            this.IsViewProcessingImage = true;
            
            // The painter is created here so that CreateMaskImage can use it without a null check.
            this.BackgroundPainter = new BackgroundPainter();
        }

        #endregion

        #region メソッド

        /// <summary>
        /// ROIのマスク画像を作成します。
        /// </summary>
        protected void CreateROIMaskImage()
        {
            // An ROI counts only when the task has a crop processor and the dataset image has
            // ROIs. A non-null datasetImage is required.
            this.HasROI = this.datasetImage.TaskData.CropProcessor != null && this.datasetImage.ROIs != null;

            // OriginalImage must already be loaded, because the ROI mask is built from it. The
            // ROIMaskImage setter then produces ROIMaskImageSource.
            this.ROIMaskImage = this.HasROI ? this.OriginalImage.CreateROIMaskImage(this.datasetImage.ROIs) : null;
            this.IsViewROIMaskImage = this.HasROI;
        }

        /// <summary>
        /// マスク画像を作成します。
        /// </summary>
        protected void CreateMaskImage()
        {

            // Whether a mask is present depends only on the task's mask processor.
            this.HasMask = this.datasetImage.TaskData.MaskProcessor != null;

            if (!this.HasMask)
            {
                // Clears the old overlay. IsViewMaskImage is left unchanged on this path.
                this.MaskImageSource = null;
                return;
            }
            try
            {
                // The background is painted at the original image's size so that it lines up with
                // the mask.
                var width = this.originalImage.Width;
                var height = this.originalImage.Height;

                var size = new Size(width, height);
                
                // Stripe is used only when userCustom is null.
                this.BackgroundPainter.CreateBackgroundImage(this.userCustom?.BackgroundType ?? BackgroundType.Stripe, size);

                // The inverted mask marks pixels that are clear in the mask image. Both images are
                // disposed at the end of the using blocks.
                using (var originalMaskImage = this.datasetImage.CreateMaskImage())
                using (var reverseMaskImage = originalMaskImage.CreateBitwiseNotImage())
                {
                    if (this.HasROI)
                    {
                        // ANDing with the inverted ROI mask keeps a pixel set only when it is
                        // clear in both the mask and the ROI mask. This relies on
                        // CreateROIMaskImage having run first.
                        using (var reverseROIMaskImage = this.roiMaskImage.CreateBitwiseNotImage())
                        {
                            //ROIで塗りつぶしていない場所のカラーのマスク画像を作成
                            reverseMaskImage.BitwiseAnd(reverseROIMaskImage);
                        }
                    }
                    // The painted image is disposed once it has been converted to a BitmapSource.
                    using (var maskImage = this.BackgroundPainter.CreatePaintedImage(reverseMaskImage))
                    {
                        this.MaskImageSource = maskImage.ToBitmapSource();
                    }
                }

                // The overlay is switched on only after the bitmap has been built successfully.
                this.IsViewMaskImage = true;
            }
            catch(Exception ex)
            {
                // The exception is logged and then rethrown, so callers still see it. If the
                // failure comes before the assignment, MaskImageSource keeps its earlier bitmap.
                LogManager.Logger.Error("Mask Image Load Error ", ex);
                throw;
            }
        }

        /// <summary>
        /// 算出用画像を作成します。
        /// </summary>
        protected void CreateProcessingImages()
        {
            // Assigning through the property disposes the previous buffers first.
            this.ProcessingImageBuffers = this.datasetImage.CreateInputImageBuffers(false, true);

            // The work is done on a clone so that OriginalImage is not modified. Buffers are
            // pasted in list order, so a later buffer overwrites an earlier one where their boxes
            // overlap.
            using (var preProcessedImage = this.OriginalImage.Clone())
            {
                //前処理済画像を作成
                foreach (var processingImageBuffer in this.processingImageBuffers)
                {
                    preProcessedImage.PasteRotatedImage(processingImageBuffer.Image, processingImageBuffer.BoundingBox.X,
                        processingImageBuffer.BoundingBox.Y, processingImageBuffer.BoundingBox.Angle);
                }

                // The clone is disposed once it has been converted.
                this.PreProcessingImageSource = preProcessedImage.ToBitmapSource();
            }
        }


        #region ルールベースブロック操作

        /// <summary>
        /// ルールベースブロックを切り替えます。
        /// </summary>
        protected virtual void ChangeBlock()
        {
            // With no selected block, nothing is processed. Otherwise the blocks before the
            // selection are processed first, then the selected block.
            if (this.RuleBaseBlockList.SelectedRuleBaseBlock == null)
            {
                return;
            }

            this.ProcessPreviousBlock();

            this.ProcessSelectedBlock();
        }

        /// <summary>
        /// パラメータを更新します。
        /// </summary>
        protected virtual void UpdateParameter()
        {
            // A parameter change reruns only the selected block, not the blocks before it.
            if (this.RuleBaseBlockList.SelectedRuleBaseBlock == null)
            {
                return;
            }

            this.ProcessSelectedBlock();
        }

        #endregion

        #region コマンドアクション

        /// <summary>
        /// リセットします。
        /// </summary>
        private void Reset()
        {
            // IsResetting stays true while the list is recreated from TaskData.RuleBaseDataList,
            // which is the last saved state.
            this.IsResetting = true;

            this.RuleBaseBlockList.Create(this.datasetImage.TaskData.RuleBaseDataList);

            this.IsResetting = false;

            // The snapshot is taken again after the rebuild, so the comparison that follows
            // normally clears IsChanged.
            this.ruleBaseStateForComparison = JsonSerializer.ToJsonString(this.ruleBaseBlockList.CreateRuleBaseDataList(), null);

            this.UpdateIsChanged();
        }

        /// <summary>
        /// 保存します。
        /// </summary>
        private void Save()
        {
            // Saving copies the block list's data into the task data and then takes a fresh
            // snapshot. The snapshot is built from a second CreateRuleBaseDataList call, not from
            // the stored list.
            var taskData = this.DatasetImage.TaskData;

            taskData.RuleBaseDataList = this.ruleBaseBlockList.CreateRuleBaseDataList();
            this.ruleBaseStateForComparison = JsonSerializer.ToJsonString(this.ruleBaseBlockList.CreateRuleBaseDataList(), null);


            this.UpdateIsChanged();
        }

        /// <summary>
        /// 変更済みか否かを更新します。
        /// </summary>
        private void UpdateIsChanged()
        {
            // Example: editing a parameter changes the JSON and IsChanged becomes true. Changing
            // it back makes the strings equal again, and IsChanged returns to false.
            var ruleBaseState = JsonSerializer.ToJsonString(this.ruleBaseBlockList.CreateRuleBaseDataList(), null);

            this.IsChanged = this.ruleBaseStateForComparison != ruleBaseState;
        }

        /// <summary>
        /// パラメータの状態が変わったイベントです。
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベントの値</param>
        private void RuleBaseBlockList_SelectionRuleBaseBlockUpdated(object sender, EventArgs e)
        {
            // A null EventArgs throws before any processing runs.
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // The parameter update runs before IsChanged is recomputed.
            this.UpdateParameter();

            this.UpdateIsChanged();
        }

        /// <summary>
        /// ルールベースブロックの状態が変わったイベントです。
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベントの値</param>
        private void RuleBaseBlockList_SelectionRuleBaseBlockChanged(object sender, EventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // The block change runs first, then IsChanged is recomputed.
            this.ChangeBlock();

            this.UpdateIsChanged();
        }


        /// <summary>
        /// 前の画像を開く
        /// </summary>
        private void PrevItemChanged()
        {
            // Without an image switcher from navigation, the command does nothing.
            if (this.imageSwitcher == null)
            {
                return;
            }

            this.imageSwitcher.PrevImage();
        }

        /// <summary>
        /// 次の画像を開く
        /// </summary>
        private void NextItemChanged()
        {
            if (this.imageSwitcher == null)
            {
                return;
            }

            this.imageSwitcher.NextImage();
        }
        #endregion

        #endregion

        #region INavigationAwareの実装
        /// <summary>
        /// ナビゲーション実施後の呼び出し処理です。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The DatasetImage setter disposes the old original image and loads the new one.
            this.DatasetImage = navigationContext?.Parameters.GetValue<IDatasetImage>("DatasetImage");

            this.RuleBaseBlockList = navigationContext?.Parameters.GetValue<RuleBaseBlockList>("RuleBaseBlockList");

            this.userCustom = navigationContext?.Parameters.GetValue<UserCustom>("UserCustom");

            this.imageSwitcher = navigationContext?.Parameters.GetValue<ImageSwitcher>("ImageSwitcher");

            // Because of the null-conditional, the result falls back to true only when
            // navigationContext itself is null.
            this.IsEditable = navigationContext?.Parameters.GetValue<bool>(IsEditableParameter) ?? true;

            // The snapshot reflects the block list as it was received, so a fresh navigation
            // starts with IsChanged false.
            this.ruleBaseStateForComparison = JsonSerializer.ToJsonString(this.ruleBaseBlockList.CreateRuleBaseDataList(), null);

            this.UpdateIsChanged();

            // Handlers are attached only when a block list was supplied.
            if (this.RuleBaseBlockList != null)
            {
                this.RuleBaseBlockList.SelectionRuleBaseBlockUpdated += this.RuleBaseBlockList_SelectionRuleBaseBlockUpdated;
                this.RuleBaseBlockList.SelectionRuleBaseBlockChanged += this.RuleBaseBlockList_SelectionRuleBaseBlockChanged;
            }

            // These keys match the ones RuleBaseConnectionViewModel.OnNavigatedTo reads:
            // "TaskData", "RuleBaseBlockList" and the shared editable key.
            var parameters = new NavigationParameters
            {
                { "TaskData", this.datasetImage.TaskData },
                { "RuleBaseBlockList", this.RuleBaseBlockList },
                { IsEditableParameter, this.IsEditable }
            };

            // Each derived class chooses the target region through RegionName.
            this.regionManager.RequestNavigate(this.RegionName, "ConnectionView", parameters);

            // Initialize runs last, after the images, block list, snapshot and subscriptions are
            // all in place.
            this.Initialize();
        }

        /// <summary>
        /// ナビゲーション対象であるかを判定します。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        /// <returns>ナビゲーション対象であるか否か</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance on later navigations, and
            // OnNavigatedTo refreshes its state each time.
            return true;
        }

        /// <summary>
        /// ナビゲーション実施前の呼び出し処理です。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Removing the handlers stops block-list events from reaching this instance after it
            // has been navigated away from. It also keeps handlers from piling up across repeated
            // OnNavigatedTo calls.
            if (this.RuleBaseBlockList == null)
            {
                return;
            }

            this.RuleBaseBlockList.SelectionRuleBaseBlockUpdated -= this.RuleBaseBlockList_SelectionRuleBaseBlockUpdated;
            this.RuleBaseBlockList.SelectionRuleBaseBlockChanged -= this.RuleBaseBlockList_SelectionRuleBaseBlockChanged;
        }
        #endregion

        #region IDisposableの実装

        private bool disposed;

        /// <summary>
        /// Called once at the end of each OnNavigatedTo.
        /// </summary>
        protected abstract void Initialize();

        /// <summary>
        /// Called by ChangeBlock before ProcessSelectedBlock.
        /// </summary>
        protected abstract void ProcessPreviousBlock();



        /// <summary>
        /// Called by ChangeBlock and by UpdateParameter.
        /// </summary>
        protected abstract void ProcessSelectedBlock();

        protected abstract void FillMaskColor();


        /// <summary>
        /// Called from Dispose(true), at most once per instance.
        /// </summary>
        protected abstract void Release();

        protected static Color MaskEnableColor { get; } = Color.White;

        protected static int GrayChannels { get; } = 1;

        protected static int ColorChannels { get; } = 3;

        /// <summary>
        /// The disposed flag makes repeated calls harmless. Release runs only when disposing is
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // マネージリソースの解放
                this.Release();
            }

            this.disposed = true;
        }

        public void Dispose()
        {
            // SuppressFinalize follows the standard dispose pattern after managed cleanup.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Bound to Reset, which rebuilds the block list from the saved task data.
        /// </summary>
        public DelegateCommand ResetCommand { get; }

        public DelegateCommand SaveCommand { get; }

        public DelegateCommand PrevItemChangedCommand { get; }

        public DelegateCommand NextItemChangedCommand { get; }
    }
}
