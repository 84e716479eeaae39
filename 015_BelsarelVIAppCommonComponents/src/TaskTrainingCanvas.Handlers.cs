namespace Belsarel.VI.App.Common.Components
{
    public partial class TaskTrainingCanvas
    {
        /// <summary>
        /// A renamed task shows its new name (the Name case of TaskData_ParameterUpdated).
        /// </summary>
        private void TaskData_TaskNameUpdated(object sender, RenameTaskEventArgs e)
        {
            TaskData_ParameterUpdated(sender, e);
        }

        /// <summary>
        /// A class change can change the trainable image count the requirement message shows.
        /// </summary>
        private void TaskData_ClassUpdated(object sender, UpdateClassEventArgs e)
        {
            RaisePropertyChanged(nameof(ForTrainImagesOrMoreRequiredMessage));
        }
    }
}
