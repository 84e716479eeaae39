namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// Screen transition type.
    /// </summary>
    public enum NavigationType
    {
        /// <summary>
        /// No branch.
        /// </summary>
        None = 0,

        /// <summary>
        /// Return from the dataset creation screen.
        /// </summary>
        CreateDataset = 1,

        /// <summary>
        /// Return from project creation screen.
        /// </summary>
        CreateProject = 2,

        /// <summary>
        /// Return from the model selection screen.
        /// </summary>
        SelectModel = 3,

        /// <summary>
        /// Return from annotation screen.
        /// </summary>
        Annotation = 4,

        /// <summary>
        /// Return from training screen.
        /// </summary>
        Training = 5,

        /// <summary>
        /// return from evaluation screen.
        /// </summary>
        Evaluation = 6,

        // Names the screens use for their step (aliases) and, through ToString(), as view names.
        Create = CreateProject, Dataset = CreateDataset, Forward = CreateDataset, FromDatasetList = CreateDataset, Project = SelectModel,
        EditProject = 7,
        CloneProject = 8,
    }
}
