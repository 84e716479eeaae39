namespace Belsarel.VI.App.ModelingTool.Views
{
    // The views CreateProjectView navigates into its parameters region, one per task type it
    // offers. Each is the create-from-task view; the task type comes with the navigation.

    public class CreateClassificationProjectView : CreateProjectFromTaskView
    {
    }

    public class CreateSegmentationProjectView : CreateProjectFromTaskView
    {
    }

    public class CreateAnomalyDetectionProjectView : CreateProjectFromTaskView
    {
    }
}
