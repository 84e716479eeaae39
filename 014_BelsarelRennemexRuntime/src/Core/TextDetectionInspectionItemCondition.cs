/*
 * Exposes a core text-detection inspection item condition through the runtime
 * ITextDetectionInspectionItemCondition interface and holds no state of its own. The value
 * properties (text, lower and upper thresholds, area and count) read from and write to the wrapped
 * core condition directly. Each operator property converts the core operator to its runtime enum
 * on every read. The constructor only stores the wrapped condition, so the wrapper and the core
 * object always report the same values.
 */
using System;
using CoreImageInspection = Belsarel.VI.Core.Prediction.Image.Inspection;
using RuntimeImageInspection = Belsarel.Rennemex.Runtime;

namespace Belsarel.Rennemex.Runtime.Core
{
    /// <summary>
    /// 文字検出検査項目条件クラス
    /// </summary>
    internal class TextDetectionInspectionItemCondition : TaskInspectionItemCondition, RuntimeImageInspection.ITextDetectionInspectionItemCondition
    {
        #region プロパティー

        /// <summary>
        /// 文字
        /// </summary>
        public string Text
        {
            // The setter changes the wrapped core condition itself rather than any field of this
            // wrapper.
            get => this.InnerTextDetectionInspectionItemCondition.Text;
            set => this.InnerTextDetectionInspectionItemCondition.Text = value;
        }
        /// <summary>
        /// 文字演算子
        /// </summary>
        public RuntimeImageInspection.StringComparisonOperator TextOperator => this.InnerTextDetectionInspectionItemCondition.TextOperator.ConvertComparisonOperator();

        /// <summary>
        /// 信頼度（下限値）
        /// </summary>
        public double LowerThreshold
        {
            // LowerThresholdOperator is nullable. When the core operator is null the runtime
            // operator is null too, and the null-conditional skips ConvertComparisonOperator
            // entirely.
            get => this.InnerTextDetectionInspectionItemCondition.LowerThreshold;
            set => this.InnerTextDetectionInspectionItemCondition.LowerThreshold = value;
        }
        /// <summary>
        /// 信頼度（下限値）演算子
        /// </summary>
        public RuntimeImageInspection.ComparisonOperator? LowerThresholdOperator => this.InnerTextDetectionInspectionItemCondition.LowerThresholdOperator?.ConvertComparisonOperator();

        /// <summary>
        /// 信頼度（上限値）
        /// </summary>
        public double UpperThreshold
        {
            // This follows the same pattern as the lower bound: the value passes through
            // unchanged, and UpperThresholdOperator is null whenever the core operator is null.
            get => this.InnerTextDetectionInspectionItemCondition.UpperThreshold;
            set => this.InnerTextDetectionInspectionItemCondition.UpperThreshold = value;
        }
        /// <summary>
        /// 信頼度（上限値）演算子
        /// </summary>
        public RuntimeImageInspection.ComparisonOperator? UpperThresholdOperator => this.InnerTextDetectionInspectionItemCondition.UpperThresholdOperator?.ConvertComparisonOperator();

        /// <summary>
        /// 面積
        /// </summary>
        public int Area
        {
            // Area is an int, and AreaOperator is nullable like the threshold operators, so an
            // unset core AreaOperator reads as null here instead of being converted.
            get => this.InnerTextDetectionInspectionItemCondition.Area;
            set => this.InnerTextDetectionInspectionItemCondition.Area = value;
        }
        /// <summary>
        /// 面積演算子
        /// </summary>
        public RuntimeImageInspection.ComparisonOperator? AreaOperator => this.InnerTextDetectionInspectionItemCondition.AreaOperator?.ConvertComparisonOperator();

        /// <summary>
        /// 個数
        /// </summary>
        public int Count
        {
            // Unlike the nullable operators, CountOperator and TextOperator are converted on every
            // read with no null-conditional, so they always yield a runtime operator value.
            get => this.InnerTextDetectionInspectionItemCondition.Count;
            set => this.InnerTextDetectionInspectionItemCondition.Count = value;
        }
        /// <summary>
        /// 個数演算子
        /// </summary>
        public RuntimeImageInspection.ComparisonOperator CountOperator => this.InnerTextDetectionInspectionItemCondition.CountOperator.ConvertComparisonOperator();

        #endregion

        #region プロパティー（内部）

        /// <summary>
        /// 文字検出検査項目条件
        /// </summary>
        private CoreImageInspection.TextDetectionInspectionItemCondition InnerTextDetectionInspectionItemCondition { get; set; }

        #endregion

        #region コンストラクター

        /// <summary>
        /// インスタンスを生成する。
        /// </summary>
        /// <param name="textDetectionInspectionItemCondition">文字検出検査項目条件</param>
        public TextDetectionInspectionItemCondition(CoreImageInspection.TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
        {
            // The wrapped condition is required because every property above reads it without its
            // own null check.
            if (textDetectionInspectionItemCondition is null) { throw new ArgumentNullException(nameof(textDetectionInspectionItemCondition)); }

            this.InnerTextDetectionInspectionItemCondition = textDetectionInspectionItemCondition;
        }

        #endregion
    }
}
