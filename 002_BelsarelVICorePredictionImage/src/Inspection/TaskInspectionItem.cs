/*
 * Evaluates one inspection item against a task output. Each condition is evaluated in list order.
 * When the first output is a segmentation output, segmentation results are regrouped into runs and
 * recomputed from shared blob pools. The per-condition booleans are then folded with their logical
 * operators into one verdict, which yields MatchedValue when true and the caller's default result
 * when false. The condition list is also edited here, and the ids assigned on append are how
 * outputs are matched back to their conditions.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Output;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Inspection
{
    /// <summary>
    /// The KnownType list lets the serializer restore the interface-typed conditions list as these
    /// concrete condition types.
    /// </summary>
    [DataContract]
    [KnownType(typeof(TaskInspectionItemCondition))]
    [KnownType(typeof(SegmentationInspectionItemCondition))]
    [KnownType(typeof(ClassificationInspectionItemCondition))]
    [KnownType(typeof(ShapeExtractionInspectionItemCondition))]
    [KnownType(typeof(ScriptInspectionItemCondition))]
    [KnownType(typeof(TextDetectionInspectionItemCondition))]
    public class TaskInspectionItem : ITaskInspectionItem
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "isEnabled")]
        public bool IsEnabled { get; set; } = true;

        [DataMember(Name = "matchedValue")]
        private string _MatchedValue;
        public string MatchedValue
        {
            // A null value, as after setting null or after DataContract deserialization (which
            // skips the constructor), is replaced on first read by the static default and then
            // stored.
            get => _MatchedValue ?? (_MatchedValue = _DefaultMatchedResult);
            set => _MatchedValue = value;
        }

        [DataMember(Name = "conditions")]
        private List<ITaskInspectionItemCondition> InnerConditions = new List<ITaskInspectionItemCondition>();

        public IReadOnlyList<ITaskInspectionItemCondition> Conditions => InnerConditions;

        /// <summary>
        /// Shared by every instance, but only new instances and values still null when read pick it
        /// up, so it must be set before items are created or loaded.
        /// </summary>
        private static string _DefaultMatchedResult = null;

        public static void Initialize(string defaultMatchedValue)
        {
            _DefaultMatchedResult = defaultMatchedValue;
        }

        public TaskInspectionItem()
        {
            MatchedValue = _DefaultMatchedResult;
        }

        /// <summary>
        /// Returns null when the item is disabled. Otherwise it returns an output whose
        /// ConditionOutputs holds one entry per condition in list order, whatever the verdict.
        /// </summary>
        public ITaskInspectionItemOutput Evaluate(ITaskOutput taskOutput, string defaultResult)
        {
            if(taskOutput == null)
            {
                throw new ArgumentNullException(nameof(taskOutput));
            }
            if(!IsEnabled)
            {
                return null;
            }
            TaskInspectionItemOutput output = new TaskInspectionItemOutput
            {
                Id = Id
            };

            bool totalExpression = false;
            bool hasExpression = false;

            List<ITaskInspectionItemConditionOutput> conditionOutputs = new List<ITaskInspectionItemConditionOutput>();
            foreach (var condition in Conditions)
            {
                var conditionOutput = condition.Evaluate(taskOutput);

                conditionOutputs.Add(conditionOutput);
            }

            // Segmentation outputs are split into runs: each joins the current run, and one whose
            // condition's operator is not And, or whose condition is not found by id, closes it.
            // Example: operators And, Or, And give runs {1,2} and {3}.
            if (conditionOutputs.Any() && conditionOutputs.First() is SegmentationInspectionItemConditionOutput)
            {
                var segmentationConditionOutputs = conditionOutputs.OfType<SegmentationInspectionItemConditionOutput>().ToList();

                var groupSegmenations = new List<List<SegmentationInspectionItemConditionOutput>>() { new List<SegmentationInspectionItemConditionOutput>() };
                int temp = 0;
                foreach (var itemConditionOutput in segmentationConditionOutputs)
                {
                    SegmentationInspectionItemCondition itemCondition = Conditions.FirstOrDefault(data => data.Id == itemConditionOutput.Id) as SegmentationInspectionItemCondition;

                    groupSegmenations[temp].Add(itemConditionOutput);

                    if (itemCondition?.LogicalOperator != LogicalOperator.And)
                    {
                        groupSegmenations.Add(new List<SegmentationInspectionItemConditionOutput>());
                        temp++;
                    }
                }

                // A run closed by the last output leaves an empty trailing list, which is dropped
                // so every run passed on has at least one output.
                if(!groupSegmenations.Last().Any())
                {
                    groupSegmenations.Remove(groupSegmenations.Last());
                }

                foreach (var groupSegmenation in groupSegmenations)
                {
                    SegmenationConditionProcess(groupSegmenation);
                }
            }

            // Results collect until a condition whose operator is not None. Their conjunction is
            // then folded into totalExpression with that operator, and any results left at the end
            // are folded in with And. The first conjunction seeds totalExpression.
            List<bool> expressions = new List<bool>();

            foreach (var conditionOutput in conditionOutputs)
            {
                // This lookup by Id relies on the unique ids that AppendCondition assigns.
                ITaskInspectionItemCondition condition = Conditions.FirstOrDefault(data => data.Id == conditionOutput.Id);
                // Segmentation results read here are the ones the run processing above may have
                // overwritten.
                if(conditionOutput is SegmentationInspectionItemConditionOutput segmentationConditionOutput)
                {
                    expressions.Add(segmentationConditionOutput.Result);
                }
                else
                {
                    expressions.Add(conditionOutput.Result);
                }

                // Example: operators Or, Or with results false, true. The first run {false} seeds
                // the total as false, and Or(false, true) then makes it true.
                if (condition.LogicalOperator != LogicalOperator.None)
                {
                    bool groupExpression = !expressions.Any(expresson => !expresson);
                    totalExpression = hasExpression ? condition.LogicalOperator.Evaluate(totalExpression, groupExpression) : groupExpression;
                    hasExpression = true;

                    expressions.Clear();
                }
            }

            if(expressions.Any())
            {
                bool groupExpression = !expressions.Any(expression => !expression);
                totalExpression = hasExpression ? LogicalOperator.And.Evaluate(totalExpression, groupExpression) : groupExpression;
            }
            

            output.ConditionOutputs = conditionOutputs;
            // With no conditions, totalExpression stays false, so the caller's default result is
            // returned.
            if (totalExpression)
            {
                output.Result = MatchedValue;
            }
            else
            {
                output.Result = defaultResult;
            }

            return output;
        }

        /// <summary>
        /// For a run of two or more outputs, pools the blobs of all of them, narrows the pool
        /// condition by condition, and gives every output the same final pool. It then replaces
        /// each Result with that output's own count test on the pool size. A single output just
        /// copies its own blobs and result into the totals.
        /// </summary>
        private void SegmenationConditionProcess(IReadOnlyList<SegmentationInspectionItemConditionOutput> targetSegmentationConditionOutputs)
        {
            if (targetSegmentationConditionOutputs.Count > 1)
            {
                List<IBlob> totalConditionBlobs = new List<IBlob>();
                foreach(var data in targetSegmentationConditionOutputs)
                {
                    totalConditionBlobs.AddRange(data.Blobs);
                }

                var itemConditions = new List<SegmentationInspectionItemCondition>();

                SegmentationInspectionItemCondition beforeItemCondition = null;
                foreach (var itemConditionOutput in targetSegmentationConditionOutputs)
                {
                    SegmentationInspectionItemCondition itemCondition = Conditions.FirstOrDefault(data => data.Id == itemConditionOutput.Id) as SegmentationInspectionItemCondition;

                    // The cast holds because _TargetFilterBlobs returns a List.
                    // beforeItemCondition is null for the first output, so only its area filter
                    // applies.
                    totalConditionBlobs = (List<IBlob>)_TargetFilterBlobs(totalConditionBlobs, beforeItemCondition, itemCondition, itemConditionOutput.Blobs);

                    itemConditions.Add(itemCondition);

                    beforeItemCondition = itemCondition;
                }


                foreach (var itemConditionOutput in targetSegmentationConditionOutputs)
                {
                    SegmentationInspectionItemCondition itemCondition = Conditions.FirstOrDefault(data => data.Id == itemConditionOutput.Id) as SegmentationInspectionItemCondition;

                    itemConditionOutput.TotalConditionBlobs = totalConditionBlobs;
                    // Each output applies its own CountOperator and Count to the same pool size,
                    // so outputs in one run can still get different results.
                    itemConditionOutput.TotalResult = itemCondition.CountOperator.Evaluate(itemConditionOutput.TotalConditionBlobs.Count, itemCondition.Count);

                    itemConditionOutput.Result = itemConditionOutput.TotalResult;
                }
            }
            else
            {
                targetSegmentationConditionOutputs[0].TotalConditionBlobs = targetSegmentationConditionOutputs[0].Blobs;
                targetSegmentationConditionOutputs[0].TotalResult = targetSegmentationConditionOutputs[0].Result;
            }
        }

        /// <summary>
        /// Builds a new list from the pool. The list is area-filtered by the current condition when
        /// it has an AreaOperator, and copied whole otherwise. From the second condition of a run
        /// on, pool entries that Equals a blob of the current output but are not that same object
        /// are removed. Here != compares references, since both operands are interface-typed.
        /// </summary>
        private static IReadOnlyList<IBlob> _TargetFilterBlobs(IReadOnlyList<IBlob> beforeBlobs, SegmentationInspectionItemCondition beforeItemCondition, SegmentationInspectionItemCondition nowCondtion, IReadOnlyCollection<IBlob> targetBlobs)
        {
            List<IBlob> resultBlobs = new List<IBlob>();

            if (nowCondtion.AreaOperator != null)
            {
                resultBlobs = beforeBlobs.Where(blob => nowCondtion.AreaOperator.Value.Evaluate(blob.Area, nowCondtion.Area)).ToList();
            }
            else
            {
                resultBlobs.AddRange(beforeBlobs);
            }

            if (beforeItemCondition != null)
            {
                foreach (var beforeTargetBlob in targetBlobs)
                {
                    // Materialising the matches with ToList lets the loop below remove entries
                    // from resultBlobs without changing the sequence it iterates.
                    var relatedTargetBlobs = resultBlobs.Where(blob => blob.Equals(beforeTargetBlob)).ToList();

                    if(!relatedTargetBlobs.Any())
                    {
                        continue;
                    }

                    foreach (var relatedTargetBlob in relatedTargetBlobs)
                    {
                        if(resultBlobs.Contains(beforeTargetBlob) && relatedTargetBlob != beforeTargetBlob)
                        {
                            resultBlobs.Remove(relatedTargetBlob);
                        }
                    }
                     
                }
            }

            return resultBlobs;
        }

        public void AppendCondition(ITaskInspectionItemCondition condition)
        {
            if(condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }
            // Picks the smallest positive id not in use, so existing ids 1 and 3 give 2 and ids
            // stay unique after removals. NotSupportedException is thrown only if every id below
            // int.MaxValue is taken.
            for (int id = 1; id < int.MaxValue; id++)
            {
                if(InnerConditions.Any(item => item.Id == id))
                {
                    continue;
                }

                condition.Id = id;
                InnerConditions.Add(condition);
                return;
            }
            throw new NotSupportedException();
        }

        public void RemoveCondition(ITaskInspectionItemCondition condition)
        {
            if(condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }
            // Removing a condition that is not in the list does nothing.
            if(InnerConditions.Contains(condition))
            {
                InnerConditions.Remove(condition);
            }
        }

        /// <summary>
        /// Moves the condition one place earlier; one that is first or absent (index 0 or -1) is
        /// left alone. After removal the predecessor still sits at index - 1, so inserting there
        /// puts the condition before it.
        /// </summary>
        public void UpCondition(ITaskInspectionItemCondition condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }
            int index = InnerConditions.IndexOf(condition);
            if(index <= 0)
            {
                return;
            }
            InnerConditions.Remove(condition);
            InnerConditions.Insert(index - 1, condition);
        }

        /// <summary>
        /// Moves the condition one place later; one that is last or absent is left alone. After
        /// removal the successor has shifted to index, so inserting at index + 1 places the
        /// condition after it.
        /// </summary>
        public void DownCondition(ITaskInspectionItemCondition condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }
            int index = InnerConditions.IndexOf(condition);
            if(index < 0 || index >= InnerConditions.Count - 1)
            {
                return;
            }
            InnerConditions.Remove(condition);
            InnerConditions.Insert(index + 1, condition);
        }
    }
}
