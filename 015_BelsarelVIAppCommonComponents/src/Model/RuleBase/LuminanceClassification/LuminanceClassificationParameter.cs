/*
 * Serves as the common base for the luminance-classification parameters built by the block. It
 * fixes the rule-base type, records the method, holds the target class name and owns the
 * UpdateRuleBaseParameterEventArgs event that the owning block listens to. Subclasses route their
 * histogram-range events into UpdateHistogramRangeParameter and TaskData.ClassUpdated into
 * UpdateClass, so every kind of change reaches the block through this one event.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Prism.Mvvm;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification
{
    /// <summary>
    /// 輝度分類ルールベースのパラメータ。
    /// </summary>
    public class LuminanceClassificationParameter : BindableBase, IRuleBaseParameter
    {
        #region フィールド

        private RuleBaseType ruleBaseType;

        private LuminanceClassificationMethod luminanceClassificationMethod;

        /// <summary>
        /// Null means no class is chosen; UpdateClass also resets it to null when its class is
        /// removed.
        /// </summary>
        private string className;

        #endregion フィールド

        #region プロパティ

        /// <summary>
        /// パラメータを変更したときに発行されるイベント。
        /// </summary>
        public EventHandler<UpdateRuleBaseParameterEventArgs> UpdateRuleBaseParameterEventArgs { get; set; }

        /// <summary>
        /// ルールベースの種類を取得する property です。
        /// </summary>
        public RuleBaseType RuleBaseType
        {
            get => this.ruleBaseType;
        }

        /// <summary>
        /// 輝度分類の種類を取得する property です。
        /// </summary>
        public LuminanceClassificationMethod LuminanceClassificationMethod
        {
            get => this.luminanceClassificationMethod;
        }

        /// <summary>
        /// クラス名を取得／設定する property です。
        /// </summary>
        public string ClassName
        {
            get => this.className;
            set {
                // The event is raised after storing and also when the same value is assigned
                // again, since SetProperty's result is not checked.
                this.SetProperty(ref this.className, value);
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }

        #endregion プロパティ

        #region コンストラクタ

        /// <summary>
        /// 輝度分類メソッドを指定して、<see cref="LuminanceClassificationParameter"/> class の新しいインスタンスを生成します。
        /// </summary>
        protected LuminanceClassificationParameter(LuminanceClassificationMethod luminanceClassificationMethod)
        {
            // Protected, so instances exist only through subclasses; the rule-base type is always
            // LuminanceClassification.
            this.luminanceClassificationMethod = luminanceClassificationMethod;
            this.ruleBaseType = RuleBaseType.LuminanceClassification;
        }

        #endregion コンストラクタ

        #region メソッド

        /// <summary>
        /// クラス名を更新する method です。
        /// </summary>
        protected void UpdateClass(object sender, EventArgs args)
        {
            // Example: with class name "A", renaming A to B sets ClassName to "B" through the
            // property, so the update event fires and the block raises Updated; renaming some
            // other class leaves the name unchanged, and other event types are ignored.
            switch (args)
            {
                case RenameClassEventArgs renameClassEventArgs:
                    {
                        if (renameClassEventArgs.OrgClassName == this.className)
                        {
                            this.ClassName = renameClassEventArgs.ClassData.ClassName;
                        }
                    }
                    break;
                case UpdateClassEventArgs updateClassEventArgs:
                    {
                        // Among UpdateClassEventArgs kinds, only removals are handled; a removed
                        // matching class clears the name to null, again through the property so
                        // that listeners are told.
                        if (updateClassEventArgs.UpdateType == UpdateClassEventArgs.UpdateTypes.RemoveClass)
                        {
                            if (updateClassEventArgs.ClassData.ClassName == this.className)
                            {
                                this.ClassName = null;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 輝パラメータを更新する event を実行する method です。
        /// </summary>
        protected void UpdateHistogramRangeParameter(object sender, EventArgs args)
        {
            // Sender and args are ignored, so any range change is reported as a change of this
            // whole parameter.
            this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
        }

        #endregion メソッド
    }
}
