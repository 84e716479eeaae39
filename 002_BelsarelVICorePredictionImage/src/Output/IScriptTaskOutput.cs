namespace Belsarel.VI.Core.Prediction.Image.Output;

/// <summary>
/// Output of a script task: the verdict of its script in InspectionOutput.
/// </summary>
public interface IScriptTaskOutput : ITaskOutput
{
}
