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

        // Where a screen was reached from; several name the view navigated to.
        EditProject = 7,

        CloneProject = 8,

        Project = 9,

        Dataset = 10,

        Create = 11,

        Forward = 12,

        FromDatasetList = 13,
    }
}
