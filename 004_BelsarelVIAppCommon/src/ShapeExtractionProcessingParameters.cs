/*
 * Processing parameters for shape extraction; they carry no settings beyond a TaskType that the
 * constructor fixes to ShapeExtraction.
 */
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common
{
    [DataContract()]
    public class ShapeExtractionProcessingParameters : IProcessingParameters
    {
        [DataMember(Name = "taskType")]
        public TaskType TaskType { get; private set; }

        public ShapeExtractionProcessingParameters()
        {
            TaskType = TaskType.ShapeExtraction;
        }
    }
}
