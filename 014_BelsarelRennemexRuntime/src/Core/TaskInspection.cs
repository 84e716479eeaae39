/*
 * Runtime adapters over the core inspection types. TaskInspectionItem wraps a core inspection
 * item, forwards MatchedValue, and converts each core condition into the matching runtime
 * condition by its runtime type. TaskInspectionItemCondition is the shared base that carries the
 * logical operator. TaskInspectionItemResult wraps one item output and converts its condition
 * outputs into runtime condition results lazily on first read, then caches them; the task results
 * read those condition results to collect blobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class TaskInspectionItem : ITaskInspectionItem
    {
        public string MatchedValue
        {
            // Reads and writes go to the wrapped core item, so a change here is seen by anything
            // else holding that item.
            get => InnerTaskInspectionItem.MatchedValue;
            set => InnerTaskInspectionItem.MatchedValue = value;
        }

        public IReadOnlyList<ITaskInspectionItemCondition> Conditions { get; private set; }

        private Belsarel.VI.Core.Prediction.Image.Inspection.ITaskInspectionItem InnerTaskInspectionItem { get; set; }

        public TaskInspectionItem(Belsarel.VI.Core.Prediction.Image.Inspection.ITaskInspectionItem taskInspectionItem)
        {
            InnerTaskInspectionItem = taskInspectionItem ?? throw new ArgumentNullException(nameof(taskInspectionItem));

            // Conditions are converted once at construction; the list is empty, not null, when the
            // core item has none.
            var conditions = new List<ITaskInspectionItemCondition>();
            if (taskInspectionItem.Conditions?.Any() == true)
            {
                foreach (var condition in taskInspectionItem.Conditions)
                {
                    // Dispatch is by runtime type, and a condition with no matching case is
                    // dropped, so Conditions can be shorter than the core list.
                    switch (condition)
                    {
                        case Belsarel.VI.Core.Prediction.Image.Inspection.SegmentationInspectionItemCondition segmentationCondition:
                            conditions.Add(new SegmentationInspectionItemCondition(segmentationCondition));
                            break;
                        case Belsarel.VI.Core.Prediction.Image.Inspection.ClassificationInspectionItemCondition classificationCondition:
                            conditions.Add(new ClassificationInspectionItemCondition(classificationCondition));
                            break;
                        case Belsarel.VI.Core.Prediction.Image.Inspection.ShapeExtractionInspectionItemCondition shapeExtractionCondition:
                            conditions.Add(new ShapeExtractionInspectionItemCondition(shapeExtractionCondition));
                            break;
                        case Belsarel.VI.Core.Prediction.Image.Inspection.ScriptInspectionItemCondition scriptCondition:
                            conditions.Add(new ScriptInspectionItemCondition(scriptCondition));
                            break;
                        case Belsarel.VI.Core.Prediction.Image.Inspection.TextDetectionInspectionItemCondition textDetectionCondition:
                            conditions.Add(new TextDetectionInspectionItemCondition(textDetectionCondition));
                            break;
                    }
                }
            }

            Conditions = conditions;
        }
    }

    /// <summary>
    /// Base for the runtime condition wrappers; the logical operator is stored here as its own
    /// settable value.
    /// </summary>
    internal abstract class TaskInspectionItemCondition: ITaskInspectionItemCondition
    {
        public LogicalOperator LogicalOperator { get; set; }
    }

    internal class TaskInspectionItemResult : ITaskInspectionItemResult
    {
        /// <summary>
        /// Null until TaskInspectionItemConditionResults is first read; afterwards it holds the
        /// converted list.
        /// </summary>
        private IReadOnlyCollection<ITaskInspectionItemConditionResult> _TaskInspectionItemConditionResults;

        /// <summary>
        /// The task results compare this with the ids of the core inspector items to find the item
        /// that produced this output.
        /// </summary>
        public int Id => InnerTaskInspectionItemOutput.Id;

        public string Result => InnerTaskInspectionItemOutput.Result;

        /// <summary>
        /// Not assigned anywhere in this class, so it stays null unless a caller sets it.
        /// </summary>
        public ITaskInspectionItem TaskInspectionItem { get; set; }

        public IReadOnlyCollection<ITaskInspectionItemConditionResult> TaskInspectionItemConditionResults
        {
            get
            {
                // Converted on first read and cached, so later reads return the same list.
                if (_TaskInspectionItemConditionResults == null)
                {
                    var taskInspectionItemConditionResult =  new List<ITaskInspectionItemConditionResult>();
                    if (InnerTaskInspectionItemOutput.ConditionOutputs?.Any() == true)
                    {
                        foreach (var condition in InnerTaskInspectionItemOutput.ConditionOutputs)
                        {
                            // Only classification, segmentation, shape extraction and script
                            // outputs are converted, and outputs of other types are skipped. The
                            // remaining outputs keep their order, which matters because the task
                            // results look only at the first one.
                            switch (condition)
                            {
                                case ClassificationInspectionItemConditionOutput classificationConditionOutput:
                                    taskInspectionItemConditionResult.Add(new ClassificationInspectionItemConditionResult(
                                        classificationConditionOutput));
                                    break;
                                case SegmentationInspectionItemConditionOutput segmentationConditionOutput:
                                    taskInspectionItemConditionResult.Add(new SegmentationInspectionItemConditionResult(
                                        segmentationConditionOutput));
                                    break;
                                case ShapeExtractionInspectionItemConditionOutput shapeExtractionConditionOutput:
                                    taskInspectionItemConditionResult.Add(new ShapeExtractionInspectionItemConditionResult(
                                        shapeExtractionConditionOutput));
                                    break;
                                case ScriptInspectionItemConditionOutput scriptConditionOutput:
                                    taskInspectionItemConditionResult.Add(new ScriptInspectionItemConditionResult(
                                        scriptConditionOutput));
                                    break;
                            }
                        }
                    }

                    // An empty list is cached when there are no outputs, so the conversion is not
                    // retried.
                    _TaskInspectionItemConditionResults = taskInspectionItemConditionResult;  
                }

                return _TaskInspectionItemConditionResults;
            }
        }

        private ITaskInspectionItemOutput InnerTaskInspectionItemOutput { get; set; }

        public TaskInspectionItemResult(ITaskInspectionItemOutput taskInspectionItemOutput)
        {
            // A null output throws here rather than on the first property read.
            InnerTaskInspectionItemOutput = taskInspectionItemOutput ?? throw new ArgumentNullException(nameof(taskInspectionItemOutput));
        }
    }
}
