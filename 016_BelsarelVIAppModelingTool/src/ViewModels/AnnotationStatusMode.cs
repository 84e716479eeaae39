namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// Which annotation status the bulk-apply dialog edits: the train flag, the class name or the
    /// segmentation detect status.
    /// </summary>
    public enum AnnotationStatusMode
    {
        TrainFrag,

        ClassName,

        ErrorStatus
    }
}
