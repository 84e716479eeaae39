/*
 * Wraps a segmentation task output as a runtime result. The constructor copies the task names,
 * takes the score map of the first merged output and turns the inspection output into item
 * results. The heat map and the blob-to-item map are built lazily on first read and then cached.
 * Blobs gathers the blobs from each item's first condition result and records which inspection
 * item ids reported each one, and GetBlobInspectionValue uses that map to join the matched values
 * of those items. ApplyTaskInspectionOutput clears the cached blob map so the next read of Blobs
 * rebuilds it from the new item results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class SegmentationTaskResult : PredictionTaskResult, ISegmentationTaskResult
    {
        /// <summary>
        /// Cached PNG bytes of the heat map; null until HeatMapImage is first read while a score
        /// map is present.
        /// </summary>
        private IReadOnlyCollection<byte> _HeatMapImage;
        /// <summary>
        /// Maps each distinct blob to the ids of the inspection items that reported it; null means
        /// not built yet, and ApplyTaskInspectionOutput resets it to null.
        /// </summary>
        private Dictionary<IBlob, IList<int>> _Blobs;

        /// <summary>
        /// Raw image bytes of the score map of the first merged output, or null when the task
        /// output had no merged outputs.
        /// </summary>
        public IReadOnlyCollection<byte> ScoreMapImage { get; private set; }

        public IReadOnlyCollection<byte> HeatMapImage
        {
            get
            {
                // After one successful conversion, later reads return the cached bytes; with no
                // score map the result stays null.
                if (_HeatMapImage == null && ScoreMapImage != null)
                {
                    // Both OpenCV images are disposed at the end of the using block, and only the
                    // encoded PNG bytes are kept.
                    using (var openCvImage = new OpenCvImage(ScoreMapImage.ToArray()))
                    using (var heatmapImage = openCvImage.CreateHeatmapImage())
                    {
                        _HeatMapImage = heatmapImage.ToBytes(".png");
                    }
                }

                return _HeatMapImage;
            }
        }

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
                                // An item whose id has no match in the task inspector is skipped,
                                // so its blobs never appear in the map.
                                var taskInspectionItem = TaskOutput.InspectionOutput.TaskInspector.Items.FirstOrDefault(data => data.Id == taskInspectionItemResult.Id);
                                if (taskInspectionItem == null)
                                {
                                    continue;
                                }
                                // Only the first condition result is read, and only when it is a
                                // segmentation result; any other type gives null and adds nothing.
                                var blobs = (taskInspectionItemResult.TaskInspectionItemConditionResults.FirstOrDefault() as SegmentationInspectionItemConditionResult)?.Blobs;
                                if (blobs?.Any() == true)
                                {
                                    foreach (var blob in blobs)
                                    {
                                        // Duplicates are found with Equals over the existing keys,
                                        // so a blob reported by two items is stored once. For
                                        // example, if item 3 reports blobs A and B and item 5
                                        // reports a blob equal to B, the map becomes A→[3] and
                                        // B→[3, 5].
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

                    _Blobs = blobToInspectionItemIds;
                }

                // Once built the map is not null, so this returns its keys, which form an empty
                // collection when no blob was found.
                return _Blobs?.Keys;
            }
        }

        public string GetBlobInspectionValue(IBlob blob)
        {
            // Reading Blobs first builds the map if needed before it is indexed below; a blob that
            // is not in the map gives null.
            if (Blobs?.Contains(blob) == true)
            {
                var ids = _Blobs[blob];
                // The items are taken in the inspector's order, not in the order the ids were
                // recorded.
                var taskInpsectionItems = TaskOutput.InspectionOutput.TaskInspector.Items.Where(data => ids.Contains(data.Id)).ToList();
                // In the example above, if items 3 and 5 had the matched values OK and NG, blob B
                // would give "OK, NG". When the first matched item has a null value or no item
                // matches, the result is " - ".
                var totalResult = taskInpsectionItems.FirstOrDefault()?.MatchedValue;
                if (totalResult != null)
                {
                    foreach (var inspectionItem in taskInpsectionItems.Skip(1))
                    {
                        totalResult = $"{totalResult}, {inspectionItem.MatchedValue}";
                    }
                }
                else
                {
                    totalResult = " - ";
                }
                return totalResult;
            }

            return null;
        }

        /// <summary>
        /// Overall result text of the inspection output, or null when there is no inspection
        /// output.
        /// </summary>
        public string InspectionValue { get; private set; }

        /// <summary>
        /// Item results wrapped from the inspection output's item outputs; null when there are
        /// none, which leaves Blobs empty.
        /// </summary>
        private IReadOnlyCollection<ITaskInspectionItemResult> TaskInspectionItemResults { get; set; }

        public SegmentationTaskResult(ISegmentationTaskOutput segmentationTaskOutput)
            : base(TaskType.Segmentation, segmentationTaskOutput)
        {
            if (segmentationTaskOutput == null)
            {
                throw new ArgumentNullException($"{nameof(segmentationTaskOutput)}");
            }

            TaskName = segmentationTaskOutput.Name;
            ParentTaskName = segmentationTaskOutput.ParentTaskName;
            ChildTaskNames = segmentationTaskOutput.ChildTaskNames;
            if (segmentationTaskOutput.MergedOutputs?.Any() == true)
            {
                ScoreMapImage = segmentationTaskOutput.MergedOutputs[0].ScoreMap.ImageBytes;
            }

            // This runs last, so the names and score map are set before the item results and
            // InspectionValue are filled.
            ApplyTaskInspectionOutput(segmentationTaskOutput.InspectionOutput);
        }

        protected override void ApplyTaskInspectionOutput(ITaskInspectionOutput taskInspectionOutput)
        {
            // Cleared first so that Blobs is rebuilt from these item results rather than from the
            // previous ones.
            _Blobs = null;
            if (taskInspectionOutput != null)
            {
                InspectionValue = taskInspectionOutput.TotalResult;
                if (taskInspectionOutput.ItemOutputs?.Any() == true)
                {
                    var taskInspectionItemResults = new List<ITaskInspectionItemResult>();
                    foreach (var itemOutput in taskInspectionOutput.ItemOutputs)
                    {
                        taskInspectionItemResults.Add(new TaskInspectionItemResult(itemOutput));
                    }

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
