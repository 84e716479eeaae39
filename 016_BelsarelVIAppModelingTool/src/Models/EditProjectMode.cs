namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// Editing mode of modified projects.
    /// </summary>
    public enum EditProjectMode
    {
        /// <summary>
        /// All editable mode.
        /// </summary>
        All,

        /// <summary>
        /// Read only mode.
        /// </summary>
        ReadOnly,

        /// <summary>
        /// Annotation is not editable mode.
        /// </summary>
        Annotation,

        /// <summary>
        /// Annotation and read-only mode.
        /// </summary>
        ReadOnlyAndAnnotation,

        /// <summary>
        /// Annotation and Delete the entity connected to the annotation mode.
        /// </summary>
        AnnotationAndTaskConnection
    }
}
