/*
 * Defines an inspection condition that filters the text items of a TextDetectionTaskOutput and
 * judges how many matched. Threshold, area and count properties wrap serialized backing fields and
 * ignore out-of-range assignments, while each threshold operator refuses one comparison direction.
 * Evaluate walks every region's items, skips those with null text, applies each configured filter
 * in turn and keeps the survivors. The match list and a comparison of the match count against
 * Count form the returned output.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.VI.Core.Prediction.Image.Inspection
{
    [DataContract]
    public class TextDetectionInspectionItemCondition : TaskInspectionItemCondition
    {
        [DataMember(Name = "text")]
        public string Text { get; set; } = "";

        /// <summary>
        /// Both threshold defaults matter only once the matching operator is set, because both
        /// operators start as null. The serializer writes these fields directly, so the property
        /// range checks do not run for deserialized values.
        /// </summary>
        [DataMember(Name = "lowerThreshold")]
        private double _LowerThreshold = 0.5;

        [DataMember(Name = "upperThreshold")]
        private double _UpperThreshold = 1.0;

        /// <summary>
        /// Count defaults to 1 and CountOperator to GreaterThanEqualTo, so the final count
        /// comparison starts against 1.
        /// </summary>
        [DataMember(Name = "count")]
        private int _Count = 1;

        [DataMember(Name = "textOperator")]
        public StringComparisonOperator TextOperator { get; set; }

        /// <summary>
        /// Null switches the lower score filter off in Evaluate.
        /// </summary>
        [DataMember(Name = "lowerThresholdOperator")]
        private ComparisonSizeLimitedOperator? _LowerThresholdOperator;

        [DataMember(Name = "upperThresholdOperator")]
        private ComparisonSizeLimitedOperator? _UpperThresholdOperator;

        [DataMember(Name = "area")]
        private int _Area;

        [DataMember(Name = "countOperator")]
        public ComparisonOperator CountOperator { get; set; } = ComparisonOperator.GreaterThanEqualTo;

        public double LowerThreshold
        {
            get
            {
                return this._LowerThreshold;
            }

            set
            {
                // Values outside 0 to 1.0 are dropped silently: assigning 1.2 or -0.1 leaves the
                // previous value, 0.5 by default, unchanged.
                if (value < 0 || value > 1.0) return;

                this._LowerThreshold = value;
            }
        }

        public ComparisonSizeLimitedOperator? LowerThresholdOperator
        {
            get
            {
                return this._LowerThresholdOperator;
            }

            set
            {
                // Only LessThan and LessThanEqualTo throw NotSupportedException; null and every
                // other value are stored.
                if (value == ComparisonSizeLimitedOperator.LessThan ||
                    value == ComparisonSizeLimitedOperator.LessThanEqualTo) throw new NotSupportedException();

                this._LowerThresholdOperator = value;
            }
        }

        public double UpperThreshold
        {
            get
            {
                return this._UpperThreshold;
            }

            set
            {
                if (value < 0 || value > 1.0) return;

                this._UpperThreshold = value;
            }
        }

        public ComparisonSizeLimitedOperator? UpperThresholdOperator
        {
            get
            {
                return this._UpperThresholdOperator;
            }

            set
            {
                // This is the mirror of the lower rule: the two greater-than forms that the lower
                // operator accepts are refused here.
                if (value == ComparisonSizeLimitedOperator.GreaterThan ||
                    value == ComparisonSizeLimitedOperator.GreaterThanEqualTo) throw new NotSupportedException();

                this._UpperThresholdOperator = value;
            }
        }

        public int Area
        {
            get
            {
                return this._Area;
            }

            set
            {
                // Negative areas are ignored, while 0 is accepted.
                if (value < 0) return;

                this._Area = value;
            }
        }

        /// <summary>
        /// Unlike the threshold operators, this one has no setter check; null switches the area
        /// filter off.
        /// </summary>
        [DataMember(Name = "areaOperator")]
        public ComparisonSizeLimitedOperator? AreaOperator { get; set; }

        public int Count
        {
            get
            {
                return this._Count;
            }

            set
            {
                // Negative counts are ignored, so setting Count to -1 keeps the old value.
                if (value < 0) return;

                this._Count = value;
            }
        }

        public override ITaskInspectionItemConditionOutput Evaluate(ITaskOutput taskOutput)
        {
            if (taskOutput == null)
            {
                throw new ArgumentNullException(nameof(taskOutput));
            }

            var textDetectionImageTaskOutput = taskOutput as TextDetectionTaskOutput;

            // Any other output type throws InvalidOperationException. Passing this check means the
            // as-cast above did not produce null.
            if (!(taskOutput is TextDetectionTaskOutput))
            {
                throw new InvalidOperationException(nameof(taskOutput));
            }

            var output = new TextDetectionInspectionItemConditionOutput();

            // Id プロパティの値をコピーします。
            output.Id = this.Id;

            // Collects the items that pass every enabled filter, in region order and then item
            // order.
            var matches = new List<IScoredTextBoundingBox>();

            // 文字認識領域一覧の反復処理を行います。
            foreach (var textDetectionImageTaskRegionOutput in textDetectionImageTaskOutput.Regions)
            {
                // 文字認識領域の文字情報一覧の反復処理を行います。
                foreach (var item in textDetectionImageTaskRegionOutput.Items)
                {
                    // 文字列値が null の場合は、比較演算操作を行いません。
                    {
                        var itemText = item.Text;

                        if (itemText == null)
                        {
                            continue;
                        }
                    }

                    // LowerThresholdOperator プロパティに値がある場合のみ、閾値による範囲比較演算操作を行います。
                    if (this.LowerThresholdOperator != null)
                    {
                        // Each filter drops the item with continue at the first failure, so later
                        // filters see only the items that survived.
                        if (!this.LowerThresholdOperator.Value.Evaluate(item.Score, this.LowerThreshold)) continue;
                    }

                    // UpperThresholdOperator プロパティに値がある場合のみ、閾値による範囲比較演算操作を行います。
                    if (this.UpperThresholdOperator != null)
                    {
                        if (!this.UpperThresholdOperator.Value.Evaluate(item.Score, this.UpperThreshold)) continue;
                    }

                    // AreaOperator プロパティに値がある場合のみ、面積による比較演算操作を行います。
                    if (this.AreaOperator != null)
                    {
                        // The area is width times height: a 20 by 5 box gives 100, which is
                        // compared with Area.
                        if (!this.AreaOperator.Value.Evaluate(item.Width * item.Height, this.Area)) continue;
                    }

                    // この文字認識項目検査条件の Text プロパティと対象文字列を比較します。
                    if (!this.TextOperator.Evaluate(item.Text, this.Text)) continue;

                    matches.Add(item);
                }
            }

            // マッチングした文字情報一覧を出力に書き込みます。
            output.Matches = matches;

            // マッチングした文字情報数と Count プロパティを比較し、その結果を TextDetectionInspectionItemConditionOutput.Result プロパティに書き込みます。
            output.Result = this.CountOperator.Evaluate(output.Count, this.Count);

            return output;
        }
    }
}
