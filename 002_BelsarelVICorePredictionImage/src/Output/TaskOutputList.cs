/*
 * Task output that groups other task outputs with optional string parameters. The list is stored
 * by reference and serialized. Parameters is excluded from serialization, so it is null after a
 * round trip and also when not passed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [Serializable]
    [DataContract]
    public class TaskOutputList : TaskOutput
    {
        [DataMember(Name = "taskOutputs")]
        private List<ITaskOutput> _TaskOutputs;
        [IgnoreDataMember]
        private Dictionary<string, string> _Parameters;

        public List<ITaskOutput> TaskOutputs => this._TaskOutputs;
        public Dictionary<string, string> Parameters => this._Parameters;

        public TaskOutputList(List<ITaskOutput> taskOutputs, Dictionary<string, string> parameters = null)
        {
            this._TaskOutputs = taskOutputs;
            this._Parameters = parameters;
        }
    }
}
