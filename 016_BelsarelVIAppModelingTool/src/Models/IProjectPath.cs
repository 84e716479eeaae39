namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// Interface for pathnames in the project.
    /// </summary>
    public interface IProjectPath
    {
        /// <summary>
        /// Gets the name of the workspace the project is edited in.
        /// </summary>
        string EditingWorkspaceName { get; }

        /// <summary>
        /// Gets the name of the project's directory.
        /// </summary>
        string ProjectDirectoryName { get; }

        /// <summary>
        /// Gets the path name of the annotations directory.
        /// </summary>
        string AnnotationDirectoryPath { get; }

        /// <summary>
        /// Gets the path name of the training directory.
        /// </summary>
        string TrainingDirectoryPath { get; }

        /// <summary>
        /// Gets the path name of the prediction directory.
        /// </summary>
        string PredictionDirectoryPath { get; }

        /// <summary>
        /// Gets the directory path of the runtime python script.
        /// </summary>
        string RuntimeDirectoryPath { get; }

        /// <summary>
        /// Gets the directory path of the task processing item.
        /// </summary>
        string TaskProcessingItemDirectoryPath { get; }

        /// <summary>
        /// Gets the directory path of the watch update script.
        /// </summary>
        string WatchUpdateDirectoryPath { get; }

        /// <summary>
        /// Gets the directory name of the annotation associated with the given dataset name.
        /// </summary>
        /// <param name="datasetName">Dataset name.</param>
        /// <returns>Path name.</returns>
        string GetDatasetAnnotationDirectoryPath(string datasetName);

        /// <summary>
        /// Gets the taskname annotation directory name associated with the given dataset name.
        /// </summary>
        /// <param name="datasetName">Dataset name.</param>
        /// <param name="taskName">Task name.</param>
        /// <returns>Path name.</returns>
        string GetTaskAnnotationDirectoryPath(string datasetName,string taskName);

        /// <summary>
        /// Gets the directory name of the training for the given task name.
        /// </summary>
        /// <param name="taskName">Task name.</param>
        /// <returns>Path name.</returns>
        string GetTaskTrainingDirectoryPath(string taskName);

        /// <summary>
        /// Gets the name of the prediction directory associated with the given dataset/task name.
        /// </summary>
        /// <param name="datasetName">Dataset name.</param>
        /// <returns>Path name.</returns>
        string GetDatasetPredictionDirectoryPath(string datasetName);

        /// <summary>
        /// Gets the directory name of the prediction associated with the given dataset/task name.
        /// </summary>
        /// <param name="datasetName">Dataset name.</param>
        /// <param name="taskName">Task name.</param>
        /// <returns>Path name.</returns>
        string GetTaskPredictionDirectoryPath(string datasetName, string taskName);
    }
}
