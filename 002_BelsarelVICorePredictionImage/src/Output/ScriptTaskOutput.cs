/*
 * Output of a script task: the constructor tags it with TaskType.Script and attaches the given
 * inspection output.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [Serializable]
    [DataContract]
    public class ScriptTaskOutput : TaskOutput, IScriptTaskOutput
    {
        public ScriptTaskOutput(ITaskInspectionOutput taskInspectionOutput)
        {
            TaskType = TaskType.Script;
            InspectionOutput = taskInspectionOutput;
        }
    }
}
