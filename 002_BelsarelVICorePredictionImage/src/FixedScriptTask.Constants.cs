namespace Belsarel.VI.Core.Prediction.Image
{
    public partial class FixedScriptTask
    {
        // The imports every fixed script gets, as ScriptTask spells them out.
        private const string SystemName = "System";
        private const string SystemIO = "System.IO";
        private const string SystemLinq = "System.Linq";
        private const string OpenCvSharp = "OpenCvSharp";
        private const string BelsarelLogging = "Belsarel.VI.Core.Logging";

        private const string MessageCreateFailedScriptTask = "Task create failed.";
        private const string MessageProcessFixedScriptTask = "Task start. Name: ";
        private const string MessageProcessFixedScriptTaskEnd = "Task end. Name: ";
        private const string MessageWarmupError = "Failed to execute the script task.";
    }
}
