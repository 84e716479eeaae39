/*
 * Base condition result with an id and a pass flag, extended by the typed condition outputs.
 */
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [DataContract]
    public class TaskInspectionItemConditionOutput : ITaskInspectionItemConditionOutput
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }
        [DataMember(Name = "result")]
        public bool Result { get; set; }
    }
}
