/*
 * Represents one luminance-classification step in the rule-base editor, holding its parameter
 * object, display name, position, delete command and the selectors for adding another method.
 * Create builds a new step with default parameters, and Load rebuilds one from stored
 * LuminanceClassificationData; both name the block, build the matching parameter subclass and
 * subscribe to its update event. Parameter edits leave as Updated, a chosen selector leaves as
 * Added and the delete command leaves as Deleted, so changes to the surrounding rule-base list are
 * made by whoever handles these events. ToRuleBaseData converts the current parameter back into
 * LuminanceClassificationData.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification
{
    /// <summary>
    /// 輝度分類ルールベースを管理する class です。
    /// </summary>
    public class LuminanceClassificationBlock : BindableBase, IRuleBaseBlock
    {
        #region フィールド

        /// <summary>
        /// Display text looked up once in the constructor from the method; it does not change if
        /// the parameter is later replaced.
        /// </summary>
        private string name;

        private bool isViewConnectedLine;

        /// <summary>
        /// False only for the None method, which also leaves DeleteCommand null.
        /// </summary>
        private bool isDeletable;

        private LuminanceClassificationMethodText luminanceClassificationMethodText;

        /// <summary>
        /// Null for the None method, or when the classification object in loaded data does not
        /// match its method; otherwise one of the Grayscale, RGB or HSV parameter subclasses.
        /// </summary>
        private IRuleBaseParameter ruleBaseParameter;

        private LuminanceClassificationMethod luminanceClassificationMethod;

        private int number;

        private List<IRuleBaseMethodSelector> ruleBaseMethodSelectors;

        /// <summary>
        /// Passed to every parameter this block creates; it has to be assigned before the parameter
        /// is built, and the parameter constructors reject null.
        /// </summary>
        private TaskData TaskData;

        #endregion フィールド

        #region プロパティ

        /// <summary>
        /// ルールベースのメソッドを追加したときに発生する event です。
        /// </summary>
        public EventHandler<AddRuleBaseBlockEventArgs> Added { get; set; }

        /// <summary>
        /// ルールベースのメソッドを削除したときに発生する event です。
        /// </summary>
        public EventHandler<DeleteRuleBaseBlockEventArgs> Deleted { get; set; }

        /// <summary>
        /// ルールベースのメソッドを更新したときに発生する event です。
        /// </summary>
        public EventHandler<UpdateRuleBaseBlockEventArgs> Updated { get; set; }

        /// <summary>
        /// ルールベースの名前を取得する property です。
        /// </summary>
        public string Name
        {
            // Read-only and without change notification.
            get { return this.name; }
        }

        /// <summary>
        /// 処理間を線で結ぶかどうかを取得する property です。
        /// </summary>
        public bool IsViewConnectedLine
        {
            get { return this.isViewConnectedLine; }
            // Starts true in both constructors and is changed only by outside callers.
            set { this.SetProperty(ref this.isViewConnectedLine, value); }
        }

        /// <summary>
        /// ルールベース削除メニューが利用できるかどうかを取得する property です。
        /// </summary>
        public bool IsDeletable
        {
            get { return this.isDeletable; }
            set { this.SetProperty(ref this.isDeletable, value); }
        }

        /// <summary>
        /// ルールベースのメソッドのパラメータを取得する property です。
        /// </summary>
        public IRuleBaseParameter RuleBaseParameter
        {
            get { return this.ruleBaseParameter; }
            // Private setter with change notification; the constructors and
            // UpdateRuleBaseParameter write the field directly instead, so replacing the parameter
            // there raises no PropertyChanged for RuleBaseParameter.
            private set { this.SetProperty(ref this.ruleBaseParameter, value); }
        }

        /// <summary>
        /// 表示位置を取得する property です。
        /// </summary>
        public int Number
        {
            get { return this.number; }
            // Set by Create from position or by Load from the stored data, and written back by
            // ToRuleBaseData except in the empty None case.
            set { this.SetProperty(ref this.number, value); }
        }

        /// <summary>
        /// 輝度分類メソッドを取得する property です。
        /// </summary>
        public LuminanceClassificationMethod LuminanceClassificationMethod
        {
            // Fixed at construction. ToRuleBaseData tests it for the None shortcut, while the
            // saved method comes from the parameter.
            get { return this.luminanceClassificationMethod; }
        }

        /// <summary>
        /// ルールベースのメソッド選択の一覧を取得する property です。
        /// </summary>
        public List<IRuleBaseMethodSelector> RuleBaseMethodSelectors
        {
            // The same three selector instances live as long as the block, and their Selected
            // subscriptions point back to it.
            get { return this.ruleBaseMethodSelectors; }
        }

        /// <summary>
        /// ルールベースの削除を実行する command です。
        /// </summary>
        public DelegateCommand DeleteCommand { get; set; }

        #endregion プロパティ

        #region コンストラクタ

        /// <summary>
        /// 属性を指定して、<see cref="LuminanceClassificationBlock"/> class の新しいインスタンスを生成します。
        /// </summary>
        private LuminanceClassificationBlock(LuminanceClassificationData data, TaskData taskData)
        {
            // Assigned first because SetRuleBaseParameter passes it to the parameter constructors.
            this.TaskData = taskData;
            this.luminanceClassificationMethodText = new LuminanceClassificationMethodText();
            // The name lookup runs before SetRuleBaseParameter, so a method value missing from the
            // text dictionary fails here with KeyNotFoundException rather than with the
            // ArgumentOutOfRangeException in SetRuleBaseParameter.
            this.name = this.luminanceClassificationMethodText.GetTaskTypeName(data.LuminanceClassificationMethod);
            this.isViewConnectedLine = true;
            this.luminanceClassificationMethod = data.LuminanceClassificationMethod;
            this.number = data.Number;

            // ルールベースのメソッドのパラメータを生成する。
            this.SetRuleBaseParameter(data);

            // 削除可能かどうか。
            this.isDeletable = this.luminanceClassificationMethod != LuminanceClassificationMethod.None;
            if (this.isDeletable)
            {
                this.DeleteCommand = new DelegateCommand(this.Delete);
            }

            // ルールベースメソッド追加対象の一覧を生成する。
            this.ruleBaseMethodSelectors = CreateRuleBaseMethodChangers();

            // Subscribed only after the parameter exists. A None block, or a loaded block whose
            // classification did not match, has no parameter and so never raises Updated.
            if (this.ruleBaseParameter != null)
            {
                this.ruleBaseParameter.UpdateRuleBaseParameterEventArgs += this.UpdateRuleBaseParameter;
            }
        }

        /// <summary>
        /// 輝度分類メソッドで指定して、<see cref="LuminanceClassificationBlock"/> class の新しいインスタンスを生成します。
        /// </summary>
        private LuminanceClassificationBlock(LuminanceClassificationMethod luminanceClassificationMethod, TaskData taskData, int number)
        {
            // Same setup as the loading constructor, except that the parameter comes from
            // CreateRuleBaseMethodChangersParameter and the number comes from the caller.
            this.TaskData = taskData;
            this.luminanceClassificationMethodText = new LuminanceClassificationMethodText();
            this.name = this.luminanceClassificationMethodText.GetTaskTypeName(luminanceClassificationMethod);
            // Unlike Load, this path builds the parameter with default ranges and no class name.
            this.ruleBaseParameter = CreateRuleBaseMethodChangersParameter(luminanceClassificationMethod);

            this.isViewConnectedLine = true;
            this.luminanceClassificationMethod = luminanceClassificationMethod;
            this.number = number;

            // 削除可能かどうか。
            this.isDeletable = this.luminanceClassificationMethod != LuminanceClassificationMethod.None;
            if (this.isDeletable)
            {
                this.DeleteCommand = new DelegateCommand(this.Delete);
            }

            // ルールベースメソッド追加対象の一覧を生成する。
            this.ruleBaseMethodSelectors = CreateRuleBaseMethodChangers();

            if (this.ruleBaseParameter != null)
            {
                this.ruleBaseParameter.UpdateRuleBaseParameterEventArgs += this.UpdateRuleBaseParameter;
            }
        }

        /// <summary>
        /// 輝度分類種類を指定して、<see cref="LuminanceClassificationBlock"/> class の新しいインスタンスを生成します。
        /// </summary>
        public static LuminanceClassificationBlock Create(LuminanceClassificationMethod luminanceClassificationMethod, TaskData taskData, int position)
        {
            // Position becomes Number. TaskData is not checked here, but every method except None
            // makes a parameter whose constructor throws ArgumentNullException for a null
            // TaskData.
            return new LuminanceClassificationBlock(luminanceClassificationMethod, taskData, position);
        }

        /// <summary>
        /// 輝度分類ルールベースのデータを指定して、<see cref="LuminanceClassificationBlock"/> class の新しいインスタンスを生成します。
        /// </summary>
        public static LuminanceClassificationBlock Load(LuminanceClassificationData luminanceClassificationData, TaskData taskData)
        {
            // Only the data object is checked; its method drives both the name lookup and the
            // parameter type.
            if (luminanceClassificationData == null)
            {
                throw new ArgumentNullException(nameof(luminanceClassificationData));
            }

            return new LuminanceClassificationBlock(luminanceClassificationData, taskData);
        }

        #endregion コンストラクタ

        #region メソッド

        /// <summary>
        /// メソッドの変更の一覧を生成します。
        /// </summary>
        private List<IRuleBaseMethodSelector> CreateRuleBaseMethodChangers()
        {
            // None is left out, so a selector can only add Grayscale, RGB or HSV; each selector's
            // Selected is wired to AddRuleBaseBlock before the list is returned.
            var list = new List<IRuleBaseMethodSelector>()
            {
                new LuminanceClassificationMethodSelector(LuminanceClassificationMethod.Grayscale),
                new LuminanceClassificationMethodSelector(LuminanceClassificationMethod.RGB),
                new LuminanceClassificationMethodSelector(LuminanceClassificationMethod.HSV),
            };

            foreach (var changer in list)
            {
                changer.Selected += this.AddRuleBaseBlock;
            }

            return list;
        }

        /// <summary>
        /// ルールベースのメソッドを追加する event を実行する delegate method です。
        /// </summary>
        private void AddRuleBaseBlock(object sender, SelectedRuleBaseMethodEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // The chosen selector is passed on unchanged together with this block; the block
            // itself adds nothing.
            var ruleBaseMethodChanger = args.RuleBaseMethodSelector;

            // イベントを実行する。
            this.Added?.Invoke(this, new AddRuleBaseBlockEventArgs(this, ruleBaseMethodChanger));
        }

        /// <summary>
        /// ルールベースのパラメータを更新する delegate method です。
        /// </summary>
        private void UpdateRuleBaseParameter(object sender, UpdateRuleBaseParameterEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // ルールベースメソッドのパラメータを取得する。
            this.ruleBaseParameter = args.RuleBaseParameter;

            // The field has just been replaced by the parameter carried in the event, which for
            // the shown parameter classes is the sender itself. Updated is raised only when that
            // object is a LuminanceClassificationParameter, so a null or other parameter is stored
            // silently.
            if (this.ruleBaseParameter is LuminanceClassificationParameter)
            {
                // パラメータ更新のイベントを呼び出す。
                this.Updated?.Invoke(this, new UpdateRuleBaseBlockEventArgs(this));
            }
        }

        /// <summary>
        /// 輝度分類メソッドに対応したパラメータを生成する method です。
        /// </summary>
        private LuminanceClassificationParameter CreateRuleBaseMethodChangersParameter(LuminanceClassificationMethod luminanceClassificationMethod)
        {
            // Used by Create. The three real methods give a fresh subclass with default ranges,
            // and any other value throws ArgumentOutOfRangeException.
            switch (luminanceClassificationMethod)
            {
                // A None block made by Create therefore has no parameter, and ToRuleBaseData takes
                // its empty shortcut for it.
                case LuminanceClassificationMethod.None:
                    return null;
                case LuminanceClassificationMethod.Grayscale:
                    return new GrayscaleLuminanceClassificationParameter(this.TaskData);
                case LuminanceClassificationMethod.RGB:
                    return new RGBLuminanceClassificationParameter(this.TaskData);
                case LuminanceClassificationMethod.HSV:
                    return new HSVLuminanceClassificationParameter(this.TaskData);
                default:
                    throw new ArgumentOutOfRangeException(luminanceClassificationMethod.ToString());
            }
        }

        /// <summary>
        /// ルールベースメソッドのパラメータを設定する method です。
        /// </summary>
        /// <param name="luminanceClassificationData">ルールベースメソッドのパラメータ。</param>
        private void SetRuleBaseParameter(LuminanceClassificationData luminanceClassificationData)
        {
            // Used by Load. The stored classification is cast to the type that matches the method;
            // if the cast fails, the field keeps its default null instead of throwing, and
            // ToRuleBaseData later throws InvalidCastException for this block.
            var luminanceClassificationMethod = luminanceClassificationData.LuminanceClassificationMethod;
            switch (luminanceClassificationMethod)
            {
                case LuminanceClassificationMethod.None:
                    this.ruleBaseParameter = null;
                    break;
                case LuminanceClassificationMethod.Grayscale:
                    var grayscaleLuminanceClassification = luminanceClassificationData.LuminanceClassification as GrayscaleLuminanceClassification;
                    if (grayscaleLuminanceClassification != null)
                    {
                        this.ruleBaseParameter = new GrayscaleLuminanceClassificationParameter(this.TaskData, grayscaleLuminanceClassification);
                    }

                    break;
                case LuminanceClassificationMethod.RGB:
                    var rgbLuminanceClassification = luminanceClassificationData.LuminanceClassification as RGBLuminanceClassification;
                    if (rgbLuminanceClassification != null)
                    {
                        this.ruleBaseParameter = new RGBLuminanceClassificationParameter(this.TaskData, rgbLuminanceClassification);
                    }

                    break;
                case LuminanceClassificationMethod.HSV:
                    var hvsLuminanceClassification = luminanceClassificationData.LuminanceClassification as HSVLuminanceClassification;
                    if (hvsLuminanceClassification != null)
                    {
                        this.ruleBaseParameter = new HSVLuminanceClassificationParameter(this.TaskData, hvsLuminanceClassification);
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException(luminanceClassificationMethod.ToString());
            }
        }

        /// <summary>
        /// ビジョンイメージルールベースを生成する method です。
        /// </summary>
        public IRuleBaseData ToRuleBaseData()
        {
            // Two checks are involved: the block's own method selects the None shortcut, and
            // otherwise the parameter's own method selects which subclass cast and which
            // classification type is built.
            switch (this.luminanceClassificationMethod)
            {
                // A None block with no parameter is saved with number 0, not with its Number; a
                // None block holding a parameter falls through to the default branch and is saved
                // according to that parameter.
                case LuminanceClassificationMethod.None when this.ruleBaseParameter == null:
                    return new LuminanceClassificationData(LuminanceClassificationMethod.None, null, 0);
                default:
                    {
                        // A missing parameter, or one that is not a luminance parameter, stops
                        // here with InvalidCastException.
                        var ruleBaseMethodParameter = this.ruleBaseParameter as LuminanceClassificationParameter; // 親。
                        if (ruleBaseMethodParameter == null)
                        {
                            throw new InvalidCastException();
                        }

                        switch (ruleBaseMethodParameter.LuminanceClassificationMethod)
                        {
                            case LuminanceClassificationMethod.Grayscale:
                                var grayscaleLuminanceClassificationParameter = this.ruleBaseParameter as GrayscaleLuminanceClassificationParameter; // 子。
                                if (grayscaleLuminanceClassificationParameter != null)
                                {
                                    // Example: a Grayscale block at Number 2 yields
                                    // LuminanceClassificationData(Grayscale,
                                    // GrayscaleLuminanceClassification(range, className), 2),
                                    // where the range comes from ToHistogramRange on the
                                    // parameter's range object.
                                    return new LuminanceClassificationData(ruleBaseMethodParameter.LuminanceClassificationMethod, new GrayscaleLuminanceClassification(grayscaleLuminanceClassificationParameter.GrayScaleHistogramRangeParameter.ToHistogramRange(), grayscaleLuminanceClassificationParameter.ClassName), this.Number); // 子に定義されたルールベース情報を生成する。
                                }
                                else
                                {
                                    // Reached only if the parameter reports Grayscale but is not
                                    // the Grayscale subclass.
                                    throw new InvalidCastException();
                                }
                            case LuminanceClassificationMethod.RGB:
                                var rgbLuminanceClassificationParameter = this.ruleBaseParameter as RGBLuminanceClassificationParameter; // 子。
                                if (rgbLuminanceClassificationParameter != null)
                                {
                                    // 子に定義されたルールベース情報を生成する。
                                    return new LuminanceClassificationData(ruleBaseMethodParameter.LuminanceClassificationMethod, new RGBLuminanceClassification(rgbLuminanceClassificationParameter.RedHistogramRangeParameter.ToHistogramRange(), rgbLuminanceClassificationParameter.GreenHistogramRangeParameter.ToHistogramRange(), rgbLuminanceClassificationParameter.BlueHistogramRangeParameter.ToHistogramRange(), rgbLuminanceClassificationParameter.ClassName), this.Number);
                                }
                                else
                                {
                                    throw new InvalidCastException();
                                }
                            // RGB and HSV follow the same pattern with three ranges each, in
                            // red-green-blue or hue-saturation-value order, then the class name.
                            case LuminanceClassificationMethod.HSV:
                                var hsvLuminanceClassificationParameter = this.ruleBaseParameter as HSVLuminanceClassificationParameter; // 子。
                                if (hsvLuminanceClassificationParameter != null)
                                {
                                    // 子に定義されたルールベース情報を生成する。
                                    return new LuminanceClassificationData(ruleBaseMethodParameter.LuminanceClassificationMethod, new HSVLuminanceClassification(hsvLuminanceClassificationParameter.HueHistogramRangeParameter.ToHistogramRange(), hsvLuminanceClassificationParameter.SaturationHistogramRangeParameter.ToHistogramRange(), hsvLuminanceClassificationParameter.ValueHistogramRangeParameter.ToHistogramRange(), hsvLuminanceClassificationParameter.ClassName), this.Number);
                                }
                                else
                                {
                                    throw new InvalidCastException();
                                }

                            default:
                                // Raised for None or any other method reported by a non-null
                                // parameter.
                                throw new ArgumentOutOfRangeException(ruleBaseMethodParameter.LuminanceClassificationMethod.ToString());
                        }
                    }
            }
        }

        /// <summary>
        /// ルールベースを削除する event を実行する delegate method です。
        /// </summary>
        private void Delete()
        {
            // イベントを実行する。
            this.Deleted?.Invoke(this, new DeleteRuleBaseBlockEventArgs(this));
        }

        #endregion メソッド
    }
}
