namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// Navigation names of the workspace views; each name is its view's class name.
    /// </summary>
    public static class ViewNames
    {
        public const string WorkspaceView = nameof(WorkspaceView);
        public const string SelectWorkspaceView = nameof(SelectWorkspaceView);
    }
}
