namespace Belsarel.Rennemex.Runtime
{
    /// <summary>
    /// Provides information about a task type.
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// Indicates that specifies the image classification.
        /// </summary>
        Classification = 0,

        /// <summary>
        /// Indicates that specifies the image segmentation.
        /// </summary>
        Segmentation = 1,

        /// <summary>
        /// Indicates that specifies the shape extraction.
        /// </summary>
        ShapeExtraction = 2,

        /// <summary>
        /// Indicates that specifies the script.
        /// </summary>
        Script = 3,

        /// <summary>
        /// Indicates that specifies the text detection.
        /// </summary>
        TextDetection = 4,
    }
}
