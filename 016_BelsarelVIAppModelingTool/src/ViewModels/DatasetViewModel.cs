namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// Holds the dataset view's nested view models; the image adapter names them in its log messages.
    /// </summary>
    public static class DatasetViewModel
    {
        public class SubImageAutomationModeningViewModel
        {
        }
    }
}
