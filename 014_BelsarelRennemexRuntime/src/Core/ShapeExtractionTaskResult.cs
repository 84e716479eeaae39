/*
 * Wraps a shape extraction task output as a runtime result, using the same blob logic as the
 * segmentation result but without a score map or heat map. The constructor copies the task names
 * and converts the inspection output into item results. Blobs lazily maps each distinct blob,
 * taken from each item's first condition result, to the ids of the items that reported it, and
 * GetBlobInspectionValue joins the matched values of those items. ApplyTaskInspectionOutput is
 * sealed and clears the cached map so it is rebuilt on the next read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class ShapeExtractionTaskResult : PredictionTaskResult, IShapeExtractionTaskResult
    {
        /// <summary>
        /// Null until Blobs is first read, and reset to null by ApplyTaskInspectionOutput.
        /// </summary>
        private Dictionary<IBlob, IList<int>> _Blobs;

        public IReadOnlyCollection<IBlob> Blobs
        {
            get
            {
                if (_Blobs == null)
                {
                    var blobToInspectionItemIds = new Dictionary<IBlob, IList<int>>();
                    if (TaskInspectionItemResults?.Any() == true)
                    {
                        foreach (var taskInspectionItemResult in TaskInspectionItemResults)
                        {
                            if (taskInspectionItemResult.TaskInspectionItemConditionResults?.Any() == true)
                            {
                                var taskInspectionItem = TaskOutput.InspectionOutput.TaskInspector.Items.FirstOrDefault(data => data.Id == taskInspectionItemResult.Id);
                                // Items without a matching id in the task inspector contribute no
                                // blobs.
                                if (taskInspectionItem != null)
                                {
                                    // Only a ShapeExtractionInspectionItemConditionResult in first
                                    // position yields blobs; any other first result is ignored.
                                    var blobs =
                                        (taskInspectionItemResult.TaskInspectionItemConditionResults
                                            .FirstOrDefault() as ShapeExtractionInspectionItemConditionResult)?.Blobs;
                                    if (blobs?.Any() == true)
                                    {
                                        foreach (var blob in blobs)
                                        {
                                            // Equality is tested with Equals against the existing
                                            // keys. For example, if items 2 and 4 both report
                                            // equal blobs, that blob is stored once and maps to
                                            // [2, 4].
                                            var existBlob = blobToInspectionItemIds.Keys.FirstOrDefault(data => data.Equals(blob));
                                            if (existBlob != null)
                                            {
                                                blobToInspectionItemIds[existBlob].Add(taskInspectionItem.Id);
                                            }
                                            else
                                            {
                                                blobToInspectionItemIds.Add(blob, new List<int> { taskInspectionItem.Id });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    _Blobs = blobToInspectionItemIds;
                }

                return _Blobs?.Keys;
            }
        }

        public string GetBlobInspectionValue(IBlob blob)
        {
            // Reading Blobs builds the map if needed, so the _Blobs lookup below runs against a
            // built map; an unknown blob returns null.
            if (Blobs?.Contains(blob) != true)
            {
                return null;
            }

            var ids = _Blobs[blob];
            var taskInpsectionItems = TaskOutput.InspectionOutput.TaskInspector.Items.Where(data => ids.Contains(data.Id)).ToList();
            var totalResult = taskInpsectionItems.FirstOrDefault()?.MatchedValue;
            if (totalResult != null)
            {
                // Folds the remaining matched values in inspector order, so three items with the
                // values a, b and c give "a, b, c".
                totalResult = taskInpsectionItems.Skip(1).Aggregate(totalResult, (current, inspectionItem) => $"{current}, {inspectionItem.MatchedValue}");
            }
            else
            {
                // Returned when the first matched item has a null MatchedValue or when no item
                // matched.
                totalResult = " - ";
            }
            return totalResult;
        }

        public string InspectionValue { get; private set; }

        /// <summary>
        /// Null when the inspection output is null or has no item outputs.
        /// </summary>
        private IReadOnlyCollection<ITaskInspectionItemResult> TaskInspectionItemResults { get; set; }

        public ShapeExtractionTaskResult(IShapeExtractionTaskOutput shapeExtractionTaskOutput)
            : base(TaskType.ShapeExtraction, shapeExtractionTaskOutput)
        {
            if (shapeExtractionTaskOutput == null)
            {
                throw new ArgumentNullException($"{nameof(shapeExtractionTaskOutput)}");
            }

            TaskName = shapeExtractionTaskOutput.Name;
            ParentTaskName = shapeExtractionTaskOutput.ParentTaskName;
            ChildTaskNames = shapeExtractionTaskOutput.ChildTaskNames;
            // Runs after the names are set and fills InspectionValue and the item results.
            ApplyTaskInspectionOutput(shapeExtractionTaskOutput.InspectionOutput);
        }

        protected override sealed void ApplyTaskInspectionOutput(ITaskInspectionOutput taskInspectionOutput)
        {
            // Clearing the cache first keeps Blobs in step with the item results set below.
            _Blobs = null;
            if (taskInspectionOutput != null)
            {
                InspectionValue = taskInspectionOutput.TotalResult;
                if (taskInspectionOutput.ItemOutputs?.Any() == true)
                {
                    // Wraps each item output, and the Cast lets the list be typed as the interface
                    // collection.
                    IReadOnlyCollection<ITaskInspectionItemResult> taskInspectionItemResults = taskInspectionOutput.ItemOutputs.Select(itemOutput =>
                        new TaskInspectionItemResult(itemOutput)).Cast<ITaskInspectionItemResult>().ToList();

                    TaskInspectionItemResults = taskInspectionItemResults;

                }
                else
                {
                    TaskInspectionItemResults = null;
                }
            }
            else
            {
                InspectionValue = null;
                TaskInspectionItemResults = null;
            }
        }
    }
}
