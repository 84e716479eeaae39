using Belsarel.VI.Core.Prediction.Image.Inspection;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Web.Predictor.Data.Responses
{
    /// <summary>
    /// KnownType is required because the dictionary values are typed as ITaskInspector. Only these
    /// two concrete types can be serialized or deserialized as values.
    /// </summary>
    [DataContract]
    [KnownType(typeof(TaskInspector))]
    [KnownType(typeof(ScriptTaskInspector))]
    public class LoadRuntimeResponse
    {
        #region Members

        /// <summary>
        /// Gets the names of all corresponding tasks.
        /// </summary>
        [DataMember(Name = "taskNames")] public List<string> TaskNames { get; set; }
        /// <summary>
        /// Gets the task inspectors, grouped by the corresponding task.
        /// </summary>
        [DataMember(Name = "taskInspectors")] public Dictionary<string, ITaskInspector> TaskInspectors { get; set; }

        #endregion
    }
}
