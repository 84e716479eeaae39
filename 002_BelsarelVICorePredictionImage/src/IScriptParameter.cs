namespace Belsarel.VI.Core.Prediction.Image
{
    /// <summary>
    /// The globals object of a script task. The caller hands its type in (PredictRuntime.Load's
    /// scriptParameterType); the tasks create it with Activator.
    /// </summary>
    public interface IScriptParameter
    {
    }
}
