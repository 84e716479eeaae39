/*
 * Models the RGB variant of luminance classification: one histogram range per colour channel plus
 * the inherited class name. Edits inside a range, replacement of a range through its property, and
 * class renames or removals in TaskData all end in one UpdateRuleBaseParameterEventArgs from this
 * object, which the owning block turns into its Updated event. The first constructor gives default
 * ranges for a newly added step; the second wraps the ranges and class name of a stored
 * RGBLuminanceClassification.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Prism.Mvvm;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification
{
    /// <summary>
    /// 輝度分類ルールベースのパラメータ。
    /// </summary>
    public class RGBLuminanceClassificationParameter : LuminanceClassificationParameter
    {
        #region フィールド

        /// <summary>
        /// The block reads the red, green and blue ranges back in that order when it rebuilds an
        /// RGBLuminanceClassification.
        /// </summary>
        private HistogramRangeParameter redHistogramRangeParameter;

        private HistogramRangeParameter greenHistogramRangeParameter;

        private HistogramRangeParameter blueHistogramRangeParameter;

        #endregion フィールド

        #region プロパティ
        
        /// <summary>
        /// ダイアログのデータを取得する property です。
        /// </summary>
        public TaskData TaskData { get; }

        /// <summary>
        /// 赤のヒストグラムレンジのパラメータを取得／設定する property です。
        /// </summary>
        public HistogramRangeParameter RedHistogramRangeParameter {
            get => this.redHistogramRangeParameter;
            set
            {
                // Detaching the old range first and attaching the new one afterwards keeps the
                // current range subscribed once. Without the first step, a replaced range would
                // still report edits here; without the third, the new range would be silent. A
                // null value is allowed and simply gets no subscription.
                if (this.redHistogramRangeParameter != null) { this.redHistogramRangeParameter.Updated -= this.UpdateHistogramRangeParameter; }
                this.SetProperty(ref this.redHistogramRangeParameter, value);
                if (value != null) { value.Updated += this.UpdateHistogramRangeParameter; }
                // Raised even when the same range object is assigned again.
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }

        /// <summary>
        /// 緑のヒストグラムレンジのパラメータを取得／設定する property です。
        /// </summary>
        public HistogramRangeParameter GreenHistogramRangeParameter
        {
            get => this.greenHistogramRangeParameter;
            set
            {
                if (this.greenHistogramRangeParameter != null) { this.greenHistogramRangeParameter.Updated -= this.UpdateHistogramRangeParameter; }
                this.SetProperty(ref this.greenHistogramRangeParameter, value);
                if (value != null) { value.Updated += this.UpdateHistogramRangeParameter; }
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }

        /// <summary>
        /// 青のヒストグラムレンジのパラメータを取得／設定する property です。
        /// </summary>
        public HistogramRangeParameter BlueHistogramRangeParameter
        {
            get => this.blueHistogramRangeParameter;
            set
            {
                if (this.blueHistogramRangeParameter != null) { this.blueHistogramRangeParameter.Updated -= this.UpdateHistogramRangeParameter; }
                this.SetProperty(ref this.blueHistogramRangeParameter, value);
                if (value != null) { value.Updated += this.UpdateHistogramRangeParameter; }
                this.UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(this.RuleBaseType, this));
            }
        }

        #endregion プロパティ

        #region コンストラクタ

        /// <summary>
        /// タスクのデータを指定して、<see cref="RGBLuminanceClassificationParameter"/> class の新しいインスタンスを生成します。
        /// </summary>
        public RGBLuminanceClassificationParameter(TaskData taskData) : base(LuminanceClassificationMethod.RGB)
        {
            // Null TaskData is rejected because UpdateClass is hooked to its ClassUpdated event
            // below.
            this.TaskData = taskData ?? throw new ArgumentNullException(nameof(taskData));

            this.redHistogramRangeParameter = new HistogramRangeParameter();
            this.greenHistogramRangeParameter = new HistogramRangeParameter();
            this.blueHistogramRangeParameter = new HistogramRangeParameter();

            // The constructors wire the fields directly because the property setters would also
            // raise the update event.
            this.redHistogramRangeParameter.Updated += this.UpdateHistogramRangeParameter;
            this.greenHistogramRangeParameter.Updated += this.UpdateHistogramRangeParameter;
            this.blueHistogramRangeParameter.Updated += this.UpdateHistogramRangeParameter;

            this.TaskData.ClassUpdated += this.UpdateClass;
        }

        /// <summary>
        /// 赤緑青のヒストグラムレンジのパラメータを指定して、<see cref="RGBLuminanceClassificationParameter"/> class の新しいインスタンスを生成します。
        /// </summary>
        public RGBLuminanceClassificationParameter(TaskData taskData, RGBLuminanceClassification rgbLuminanceClassification) : base(LuminanceClassificationMethod.RGB)
        {
            // The classification is validated before TaskData, so with both null the reported
            // argument is rgbLuminanceClassification.
            if (rgbLuminanceClassification == null)
            {
                throw new ArgumentNullException(nameof(rgbLuminanceClassification));
            }
            this.TaskData = taskData ?? throw new ArgumentNullException(nameof(taskData));

            this.redHistogramRangeParameter = new HistogramRangeParameter(rgbLuminanceClassification.RedHistogramRange);
            this.greenHistogramRangeParameter = new HistogramRangeParameter(rgbLuminanceClassification.GreenHistogramRange);
            this.blueHistogramRangeParameter = new HistogramRangeParameter(rgbLuminanceClassification.BlueHistogramRange);

            this.redHistogramRangeParameter.Updated += this.UpdateHistogramRangeParameter;
            this.greenHistogramRangeParameter.Updated += this.UpdateHistogramRangeParameter;
            this.blueHistogramRangeParameter.Updated += this.UpdateHistogramRangeParameter;

            // Set through the property, which raises PropertyChanged and the update event, but
            // nobody has subscribed yet, so construction notifies no listener.
            this.ClassName = rgbLuminanceClassification.ClassName;

            // Hooked after ClassName is loaded, so a rename in TaskData compares against the
            // stored name.
            this.TaskData.ClassUpdated += this.UpdateClass;
        }
        #endregion コンストラクタ
    }
}
