/*
 * Keeps an ordered, numbered list of rule-base blocks of one kind (image processing, score map
 * processing, shape extraction, alignment or luminance classification) and turns it to and from
 * that kind's data list. The constructor and Create load blocks from the task's data and subscribe
 * to each block's Added, Deleted and Updated events. Those events call back into
 * InsertRuleBaseBlock, DeleteRuleBaseBlock and NotifySelectionRuleBaseBlockUpdated. After each
 * edit, block numbers are renumbered, sorted and checked so they run 0, 1, 2 and so on. CreateView
 * then re-raises property notifications so bound views restyle. CreateRuleBaseDataList rebuilds
 * the data list from the current blocks.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.Alignment;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase {
    /// <summary>
    /// ルールベースブロック群クラス
    /// </summary>
    public class RuleBaseBlockList : BindableBase {
        #region プロパティ

        /// <summary>
        /// ルールベースブロック群
        /// </summary>
        public List<IRuleBaseBlock> RuleBaseBlocks {
            get => this._ruleBaseBlocks;
            // The setter is private, so only this class replaces the list. SetProperty raises
            // PropertyChanged only when the new reference differs from the stored one, which is
            // why CreateView sets null before restoring the same list.
            private set => SetProperty(ref this._ruleBaseBlocks, value, nameof(this.RuleBaseBlocks));
        }

        #region フィールド

        /// <summary>
        /// ルールベースブロック群
        /// </summary>
        private List<IRuleBaseBlock> _ruleBaseBlocks;

        #endregion

        /// <summary>
        /// 選択ルールベースブロック
        /// </summary>
        public IRuleBaseBlock SelectedRuleBaseBlock {
            get {
                return this._selectedRuleBaseBlock;
            }
            set {
                // The result of SetProperty is ignored, so SelectionRuleBaseBlockChanged fires on
                // every non-null assignment, even when the same block is set again. Assigning null
                // raises only PropertyChanged.
                SetProperty(ref this._selectedRuleBaseBlock, value, nameof(this.SelectedRuleBaseBlock));
                if (this._selectedRuleBaseBlock != null) {
                    //選択ブロック変更イベントを発火
                    this.SelectionRuleBaseBlockChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Raised only from the SelectedRuleBaseBlock setter. Create writes the backing field
        /// directly, so the event first fires when CreateView restores the selection through the
        /// property.
        /// </summary>
        public event EventHandler SelectionRuleBaseBlockChanged;

        /// <summary>
        /// 選択ルールベースブロック
        /// </summary>
        private IRuleBaseBlock _selectedRuleBaseBlock;

        /// <summary>
        /// ルールベースの種類
        /// </summary>
        public RuleBaseType RuleBaseType {
            get => this._ruleBaseType;
            // The setter only stores and notifies; existing blocks are not rebuilt. Create,
            // SetAddRuleBaseBlock and CreateRuleBaseDataList read the type at the moment they are
            // called.
            set => SetProperty(ref this._ruleBaseType, value, nameof(this.RuleBaseType));
        }

        /// <summary>
        /// ルールベースの種類
        /// </summary>
        private RuleBaseType _ruleBaseType;

        /// <summary>
        /// 選択ルールベースブロック更新イベント
        /// </summary>
        public event EventHandler SelectionRuleBaseBlockUpdated;

        /// <summary>
        /// 親タスク種類
        /// </summary>
        public TaskType ParentTaskType => this._parentTaskType;

        /// <summary>
        /// 親タスク種類
        /// </summary>
        private TaskType _parentTaskType;

        /// <summary>
        /// データ
        /// </summary>
        private readonly TaskData TaskData;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ruleBaseType">ルールベースの種類</param>
        /// <param name="taskData">データ</param>
        /// <param name="parentTaskType">親タスク種類</param>
        public RuleBaseBlockList(RuleBaseType ruleBaseType, TaskData taskData, TaskType parentTaskType) {
            // Checked first because Create below reads taskData.RuleBaseDataList, and the
            // luminance classification blocks later receive this field.
            this.TaskData = taskData ?? throw new ArgumentNullException(nameof(taskData));

            // Backing fields are set directly, so no notifications are raised during construction.
            // The type must be stored before Create runs, since Create's switch reads
            // _ruleBaseType.
            this._ruleBaseType = ruleBaseType;
            this._parentTaskType = parentTaskType;

            //ルールベースブロック群を作成
            this.Create(taskData.RuleBaseDataList);
        }

        #endregion

        #region メソッド

        /// <summary>
        /// ルールベースブロック群を作成
        /// </summary>
        /// <param name="ruleBaseDataList">ルールベースデータ群</param>
        public void Create(IRuleBaseDataList ruleBaseDataList) {
            // Each call starts a fresh list, so blocks from an earlier call are dropped from this
            // object. Assigning through the property raises PropertyChanged for the new list.
            this.RuleBaseBlocks = new List<IRuleBaseBlock>();

            // A null or empty data list leaves the block list empty. The selection and CreateView
            // steps below still run, giving a null selection.
            if (ruleBaseDataList != null && ruleBaseDataList.RuleBaseDatas.Any()) {
                //ルールベースブロック群を作成
                switch (this._ruleBaseType) {
                    // In every case, only entries whose runtime type matches the current rule-base
                    // type are loaded; other entries are skipped without error.
                    case RuleBaseType.ImageProcessing: {
                        foreach (var ruleBaseData in ruleBaseDataList.RuleBaseDatas) {
                            if (ruleBaseData is ImageProcessingData imageProcessingData) {
                                var imageProcessingBlock = ImageProcessingBlock.Load(imageProcessingData);

                                // Deleted is wired only when the method is not None, so a block
                                // with method None cannot remove itself through its event. Added
                                // and Updated are wired for every block.
                                if (imageProcessingBlock.ImageProcessingMethod != ImageProcessingMethod.None) {
                                    imageProcessingBlock.Deleted += this.RuleBaseBlock_Deleted;
                                }
                                imageProcessingBlock.Added += this.RuleBaseBlock_Added;
                                imageProcessingBlock.Updated += this.RuleBaseBlock_Updated;

                                this._ruleBaseBlocks.Add(imageProcessingBlock);
                            }
                        }
                        break;
                    }
                    case RuleBaseType.ScoreMapProcessing: {
                        foreach (var ruleBaseData in ruleBaseDataList.RuleBaseDatas) {
                            if (ruleBaseData is ScoreMapProcessingData scoreMapProcessingData) {
                                var alignmentBlock = ScoreMapProcessingBlock.Load(scoreMapProcessingData);

                                if (alignmentBlock.ScoreMapProcessingMethod != ScoreMapProcessingMethod.None) {
                                    alignmentBlock.Deleted += this.RuleBaseBlock_Deleted;
                                }
                                alignmentBlock.Added += this.RuleBaseBlock_Added;
                                alignmentBlock.Updated += this.RuleBaseBlock_Updated;

                                this._ruleBaseBlocks.Add(alignmentBlock);
                            }
                        }
                        break;
                    }
                    case RuleBaseType.ShapeExtraction: {
                        // Shape extraction loads only when the whole list is a
                        // ShapeExtractionDataList, because each block's Load also receives that
                        // list; any other list type yields no blocks.
                        if (ruleBaseDataList is ShapeExtractionDataList shapeExtractionDataList) {
                            foreach (var ruleBaseData in ruleBaseDataList.RuleBaseDatas) {
                                if (ruleBaseData is ShapeExtractionData shapeExtractionData) {
                                    var shapeExtractionBlock = ShapeExtractionBlock.Load(shapeExtractionData, shapeExtractionDataList);

                                    if (shapeExtractionBlock.ShapeExtractionMethod != ShapeExtractionMethod.None) {
                                        shapeExtractionBlock.Deleted += this.RuleBaseBlock_Deleted;
                                    }
                                    shapeExtractionBlock.Added += this.RuleBaseBlock_Added;
                                    shapeExtractionBlock.Updated += this.RuleBaseBlock_Updated;

                                    this._ruleBaseBlocks.Add(shapeExtractionBlock);
                                }
                            }
                        }
                        break;
                    }
                    case RuleBaseType.Alignment: {
                        foreach (var ruleBaseData in ruleBaseDataList.RuleBaseDatas) {
                            if (ruleBaseData is AlignmentData alignmentData) {
                                var alignmentBlock = AlignmentBlock.Load(alignmentData);

                                if (alignmentBlock.AlignmentMethod != AlignmentMethod.None) {
                                    alignmentBlock.Deleted += this.RuleBaseBlock_Deleted;
                                }
                                alignmentBlock.Added += this.RuleBaseBlock_Added;
                                alignmentBlock.Updated += this.RuleBaseBlock_Updated;

                                this._ruleBaseBlocks.Add(alignmentBlock);
                            }
                        }
                        break;
                    }
                    case RuleBaseType.LuminanceClassification: {
                        foreach (var ruleBaseData in ruleBaseDataList.RuleBaseDatas) {
                            if (ruleBaseData is LuminanceClassificationData luminanceClassificationData) {
                                // Unlike the other block kinds, luminance classification blocks
                                // are loaded with the task data as well.
                                var luminanceClassificationBlock = LuminanceClassificationBlock.Load(luminanceClassificationData, this.TaskData);

                                if (luminanceClassificationBlock.LuminanceClassificationMethod != LuminanceClassificationMethod.None) {
                                    luminanceClassificationBlock.Deleted += this.RuleBaseBlock_Deleted;
                                }
                                luminanceClassificationBlock.Added += this.RuleBaseBlock_Added;
                                luminanceClassificationBlock.Updated += this.RuleBaseBlock_Updated;

                                this._ruleBaseBlocks.Add(luminanceClassificationBlock);
                            }
                        }
                        break;
                    }
                    // Unknown types, including None, load nothing here, whereas
                    // SetAddRuleBaseBlock and CreateRuleBaseDataList throw for unknown types.
                    default: {
                        break;
                    }
                }
            }

            //先頭のルールベースブロックを選択
            this._selectedRuleBaseBlock = this.RuleBaseBlocks.LastOrDefault();

            // The selection was just stored in the field with no event. CreateView's restore step
            // assigns it through the property, so listeners receive SelectionRuleBaseBlockChanged
            // whenever the list is non-empty.
            this.CreateView();
        }

        /// <summary>
        /// 画面要素作成
        /// </summary>
        private void CreateView() {
            //先頭以外のルールベースブロックは、先頭方向への線を表示する
            if (this._ruleBaseBlocks.Any()) {
                // Every block shows its connecting line except the last in list order. For
                // example, with three blocks the first two show it and the third does not. This
                // relies on the list already being sorted by Number.
                foreach (var ruleBaseBlock in this._ruleBaseBlocks) {
                    ruleBaseBlock.IsViewConnectedLine = true;
                }
                this.RuleBaseBlocks.Last().IsViewConnectedLine = false;
            }

            //画面更新：背景色などのスタイルを適用させるため
            var selectedRuleBaseBlock = this.SelectedRuleBaseBlock;
            var ruleBaseBlocks = this.RuleBaseBlocks;
            // Clearing and then restoring both properties forces PropertyChanged, because
            // SetProperty skips assignments of an equal value. The selection is cleared before the
            // list and restored after it.
            this.SelectedRuleBaseBlock = null;
            this.RuleBaseBlocks = null;
            this.RuleBaseBlocks = ruleBaseBlocks;
            // Restoring a non-null selection raises SelectionRuleBaseBlockChanged as well as
            // PropertyChanged.
            this.SelectedRuleBaseBlock = selectedRuleBaseBlock;
        }

        /// <summary>
        /// ルールベースブロックを追加
        /// </summary>
        /// <param name="ruleBaseMethodSelector">検査方法</param>
        public void Add(IRuleBaseMethodSelector ruleBaseMethodSelector) {
            //選択中のルールベースブロックの番号
            var targetIndex = this._ruleBaseBlocks.Count;

            //ルールベースブロックを作成
            this.SetAddRuleBaseBlock(ruleBaseMethodSelector, targetIndex);
        }

        /// <summary>
        /// ルールベースブロック挿入
        /// </summary>
        /// <param name="ruleBaseMethodSelector">検査方法</param>
        /// <param name="ruleBaseBlock">対象ルールベースブロック</param>
        private void InsertRuleBaseBlock(IRuleBaseMethodSelector ruleBaseMethodSelector, IRuleBaseBlock ruleBaseBlock) {
            //対象ルールベースブロックの直下にルールベースブロックを追加
            if (ruleBaseBlock is null) {
                // InsertRuleBaseBlock places the new block relative to this block, so it cannot be
                // null.
                throw new ArgumentNullException(nameof(ruleBaseBlock));
            }

            // The new block goes directly after the target block. For example, with blocks
            // numbered 0, 1 and 2, inserting after block 1 gives position 2.
            var position = ruleBaseBlock.Number + 1;

            //対象ルールベースブロック以下のルールベースブロック番号を更新
            foreach (var targetRuleBaseBlock in this._ruleBaseBlocks.Where(ruleBaseBlock => ruleBaseBlock.Number >= position)) {
                // Makes room at the new position. Continuing the example, the old block 2 becomes
                // 3, and after the new block is created at 2 and the list is sorted, the numbers
                // read 0, 1, 2, 3.
                targetRuleBaseBlock.Number++;
            }

            //ルールベースブロックを作成
            this.SetAddRuleBaseBlock(ruleBaseMethodSelector, position);
        }

        /// <summary>
        /// ルールベースブロック作成
        /// </summary>
        /// <param name="ruleBaseMethodSelector">検査方法</param>
        /// <param name="position">位置</param>
        private void SetAddRuleBaseBlock(IRuleBaseMethodSelector ruleBaseMethodSelector, int position) {
            // The new block is created with Number equal to position. Callers must already have
            // shifted existing numbers at or above it, or two blocks will share a number.
            switch (this._ruleBaseType) {
                case RuleBaseType.ImageProcessing: {
                    // In every case, a selector whose type does not match the current rule-base
                    // type adds nothing. Sorting, checking and CreateView still run afterwards.
                    if (ruleBaseMethodSelector is ImageProcessingMethodSelector imageProcessingMethodSelector) {
                        var imageProcessingBlock = ImageProcessingBlock.Create(imageProcessingMethodSelector.ImageProcessingMethod, position);

                        if (imageProcessingBlock.ImageProcessingMethod != ImageProcessingMethod.None) {
                            imageProcessingBlock.Deleted += this.RuleBaseBlock_Deleted;
                        }
                        imageProcessingBlock.Added += this.RuleBaseBlock_Added;
                        imageProcessingBlock.Updated += this.RuleBaseBlock_Updated;

                        this._ruleBaseBlocks.Add(imageProcessingBlock);
                    }
                    break;
                }
                case RuleBaseType.ScoreMapProcessing: {
                    if (ruleBaseMethodSelector is ScoreMapProcessingMethodSelector scoreMapProcessingMethodSelector) {
                        var alignmentBlock = ScoreMapProcessingBlock.Create(scoreMapProcessingMethodSelector.ScoreMapProcessingMethod, position);

                        if (alignmentBlock.ScoreMapProcessingMethod != ScoreMapProcessingMethod.None) {
                            alignmentBlock.Deleted += this.RuleBaseBlock_Deleted;
                        }
                        alignmentBlock.Added += this.RuleBaseBlock_Added;
                        alignmentBlock.Updated += this.RuleBaseBlock_Updated;

                        this._ruleBaseBlocks.Add(alignmentBlock);
                    }
                    break;
                }
                case RuleBaseType.ShapeExtraction: {
                    if (ruleBaseMethodSelector is ShapeExtractionMethodSelector shapeExtractionMethodSelector) {
                        // Unlike ShapeExtractionBlock.Load in Create, Create here receives only
                        // the method and position, not the shape extraction data list.
                        var shapeExtractionBlock = ShapeExtractionBlock.Create(shapeExtractionMethodSelector.ShapeExtractionMethod, position);

                        if (shapeExtractionBlock.ShapeExtractionMethod != ShapeExtractionMethod.None) {
                            shapeExtractionBlock.Deleted += this.RuleBaseBlock_Deleted;
                        }
                        shapeExtractionBlock.Added += this.RuleBaseBlock_Added;
                        shapeExtractionBlock.Updated += this.RuleBaseBlock_Updated;

                        this._ruleBaseBlocks.Add(shapeExtractionBlock);
                    }
                    break;
                }
                case RuleBaseType.Alignment: {
                    if (ruleBaseMethodSelector is AlignmentMethodSelector alignmentMethodSelector) {
                        var alignmentBlock = AlignmentBlock.Create(alignmentMethodSelector.AlignmentMethod, position);

                        if (alignmentBlock.AlignmentMethod != AlignmentMethod.None) {
                            alignmentBlock.Deleted += this.RuleBaseBlock_Deleted;
                        }
                        alignmentBlock.Added += this.RuleBaseBlock_Added;
                        alignmentBlock.Updated += this.RuleBaseBlock_Updated;

                        this._ruleBaseBlocks.Add(alignmentBlock);
                    }
                    break;
                }
                case RuleBaseType.LuminanceClassification: {
                    if (ruleBaseMethodSelector is LuminanceClassificationMethodSelector luminaanceClassificationMethodSelector) {
                        // Luminance classification blocks are again the only kind that also
                        // receive the task data.
                        var luminanceClassificationBlock = LuminanceClassificationBlock.Create(luminaanceClassificationMethodSelector.LuminanceClassificationMethod, this.TaskData, position);

                        if (luminanceClassificationBlock.LuminanceClassificationMethod != LuminanceClassificationMethod.None) {
                            luminanceClassificationBlock.Deleted += this.RuleBaseBlock_Deleted;
                        }
                        luminanceClassificationBlock.Added += this.RuleBaseBlock_Added;
                        luminanceClassificationBlock.Updated += this.RuleBaseBlock_Updated;

                        this._ruleBaseBlocks.Add(luminanceClassificationBlock);
                    }
                    break;
                }
                // None adds nothing and falls through to the common steps below; any other
                // unlisted type throws before them.
                case RuleBaseType.None: {
                    break;
                }
                default: {
                    throw new ArgumentOutOfRangeException(this._ruleBaseType.ToString());
                }
            }

            // Sorting makes list order match Number, which CheckCriticalError and CreateView's
            // last-block rule both depend on.
            this.SortRuleBaseBlocks();

            //チェック影響分を更新
            if (this.CheckCriticalError() is false) {
                LogManager.Logger.Error("ルールベースブロックの順序が不正です。", null);
            }

            this.CreateView();
        }

        /// <summary>
        /// ルールベースブロックを削除
        /// </summary>
        /// <param name="ruleBaseBlock">対象ルールベースブロック</param>
        private void DeleteRuleBaseBlock(IRuleBaseBlock ruleBaseBlock) {
            if (ruleBaseBlock is null) {
                throw new ArgumentNullException(nameof(ruleBaseBlock));
            }

            // The number is captured before removal; both the renumbering and the choice of the
            // next selection below are based on it.
            var position = ruleBaseBlock.Number;

            //対象ルールベースブロック以下のルールベースブロック番号を更新
            if (this._ruleBaseBlocks.Contains(ruleBaseBlock) is false) {
                // A block not in this list throws before anything is changed.
                throw new Exception();
            }

            var isRemoved = this._ruleBaseBlocks.Remove(ruleBaseBlock);

            // Closes the gap left by the removed block. For example, deleting block 1 from 0, 1,
            // 2, 3 turns 2 into 1 and 3 into 2.
            foreach (var prevRuleBaseBlock in this._ruleBaseBlocks.Where(ruleBaseBlock => ruleBaseBlock.Number > position)) {
                prevRuleBaseBlock.Number--;
            }

            // Sorting and checking run after renumbering so the list is again contiguous from 0.
            this.SortRuleBaseBlocks();

            //チェック影響分を更新
            if (this.CheckCriticalError() is false) {
                LogManager.Logger.Error("ルールベースブロックの順序が不正です。", null);
            }

            //選択中の前--番目のルールベースブロックを選択
            if (ruleBaseBlock == this._selectedRuleBaseBlock) {
                // When the deleted block was selected, selection moves to the block just before
                // it. For example, deleting selected block 2 selects the block numbered 1. If
                // block 0 is deleted, no block has number -1 and the selection is not reassigned
                // here.
                var selectedIndex = position - 1;

                foreach (var targetRuleBaseBlock in this._ruleBaseBlocks.Where(ruleBaseBlock => ruleBaseBlock.Number == selectedIndex)) {
                    // Assigning through the property raises SelectionRuleBaseBlockChanged; break
                    // takes only the first match.
                    this.SelectedRuleBaseBlock = targetRuleBaseBlock;
                    break;
                }
            }

            //画面要素作成
            this.CreateView();
        }

        /// <summary>
        /// ルールベースブロック更新
        /// </summary>
        private void NotifySelectionRuleBaseBlockUpdated() {
            //画面反映用
            this.SelectionRuleBaseBlockUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// ルールベースブロック追加イベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void RuleBaseBlock_Added(object sender, AddRuleBaseBlockEventArgs e) {
            // The event arguments carry both the selector for the new block and the block it
            // should follow.
            if (e is null) {
                throw new ArgumentNullException(nameof(e));
            }

            var ruleBaseMethodSelector = e.RuleBaseMethodSelector;
            var ruleBaseBlock = e.RuleBaseBlock;

            // The new block is inserted directly after e.RuleBaseBlock, not at the end. Add is the
            // entry point that appends at the end.
            this.InsertRuleBaseBlock(ruleBaseMethodSelector, ruleBaseBlock);
        }

        /// <summary>
        /// ルールベースブロック削除イベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void RuleBaseBlock_Deleted(object sender, DeleteRuleBaseBlockEventArgs e) {
            if (e is null) {
                throw new ArgumentNullException(nameof(e));
            }

            var ruleBaseBlock = e.RuleBaseBlock;

            // Deletion is driven by the block named in the arguments, not by sender.
            this.DeleteRuleBaseBlock(ruleBaseBlock);
        }

        /// <summary>
        /// ルールベースブロック更新イベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void RuleBaseBlock_Updated(object sender, UpdateRuleBaseBlockEventArgs e) {
            // An Updated event from any block, not only the selected one, is forwarded as
            // SelectionRuleBaseBlockUpdated.
            this.NotifySelectionRuleBaseBlockUpdated();
        }

        /// <summary>
        /// ルールベースブロックを番号順にソート
        /// </summary>
        private void SortRuleBaseBlocks() {
            // Ascending by Number. Equal numbers compare as 0, so their relative order is not
            // fixed.
            this._ruleBaseBlocks.Sort((a, b) => a.Number - b.Number);
        }

        /// <summary>
        /// 重大なエラーを持たないチェック
        /// </summary>
        /// <returns>判定結果</returns>
        private bool CheckCriticalError() {
            //重大エラー
            //100000：ルールベースブロック番号不正

            //100000：ルールベースブロック番号不正
            {
                var checkNumber = 0;
                // checkNumber is incremented inside the predicate, so block i must have Number i,
                // and All stops at the first mismatch. For example, numbers 0, 1, 2 pass, while 0,
                // 2 fail at the second block. An empty list passes.
                if (this._ruleBaseBlocks.All(ruleBaseBlock => ruleBaseBlock.Number == checkNumber++) is false) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// ルールベースデータ群を作成
        /// </summary>
        public IRuleBaseDataList CreateRuleBaseDataList() {
            // Produces a new data list of the current type from the blocks in their present list
            // order; each list's own Sort then orders the entries.
            switch (this._ruleBaseType) {
                case RuleBaseType.ImageProcessing: {
                    var imageProcessingDataList = new ImageProcessingDataList();

                    foreach (var ruleBaseBlock in this._ruleBaseBlocks) {
                        // In every case, blocks of another class are skipped silently.
                        if (ruleBaseBlock is ImageProcessingBlock imageProcessingBlock) {
                            imageProcessingDataList.Add(imageProcessingBlock.ToRuleBaseData());
                        }
                    }
                    imageProcessingDataList.Sort();

                    return imageProcessingDataList;
                }
                case RuleBaseType.ScoreMapProcessing: {
                    var scoreMapProcessingDataList = new ScoreMapProcessingDataList();

                    foreach (var ruleBaseBlock in this._ruleBaseBlocks) {
                        if (ruleBaseBlock is ScoreMapProcessingBlock scoreMapProcessingBlock) {
                            scoreMapProcessingDataList.Add(scoreMapProcessingBlock.ToRuleBaseData());
                        }
                    }
                    scoreMapProcessingDataList.Sort();

                    return scoreMapProcessingDataList;
                }
                case RuleBaseType.ShapeExtraction: {
                    //先頭のルールベースブロックは必ず入力輪郭形状抽出であることが前提
                    if (this._ruleBaseBlocks.FirstOrDefault() is ShapeExtractionBlock shapeExtractionBlock) {
                        // The first block must carry an InputContourShapeExtractionParameter. Its
                        // contour type, threshold and inverse flag become the settings of the
                        // whole shape extraction data list.
                        if (shapeExtractionBlock.RuleBaseParameter is InputContourShapeExtractionParameter inputContourShapeExtractionParameter) {
                            InputContourType inputContourType = inputContourShapeExtractionParameter.InputContourType;
                            double threshold = inputContourShapeExtractionParameter.Threshold;
                            bool inverse = inputContourShapeExtractionParameter.Inverse;

                            //入力輪郭形状抽出のパラメータで輪郭抽出ルールベースデータ群を作成
                            var shapeExtractionDataList = new ShapeExtractionDataList(inputContourType, threshold, inverse);

                            // The loop adds every shape extraction block, including that first
                            // block, to the new list.
                            foreach (var ruleBaseBlock in this._ruleBaseBlocks) {
                                if (ruleBaseBlock is ShapeExtractionBlock shapeExtractionBlock_body) {
                                    shapeExtractionDataList.Add(shapeExtractionBlock_body.ToRuleBaseData());
                                }
                            }
                            shapeExtractionDataList.Sort();

                            return shapeExtractionDataList;
                        }
                    }

                    // Reached when the list is empty, the first block is not a
                    // ShapeExtractionBlock, or its parameter is not the input-contour kind.
                    throw new Exception();
                }
                case RuleBaseType.Alignment: {
                    var alignmentDataList = new AlignmentDataList();

                    foreach (var ruleBaseBlock in this._ruleBaseBlocks) {
                        if (ruleBaseBlock is AlignmentBlock alignmentBlock) {
                            alignmentDataList.Add(alignmentBlock.ToRuleBaseData());
                        }
                    }
                    alignmentDataList.Sort();

                    return alignmentDataList;
                }
                case RuleBaseType.LuminanceClassification: {
                    // The list is constructed with the localized string read for the
                    // GlobalLang.Unknown resource key.
                    var luminanceClassificationDataList = new LuminanceClassificationDataList(new ResourceDictionaryReader(null).GetValue<string>(Belsarel.VI.Core.Lang.GlobalLang.Unknown));

                    foreach (var ruleBaseBlock in this._ruleBaseBlocks) {
                        if (ruleBaseBlock is LuminanceClassificationBlock luminanceClassificationBlock) {
                            luminanceClassificationDataList.Add(luminanceClassificationBlock.ToRuleBaseData());
                        }
                    }
                    luminanceClassificationDataList.Sort();

                    return luminanceClassificationDataList;
                }
                default: {
                    // Includes None, so a list of type None cannot be exported to data.
                    throw new ArgumentOutOfRangeException(this.RuleBaseType.ToString());
                }
            }
        }

        #endregion
    }

}
