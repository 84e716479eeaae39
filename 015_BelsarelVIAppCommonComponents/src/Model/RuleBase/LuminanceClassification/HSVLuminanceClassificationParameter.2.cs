/*
 * Models the HSV variant of luminance classification: three histogram ranges, for hue, saturation
 * and value, plus the class name inherited from the base. The parameter listens to each range's
 * Updated event and to TaskData.ClassUpdated. An edit inside a range, a swap of a range property,
 * or a class rename or removal elsewhere therefore all surface as one
 * UpdateRuleBaseParameterEventArgs raised by this object, which the owning block forwards. An
 * instance is built either with default ranges for a new step or from a stored
 * HSVLuminanceClassification.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Prism.Mvvm;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification
{
    /// <summary>
    /// 輝度分類ルールベースのパラメータ。
    /// </summary>
    public class HSVLuminanceClassificationParameter : LuminanceClassificationParameter
    {
        #region フィールド

        /// <summary>
        /// Each range field is meant to stay subscribed to UpdateHistogramRangeParameter while it
        /// is held here; the setters and constructors maintain that pairing.
        /// </summary>
        private HistogramRangeParameter hueHistogramRangeParameter;

        private HistogramRangeParameter saturationHistogramRangeParameter;

        private HistogramRangeParameter valueHistogramRangeParameter;

        #endregion フィールド

        #region プロパティ

        /// <summary>
        /// ダイアログのデータを取得する property です。
        /// </summary>
        public TaskData TaskData { get; }

        /// <summary>
        /// 色相のヒストグラムレンジのパラメータを取得／設定する property です。
        /// </summary>
        public HistogramRangeParameter HueHistogramRangeParameter
        {
            get => this.hueHistogramRangeParameter;
            set
            {
                // The old range is detached first so that edits to an object no longer held here
                // stop raising updates for this parameter; the new one is then attached, and a
                // null value is stored without a subscription.
                if (this.hueHistogramRangeParameter != null) { this.hueHistogramRangeParameter.Updated -= this.UpdateHistogramRangeParameter; }
                this.SetProperty(ref this.hueHistogramRangeParameter, value);
                if (value != null) { value.Updated += this.UpdateHistogramRangeParameter; }
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }

        /// <summary>
        /// 彩度のヒストグラムレンジのパラメータを取得／設定する property です。
        /// </summary>
        public HistogramRangeParameter SaturationHistogramRangeParameter
        {
            get => this.saturationHistogramRangeParameter;
            set
            {
                if (this.saturationHistogramRangeParameter != null) { this.saturationHistogramRangeParameter.Updated -= this.UpdateHistogramRangeParameter; }
                this.SetProperty(ref this.saturationHistogramRangeParameter, value);
                if (value != null) { value.Updated += this.UpdateHistogramRangeParameter; }
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }

        /// <summary>
        /// 輝度のヒストグラムレンジのパラメータを取得／設定する property です。
        /// </summary>
        public HistogramRangeParameter ValueHistogramRangeParameter
        {
            get => this.valueHistogramRangeParameter;
            set
            {
                if (this.valueHistogramRangeParameter != null) { this.valueHistogramRangeParameter.Updated -= this.UpdateHistogramRangeParameter; }
                this.SetProperty(ref this.valueHistogramRangeParameter, value);
                if (value != null) { value.Updated += this.UpdateHistogramRangeParameter; }
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }

        #endregion プロパティ

        #region コンストラクタ

        /// <summary>
        /// タスクのデータを指定して、<see cref="HSVLuminanceClassificationParameter"/> class の新しいインスタンスを生成します。
        /// </summary>
        public HSVLuminanceClassificationParameter(TaskData taskData) : base(LuminanceClassificationMethod.HSV)
        {
            // TaskData is required because the class-name handler is attached to its ClassUpdated
            // event at the end of the constructor.
            this.TaskData = taskData ?? throw new ArgumentNullException(nameof(taskData));

            // The ranges start from HistogramRangeParameter's parameterless defaults, and the
            // class name stays null until set.
            this.hueHistogramRangeParameter = new HistogramRangeParameter();
            this.saturationHistogramRangeParameter = new HistogramRangeParameter();
            this.valueHistogramRangeParameter = new HistogramRangeParameter();

            this.hueHistogramRangeParameter.Updated += this.UpdateHistogramRangeParameter;
            this.saturationHistogramRangeParameter.Updated += this.UpdateHistogramRangeParameter;
            this.valueHistogramRangeParameter.Updated += this.UpdateHistogramRangeParameter;

            this.TaskData.ClassUpdated += this.UpdateClass;
        }

        /// <summary>
        /// 色相彩度輝度レンジのパラメータを指定して、<see cref="HSVLuminanceClassificationParameter"/> class の新しいインスタンスを生成します。
        /// </summary>
        public HSVLuminanceClassificationParameter(TaskData taskData, HSVLuminanceClassification hsvLuminanceClassification) : base(LuminanceClassificationMethod.HSV)
        {
            // The classification is checked before taskData, so when both are null the exception
            // names hsvLuminanceClassification.
            if (hsvLuminanceClassification == null)
            {
                throw new ArgumentNullException(nameof(hsvLuminanceClassification));
            }
            this.TaskData = taskData ?? throw new ArgumentNullException(nameof(taskData));

            this.hueHistogramRangeParameter = new HistogramRangeParameter(hsvLuminanceClassification.HueHistogramRange);
            this.saturationHistogramRangeParameter = new HistogramRangeParameter(hsvLuminanceClassification.SaturationHistogramRange);
            this.valueHistogramRangeParameter = new HistogramRangeParameter(hsvLuminanceClassification.ValueHistogramRange);

            this.hueHistogramRangeParameter.Updated += this.UpdateHistogramRangeParameter;
            this.saturationHistogramRangeParameter.Updated += this.UpdateHistogramRangeParameter;
            this.valueHistogramRangeParameter.Updated += this.UpdateHistogramRangeParameter;

            // Set through the property, which raises PropertyChanged and the update event; no
            // handler can be attached yet, so construction notifies nobody.
            this.ClassName = hsvLuminanceClassification.ClassName;

            // Subscribed last, after ClassName holds the loaded value, so a rename handled by
            // UpdateClass compares against that name.
            this.TaskData.ClassUpdated += this.UpdateClass;
        }
        #endregion コンストラクタ
    }
}
