/*
 * Represents one alignment step in the rule-based editor as a bindable block, created fresh by
 * Create from a method and display position or restored by Load from saved AlignmentData. Both
 * constructors look up the display name through AlignmentMethodText and attach three method
 * selectors whose Selected events are re-raised as Added, with this block as the source. When a
 * parameter exists, the block listens to its update event so that changes come back as Updated.
 * Only blocks whose method is not None can be deleted, through DeleteCommand raising Deleted.
 * ToRuleBaseData converts back to core data, and only a None block with no parameter converts
 * without an exception.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment;
using Prism.Commands;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.Alignment
{
    /// <summary>
    /// 位置合わせの画面要素を実装するクラス。
    /// </summary>
    public class AlignmentBlock : BindableBase, IRuleBaseBlock
    {
        /// <summary>
        /// Display name, fixed at construction from the method's UI text; Name exposes it
        /// read-only.
        /// </summary>
        private string _blockName;
        private bool _isViewConnectedLine;
        private bool _isDeletable;
        private AlignmentMethodText _alignmentMethodText;
        /// <summary>
        /// Parameter of the block, null for None. The block subscribes to this object's update
        /// event once, in the constructor.
        /// </summary>
        private IRuleBaseParameter _ruleBaseParameter;
        private int _number;
        /// <summary>
        /// Fixed at construction; it drives deletability and the None check in ToRuleBaseData.
        /// </summary>
        private AlignmentMethod _alignmentMethod;
        /// <summary>
        /// Three selectors are created for each block, and their Selected handlers capture this
        /// block, so Added always names it as the source.
        /// </summary>
        private List<IRuleBaseMethodSelector> _ruleBaseMethodSelectors;

        /// <inheritdoc />
        public EventHandler<AddRuleBaseBlockEventArgs> Added { get; set; }

        /// <inheritdoc />
        public EventHandler<DeleteRuleBaseBlockEventArgs> Deleted { get; set; }

        /// <inheritdoc />
        public EventHandler<UpdateRuleBaseBlockEventArgs> Updated { get; set; }

        /// <inheritdoc />
        public string Name => _blockName;

        /// <inheritdoc />
        public bool IsViewConnectedLine
        {
            get => _isViewConnectedLine;
            set => SetProperty(ref _isViewConnectedLine, value);
        }
    
        /// <inheritdoc />
        public bool IsDeletable
        {
            get => _isDeletable;
            set => SetProperty(ref _isDeletable, value);
        }

        /// <inheritdoc />
        public IRuleBaseParameter RuleBaseParameter
        {
            get => _ruleBaseParameter;
            private set => SetProperty(ref _ruleBaseParameter, value);
        }

        /// <inheritdoc />
        public int Number
        {
            get => _number;
            set => SetProperty(ref _number, value);
        }

        /// <inheritdoc cref="AlignmentMethod"/>
        public AlignmentMethod AlignmentMethod => _alignmentMethod;

        /// <inheritdoc />
        public List<IRuleBaseMethodSelector> RuleBaseMethodSelectors => _ruleBaseMethodSelectors;

        /// <inheritdoc />
        public DelegateCommand<IRuleBaseMethodSelector> AddCommand { get; set; }

        /// <inheritdoc />
        public DelegateCommand DeleteCommand { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="alignmentData">位置合わせのデータ</param>
        private AlignmentBlock(AlignmentData alignmentData)
        {
            _alignmentMethodText = new AlignmentMethodText();
            
            // The name lookup uses the dictionary indexer, so a method missing from
            // AlignmentMethodText's table throws KeyNotFoundException here.
            _blockName = _alignmentMethodText.GetTaskTypeName(alignmentData.AlignmentMethod);
            _isViewConnectedLine = true;
            // This must be set before the deletability check below, which reads it through the
            // AlignmentMethod property.
            _alignmentMethod = alignmentData.AlignmentMethod;
            _number = alignmentData.Number;
            // Throws ArgumentOutOfRangeException for any saved method other than None, so loading
            // such data fails before the selectors or commands exist.
            Initialize(alignmentData);
            // A None block is not deletable and keeps DeleteCommand null, so a binding to that
            // command finds nothing to run.
            _isDeletable = AlignmentMethod != AlignmentMethod.None;
            if (_isDeletable) DeleteCommand = new DelegateCommand(DeleteCommandImplementation);
            _ruleBaseMethodSelectors = GenerateDefaultRuleBaseSelector();

            // Subscribe only after the parameter is in place; for None it is null and no handler
            // is attached.
            if (RuleBaseParameter != null)
                RuleBaseParameter.UpdateRuleBaseParameterEventArgs += UpdateBlockCommandImplementation;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="alignmentMethod">位置合わせ手法</param>
        /// <param name="position">表示位置</param>
        private AlignmentBlock(AlignmentMethod alignmentMethod, int position)
        {
            _alignmentMethodText = new AlignmentMethodText();
            
            _blockName = _alignmentMethodText.GetTaskTypeName(alignmentMethod);
            // GenerateParameter returns null for None and throws for every other method, so Create
            // completes only for None.
            _ruleBaseParameter = GenerateParameter(alignmentMethod);
            _isViewConnectedLine = true;
            _alignmentMethod = alignmentMethod;
            _number = position;
            _isDeletable = AlignmentMethod != AlignmentMethod.None;
            if (_isDeletable) DeleteCommand = new DelegateCommand(DeleteCommandImplementation);
            _ruleBaseMethodSelectors = GenerateDefaultRuleBaseSelector();
            
            // Same subscription rule as the loading constructor: it is attached only to a non-null
            // parameter, after that parameter is set.
            if(RuleBaseParameter != null) RuleBaseParameter.UpdateRuleBaseParameterEventArgs += UpdateBlockCommandImplementation;
        }

        /// <summary>
        /// 要素ブロックのオブジェクトを生成する。
        /// </summary>
        /// <param name="alignmentMethod">位置合わせ手法</param>
        /// <param name="position">表示位置</param>
        /// <returns>要素ブロックのオブジェクト</returns>
        public static AlignmentBlock Create(AlignmentMethod alignmentMethod, int position)
        {
            return new AlignmentBlock(alignmentMethod, position);
        }

        /// <summary>
        /// 要素ブロックのオブジェクトを生成して、初期化する。
        /// </summary>
        /// <param name="alignmentData">位置合わせのデータ</param>
        /// <returns>要素ブロックのオブジェクト</returns>
        /// <exception cref="ArgumentNullException">
        /// 引数属性「alignmentData」がNULLへの参照ならば
        /// </exception>
        public static AlignmentBlock Load(AlignmentData alignmentData)
        {
            // Null is rejected before construction because the constructor reads alignmentData's
            // members immediately.
            if (alignmentData is null) throw new ArgumentNullException(nameof(alignmentData));
            return new AlignmentBlock(alignmentData);
        }

        /// <summary>
        /// Builds the list of methods a user can choose after this block; None is not offered. Each
        /// selector's Selected event becomes an Added event that carries this block and the chosen
        /// selector.
        /// </summary>
        private List<IRuleBaseMethodSelector> GenerateDefaultRuleBaseSelector()
        {
            List<IRuleBaseMethodSelector> selectors = new List<IRuleBaseMethodSelector>
            {
                new AlignmentMethodSelector(AlignmentMethod.VariableMagnification),
                new AlignmentMethodSelector(AlignmentMethod.MultipleValueMatching),
                new AlignmentMethodSelector(AlignmentMethod.CircleDetection),
                
            };

            foreach (var selector in selectors)
            {
                selector.Selected += (_, args) =>
                {
                    // The chosen selector is taken from the event args, not from the sender, so
                    // null args are rejected.
                    if (args is null) throw new ArgumentNullException(nameof(args));
                    var selectorTemp = args.RuleBaseMethodSelector;
                    Added?.Invoke(this, new AddRuleBaseBlockEventArgs(this, selectorTemp));
                };
            }
            
            return selectors;
        }

        /// <summary>
        /// Handler for the parameter's update event. It stores the parameter carried by the event,
        /// and SetProperty raises PropertyChanged only if that parameter differs from the current
        /// one. Updated is raised only when the new parameter is an AlignmentParameter; a parameter
        /// of any other type is stored without notice.
        /// </summary>
        private void UpdateBlockCommandImplementation(object sender, UpdateRuleBaseParameterEventArgs e)
        {
            if (e is null) throw new ArgumentNullException(nameof(e));
            RuleBaseParameter = e.RuleBaseParameter;
            if (RuleBaseParameter is AlignmentParameter)
                Updated?.Invoke(this, new UpdateRuleBaseBlockEventArgs(this));
        }
        
        /// <summary>
        /// 位置合わせの手法に相当するパラメータ オブジェクトを生成する。
        /// </summary>
        /// <param name="alignmentMethod">位置合わせの手法</param>
        /// <returns>位置合わせの手法に相当するパラメータ オブジェクト</returns>
        private static AlignmentParameter GenerateParameter(AlignmentMethod alignmentMethod)
        {
            // Only None is mapped, and it maps to null; every other value throws
            // ArgumentOutOfRangeException, with the method name passed as the parameter name.
            switch (alignmentMethod)
            {
                case AlignmentMethod.None:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException(alignmentMethod.ToString());
            }
        }

        /// <summary>
        /// 保存された要素ブロックを初期化する。
        /// </summary>
        /// <param name="alignmentData">位置合わせのデータ</param>
        private void Initialize(AlignmentData alignmentData)
        {
            // Counterpart of GenerateParameter for saved data: None yields a null parameter,
            // assigned through the property setter, and any other method throws.
            switch (alignmentData.AlignmentMethod)
            {
                case AlignmentMethod.None:
                    RuleBaseParameter = null;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(alignmentData.AlignmentMethod.ToString());
            }
        }
    
        /// <summary>
        /// 下位層の位置合わせ データのオブジェクトを生成する。
        /// </summary>
        /// <exception cref="InvalidCastException">
        /// 下位層のレコードオブジェクトが検出できなかった場合
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// 位置合わせ手法がサポートされていない場合
        /// </exception>
        /// <returns>下位層の位置合わせのオブジェクト</returns>
        public IRuleBaseData ToRuleBaseData()
        {
            // A None block with no parameter becomes a None record with a null parameter and 0 as
            // its last argument.
            if (_alignmentMethod == AlignmentMethod.None && RuleBaseParameter == null)
                return new AlignmentData(AlignmentMethod.None, null, 0);
            // A non-null parameter that is not an AlignmentParameter throws InvalidCastException.
            if (!(RuleBaseParameter is AlignmentParameter alignmentParameter))
                throw new InvalidCastException();
            // Every AlignmentParameter reaches this throw, so no block holding an alignment
            // parameter converts.
            throw new ArgumentOutOfRangeException(alignmentParameter.AlignmentMethod.ToString());
        }

        private void AddCommandImplementation(IRuleBaseMethodSelector selector)
        {
            Added?.Invoke(this, new AddRuleBaseBlockEventArgs(this, selector));
        }

        /// <summary>
        /// Bound to DeleteCommand, which exists only on deletable blocks; it raises Deleted with
        /// this block, and what deletion does is left to the handler.
        /// </summary>
        private void DeleteCommandImplementation()
        {
            Deleted?.Invoke(this, new DeleteRuleBaseBlockEventArgs(this));
        }
    }
}
