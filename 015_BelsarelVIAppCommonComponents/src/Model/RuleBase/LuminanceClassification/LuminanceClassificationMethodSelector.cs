/*
 * Represents one menu entry for adding a luminance-classification method, carrying the method, its
 * display name and a command. Executing SelectedCommand raises Selected with this selector as
 * payload. LuminanceClassificationBlock subscribes to that event for each of its selectors and
 * re-raises it as Added, so the selector itself changes nothing.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Prism.Commands;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification
{
    /// <summary>
    /// 輝度分類メソッドを選択する class です。
    /// </summary>
    public class LuminanceClassificationMethodSelector : IRuleBaseMethodSelector
    {
        #region フィールド
        /// <summary>
        /// Set to LuminanceClassification by the constructor but writable through the property,
        /// unlike the method, which is fixed.
        /// </summary>
        private RuleBaseType ruleBaseType;
        private LuminanceClassificationMethod luminanceClassificationMethod;

        /// <summary>
        /// Looked up from the resources through LuminanceClassificationMethodText; a method with no
        /// entry makes the constructor throw KeyNotFoundException.
        /// </summary>
        private string methodName;

        #endregion フィールド

        #region プロパティ

        /// <summary>
        /// ルールベースのメソッドを選択したときに発生する event です。
        /// </summary>
        public EventHandler<SelectedRuleBaseMethodEventArgs> Selected { get; set; }

        /// <summary>
        /// ルールベースの種類を取得／設定する property です。
        /// </summary>
        public RuleBaseType RuleBaseType
        {
            get => this.ruleBaseType;
            set => this.ruleBaseType = value;
        }

        /// <summary>
        /// 輝度分類メソッドを取得する property です。
        /// </summary>
        public LuminanceClassificationMethod LuminanceClassificationMethod
        {
            get { return this.luminanceClassificationMethod; }
        }

        /// <summary>
        /// メソッドの名前を取得／設定する property です。
        /// </summary>
        public string MethodName
        {
            get => this.methodName;
            set => this.methodName = value;
        }

        /// <summary>
        /// ルールベースのメソッド選択を実行する command です。
        /// </summary>
        public DelegateCommand SelectedCommand { get; set; }

        #endregion プロパティ

        #region コンストラクタ

        /// <summary>
        /// 輝度分類メソッドを指定して、<see cref="LuminanceClassificationMethodSelector"/> class の新しいインスタンスを生成します。
        /// </summary>
        public LuminanceClassificationMethodSelector(LuminanceClassificationMethod luminanceClassificationMethod)
        {
            this.ruleBaseType = RuleBaseType.LuminanceClassification;
            this.luminanceClassificationMethod = luminanceClassificationMethod;
            // Each selector creates its own LuminanceClassificationMethodText, so the resource
            // strings are read once per selector.
            this.methodName = new LuminanceClassificationMethodText().GetTaskTypeName(luminanceClassificationMethod);
            // The command has no can-execute condition, so it is always runnable; with no
            // subscriber to Selected, executing it does nothing.
            this.SelectedCommand = new DelegateCommand(this.Selecte);
        }

        #endregion コンストラクタ

        #region メソッド
        
        /// <summary>
        /// ルールベースのメソッドを選択する event を実行する delegate method です。
        /// </summary>
        private void Selecte()
        {
            // イベントを実行する。
            this.Selected?.Invoke(this, new SelectedRuleBaseMethodEventArgs(this));
        }
        #endregion メソッド
    }
}
