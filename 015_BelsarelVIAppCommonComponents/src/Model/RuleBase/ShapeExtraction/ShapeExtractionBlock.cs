/*
 * Models one step of a shape-extraction rule chain as a bindable block. The block pairs a
 * ShapeExtractionMethod with an editable IRuleBaseParameter and can turn that parameter back into
 * ShapeExtractionData for saving. Create builds a block with a default parameter for the method,
 * and Load wraps settings read from saved data. Each block owns a menu of eleven method selectors
 * and turns their Selected events into its own Added event. It also forwards parameter edits as
 * Updated and delete clicks as Deleted, leaving any change to the surrounding list to whoever
 * subscribes.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using Prism.Commands;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    /// <summary>
    /// 形状抽出ブロックを表します。
    /// </summary>
    public class ShapeExtractionBlock : BindableBase, IRuleBaseBlock
    {
        #region fields

        /// <summary>
        /// Display name set once from ShapeExtractionMethodText in the constructor; nothing in this
        /// class refreshes it if the method text changes later.
        /// </summary>
        private string name;

        /// <summary>
        /// Both constructors start this as true; it changes only through the IsViewConnectedLine
        /// setter.
        /// </summary>
        private bool isViewConnectedLine;

        /// <summary>
        /// False only for InputContour blocks. It also decides at construction whether
        /// DeleteCommand is created at all, so flipping it later through the setter does not add or
        /// remove the command.
        /// </summary>
        private bool isDeletable;

        /// <summary>
        /// Used only to turn the method into its display name during construction.
        /// </summary>
        private ShapeExtractionMethodText methodText;

        /// <summary>
        /// Editable settings of this step, whose concrete type matches the method, e.g.
        /// AreaShapeExtractionParameter for Area. After Load it can stay null when the saved
        /// extraction is not of the expected type; then no update subscription is made and
        /// ToRuleBaseData throws InvalidCastException.
        /// </summary>
        private IRuleBaseParameter ruleBaseParameter;

        /// <summary>
        /// Backing value for Number: this block's execution order, which ToRuleBaseData writes into
        /// the saved data.
        /// </summary>
        private int position;

        /// <summary>
        /// Fixed at construction and exposed read-only, so a block never changes its method; a
        /// different method means a different block.
        /// </summary>
        private ShapeExtractionMethod shapeExtractionMethod;

        /// <summary>
        /// Built once per block by CreateSelectors; every entry's Selected event is already wired
        /// to OnSelected.
        /// </summary>
        private List<IRuleBaseMethodSelector> ruleBaseMethodSelectors;

        #endregion

        #region constructor

        /// <summary>
        /// Load path. The method and position are copied first, then the parameter is built from
        /// saved data, then deletability and selectors are set. The subscription comes last because
        /// it needs to know whether a parameter was produced; a null parameter gets none.
        /// </summary>
        private ShapeExtractionBlock(ShapeExtractionData shapeExtractionData, ShapeExtractionDataList shapeExtractionDataList)
        {
            methodText = new ShapeExtractionMethodText();

            // Load has already rejected null data, so reading ShapeExtractionMethod here cannot
            // hit a null argument from that path.
            name = methodText.GetTaskTypeName(shapeExtractionData.ShapeExtractionMethod);

            isViewConnectedLine = true;

            shapeExtractionMethod = shapeExtractionData.ShapeExtractionMethod;

            position = shapeExtractionData.Number;

            // Throws ArgumentOutOfRangeException for an unhandled method before any command or
            // event wiring is done.
            ConvertFromShapeExtractionData(shapeExtractionData, shapeExtractionDataList);

            // Only an InputContour block is non-deletable; for it DeleteCommand is left null.
            isDeletable = shapeExtractionMethod != ShapeExtractionMethod.InputContour;

            if (isDeletable)
            {
                DeleteCommand = new DelegateCommand(ExecuteDelete);
            }

            // Every block, InputContour included, receives the same eleven-entry selector menu.
            ruleBaseMethodSelectors = CreateSelectors();

            // Without a parameter there is no source for edit notifications, so this block would
            // never raise Updated.
            if (ruleBaseParameter != null)
            {
                ruleBaseParameter.UpdateRuleBaseParameterEventArgs += OnUpdateRuleBaseParameterEventArgs;
            }
        }

        /// <summary>
        /// Create path. Unlike the Load path, the parameter comes from GetValue as a fresh default
        /// instance, so for every handled method it is non-null and the subscription below always
        /// happens.
        /// </summary>
        private ShapeExtractionBlock(ShapeExtractionMethod shapeExtractionMethod, int position)
        {
            methodText = new ShapeExtractionMethodText();

            name = methodText.GetTaskTypeName(shapeExtractionMethod);

            // Runs before the remaining fields are set; an unhandled method throws
            // ArgumentOutOfRangeException here.
            ruleBaseParameter = GetValue(shapeExtractionMethod);

            isViewConnectedLine = true;

            this.shapeExtractionMethod = shapeExtractionMethod;

            this.position = position;

            isDeletable = this.shapeExtractionMethod != ShapeExtractionMethod.InputContour;

            if (isDeletable)
            {
                DeleteCommand = new DelegateCommand(ExecuteDelete);
            }

            ruleBaseMethodSelectors = CreateSelectors();

            if (ruleBaseParameter != null)
            {
                ruleBaseParameter.UpdateRuleBaseParameterEventArgs += OnUpdateRuleBaseParameterEventArgs;
            }
        }

        #endregion

        #region event

        /// <summary>
        /// <see cref="ShapeExtractionBlock"/> が追加された時に発生します。
        /// </summary>
        public EventHandler<AddRuleBaseBlockEventArgs> Added { get; set; }

        /// <summary>
        /// <see cref="ShapeExtractionBlock"/> が削除された時に発生します。
        /// </summary>
        public EventHandler<DeleteRuleBaseBlockEventArgs> Deleted { get; set; }

        /// <summary>
        /// <see cref="ShapeExtractionBlock"/> が更新された時に発生します。
        /// </summary>
        public EventHandler<UpdateRuleBaseBlockEventArgs> Updated { get; set; }

        #endregion

        #region property

        /// <summary>
        /// <see cref="ShapeExtractionBlock"/> の名称。
        /// </summary>
        public string Name => name;

        /// <summary>
        /// <see cref="ShapeExtractionBlock"/> を線でつなげて表示するか。
        /// true=する、false=しない。
        /// </summary>
        public bool IsViewConnectedLine
        {
            get => isViewConnectedLine;

            // Prism's SetProperty stores the value and raises PropertyChanged only when the new
            // value differs from the old one.
            set => SetProperty(ref isViewConnectedLine, value);
        }

        /// <summary>
        /// <see cref="ShapeExtractionBlock"/> を削除可能か。
        /// true=可能、false=不可能。
        /// </summary>
        public bool IsDeletable
        {
            get => isDeletable;

            set => SetProperty(ref isDeletable, value);
        }

        /// <summary>
        /// ルールベースパラメーター。
        /// </summary>
        public IRuleBaseParameter RuleBaseParameter
        {
            get => ruleBaseParameter;

            // Assigning through this setter notifies bindings but does not move the
            // UpdateRuleBaseParameterEventArgs subscription. That subscription stays on the
            // instance hooked in the constructor.
            set => SetProperty(ref ruleBaseParameter, value);
        }

        /// <summary>
        /// 実行順番。
        /// </summary>
        public int Number
        {
            get => position;

            // Number is the position field. Changing it changes the order stamped by
            // ToRuleBaseData, except for InputContour, which is always saved with 0.
            set => SetProperty(ref position, value);
        }

        /// <summary>
        /// 形状抽出方法。
        /// </summary>
        public ShapeExtractionMethod ShapeExtractionMethod => shapeExtractionMethod;

        /// <summary>
        /// Task type of the block list this block belongs to; callers use its name as a navigation key.
        /// </summary>
        public TaskType ParentTaskType { get; set; }

        /// <summary>
        /// <see cref="ShapeExtractionBlock"/> に設定できるセレクター。
        /// </summary>
        public List<IRuleBaseMethodSelector> RuleBaseMethodSelectors => ruleBaseMethodSelectors;

        /// <summary>
        /// 追加するボタンのコマンド。
        /// </summary>
        public DelegateCommand<IRuleBaseMethodSelector> AddCommand { get; set; }

        /// <summary>
        /// 削除するボタンのコマンド。
        /// </summary>
        public DelegateCommand DeleteCommand { get; set; }

        #endregion

        #region public method

        /// <summary>
        /// <see cref="ShapeExtractionBlock"/> を作成する。
        /// </summary>
        /// <param name="shapeExtractionMethod">形状抽出法。</param>
        /// <param name="position">実行順。</param>
        /// <returns>検査パラメータ。</returns>
        public static ShapeExtractionBlock Create(ShapeExtractionMethod shapeExtractionMethod, int position)
        {
            // No checks of its own; an unhandled method throws from GetValue inside the
            // constructor.
            return new ShapeExtractionBlock(shapeExtractionMethod, position);
        }

        /// <summary>
        /// <see cref="ShapeExtractionBlock"/> を読み込む。
        /// </summary>
        /// <param name="shapeExtractionData">形状抽出データ。</param>
        /// <param name="shapeExtractionDataList">形状抽出データ。</param>
        /// <returns>抽出パラメータ。</returns>
        public static ShapeExtractionBlock Load(ShapeExtractionData shapeExtractionData, ShapeExtractionDataList shapeExtractionDataList)
        {
            // Only the single item is checked. The list may be null and is read only when the
            // item's method is InputContour.
            if (shapeExtractionData == null)
            {
                throw new ArgumentNullException(nameof(shapeExtractionData));
            }

            // Unlike Create, the parameter here comes from the stored extraction settings, not
            // from defaults.
            return new ShapeExtractionBlock(shapeExtractionData, shapeExtractionDataList);
        }
        #endregion

        /// <summary>
        /// Lists every method except InputContour, so this menu never offers adding another
        /// InputContour step. The list order is the order in which selectors are exposed through
        /// RuleBaseMethodSelectors.
        /// </summary>
        private List<IRuleBaseMethodSelector> CreateSelectors()
        {
            List<IRuleBaseMethodSelector> list = new List<IRuleBaseMethodSelector>
            {
                new ShapeExtractionMethodSelector(ShapeExtractionMethod.Area),
                new ShapeExtractionMethodSelector(ShapeExtractionMethod.ContourLength),
                new ShapeExtractionMethodSelector(ShapeExtractionMethod.Holes),
                new ShapeExtractionMethodSelector(ShapeExtractionMethod.Roundness),
                new ShapeExtractionMethodSelector(ShapeExtractionMethod.Circularity),
                new ShapeExtractionMethodSelector(ShapeExtractionMethod.Linearity),
                new ShapeExtractionMethodSelector(ShapeExtractionMethod.ConvexHull),
                new ShapeExtractionMethodSelector(ShapeExtractionMethod.LineLength),
                new ShapeExtractionMethodSelector(ShapeExtractionMethod.PolygonApproximation),
                new ShapeExtractionMethodSelector(ShapeExtractionMethod.FarthestDistance),
                new ShapeExtractionMethodSelector(ShapeExtractionMethod.LineSlope),
            };

            foreach (IRuleBaseMethodSelector item in list)
            {
                // The block subscribes to selectors it created itself, so both share the same
                // lifetime and no unsubscription is done.
                item.Selected += OnSelected;
            }

            return list;
        }

        /// <summary>
        /// Relays a selector's choice. The sender is ignored, and the selector is taken from the
        /// event args and sent with this block as the Added payload, so a listener knows both the
        /// block the menu belongs to and the method picked.
        /// </summary>
        private void OnSelected(object sender, SelectedRuleBaseMethodEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            IRuleBaseMethodSelector selector = e.RuleBaseMethodSelector;
            // Uses the null-conditional call: with no Added subscriber, a selection has no effect.
            Added?.Invoke(this, new AddRuleBaseBlockEventArgs(this, selector));
        }

        /// <summary>
        /// Receives change notifications from the parameter hooked in the constructor and
        /// republishes them as the block-level Updated event.
        /// </summary>
        private void OnUpdateRuleBaseParameterEventArgs(object sender, UpdateRuleBaseParameterEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Stores the parameter carried by the event directly in the field, bypassing the
            // RuleBaseParameter setter, so no PropertyChanged is raised for RuleBaseParameter.
            ruleBaseParameter = e.RuleBaseParameter;

            // IRuleBaseParameter に変更が加えられたとき、
            // 呼び出し元に通知する。
            if (ruleBaseParameter is ShapeExtractionParameter)
            {
                // A replacement that is not a ShapeExtractionParameter, null included, is still
                // stored above but raises no Updated.
                Updated?.Invoke(this, new UpdateRuleBaseBlockEventArgs(this));
            }
        }

        /// <summary>
        /// Maps each method to a new default parameter of its matching type for the Create path.
        /// Any other value throws ArgumentOutOfRangeException, with the method's name passed as the
        /// parameter name.
        /// </summary>
        private static ShapeExtractionParameter GetValue(ShapeExtractionMethod shapeExtractionMethod)
        {
            switch (shapeExtractionMethod)
            {
                case ShapeExtractionMethod.InputContour:
                    return new InputContourShapeExtractionParameter();

                case ShapeExtractionMethod.Area:
                    return new AreaShapeExtractionParameter();

                case ShapeExtractionMethod.ContourLength:
                    return new ContourLengthShapeExtractionParameter();

                case ShapeExtractionMethod.Holes:
                    return new HolesShapeExtractionParameter();

                case ShapeExtractionMethod.Roundness:
                    return new RoundnessShapeExtractionParameter();

                case ShapeExtractionMethod.Circularity:
                    return new CircularityShapeExtractionParameter();

                case ShapeExtractionMethod.Linearity:
                    return new LinearityShapeExtractionParameter();

                case ShapeExtractionMethod.ConvexHull:
                    return new ConvexHullShapeExtractionParameter();

                case ShapeExtractionMethod.LineLength:
                    return new LineLengthShapeExtractionParameter();

                case ShapeExtractionMethod.PolygonApproximation:
                    return new PolygonApproximationShapeExtractionParameter();

                case ShapeExtractionMethod.FarthestDistance:
                    return new FarthestDistanceShapeExtractionParameter();

                case ShapeExtractionMethod.LineSlope:
                    return new LineSlopeShapeExtractionParameter();

                default:
                    throw new ArgumentOutOfRangeException(shapeExtractionMethod.ToString());
            }
        }

        /// <summary>
        /// Load-path conversion chosen by the stored method. InputContour is built from the whole
        /// data list; every other case wraps the stored ShapeExtraction only when its runtime type
        /// matches the method.
        /// </summary>
        private void ConvertFromShapeExtractionData(
            ShapeExtractionData shapeExtractionData,
            ShapeExtractionDataList shapeExtractionDataList)
        {
            switch (shapeExtractionData.ShapeExtractionMethod)
            {
                case ShapeExtractionMethod.InputContour:
                    // The only case that reads the list, which is passed through unfiltered; the
                    // item's own ShapeExtraction is not used.
                    ruleBaseParameter = new InputContourShapeExtractionParameter(shapeExtractionDataList);

                    break;

                case ShapeExtractionMethod.Area:
                    // Example: data with method Area and an AreaShapeExtraction yields an
                    // AreaShapeExtractionParameter. If ShapeExtraction is null or of another type,
                    // nothing is assigned and the field keeps its current value, null on the Load
                    // path.
                    if (shapeExtractionData.ShapeExtraction is AreaShapeExtraction areaShapeExtraction)
                    {
                        ruleBaseParameter = new AreaShapeExtractionParameter(areaShapeExtraction);
                    }

                    break;

                case ShapeExtractionMethod.ContourLength:
                    if (shapeExtractionData.ShapeExtraction is ContourLengthShapeExtraction contourLengthShapeExtraction)
                    {
                        ruleBaseParameter = new ContourLengthShapeExtractionParameter(contourLengthShapeExtraction);
                    }

                    break;

                case ShapeExtractionMethod.Holes:
                    if (shapeExtractionData.ShapeExtraction is HolesShapeExtraction holesShapeExtraction)
                    {
                        ruleBaseParameter = new HolesShapeExtractionParameter(holesShapeExtraction);
                    }

                    break;

                case ShapeExtractionMethod.Roundness:
                    if (shapeExtractionData.ShapeExtraction is RoundnessShapeExtraction roundnessShapeExtraction)
                    {
                        ruleBaseParameter = new RoundnessShapeExtractionParameter(roundnessShapeExtraction);
                    }

                    break;

                case ShapeExtractionMethod.Circularity:
                    if (shapeExtractionData.ShapeExtraction is CircularityShapeExtraction circularityShapeExtraction)
                    {
                        ruleBaseParameter = new CircularityShapeExtractionParameter(circularityShapeExtraction);
                    }

                    break;

                case ShapeExtractionMethod.Linearity:
                    if (shapeExtractionData.ShapeExtraction is LinearityShapeExtraction linearityShapeExtraction)
                    {
                        ruleBaseParameter = new LinearityShapeExtractionParameter(linearityShapeExtraction);
                    }

                    break;

                case ShapeExtractionMethod.ConvexHull:
                    if (shapeExtractionData.ShapeExtraction is ConvexHullShapeExtraction convexHullShapeExtraction)
                    {
                        ruleBaseParameter = new ConvexHullShapeExtractionParameter(convexHullShapeExtraction);
                    }

                    break;

                case ShapeExtractionMethod.LineLength:
                    if (shapeExtractionData.ShapeExtraction is LineLengthShapeExtraction lineLengthShapeExtraction)
                    {
                        ruleBaseParameter = new LineLengthShapeExtractionParameter(lineLengthShapeExtraction);
                    }

                    break;

                case ShapeExtractionMethod.PolygonApproximation:
                    if (shapeExtractionData.ShapeExtraction is PolygonApproximationShapeExtraction polygonApproximationShapeExtraction)
                    {
                        ruleBaseParameter = new PolygonApproximationShapeExtractionParameter(polygonApproximationShapeExtraction);
                    }

                    break;

                case ShapeExtractionMethod.FarthestDistance:
                    if (shapeExtractionData.ShapeExtraction is FarthestDistanceShapeExtraction farthestDistanceShapeExtraction)
                    {
                        ruleBaseParameter = new FarthestDistanceShapeExtractionParameter(farthestDistanceShapeExtraction);
                    }

                    break;

                case ShapeExtractionMethod.LineSlope:
                    if (shapeExtractionData.ShapeExtraction is LineSlopeShapeExtraction lineSlopeShapeExtraction)
                    {
                        ruleBaseParameter = new LineSlopeShapeExtractionParameter(lineSlopeShapeExtraction);
                    }

                    break;

                default:
                    // Unhandled stored method; the exception stops construction, so no block is
                    // returned from Load.
                    throw new ArgumentOutOfRangeException(shapeExtractionData.ShapeExtractionMethod.ToString());
            }
        }

        #region IRuleBaseBlock メンバー

        /// <summary>
        /// ファイルに保存できるデータへ変換する。
        /// </summary>
        /// <returns>ファイルに保存できるパラメータ。</returns>
        /// <exception cref="InvalidCastException">
        /// 検査対象パラメータがキャストできなかった時。
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// 未対応の検査パラメータが選択されたとき。
        /// </exception>
        public IRuleBaseData ToRuleBaseData()
        {
            // The branch follows the parameter's own ShapeExtractionMethod, not the block's field.
            // Each case then checks the concrete parameter type and copies its values into the
            // matching core extraction, stamped with Number.
            if (ruleBaseParameter is ShapeExtractionParameter shapeExtractionParameter)
            {
                switch (shapeExtractionParameter.ShapeExtractionMethod)
                {
                    case ShapeExtractionMethod.InputContour:

                        // InputContour is saved with no extraction settings and order 0, whatever
                        // Number holds.
                        return new ShapeExtractionData(ShapeExtractionMethod.InputContour, null, 0);

                    case ShapeExtractionMethod.Area:

                        if (ruleBaseParameter is AreaShapeExtractionParameter areaShapeExtractionParameter)
                        {
                            // Example: MinArea 10, MaxArea 500, IsOutRange false and Number 3 give
                            // ShapeExtractionData(Area, AreaShapeExtraction(10, 500, false), 3).
                            return new ShapeExtractionData(
                                shapeExtractionParameter.ShapeExtractionMethod,
                                new AreaShapeExtraction(
                                    areaShapeExtractionParameter.MinArea,
                                    areaShapeExtractionParameter.MaxArea,
                                    areaShapeExtractionParameter.IsOutRange), Number);
                        }

                        // Reached when the parameter reports Area but is not an
                        // AreaShapeExtractionParameter; every later case has the same guard.
                        throw new InvalidCastException();

                    case ShapeExtractionMethod.ContourLength:
                        if (ruleBaseParameter is ContourLengthShapeExtractionParameter contourLengthShapeExtractionParameter)
                        {
                            return new ShapeExtractionData(
                                shapeExtractionParameter.ShapeExtractionMethod,
                                new ContourLengthShapeExtraction(
                                    contourLengthShapeExtractionParameter.MinLength,
                                    contourLengthShapeExtractionParameter.MaxLength,
                                    contourLengthShapeExtractionParameter.IsOutRange), Number);
                        }

                        throw new InvalidCastException();

                    case ShapeExtractionMethod.Holes:
                        if (ruleBaseParameter is HolesShapeExtractionParameter holesShapeExtractionParameter)
                        {
                            return new ShapeExtractionData(
                                shapeExtractionParameter.ShapeExtractionMethod,
                                new HolesShapeExtraction(
                                    holesShapeExtractionParameter.MinCount,
                                    holesShapeExtractionParameter.MaxCount,
                                    holesShapeExtractionParameter.IsOutRange), Number);
                        }

                        throw new InvalidCastException();

                    case ShapeExtractionMethod.Roundness:

                        if (ruleBaseParameter is RoundnessShapeExtractionParameter roundnessShapeExtractionParameter)
                        {
                            return new ShapeExtractionData(
                                shapeExtractionParameter.ShapeExtractionMethod,
                                new RoundnessShapeExtraction(
                                    roundnessShapeExtractionParameter.MinRate,
                                    roundnessShapeExtractionParameter.MaxRate,
                                    roundnessShapeExtractionParameter.IsOutRange), Number);
                        }

                        throw new InvalidCastException();

                    case ShapeExtractionMethod.Circularity:
                        if (ruleBaseParameter is CircularityShapeExtractionParameter circularityShapeExtractionParameter)
                        {
                            return new ShapeExtractionData(
                                shapeExtractionParameter.ShapeExtractionMethod,
                                new CircularityShapeExtraction(
                                    circularityShapeExtractionParameter.MinRate,
                                    circularityShapeExtractionParameter.MaxRate,
                                    circularityShapeExtractionParameter.IsOutRange), Number);
                        }

                        throw new InvalidCastException();

                    case ShapeExtractionMethod.Linearity:
                        if (ruleBaseParameter is LinearityShapeExtractionParameter linearityShapeExtractionParameter)
                        {
                            // Linearity carries a single threshold, AllowableDistance, plus
                            // IsOutRange, instead of a min/max pair.
                            return new ShapeExtractionData(
                                shapeExtractionParameter.ShapeExtractionMethod,
                                new LinearityShapeExtraction(
                                    linearityShapeExtractionParameter.AllowableDistance,
                                    linearityShapeExtractionParameter.IsOutRange), Number);
                        }

                        throw new InvalidCastException();

                    case ShapeExtractionMethod.ConvexHull:
                        if (ruleBaseParameter is ConvexHullShapeExtractionParameter convexHullShapeExtractionParameter)
                        {
                            // The argument order differs from the other cases: count range, then
                            // IsOutRange, then length range. The order must match the
                            // ConvexHullShapeExtraction constructor.
                            return new ShapeExtractionData(
                                shapeExtractionParameter.ShapeExtractionMethod,
                                new ConvexHullShapeExtraction(
                                    convexHullShapeExtractionParameter.MinCount,
                                    convexHullShapeExtractionParameter.MaxCount,
                                    convexHullShapeExtractionParameter.IsOutRange,
                                    convexHullShapeExtractionParameter.MinLength,
                                    convexHullShapeExtractionParameter.MaxLength), Number);
                        }

                        throw new InvalidCastException();

                    case ShapeExtractionMethod.LineLength:
                        if (ruleBaseParameter is LineLengthShapeExtractionParameter lineLengthShapeExtractionParameter)
                        {
                            return new ShapeExtractionData(
                                shapeExtractionParameter.ShapeExtractionMethod,
                                new LineLengthShapeExtraction(
                                    lineLengthShapeExtractionParameter.MinLength,
                                    lineLengthShapeExtractionParameter.MaxLength,
                                    lineLengthShapeExtractionParameter.IsOutRange), Number);
                        }

                        throw new InvalidCastException();

                    case ShapeExtractionMethod.PolygonApproximation:
                        if (ruleBaseParameter is PolygonApproximationShapeExtractionParameter polygonApproximationShapeExtractionParameter)
                        {
                            // LineCount comes first, ahead of the length range and IsOutRange.
                            return new ShapeExtractionData(
                                shapeExtractionParameter.ShapeExtractionMethod,
                                new PolygonApproximationShapeExtraction(
                                    polygonApproximationShapeExtractionParameter.LineCount,
                                    polygonApproximationShapeExtractionParameter.MinLength,
                                    polygonApproximationShapeExtractionParameter.MaxLength,
                                    polygonApproximationShapeExtractionParameter.IsOutRange), Number);
                        }

                        throw new InvalidCastException();

                    case ShapeExtractionMethod.FarthestDistance:
                        if (ruleBaseParameter is FarthestDistanceShapeExtractionParameter farthestDistanceShapeExtractionParameter)
                        {
                            return new ShapeExtractionData(
                                shapeExtractionParameter.ShapeExtractionMethod,
                                new FarthestDistanceShapeExtraction(
                                    farthestDistanceShapeExtractionParameter.MinLength,
                                    farthestDistanceShapeExtractionParameter.MaxLength,
                                    farthestDistanceShapeExtractionParameter.IsOutRange), Number);
                        }

                        throw new InvalidCastException();

                    case ShapeExtractionMethod.LineSlope:

                        if (ruleBaseParameter is LineSlopeShapeExtractionParameter lineSlopeShapeExtractionParameter)
                        {
                            return new ShapeExtractionData(
                                shapeExtractionParameter.ShapeExtractionMethod,
                                new LineSlopeShapeExtraction(
                                    lineSlopeShapeExtractionParameter.MinSlope,
                                    lineSlopeShapeExtractionParameter.MaxSlope,
                                    lineSlopeShapeExtractionParameter.IsOutRange), Number);
                        }

                        throw new InvalidCastException();

                    default:
                        // A method value not covered by any case above; the name is passed as the
                        // exception's parameter name.
                        throw new ArgumentOutOfRangeException(shapeExtractionParameter.ShapeExtractionMethod.ToString());
                }
            }

            // Reached when the parameter is null or is not a ShapeExtractionParameter at all.
            throw new InvalidCastException();
        }
        #endregion

        #region プライベートメソッド

        /// <summary>
        /// Raises Added for the given selector, building the same event args that OnSelected
        /// builds.
        /// </summary>
        private void ExecuteCommand(IRuleBaseMethodSelector methodSelector)
        {
            Added?.Invoke(this, new AddRuleBaseBlockEventArgs(this, methodSelector));
        }

        private void ExecuteDelete()
        {
            // The payload carries only this block; taking it out of any list or view is left to
            // the subscriber.
            Deleted?.Invoke(this, new DeleteRuleBaseBlockEventArgs(this));
        }

        #endregion
    }
}
