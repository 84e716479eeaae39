namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// How the image comment dialog treats the comment of the chosen images.
    /// </summary>
    public enum CommentMode
    {
        Update
    }
}
