using System.Collections.Generic;
using System.Resources;

namespace Belsarel.VI.App.Common.Components.Model
{
    /// <summary>
    /// Reads the localized labels once at construction; later changes to the resources are not
    /// picked up.
    /// </summary>
    public class TaskTypeText
    {
        private readonly Dictionary<TaskType, string> _TaskTypes;

        public TaskTypeText()
        {
            var reader = new ResourceDictionaryReader(null);
            // Each TaskType needs an entry here with a matching "TaskType_" resource key, or its
            // name falls back to None.
            _TaskTypes = new Dictionary<TaskType, string>
            {
                { TaskType.None, reader.GetValue<string>("TaskType_None") },
                { TaskType.PointNewPoint, reader.GetValue<string>("TaskType_PointNewPoint") },
                { TaskType.PointData, reader.GetValue<string>("TaskType_PointData") },
                { TaskType.PointApproximationCalculation, reader.GetValue<string>("TaskType_PointApproximationCalculation") },
                { TaskType.PointSpectralCalculation, reader.GetValue<string>("TaskType_PointSpectralCalculation") },
                { TaskType.PointColorDifferenceCalculation, reader.GetValue<string>("TaskType_PointColorDifferenceCalculation") },
                { TaskType.PartialClass, reader.GetValue<string>("TaskType_PartialClass") },
                { TaskType.SurfaceMatchingClass, reader.GetValue<string>("TaskType_SurfaceMatchingClass") },
                { TaskType.ImageStatisticsCalculation, reader.GetValue<string>("TaskType_ImageStatisticsCalculation") },
                { TaskType.BinaryImageStatisticsCalculation, reader.GetValue<string>("TaskType_BinaryImageStatisticsCalculation") },
                { TaskType.PointNewPointWide, reader.GetValue<string>("TaskType_PointNewPointWide") },
                { TaskType.PointGapCalculation, reader.GetValue<string>("TaskType_PointGapCalculation") },
            };
        }

        public string GetTaskTypeName(TaskData taskData)
        {
            // Null task data, or a TaskType not in the table, returns the None label.
            if (taskData != null)
            {
                if (_TaskTypes.ContainsKey(taskData.TaskType))
                {
                    return _TaskTypes[taskData.TaskType];
                }
            }

            return _TaskTypes[TaskType.None];
        }
    }
}
