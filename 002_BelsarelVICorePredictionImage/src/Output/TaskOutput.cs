/*
 * Shared base for task results, holding the name, parent and child task names, task type, start
 * and end times, and the inspection output. TaskType has a protected setter, so each derived
 * constructor fixes it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Prediction.Image.Options;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(TaskInspectionOutput))]
    public class TaskOutput : ITaskOutput
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "parentTaskName")]
        public string ParentTaskName { get; set; }
        [DataMember(Name = "childTaskNames")]
        public IEnumerable<string> ChildTaskNames { get; set; }
        [DataMember(Name = "taskType")]
        public TaskType TaskType { get; protected set; }
        [DataMember(Name = "inspectionOutput")]
        public ITaskInspectionOutput InspectionOutput { get; set; }
        [DataMember(Name = "startTime")]
        public DateTime StartTime { get; set; }
        [DataMember(Name = "endTime")]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Replaces InspectionOutput with what the attached inspector's Evaluate returns for this
        /// output. Does nothing when there is no inspection output or no inspector.
        /// </summary>
        public void Revaluate()
        {
            if (this.InspectionOutput?.TaskInspector != null)
                this.InspectionOutput = this.InspectionOutput.TaskInspector.Evaluate(this);
        }
    }
}
