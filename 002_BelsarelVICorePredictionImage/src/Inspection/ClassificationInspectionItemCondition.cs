/*
 * Judges a classification output by counting the regions whose top-scoring class is ClassName,
 * then comparing that count with Count using CountOperator. Evaluate checks the output type and
 * tallies matches region by region into a new condition output that carries this condition's Id.
 * It then stores the comparison result on that output. Only the three data members are serialized,
 * and Count is persisted through its backing field.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.Inspection
{
    /// <summary>
    /// 分類タスクの検査項目条件を表します。
    /// </summary>
    [DataContract]
    public class ClassificationInspectionItemCondition : TaskInspectionItemCondition
    {
        /// <summary>
        /// クラス名を取得または設定します。
        /// </summary>
        [DataMember(Name = "className")]
        public string ClassName { get; set; } = string.Empty;

        /// <summary>
        /// クラスの検出個数を取得または設定します。
        /// </summary>
        public int Count
        {
            get { return this._Count; }
            set
            {
                // Negative values are ignored and the previous count is kept, so Count stays at
                // zero or above; setting -3 after 2 leaves 2.
                if (value < 0) return;
                this._Count = value;
            }
        }

        /// <summary>
        /// クラスの検出個数を取得または設定します。
        /// </summary>
        [DataMember(Name = "count")]
        private int _Count = 1;

        /// <summary>
        /// クラスの検出個数の比較演算子を取得または設定します。
        /// </summary>
        [DataMember(Name = "countOperator")]
        public ComparisonOperator CountOperator { get; set; } = ComparisonOperator.GreaterThanOrEqual;

        /// <summary>
        /// 指定の予測出力を評価し、指定の検査項目条件への判定を返します。
        /// </summary>
        /// <param name="taskOutput">予測出力。</param>
        public override Output.ITaskInspectionItemConditionOutput Evaluate(Output.ITaskOutput taskOutput)
        {
            if (taskOutput is null)
            {
                throw new ArgumentNullException(nameof(taskOutput));
            }

            // Any other output type is rejected, because only this type carries Regions with
            // per-class scores.
            if (!(taskOutput is Output.ClassificationTaskOutput classificationOutput))
            {
                throw new InvalidOperationException("適用対象がClassificationTaskOutputのみです。");
            }

            var result = new Output.ClassificationInspectionItemConditionOutput
            {
                Id = this.Id
            };

            // 信頼度が最大のクラスから個数カウントして、
            foreach (var region in classificationOutput.Regions)
            {
                // Picks the highest-scoring class in each region; with scores A 0.7 and B 0.2 the
                // pick is A. OrderByDescending is stable, so on a tie the first listed class wins.
                // An empty class list gives null, which matches only a null ClassName.
                var maxClass = region.Classes.OrderByDescending(classData => classData.Score).FirstOrDefault();
                if (maxClass?.ClassName == this.ClassName)
                {
                    result.Count++;
                }
            }

            // The counted number goes first and the configured Count second; with the default
            // greater-than-or-equal and Count 1, two matching regions compare as 2 against 1.
            result.Result = this.CountOperator.Evaluate(result.Count, this.Count);

            return result;
        }
    }
}
