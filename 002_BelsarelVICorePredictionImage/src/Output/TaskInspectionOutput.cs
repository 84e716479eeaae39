/*
 * Result of running a task inspector, holding the inspector itself, a total result string and one
 * output per item. Both inspector classes are known types so the interface-typed member can
 * serialize, and the item setter copies input into a new list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Prediction.Image.Inspection;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [DataContract]
    [KnownType(typeof(TaskInspector))]
    [KnownType(typeof(TaskInspectionItemOutput))]
    [KnownType(typeof(ScriptTaskInspector))]
    public class TaskInspectionOutput : ITaskInspectionOutput
    {
        [DataMember(Name = "itemOutputs")]
        private List<ITaskInspectionItemOutput> _ItemOutputs;

        [DataMember(Name = "taskInspector")]
        public ITaskInspector TaskInspector { get; set; }
        [DataMember(Name = "totalResult")]
        public string TotalResult { get; set; }
        public IReadOnlyList<ITaskInspectionItemOutput> ItemOutputs
        {
            get => _ItemOutputs;
            set => _ItemOutputs = value?.ToList();
        }
    }
}
