namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// Editing type of image group.
    /// </summary>
    public enum ImageGroupEditType
    {
        /// <summary>
        /// Create new.
        /// </summary>
        New,

        /// <summary>
        /// Rename type.
        /// </summary>
        Rename,

        /// <summary>
        /// Create new (the name the edit dialog compares with).
        /// </summary>
        NewGroup = New,
    }
}
