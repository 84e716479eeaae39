/*
 * Processing parameters for classification: TaskType is fixed to Classification at construction,
 * has a private setter, and is serialized as "taskType".
 */
using System.Runtime.Serialization;

using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.Common
{
    [DataContract]
    internal class ClassificationProcessingParameters : IProcessingParameters
    {
        [DataMember(Name = "taskType")]
        public TaskType TaskType { get; private set; }

        public ClassificationProcessingParameters() :
            base()
        {
            TaskType = TaskType.Classification;
        }
    }
}
